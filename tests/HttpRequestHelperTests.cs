/*
 * Checks HttpRequestHelper against a Listener that answers 200 to everything. Each verb method
 * reaches the server with the helper's default headers. The methods given a value send it as UTF-8
 * JSON. Blank URIs and a zero timeout are refused.
 */
using System;
using System.Linq;
using BelviLix.Cloud.Authentication.HttpRequestHelper;
using System.Threading.Tasks;
using Xunit;

namespace BelviLix.Telemetry.Tests
{
    public class HttpRequestHelperTests
    {
        [Fact]
        public async Task EachMethodSendsJsonAndTheDefaultHeaders()
        {
            using var listener = new Listener(r => (200, ""));
            var helper = new HttpRequestHelper();
            helper.AddRequestHeader("X-Test", "first");
            // The same header is added twice, and every request carries only the second value.
            helper.AddRequestHeader("X-Test", "second");
            var value = new { Name = "n", Number = 1 };

            await helper.GetAsync(listener.Url + "/get");
            await helper.PostAsJsonAsync(listener.Url + "/post-json", value);
            await helper.PostAsync(listener.Url + "/post", value);
            await helper.PutAsJsonAsync(listener.Url + "/put", value);
            await helper.DeleteAsync(listener.Url + "/delete");
            // A null value is posted with no body and no content type, as the last two asserts
            // check.
            await helper.PostAsJsonAsync<object>(listener.Url + "/post-null", null);

            var requests = listener.Requests.ToArray();
            Assert.Equal(new[] { "GET", "POST", "POST", "PUT", "DELETE", "POST" }, requests.Select(r => r.Method));
            Assert.All(requests, r => Assert.Equal("second", r.Headers["X-Test"]));
            // Requests 1 to 3 are the JSON post, the plain post and the put, the three that were
            // given a value.
            foreach (var r in requests.Skip(1).Take(3))
            {
                Assert.Equal("application/json; charset=utf-8", r.ContentType);
                Assert.Equal("{\"Name\":\"n\",\"Number\":1}", r.Body);
            }
            Assert.Equal("", requests[5].Body);
            Assert.Null(requests[5].ContentType);
        }

        [Fact]
        public async Task BlankUrisAndZeroTimeoutAreRefused()
        {
            var helper = new HttpRequestHelper();
            // Whitespace-only, empty and null URIs all raise ArgumentNullException rather than a
            // plain ArgumentException.
            await Assert.ThrowsAsync<ArgumentNullException>(() => helper.GetAsync(" "));
            await Assert.ThrowsAsync<ArgumentNullException>(() => helper.PostAsJsonAsync("", 1));
            await Assert.ThrowsAsync<ArgumentNullException>(() => helper.PostAsync<object>(null, 1));
            await Assert.ThrowsAsync<ArgumentNullException>(() => helper.PutAsJsonAsync("\t", 1));
            await Assert.ThrowsAsync<ArgumentNullException>(() => helper.DeleteAsync(""));

            // A zero timeout is refused at construction, while -1 is accepted.
            Assert.Throws<ArgumentOutOfRangeException>(() => new HttpRequestHelper(null, 0));
            new HttpRequestHelper(null, -1);
        }
    }
}
