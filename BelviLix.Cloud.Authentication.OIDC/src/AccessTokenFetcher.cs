/*
 * Gets OAuth client-credentials access tokens from an OpenID Connect provider. The first fetch
 * reads the token endpoint from the provider's discovery document and keeps it for the life of the
 * instance. Each fetch posts the scope with HTTP Basic client credentials, then stores the
 * returned token and its expiry time. A stored token is handed back only when the caller asks for
 * it and more than ten seconds of its lifetime remain.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using BelviLix.Cloud.Authentication.OIDC.Exceptions;
using Newtonsoft.Json;

namespace BelviLix.Cloud.Authentication.OIDC
{
    public class AccessTokenFetcher : IAccessTokenFetcher
    {
        private readonly string _clientId;
        private readonly string _scope;
        private readonly string _sharedSecret;
        private readonly string _baseAddress;
        /// <summary>
        /// Set at construction so that no token counts as valid before the first fetch. It is
        /// compared against the local clock.
        /// </summary>
        private DateTime _accessTokenResponseExpiryTime = DateTime.Now;
        private string _accessToken;
        /// <summary>
        /// Stays null until a discovery lookup succeeds. A failed lookup throws, so the next call
        /// tries the lookup again. Once set, the endpoint is never refreshed.
        /// </summary>
        private string _cachedTokenEndpoint;


        public AccessTokenFetcher(string clientId, string sharedSecret, string scope, string baseAddress)
        {
            _clientId = clientId;
            _sharedSecret = sharedSecret;
            _scope = scope;
            _baseAddress = baseAddress;
        }

        /// <summary>
        /// Passing false always requests a new token. Any token fetched, on either path, replaces
        /// the stored one.
        /// </summary>
        public async Task<string> FetchAccessToken(bool useCachedValue)
        {
            if (useCachedValue && _accessToken != null)
            {
                // With 15 seconds of lifetime left the stored token is reused. With 10 or fewer a
                // new token is requested, so a token does not expire while its request is still in
                // flight.
                if (DateTime.Now.AddSeconds(10) < _accessTokenResponseExpiryTime) return _accessToken;
            }

            if (_cachedTokenEndpoint == null) _cachedTokenEndpoint = await FetchTokenEndpoint();

            using (var client = new HttpClient())
            {
                // The client id and secret are each URL-escaped before being joined with a colon
                // and Base64-encoded, so a colon inside either value cannot shift where the split
                // falls.
                var request = new HttpRequestMessage(HttpMethod.Post, _cachedTokenEndpoint)
                {
                    Content = new FormUrlEncodedContent(
                        new[] { new KeyValuePair<string, string>("scope", _scope), new KeyValuePair<string, string>("grant_type", "client_credentials") }),
                    Headers =
                {
                    Authorization = new AuthenticationHeaderValue("Basic",
                        Convert.ToBase64String(
                            System.Text.Encoding.UTF8.GetBytes(Uri.EscapeDataString(_clientId) + ":" +
                                                               Uri.EscapeDataString(_sharedSecret))))
                }
                };

                HttpResponseMessage response = await client.SendAsync(request);

                if (!response.IsSuccessStatusCode)
                {
                    string contentString = await response.Content.ReadAsStringAsync();
                    throw new OidcException("Error while authenticating using OIDC: " + contentString);
                }

                TokenResponse tokenResponse =
                    JsonConvert.DeserializeObject<TokenResponse>(await response.Content.ReadAsStringAsync());

                if (tokenResponse == null || string.IsNullOrEmpty(tokenResponse.AccessToken))
                    throw new OidcException("Error while authenticating using OIDC: Invalid token response");

                _accessToken = tokenResponse.AccessToken;

                // If expires_in is missing from the JSON it deserializes to 0. The expiry then
                // equals the current time, so that token is never reused from the cache.
                _accessTokenResponseExpiryTime = DateTime.Now.AddSeconds(tokenResponse.ExpiresIn);
            }

            return _accessToken;
        }

        private async Task<string> FetchTokenEndpoint()
        {
            using (var client = new HttpClient())
            {
                // Appends the well-known path directly to the issuer base address.
                string wellKnown = _baseAddress + "/.well-known/openid-configuration";
                HttpResponseMessage response = await client.GetAsync(wellKnown);

                if (!response.IsSuccessStatusCode)
                {
                    string contentString = await response.Content.ReadAsStringAsync();
                    throw new OidcException("Error fetching openid configuration: " + contentString);
                }

                DiscoveryDocument discoveryDocument =
                    JsonConvert.DeserializeObject<DiscoveryDocument>(await response.Content.ReadAsStringAsync());

                // This throws a plain Exception rather than OidcException, so callers that catch
                // only OidcException will not catch it.
                if (discoveryDocument == null || string.IsNullOrEmpty(discoveryDocument.TokenEndpoint))
                    throw new Exception("Error fetching discovery document: Invalid response");

                return discoveryDocument.TokenEndpoint;
            }
        }

        /// <summary>
        /// Maps only the snake_case JSON fields listed here; any other fields in the response are
        /// ignored.
        /// </summary>
        private class TokenResponse
        {
            [JsonProperty(PropertyName = "access_token")]
            public string AccessToken { get; set; }

            [JsonProperty(PropertyName = "expires_in")]
            public int ExpiresIn { get; set; }
        }

        private class DiscoveryDocument
        {
            [JsonProperty(PropertyName = "token_endpoint")]
            public string TokenEndpoint { get; set; }
        }
    }
}
