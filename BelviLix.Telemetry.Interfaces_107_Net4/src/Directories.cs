/*
 * Holds the library directory name as a compile-time constant string.
 */
namespace BelviLix.Telemetry.Interfaces
{
  public class Directories
  {
    public const string LibraryDir = "mctelemetrylib_107_net4";
  }
}
