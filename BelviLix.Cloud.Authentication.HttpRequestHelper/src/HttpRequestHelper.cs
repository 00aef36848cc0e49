/*
 * Sends GET, POST, PUT and DELETE requests through one HttpClient that the constructor builds,
 * turning any non-null request body into UTF-8 JSON with Newtonsoft.Json through the nested
 * JsonContent type. The constructor fixes the handler chain and the timeout once. Each request
 * method then rejects a null, empty or whitespace URI before handing off to that shared client,
 * and headers set through AddRequestHeader go with every later request.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace BelviLix.Cloud.Authentication.HttpRequestHelper
{
    public class HttpRequestHelper : IHttpRequestHelper
    {
        private readonly HttpClient _client;

        public HttpRequestHelper() : this(null)
        {
        }

        /// <summary>
        /// The timeout is in milliseconds, so the default of 100000 gives 100 seconds; -1 becomes a
        /// TimeSpan of -1 ms, which HttpClient treats as no timeout.
        /// </summary>
        public HttpRequestHelper(DelegatingHandler delegatingHandler, int timeout = 100000)
        {
            // Zero and every negative value except -1 are rejected, so both 0 and -5 throw here.
            if (timeout <= 0 && timeout != -1)
            {
                throw new ArgumentOutOfRangeException("timeout");
            }

            if (delegatingHandler == null)
            {
                _client = new HttpClient();
            }
            else
            {
                // A DelegatingHandler needs an inner handler before it can send anything, so the
                // caller's handler object is given a new HttpClientHandler to end the chain.
                if (delegatingHandler.InnerHandler == null)
                {
                    delegatingHandler.InnerHandler = new HttpClientHandler();
                }
                _client = new HttpClient(delegatingHandler);
            }

            _client.Timeout = TimeSpan.FromMilliseconds(timeout);
        }

        public async Task<HttpResponseMessage> GetAsync(string requestUri)
        {
            if (string.IsNullOrWhiteSpace(requestUri))
            {
                throw new ArgumentNullException("requestUri");
            }
            return await _client.GetAsync(requestUri);
        }

        public async Task<HttpResponseMessage> PostAsJsonAsync<T>(string requestUri, T value)
        {
            if (string.IsNullOrWhiteSpace(requestUri))
            {
                throw new ArgumentNullException("requestUri");
            }
            // A null value sends the request with no body at all, rather than the JSON text null.
            JsonContent content = value != null ? new JsonContent(value) : null;
            return await _client.PostAsync(requestUri, content);
        }

        /// <summary>
        /// Does exactly the same as PostAsJsonAsync.
        /// </summary>
        public async Task<HttpResponseMessage> PostAsync<T>(string requestUri, T value)
        {
            if (string.IsNullOrWhiteSpace(requestUri))
            {
                throw new ArgumentNullException("requestUri");
            }
            JsonContent content = value != null ? new JsonContent(value) : null;
            return await _client.PostAsync(requestUri, content);
        }

        public async Task<HttpResponseMessage> DeleteAsync(string requestUri)
        {
            if (string.IsNullOrWhiteSpace(requestUri))
            {
                throw new ArgumentNullException("requestUri");
            }
            return await _client.DeleteAsync(requestUri);
        }
        public async Task<HttpResponseMessage> PutAsJsonAsync<T>(string requestUri, T value)
        {
            if (string.IsNullOrWhiteSpace(requestUri))
            {
                throw new ArgumentNullException("requestUri");
            }
            JsonContent content = value != null ? new JsonContent(value) : null;
            return await _client.PutAsync(requestUri, content);
        }

        public void AddRequestHeader(string name, string value)
        {
            // name is the name of the header, e.g. "Accept"
            // value is the value of the header, e.g. "application/json" in this example.
            // if there is already a header with the given name, it is replaced by the new value.
            _client.DefaultRequestHeaders.Remove(name);
            // Set on the shared client's defaults, so the header goes with every later request
            // from this instance.
            _client.DefaultRequestHeaders.Add(name, value);
        }

        /// <summary>
        /// The base StringContent sets Content-Type to application/json with a utf-8 charset.
        /// </summary>
        private class JsonContent : StringContent
        {
            /// <summary>
            /// Creates a content instance using the given object and default headers used by a JSON HTTP 
            /// request message.
            /// </summary>
            /// <param name="obj">The object to serialize into this content instance.</param>
            public JsonContent(object obj) : base(JsonConvert.SerializeObject(obj), Encoding.UTF8, "application/json")
            {

            }
        }
    }
}
