namespace BelviLix.Telemetry.Interfaces
{
    /// <summary>
    /// Interface for logging
    /// </summary>
    public interface ITraceWriter
    {
        /// <summary>
        /// Write a message
        /// </summary>
        /// <param name="message">Contains message that will be written</param>
        void WriteLine(string message);
    }
}
