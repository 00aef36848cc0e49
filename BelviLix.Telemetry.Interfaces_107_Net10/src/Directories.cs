/*
 * Holds the directory name used for the telemetry library.
 */
namespace BelviLix.Telemetry.Interfaces
{
    public class Directories
    {
        /// <summary>
        /// Being const, this value is copied into every assembly that reads it.
        /// </summary>
        public const string LibraryDir = "mctelemetrylib_107_net10";
    }
}
