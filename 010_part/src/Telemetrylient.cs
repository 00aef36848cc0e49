/// <summary>
/// Holds one client; getter returns null until a value is assigned.
/// </summary>
internal class Telemetrylient
{
    private MagiTelemetry.Lib.ITelemetryClient client;

    public MagiTelemetry.Lib.ITelemetryClient Client
    {
        get
        {
            return this.client;
        }
        // Assignment replaces the client without disposing or checking for null.
        set
        {
            this.client = value;
        }
    }
}
