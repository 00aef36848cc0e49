/*
 * Holds the three assembly names as compile-time constants, each ending in the same _107_Net4
 * suffix.
 */
namespace BelviLix.Telemetry.Interfaces
{
  public class AssemblyNames
  {
    public const string AssemblyName_Library = "BelviLix.Telemetry.Library_107_Net4";
    public const string AssemblyName_Entrypoint = "BelviLix.Telemetry.Entrypoint_107_Net4";
    public const string AssemblyName_Interfaces = "BelviLix.Telemetry.Interfaces_107_Net4";
  }
}
