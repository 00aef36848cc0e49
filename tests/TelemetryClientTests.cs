/*
 * Tests TelemetryClient's buffering against a Backend Listener. Added events are held until the
 * buffer reaches the constructor's size. They are then posted together as a JSON array with a
 * bearer token and an API version header. Dispose posts what is left, and SendEvents posts its own
 * events at once without touching the buffer. A disabled client makes no request at all, and a
 * zero timeout posts the first event without waiting.
 */
#pragma warning disable CS0618
using System.Linq;
using BelviLix.Telemetry.Client;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using Xunit;

namespace BelviLix.Telemetry.Tests
{
    public class TelemetryClientTests
    {
        private static TelemetrySettings Settings(Listener backend, bool enabled = true) => new TelemetrySettings
        {
            TelemetryApiEventsUrl = backend.Url + "/api/Events",
            AuthScope = "belvilix.telemetry.api",
            AuthBaseAddress = backend.Url,
            AuthAllowedSchemes = "Bearer",
            Enabled = enabled
        };

        /// <summary>
        /// Ids are sorted before they are compared, so the tests do not depend on the order inside
        /// a posted batch.
        /// </summary>
        private static string[] Posted(Request request) => JArray.Parse(request.Body).Select(e => (string)e["Id"]).OrderBy(id => id).ToArray();

        [Fact]
        public async Task BufferIsPostedWhenFullAndOnDispose()
        {
            using var backend = Listener.Backend();
            var client = new TelemetryClient("id", "secret", Settings(backend), 3, 3600);

            await client.AddEvent(new TelemetryEvent { Id = "a" });
            await client.AddEvent(new TelemetryEvent { Id = "b" });
            // Two events in a buffer of 3 cause no post.
            Assert.Empty(backend.To("/api/Events"));

            await client.AddEvent(new TelemetryEvent { Id = "c" });
            var batch = Assert.Single(backend.To("/api/Events"));
            Assert.Equal(new[] { "a", "b", "c" }, Posted(batch));
            // token-1 shows that the first token Backend issued is used under the Bearer scheme.
            Assert.Equal("Bearer token-1", batch.Headers["Authorization"]);
            Assert.Equal("2.0", batch.Headers["X-Api-Version"]);

            await client.AddEvent(new TelemetryEvent { Id = "d" });
            client.Dispose();
            // The second post holds only d, so the buffer was emptied after the first batch.
            Assert.Equal(new[] { "d" }, Posted(backend.To("/api/Events")[1]));
        }

        [Fact]
        public async Task SendEventsPostsAtOnceAndLeavesTheBuffer()
        {
            using var backend = Listener.Backend();
            var client = new TelemetryClient("id", "secret", Settings(backend), 3, 3600);
            await client.AddEvent(new TelemetryEvent { Id = "buffered" });

            await client.SendEvents(new[] { new TelemetryEvent { Id = "x" }, new TelemetryEvent { Id = "y" } });
            Assert.Equal(new[] { "x", "y" }, Posted(Assert.Single(backend.To("/api/Events"))));

            client.Dispose();
            // The buffered event is still held after SendEvents and goes out only on Dispose.
            Assert.Equal(new[] { "buffered" }, Posted(backend.To("/api/Events")[1]));
        }

        [Fact]
        public async Task DisabledClientPostsNothing()
        {
            using var backend = Listener.Backend();
            var client = new TelemetryClient("id", "secret", Settings(backend, enabled: false), 1, 3600);

            await client.AddEvent(new TelemetryEvent { Id = "a" });
            await client.SendEvents(new[] { new TelemetryEvent { Id = "b" } });
            client.Dispose();

            // Requests is empty, so not even discovery or token requests were made.
            Assert.Empty(backend.Requests);
        }

        [Fact]
        public async Task ZeroTimeoutPostsTheFirstEventAtOnce()
        {
            using var backend = Listener.Backend();
            // The buffer holds 10, but with a timeout of 0 the first event is posted at once.
            var client = new TelemetryClient("id", "secret", Settings(backend), 10, 0);

            await client.AddEvent(new TelemetryEvent { Id = "a" });

            Assert.Equal(new[] { "a" }, Posted(Assert.Single(backend.To("/api/Events"))));
        }
    }
}
