/*
 * Lets the delegating handler get tokens from any source that implements it.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace BelviLix.Cloud.Authentication.OIDC
{
    public interface IAccessTokenFetcher
    {
        Task<string> FetchAccessToken(bool useCachedValue);
    }
}
