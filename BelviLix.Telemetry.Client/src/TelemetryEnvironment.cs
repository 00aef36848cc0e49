namespace BelviLix.Telemetry.Client
{
  /// <summary>
  /// Environment configuration for telemetry api.
  /// </summary>
  public abstract class TelemetryEnvironment
  {
    /// <summary>
    /// Defaults to true. The constructors here never change it.
    /// </summary>
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Internal, so only types in this assembly can derive new environments. GetConfiguration
    /// recognises only the three subclasses below.
    /// </summary>
    internal TelemetryEnvironment(string eventsUrl, string authScope, string authBaseAddress, string authAllowedSchemes) {
      TelemetryApiEventsUrl = eventsUrl;
      AuthScope = authScope;
      AuthBaseAddress = authBaseAddress;
      AuthAllowedSchemes = authAllowedSchemes;
    }

    /// <summary>
    /// Telemetry API events url.
    /// </summary>
    public string TelemetryApiEventsUrl { get; protected set; }

    /// <summary>
    /// Authorization scope.
    /// </summary>
    public string AuthScope { get; protected set; }

    /// <summary>
    /// Authorization base address.
    /// </summary>
    public string AuthBaseAddress { get; protected set; }

    /// <summary>
    /// Authorization allowed schemes.
    /// </summary>
    public string AuthAllowedSchemes { get; protected set; }
  }

  /// <summary>
  /// Development environment configuration.
  /// </summary>
  public class TelemetryDevelopment : TelemetryEnvironment
  {
    public TelemetryDevelopment() : base(
      "https://devtelemetry.vendorcloud.example/api/Events",
      "belvilix.telemetry.api",
      "https://dev-auth.vendor.example",
      "Bearer"
      ) { }
  }

  /// <summary>
  /// QA environment configuration.
  /// </summary>
  public class TelemetryQA : TelemetryEnvironment
  {
    public TelemetryQA() : base(
      "https://qatelemetry.vendorcloud.example/api/Events",
      "belvilix.telemetry.api",
      "https://qa-auth.vendor.example",
      "Bearer"
      ) { }
  }

  /// <summary>
  /// Production environment configuration.
  /// </summary>
  public class TelemetryProduction : TelemetryEnvironment
  {
    public TelemetryProduction() : base(
      "https://telemetry.vendor.example/api/Events",
      "belvilix.telemetry.api",
      "https://auth.vendor.example/authserver",
      "Bearer"
      ) { }
  }
}
