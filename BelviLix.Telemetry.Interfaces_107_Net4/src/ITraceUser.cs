/*
 * Declares a component that can be handed an ITraceWriter to hold.
 */
namespace BelviLix.Telemetry.Interfaces
{
  public interface ITraceUser
  {
    void SetTraceWriter(ITraceWriter traceWriter);
  }
}
