/*
 * Contract for queuing telemetry events and posting them, either from the buffer or as a given
 * batch, returning the HTTP status.
 */
using BelviLix.Telemetry.Client;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace BelviLix.Telemetry.Client
{
  public interface ITelemetryClient : IDisposable
  {
    Task<HttpStatusCode> SendEvents();
    Task<HttpStatusCode> SendEvents(IEnumerable<TelemetryEvent> events);
    Task AddEvent(TelemetryEvent telemetryEvent);
  }
}
