/*
 * Declares an empty AssemblyNames class in the telemetry interfaces namespace.
 */
namespace BelviLix.Telemetry.Interfaces
{
    public class AssemblyNames
    {
    }
}
