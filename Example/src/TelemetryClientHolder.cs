/// <summary>
/// Keeps one telemetry client reference, null until set; Client's setter replaces it without
/// checks, accepting null.
/// </summary>
internal class TelemetryClientHolder
{
    private BelviLix.Telemetry.Library.ITelemetryClient client;

    public BelviLix.Telemetry.Library.ITelemetryClient Client
    {
        get
        {
            return this.client;
        }
        set
        {
            this.client = value;
        }
    }
}
