/*
 * Defines a sink that accepts trace output one message line at a time.
 */
namespace BelviLix.Telemetry.Interfaces
{
    public interface ITraceWriter
    {
        void WriteLine(string message);
    }
}
