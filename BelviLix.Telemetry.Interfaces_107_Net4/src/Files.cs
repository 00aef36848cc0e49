/*
 * Holds the AppDomain configuration file name as a compile-time constant.
 */
namespace BelviLix.Telemetry.Interfaces
{
  public class Files
  {
    public const string AppDomainConfigFile = "mctelemetrylib.appdomain.config";
  }
}
