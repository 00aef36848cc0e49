namespace BelviLix.Telemetry.Interfaces
{
    // NOTE: this enum must be kept in sync with BelviLix.Telemetry.Manager.EnvironmentId
    // and BelviLix.Services.Telemetry.EnvironmentId

    /// <summary>
    /// Internal environment id used to control what environment we would like to send the events to
    /// </summary>
    public enum InternalEnvironmentId
    {
        /// <summary>
        /// Used for BelviLix accounts that don't have a clear assigned environment (such as legacy clients).
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Used for BelviLix accounts that are specifically assigned as development accounts and should always send to only the development environment
        /// </summary>
        Development,

        /// <summary>
        /// Used for BelviLix accounts that are specifically assigned as QA accounts and should always send to only the QA environment
        /// </summary>
        QA,

        /// <summary>
        /// Used for BelviLix accounts that are specifically assigned as Production accounts and should always send to only the production environment
        /// </summary>
        Production,

        /// <summary>
        /// Used when we don't want telemetry to be sent at all. Events that are sent with this InternalEnvironmentId never leave local code and will not even show up in any BelviLix logs or databases once it leaves the local code.
        /// </summary>
        DoNotSend
    }
}
