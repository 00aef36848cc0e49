/*
 * Tests the OIDC pieces against Listeners. AccessTokenFetcher finds the token endpoint by
 * discovery under its base address. It posts client credentials with the id and secret URL-escaped
 * in a Basic header, and caches the token. Its failures surface as OidcException.
 * OidcAuthenticationDelegatingHandler sends each request with the token under the given scheme,
 * and with caching on it retries once with a new token after a 403.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using BelviLix.Cloud.Authentication.HttpRequestHelper;
using BelviLix.Cloud.Authentication.OIDC;
using BelviLix.Cloud.Authentication.OIDC.Exceptions;
using System.Threading.Tasks;
using Xunit;

namespace BelviLix.Telemetry.Tests
{
    public class OidcTests
    {
        /// <summary>
        /// Discovery under /base names a token endpoint at /issued/here, which shows the fetcher
        /// uses the discovered path. Every other request gets a new numbered token with expiresIn
        /// appended inside the JSON.
        /// </summary>
        private static Listener TokenServer(string expiresIn)
        {
            Listener server = null;
            int tokens = 0;
            server = new Listener(r => r.Path == "/base/.well-known/openid-configuration"
                ? (200, "{\"token_endpoint\":\"" + server.Url + "/issued/here\"}")
                : (200, "{\"access_token\":\"token-" + ++tokens + "\"" + expiresIn + "}"));
            return server;
        }

        /// <summary>
        /// With 3600 seconds left the first token serves the second call. With 10 seconds, or no
        /// expires_in, each call fetches a new one. Passing false gets a new token in every case.
        /// </summary>
        [Theory]
        [InlineData(",\"expires_in\":3600", true)]
        [InlineData(",\"expires_in\":10", false)]
        [InlineData("", false)]
        public async Task FetcherPostsClientCredentialsAndReusesTheTokenWhileMoreThanTenSecondsRemain(string expiresIn, bool reused)
        {
            using var server = TokenServer(expiresIn);
            var fetcher = new AccessTokenFetcher("my client", "s&cret/+", "the.scope", server.Url + "/base");

            Assert.Equal("token-1", await fetcher.FetchAccessToken(true));
            Assert.Equal(reused ? "token-1" : "token-2", await fetcher.FetchAccessToken(true));
            Assert.Equal(reused ? "token-2" : "token-3", await fetcher.FetchAccessToken(false));

            // Discovery is fetched once and kept across all three calls.
            Assert.Single(server.To("/base/.well-known/openid-configuration"));
            var token = server.To("/issued/here").First();
            Assert.Equal("POST", token.Method);
            // The space becomes %20, & becomes %26, / becomes %2F and + becomes %2B before the id
            // and secret are joined with a colon and Base64-encoded.
            Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("my%20client:s%26cret%2F%2B")), token.Headers["Authorization"]);
            Assert.Equal("scope=the.scope&grant_type=client_credentials", token.Body);
        }

        [Theory]
        [InlineData("/base/.well-known/openid-configuration", 404, "no discovery")]
        [InlineData("/token", 401, "bad client")]
        [InlineData("/token", 200, "{\"access_token\":\"\",\"expires_in\":3600}")]
        public async Task FetcherFailuresGiveOidcException(string failingPath, int status, string body)
        {
            Listener server = null;
            // server is declared before it is assigned so the lambda can name its Url in the
            // discovery answer.
            server = new Listener(r => r.Path == failingPath ? (status, body)
                : (200, "{\"token_endpoint\":\"" + server.Url + "/token\"}"));
            using (server)
            {
                var fetcher = new AccessTokenFetcher("id", "secret", "scope", server.Url + "/base");
                var ex = await Assert.ThrowsAsync<OidcException>(() => fetcher.FetchAccessToken(true));
                Assert.Contains(status == 200 ? "Invalid token response" : body, ex.Message);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task HandlerSendsTheTokenAndRetriesOnceAfter403OnlyWithCaching(bool caching)
        {
            // Backend answers discovery and tokens, and the 403 function refuses every other path,
            // so /api always fails.
            using var server = Listener.Backend(r => (403, ""));
            var helper = new HttpRequestHelper(new OidcAuthenticationDelegatingHandler("id", "secret", "scope", server.Url, "Scheme", caching));

            var response = await helper.GetAsync(server.Url + "/api");

            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
            var calls = server.To("/api").Select(r => r.Headers["Authorization"]);
            // With caching, the 403 makes the handler fetch token-2 and retry once; without
            // caching there is no retry. Either way the 403 reaches the caller.
            Assert.Equal(caching ? new[] { "Scheme token-1", "Scheme token-2" } : new[] { "Scheme token-1" }, calls);
        }
    }
}
