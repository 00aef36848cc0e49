/*
 * Holds the per-user registry key and the value names used for the telemetry opt-out check and the
 * stored user id.
 */
namespace BelviLix.Telemetry.Client.Extensions.BelviLix
{
    internal struct RegistryConstants
    {
        public static string RegistryKey = @"HKEY_CURRENT_USER\Software\Welvidor Oy";
        public static string TelemetryEnabledKey = @"TelemetryEnabled";
        public static string UserId = @"Id";
    }
}
