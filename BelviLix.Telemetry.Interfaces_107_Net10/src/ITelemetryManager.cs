namespace BelviLix.Telemetry.Interfaces
{
    public interface ITelemetryManager
    {
        // Creates a telemetry client based on the client(product) id and secret, environment id, event buffer size, and event buffer timeout.
        // Returns an internal client id that's used with the other methods to identify the client.
        long CreateClient(string clientId, string clientSecret, InternalEnvironmentId environmentId, int eventBufferSize, int eventBufferTimeoutSeconds);

        /// <summary>
        /// Takes the internal id that CreateClient returned, not the product client id string.
        /// </summary>
        void CloseClient(long clientId);
        /// <summary>
        /// The client id must come from CreateClient and must not have been closed yet.
        /// </summary>
        void AddEvent(long clientId, string eventId, object data);
    }
}
