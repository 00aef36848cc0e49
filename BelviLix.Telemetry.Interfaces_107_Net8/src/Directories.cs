namespace BelviLix.Telemetry.Interfaces
{
    /// <summary>
    /// Directories that contain build artifacts and executables.
    /// </summary>
    public class Directories
    {
        /// <summary>
        /// The directory that contains the -telemetrylib (version controlled) version of the code. 
        /// </summary>
        public const string LibraryDir = "mctelemetrylib_107_net8";
    }
}
