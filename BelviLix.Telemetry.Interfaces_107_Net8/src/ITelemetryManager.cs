using BelviLix.Telemetry.Interfaces;

namespace BelviLix.Telemetry.Interfaces
{
    /// <summary>
    /// This is the common -telemetrylib interface for the telemetry manager, supported across all major versions,
    /// build configurations and frameworks. For versions compiled with COM, higher signatures comply to this interface.
    /// </summary>
    public interface ITelemetryManager
    {
        /// <summary>
        /// Create a telemetry client for use.
        /// </summary>
        /// <param name="clientId">client id</param>
        /// <param name="clientSecret">client secret</param>
        /// <param name="environmentId">environment id</param>
        /// <param name="eventBufferSize">How many events have to be reached before sending - send happens when the first time eventBufferSize OR eventBufferTimeoutSeconds is reached. Negative values or 0 use the current default, 50.</param>
        /// <param name="eventBufferTimeoutSeconds">Once this timeout is reached, the event buffer is flushed. Negative values or 0 use the current default, 30s</param>
        /// <returns>Client id that matches that particular telemetry client</returns>
        long CreateClient(string clientId, string clientSecret, InternalEnvironmentId environmentId, int eventBufferSize, int eventBufferTimeoutSeconds);

        /// <summary>
        /// Close the specified client. Closing a client may take significant amount of time.
        /// </summary>
        /// <param name="clientId">The telemetry client that should be closed.</param>
        void CloseClient(long clientId);

        /// <summary>
        /// Add an event for sending.
        /// </summary>
        /// <param name="clientId">The client for which to add the event.</param>
        /// <param name="eventId">The event type identifier. This will show up as analytics data after sending.</param>
        /// <param name="data">The data of the event. Must be a plain object with publicly readable properties and no methods. Required for JSON seriliazation.</param>
        void AddEvent(long clientId, string eventId, object data);
    }
}
