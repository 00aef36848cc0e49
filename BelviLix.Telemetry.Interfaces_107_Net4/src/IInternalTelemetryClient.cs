/*
 * Declares a disposable client that records events by string identifier and untyped data.
 */
using System;

namespace BelviLix.Telemetry.Interfaces
{
  public interface IInternalTelemetryClient : IDisposable
  {
    void AddEvent(string eventId, object data);
  }
}
