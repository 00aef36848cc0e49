/*
 * Declares the environments a client can target and a disposable contract for sending named events
 * with data.
 */
using System;

namespace BelviLix.Telemetry.Library
{
    public enum EnvironmentId
    {
        Unknown,
        Development,
        QA,
        Production,
        DoNotSend
    }

    public interface ITelemetryClient : IDisposable
    {
        void AddEvent(String eventId, Object data);
        void Close();
    }
}
