/*
 * Lists the environment values CreateClient accepts; Unknown, being zero, is the enum's default.
 */
namespace BelviLix.Telemetry.Interfaces
{
  public enum InternalEnvironmentId
  {
    Unknown = 0,
    Development = 1,
    QA = 2,
    Production = 3,
    DoNotSend = 4
  }
}
