/*
 * Defines a disposable telemetry client that takes events, each with an id and arbitrary data.
 */
using System;

namespace BelviLix.Telemetry.Interfaces
{
    public interface IInternalTelemetryClient : IDisposable
    {
        void AddEvent(string eventId, object data);
    }
}
