/*
 * Tests the BelviLix extension layer in three ways. A per-user registry value switches sending off
 * for clients made after it is set. TelemetryEventFactory builds events with a hashed user id, the
 * caller's data and OS keys. SystemVersionWMI parses a version string part by part. The opt-out
 * test writes under the current user's key and puts back the earlier value and its kind
 * afterwards. The class is in the "Shared state" collection with LibraryTests and TracingTests, so
 * xUnit does not run them side by side.
 */
#pragma warning disable CS0618
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BelviLix.Telemetry.Client;
using BelviLix.Telemetry.Client.Extensions.BelviLix;
using Microsoft.Win32;
using System.Threading.Tasks;
using Xunit;

namespace BelviLix.Telemetry.Tests
{
    [Collection("Shared state")]
    public class ExtensionsTests
    {
        private const string Key = @"Software\Welvidor Oy";

        /// <summary>
        /// A missing value or the DWORD 1 leaves sending on, while 0, a one-byte zero binary and an
        /// empty binary switch it off.
        /// </summary>
        public static IEnumerable<object[]> OptOutCases => new[]
        {
            new object[] { null, true },
            new object[] { 1, true },
            new object[] { 0, false },
            new object[] { new byte[] { 0 }, false },
            new object[] { new byte[0], false },
        };

        [Theory]
        [MemberData(nameof(OptOutCases))]
        public async Task RegistryOptOutDisablesClientsMadeAfterIt(object telemetryEnabled, bool sends)
        {
            using var key = Registry.CurrentUser.CreateSubKey(Key);
            object before = key.GetValue("TelemetryEnabled");
            // The kind is read only when a value existed, so the finally block can restore a
            // binary value as binary.
            RegistryValueKind kind = before == null ? RegistryValueKind.Unknown : key.GetValueKind("TelemetryEnabled");
            try
            {
                if (telemetryEnabled == null)
                    key.DeleteValue("TelemetryEnabled", false);
                else
                    key.SetValue("TelemetryEnabled", telemetryEnabled);

                using var backend = Listener.Backend();
                var settings = new TelemetrySettings { TelemetryApiEventsUrl = backend.Url + "/api/Events", AuthScope = "scope", AuthBaseAddress = backend.Url, AuthAllowedSchemes = "Bearer" };
                // The client is made after the value is set, and SendEvents posts at once, so
                // exactly one request reaches /api/Events unless the setting disabled the client.
                var client = TelemetryClientFactory.Create("id", "secret", settings, 10, 3600);
                await client.SendEvents(new[] { new TelemetryEvent { Id = "a" } });

                Assert.Equal(sends ? 1 : 0, backend.To("/api/Events").Length);
            }
            finally
            {
                // With no earlier value the test's value is removed; otherwise the earlier value
                // goes back with its earlier kind.
                if (before == null)
                    key.DeleteValue("TelemetryEnabled", false);
                else
                    key.SetValue("TelemetryEnabled", before, kind);
            }
        }

        [Fact]
        public void EventsCarryTheHashedUserIdTheCallersDataAndTheOsKeys()
        {
            var data = new Dictionary<string, string> { { "Name", "n" } };

            TelemetryEvent fromDictionary = TelemetryEventFactory.Create("dict", data);
            TelemetryEvent fromObject = TelemetryEventFactory.Create("obj", new { Number = 2 });

            string id = (string)Registry.GetValue(@"HKEY_CURRENT_USER\" + Key, "Id", null);
            // The expected UserId is the lowercase hex SHA-256 of the UTF-8 bytes of the Id value
            // under the same key.
            string hash = string.Concat(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(id)).Select(b => b.ToString("x2")));
            Assert.Matches("^[0-9a-f]{64}$", fromDictionary.UserId);
            Assert.Equal(hash, fromDictionary.UserId);
            Assert.Equal(hash, fromObject.UserId);

            Assert.Equal("dict", fromDictionary.Id);
            Assert.Equal("n", fromDictionary.Data["Name"]);
            Assert.Equal(2, fromObject.Data["Number"]);
            // Both events carry exactly the two OS keys with this prefix, whether the data came
            // from a dictionary or from an anonymous object.
            Assert.All(new[] { fromDictionary, fromObject }, e => Assert.Equal(
                new[] { "MagiTelemetryClientInternal_OSName", "MagiTelemetryClientInternal_OSVersion" },
                e.Data.Keys.Where(k => k.StartsWith("MagiTelemetryClientInternal_")).OrderBy(k => k)));
            // The caller's dictionary still holds only its own key, so the factory does not write
            // the OS keys into it.
            Assert.Equal(new[] { "Name" }, data.Keys);
        }

        /// <summary>
        /// A part that is not a number counts as 0 and later parts keep their places, so "6.x.1"
        /// gives 6, 0, 1; missing parts and an empty string give 0.
        /// </summary>
        [Theory]
        [InlineData("10.0.19045", 10, 0, 19045)]
        [InlineData("7", 7, 0, 0)]
        [InlineData("6.x.1", 6, 0, 1)]
        [InlineData("", 0, 0, 0)]
        public void SystemVersionIsParsedPartByPart(string version, int major, int minor, int build)
        {
            var parsed = new SystemVersionWMI(version);
            Assert.Equal((major, minor, build), (parsed.Major, parsed.Minor, parsed.Build));
        }
    }
}
