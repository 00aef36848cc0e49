/*
 * Declares a sink that accepts trace output one text line per call.
 */
namespace BelviLix.Telemetry.Interfaces
{
  public interface ITraceWriter
  {
    void WriteLine(string message);
  }
}
