/*
 * One telemetry record; InternalId and SendTime are fixed when the object is constructed, SendTime
 * in UTC.
 */
using System;
using System.Collections.Generic;

namespace BelviLix.Telemetry.Client
{
  public class TelemetryEvent
  {
    public string Id { get; set; }
    public Dictionary<string, object> Data { get; set; }
    public string UserId { get; set; }
    public string IpAddress { get; set; }

    public Guid InternalId { get; } = Guid.NewGuid();

    public DateTime SendTime { get; } = DateTime.UtcNow;
  }
}
