/*
 * Drives the Library facade that the host program uses, which reaches the Entrypoint in an
 * isolated domain. Argument errors raised there come back wrapped in AggregateException. A closed
 * client refuses further events. A trace opened in the host records calls made inside the isolated
 * domain. LibraryMain.Init is called before the client is made.
 */
using System;
using System.IO;
using BelviLix.Telemetry.Entrypoint.DotNet4;
using BelviLix.Telemetry.Library;
using Welvidor.BelviLix.Diagnostics;
using Xunit;
using LibraryClient = BelviLix.Telemetry.Library.TelemetryClient;

namespace BelviLix.Telemetry.Tests
{
    [Collection("Shared state")]
    public class LibraryTests
    {
        [Fact]
        public void HostCallsReachTheEntrypointInTheIsolatedDomain()
        {
            LibraryMain.Init();
            // DoNotSend is a valid environment, so a client is made while events stay local.
            LibraryClient client = LibraryClient.Create("id", "secret", EnvironmentId.DoNotSend, 10, 30);
            Assert.NotNull(client);

            client.AddEvent("Event", new { Name = "n", Number = 1 });
            // An error thrown on the Entrypoint's side reaches the caller as an
            // AggregateException, with the ArgumentException as its inner exception.
            var emptyId = Assert.Throws<AggregateException>(() => client.AddEvent("", new { Name = "n" }));
            Assert.Contains("eventId is null or empty", Assert.IsType<ArgumentException>(emptyId.InnerException).Message);
            var nullData = Assert.Throws<AggregateException>(() => client.AddEvent("Event", null));
            Assert.Contains("data is null or empty", Assert.IsType<ArgumentException>(nullData.InnerException).Message);

            client.Close();
            // After Close, AddEvent fails with the message about a null client id.
            var closed = Assert.Throws<AggregateException>(() => client.AddEvent("Event", new { Name = "n" }));
            Assert.Contains("clientId is null", Assert.IsType<ArgumentException>(closed.InnerException).Message);

            // Unknown, the value that a failed Enum.TryParse leaves, is refused directly with an
            // unwrapped ArgumentException.
            Assert.Throws<ArgumentException>(() => LibraryClient.Create("id", "secret", EnvironmentId.Unknown, 10, 30));
        }

        [Fact]
        public void IsolatedDomainTracesThroughTheLibraryAndDoNotSendKeepsEventsLocal()
        {
            LibraryMain.Init();
            // A trace left open by another test is closed first, because MTrace.Init returns false
            // while a trace is open.
            MTrace.Close();
            string file = Path.GetTempFileName();
            try
            {
                Assert.True(MTrace.Init(file));
                using (LibraryClient client = LibraryClient.Create("id", "secret", EnvironmentId.DoNotSend, 1, 30))
                {
                    client.AddEvent("Event", new { Name = "n" });
                }
                MTrace.Close();

                string trace = File.ReadAllText(file);
                Assert.Contains("{ TelemetryClient.Create", trace);
                Assert.Contains("Telemetry_DotNet4_Manager.CreateClient", trace);
                // With DoNotSend the trace records SendEvents: False.
                Assert.Contains("SendEvents: False", trace);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void EntrypointRefusesTheDefaultDomain()
        {
            // Making the Entrypoint directly in the test's default domain is refused.
            Assert.Throws<InvalidOperationException>(() => new Telemetry_DotNet4());
        }
    }
}
