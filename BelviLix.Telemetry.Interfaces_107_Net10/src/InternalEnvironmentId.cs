namespace BelviLix.Telemetry.Interfaces
{
    // Event data sending environment.
    public enum InternalEnvironmentId
    {
        /// <summary>
        /// Unknown is the first member, so it is the default value of this enum.
        /// </summary>
        Unknown,
        Development,    // Development & test.
        QA,             // Product quality assurance.
        Production,     // Production use.
        /// <summary>
        /// DoNotSend selects no target environment, so no data is sent.
        /// </summary>
        DoNotSend,      // Don't send any data.
    }
}
