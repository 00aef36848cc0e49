/*
 * Sets a request's Authorization header to the scheme and token, replacing any value already
 * there.
 */
using System.Net.Http;
using System.Net.Http.Headers;

namespace BelviLix.Cloud.Authentication.OIDC
{
    public static class HttpRequestMessageExtensions
    {
        public static void ApplyAuthorizationHeader(this HttpRequestMessage request, string scheme, string accessToken)
        {
            // Removing the header first lets the same request be authorized again, as the
            // delegating handler's retry does.
            request.Headers.Remove("Authorization");
            request.Headers.Add("Authorization", scheme + " " + accessToken);
        }
    }
}
