using System;

namespace BelviLix.Telemetry.Interfaces
{
    /// <summary>
    /// Interface for auto-generated internal telemetry interface for usage from within BelviLix.
    /// Implementations of this interface are hidden from third-party code. 
    /// </summary>
    public interface IInternalTelemetryClient : IDisposable
    {
        /// <summary>
        /// Stores the event for sending to BelviLix.
        /// </summary>
        /// <param name="eventId">Event Identifier</param>
        /// <param name="data">DataContract serializable object containing the event.</param>
        void AddEvent(string eventId, object data);
    }
}
