/*
 * Declares an empty Files class in the telemetry interfaces namespace.
 */
namespace BelviLix.Telemetry.Interfaces
{
    public class Files
    {
    }
}
