/*
 * Declares the request and header operations that HttpRequestHelper implements, so callers can
 * depend on this contract and not on the concrete class.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace BelviLix.Cloud.Authentication.HttpRequestHelper
{
    public interface IHttpRequestHelper
    {
        Task<HttpResponseMessage> GetAsync(string requestUri);
        Task<HttpResponseMessage> PostAsJsonAsync<T>(string requestUri, T value);
        Task<HttpResponseMessage> PostAsync<T>(string requestUri, T value);
        Task<HttpResponseMessage> DeleteAsync(string requestUri);
        Task<HttpResponseMessage> PutAsJsonAsync<T>(string requestUri, T value);
        void AddRequestHeader(string name, string value);
    }
}
