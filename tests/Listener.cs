/*
 * Gives the tests a local HTTP server on a free loopback port. It records every request's method,
 * path, content type, body and headers in arrival order. It answers with the status and body that
 * the test's function returns. Backend adds the discovery and token endpoints that the telemetry
 * and OIDC code calls first, so tests only describe the other paths. Requests are served one at a
 * time on a background task until Dispose closes the listener.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace BelviLix.Telemetry.Tests
{
    /// <summary>
    /// A request as the listener got it.
    /// </summary>
    internal class Request
    {
        public string Method;
        public string Path;
        public string ContentType;
        public string Body;
        public WebHeaderCollection Headers = new WebHeaderCollection();
    }

    /// <summary>
    /// An HttpListener on 127.0.0.1 and a free port that answers as the test says and records what it got.
    /// </summary>
    internal sealed class Listener : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Func<Request, (int Status, string Body)> answer;

        public ConcurrentQueue<Request> Requests { get; } = new ConcurrentQueue<Request>();
        public string Url { get; }

        public Listener(Func<Request, (int Status, string Body)> answer)
        {
            this.answer = answer;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // A TcpListener on port 0 gets a free port from the OS, and it is stopped so that the
            // HttpListener can take that port.
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            // Serving runs in the background, so the constructor returns at once.
            Task.Run(Serve);
        }

        /// <summary>
        /// Answers discovery with this listener's /connect/token, issues token-1, token-2, ... there and
        /// passes every other request to the test's answer.
        /// </summary>
        public static Listener Backend(Func<Request, (int Status, string Body)> other = null)
        {
            // backend is declared before it is assigned so the answer lambda can read its Url when
            // requests arrive after construction.
            Listener backend = null;
            // The pre-increment in the lambda makes the first token token-1, the next token-2, and
            // so on.
            int tokens = 0;
            backend = new Listener(r =>
                r.Path == "/.well-known/openid-configuration" ? (200, "{\"token_endpoint\":\"" + backend.Url + "/connect/token\"}")
                : r.Path == "/connect/token" ? (200, "{\"access_token\":\"token-" + ++tokens + "\",\"expires_in\":3600}")
                : other?.Invoke(r) ?? (200, ""));
            return backend;
        }

        public Request[] To(string path) => Requests.Where(r => r.Path == path).ToArray();

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContextAsync throws once Dispose closes the listener, and that ends the
                    // loop.
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                var request = new Request
                {
                    Method = context.Request.HttpMethod,
                    Path = context.Request.Url.AbsolutePath,
                    ContentType = context.Request.ContentType,
                    Body = new StreamReader(context.Request.InputStream).ReadToEnd()
                };
                request.Headers.Add(context.Request.Headers);
                // The request is queued before it is answered, so it is already in Requests when
                // the client's awaited call returns.
                Requests.Enqueue(request);

                var (status, body) = answer(request);
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                // Every response is labelled JSON, whatever the answer's body.
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
