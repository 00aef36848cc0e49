namespace BelviLix.Telemetry.Interfaces
{
    /// <summary>
    /// Commonly used files
    /// </summary>
    public class Files
    {
    }
}
