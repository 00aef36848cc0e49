/*
 * Named presets of posting URL and authentication settings, used by the obsolete TelemetryClient
 * constructor, which copies the URL, scope, authority address and schemes and reads Enabled. The
 * presets differ only in the URL and authority address.
 */
using System;

namespace BelviLix.Telemetry.Client
{
  [Obsolete("This uses hard-coded API endpoint values. Please use TelemetryEnvironment with static TelemetryEvent.Create method instead.")]
  public class TelemetrySettings
  {
    public string TelemetryApiEventsUrl { get; set; }
    public string AuthScope { get; set; }
    public string AuthBaseAddress { get; set; }
    public string AuthAllowedSchemes { get; set; }
    /// <summary>
    /// None of the presets sets this, so they all start enabled.
    /// </summary>
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Each preset builds a new instance on every read, so changing one, for example turning
    /// Enabled off, does not affect later reads.
    /// </summary>
    public static TelemetrySettings Local => new TelemetrySettings
    {
      TelemetryApiEventsUrl = "https://localhost:44301/api/Events",
      AuthScope = "belvilix.telemetry.api",
      AuthBaseAddress = "https://dev-auth.vendor.example",
      AuthAllowedSchemes = "Bearer"
    };

    public static TelemetrySettings Development => new TelemetrySettings
    {
      TelemetryApiEventsUrl = "https://devtelemetry.vendorcloud.example/api/Events",
      AuthScope = "belvilix.telemetry.api",
      AuthBaseAddress = "https://dev-auth.vendor.example",
      AuthAllowedSchemes = "Bearer"
    };

    public static TelemetrySettings Qa => new TelemetrySettings
    {
      TelemetryApiEventsUrl = "https://qatelemetry.vendorcloud.example/api/Events",
      AuthScope = "belvilix.telemetry.api",
      AuthBaseAddress = "https://qa-auth.vendor.example",
      AuthAllowedSchemes = "Bearer"
    };

    public static TelemetrySettings Production => new TelemetrySettings
    {
      TelemetryApiEventsUrl = "https://telemetry.vendor.example/api/Events",
      AuthScope = "belvilix.telemetry.api",
      AuthBaseAddress = "https://auth.vendor.example/authserver",
      AuthAllowedSchemes = "Bearer"
    };

    public static TelemetrySettings AzureChina => new TelemetrySettings
    {
      TelemetryApiEventsUrl = "https://telemetry-cn.vendorcloud.example/api/Events",
      AuthScope = "belvilix.telemetry.api",
      AuthBaseAddress = "https://authentication.vendorcloud-cn.example",
      AuthAllowedSchemes = "Bearer"
    };
  }
}
