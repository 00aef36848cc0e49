/*
 * Lets a component be given an ITraceWriter to send its trace messages to.
 */
namespace BelviLix.Telemetry.Interfaces
{
    public interface ITraceUser
    {
        void SetTraceWriter(ITraceWriter traceWriter);
    }
}
