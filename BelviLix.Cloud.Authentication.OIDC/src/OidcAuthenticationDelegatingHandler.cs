/*
 * HTTP pipeline handler that attaches an access token to each outgoing request. With caching
 * enabled it reuses the fetcher's stored token. If the server then answers 403 Forbidden, it
 * fetches a fresh token and resends the same request once. With caching disabled, every request
 * fetches a new token and no retry happens.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace BelviLix.Cloud.Authentication.OIDC
{
    public class OidcAuthenticationDelegatingHandler : DelegatingHandler
    {
        private readonly bool _accessTokenCachingEnabled;
        private readonly IAccessTokenFetcher _accessTokenFetcher;
        private readonly string _scheme;

        public OidcAuthenticationDelegatingHandler(IAccessTokenFetcher accessTokenFetcher, string scheme, bool accessTokenCachingEnabled)
        {
            _accessTokenFetcher = accessTokenFetcher;
            _scheme = scheme;
            _accessTokenCachingEnabled = accessTokenCachingEnabled;
        }

        /// <summary>
        /// Builds its own AccessTokenFetcher. Caching is off by default, which means one token
        /// request per outgoing request.
        /// </summary>
        public OidcAuthenticationDelegatingHandler(string clientId, string sharedSecret, string scope,
            string baseAddress, string scheme, bool accessTokenCachingEnabled = false)
            : this(new AccessTokenFetcher(clientId, sharedSecret, scope, baseAddress), scheme,
                accessTokenCachingEnabled)
        {
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            string accessToken = await _accessTokenFetcher.FetchAccessToken(_accessTokenCachingEnabled);
            request.ApplyAuthorizationHeader(_scheme, accessToken);

            HttpResponseMessage response = await base.SendAsync(request, cancellationToken);

            // Only 403 triggers a retry; a 401 or any other status is returned unchanged.
            if (!_accessTokenCachingEnabled || response.StatusCode != HttpStatusCode.Forbidden) return response;

            // Invalidate cached token and retry authorization
            response.Dispose();
            // Passing false skips the cache, and the new token also replaces the stored one for
            // later requests.
            accessToken = await _accessTokenFetcher.FetchAccessToken(false);
            request.ApplyAuthorizationHeader(_scheme, accessToken);

            // The second response is returned whatever its status, so there is at most one retry.
            return await base.SendAsync(request, cancellationToken);
        }
    }
}
