namespace BelviLix.Telemetry.Interfaces
{
    /// <summary>
    /// Names to use when obtaining .NET assemblies
    /// </summary>
    public class AssemblyNames
    {
    }
}
