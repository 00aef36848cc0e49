namespace BelviLix.Telemetry.Interfaces
{
    /// <summary>
    /// This interface provides ability to get logging from library to user.
    /// </summary>
    public interface ITraceUser
    {
        /// <summary>
        /// Set an object for writing trace. This object will be used if no other writer is used.
        /// Set null if you want to disable writing.
        /// Writer is wrapped inside a lock instruction.
        /// If other writer already exists for object, it will be overriten by this one.  
        /// </summary>
        /// <param name="traceWriter">This is used for writing messages.</param>
        void SetTraceWriter(ITraceWriter traceWriter);
    }
}
