/*
 * Buffers telemetry events in memory and posts them as JSON through an authenticated HTTP helper.
 * AddEvent appends to a concurrent bag and flushes once the bag reaches the size limit or the
 * timeout since the last delivery has passed; SendEvents() drains the bag and posts it, and
 * Dispose flushes what remains. The helper is either supplied, built by a public constructor, or,
 * for instances made by Create, built on first send from configuration fetched for the
 * environment, with built-in defaults if that fetch fails.
 */
using BelviLix.Cloud.Authentication.HttpRequestHelper;
using BelviLix.Cloud.Authentication.OIDC;
using BelviLix.Telemetry.Client;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace BelviLix.Telemetry.Client
{
  public class TelemetryClient : ITelemetryClient
  {
    private readonly string _clientId;
    private readonly string _clientSecret;
    private readonly TelemetryEnvironment _environment;

    private const int DefaultEventBufferSize = 10;
    /// <summary>
    /// Seconds, counted from the last delivery attempt, not from the first buffered event.
    /// </summary>
    private const int DefaultEventBufferTimeOut = 30;
    /// <summary>
    /// Also the default posting URL for the constructors that take one.
    /// </summary>
    private const string DefaultTelemetryApiEventsUrl = "https://telemetry.vendor.example/api/Events";
    private const string DefaultAuthorityUrl = "https://auth.vendor.example/authserver";
    private const string DefaultAuthScope = "belvilix.telemetry.api";
    private const string DefaultAllowedSchemes = "Bearer";

    private readonly int _eventBufferSize;
    private readonly int _eventBufferTimeout;
    private readonly string _telemetryApiEventsUrl;
    /// <summary>
    /// A bag is unordered, so a posted batch need not keep the order in which events were added.
    /// </summary>
    private readonly ConcurrentBag<TelemetryEvent> _eventBuffer = new ConcurrentBag<TelemetryEvent>();
    /// <summary>
    /// Starts at construction, so the first timeout counts from then; every SendEvents() call
    /// resets it.
    /// </summary>
    private DateTime _previousEventDeliveryDateTime = DateTime.Now;
    /// <summary>
    /// Gates AddEvent and SendEvents(events); SendEvents() skips the check, but the bag stays empty
    /// while disabled, so it posts nothing.
    /// </summary>
    private readonly bool _enabled;

    /// <summary>
    /// Null until the first send for Create instances; the public constructors set it at once.
    /// </summary>
    private IHttpRequestHelper _httpRequestHelper;

    /// <summary>
    /// Posts to the environment's events URL, but the auth settings come from GetConfiguration on
    /// first send, not from the environment's own properties; the enabled argument, not
    /// environment.Enabled, is used.
    /// </summary>
    public static TelemetryClient Create(string clientId, string clientSecret, TelemetryEnvironment environment, int eventBufferSize = DefaultEventBufferSize, int eventBufferTimeoutInSeconds = DefaultEventBufferTimeOut, bool enabled = true)
    {
      return new TelemetryClient(clientId, clientSecret, environment, eventBufferSize, eventBufferTimeoutInSeconds, enabled, environment.TelemetryApiEventsUrl);
    }

    private TelemetryClient(string clientId, string clientSecret, TelemetryEnvironment environment, int eventBufferSize = DefaultEventBufferSize, int eventBufferTimeoutInSeconds = DefaultEventBufferTimeOut, bool enabled = true, string telemetryApiEventsUrl = DefaultTelemetryApiEventsUrl)
    {
      _clientId = clientId;
      _clientSecret = clientSecret;
      _environment = environment;
      _eventBufferSize = eventBufferSize;
      _eventBufferTimeout = eventBufferTimeoutInSeconds;
      _enabled = enabled;
      _telemetryApiEventsUrl = telemetryApiEventsUrl;
    }

    /// <summary>
    /// Builds the helper once and caches it; later calls return the cached one without fetching
    /// configuration again.
    /// </summary>
    private async Task<IHttpRequestHelper> GetHttpRequestHelper()
    {
      if (_httpRequestHelper != null)
      {
        return _httpRequestHelper;
      }

      // GetConfiguration catches its own failures, so a configuration always comes back, falling
      // back to defaults.
      var configuration = await GetConfiguration(_environment);
      _httpRequestHelper = new HttpRequestHelper(new OidcAuthenticationDelegatingHandler(_clientId, _clientSecret, configuration.AuthScope, configuration.AuthorityUrl, configuration.AllowedSchemes, true), 100000);

      _httpRequestHelper.AddRequestHeader("X-Api-Version", "2.0");
      return _httpRequestHelper;
    }

    [Obsolete("This method uses hard-coded API endpoint values. Please use the static Create method instead.")]
    public TelemetryClient(string clientId,
      string clientSecret,
      TelemetrySettings telemetrySettings,
      int eventBufferSize = DefaultEventBufferSize,
      int eventBufferTimeoutInSeconds = DefaultEventBufferTimeOut)
      : this(clientId,
        clientSecret,
        telemetrySettings.AuthScope,
        telemetrySettings.AuthBaseAddress,
        telemetrySettings.AuthAllowedSchemes,
        eventBufferSize,
        eventBufferTimeoutInSeconds,
        telemetrySettings.TelemetryApiEventsUrl)
    {
      // Replaces the default true passed through the chained constructor with the settings' flag.
      _enabled = telemetrySettings.Enabled;
    }

    public TelemetryClient(IHttpRequestHelper httpRequestHelper, 
      int eventBufferSize = DefaultEventBufferSize, 
      int eventBufferTimeoutInSeconds = DefaultEventBufferTimeOut,
      string telemetryApiEventsUrl = DefaultTelemetryApiEventsUrl,
      bool enabled = true)
    {
      _enabled = enabled;
      _httpRequestHelper = httpRequestHelper;
      // The passed helper is modified in place by this header.
      _httpRequestHelper.AddRequestHeader("X-Api-Version", "2.0");

      _eventBufferSize = eventBufferSize;
      _eventBufferTimeout = eventBufferTimeoutInSeconds;
      _telemetryApiEventsUrl = telemetryApiEventsUrl;
    }

    /// <summary>
    /// Builds the authenticated helper immediately from explicit settings, so no configuration
    /// fetch happens later.
    /// </summary>
    public TelemetryClient(string clientId, string clientSecret,
      string authScope, string authBaseAddress, string authAllowedSchemes,
      int eventBufferSize = DefaultEventBufferSize, int eventBufferTimeoutInSeconds = DefaultEventBufferTimeOut,
      string telemetryApiEventsUrl = DefaultTelemetryApiEventsUrl)
      : this(new HttpRequestHelper(new OidcAuthenticationDelegatingHandler(clientId, clientSecret, authScope, authBaseAddress, authAllowedSchemes, true), 100000),
        eventBufferSize, eventBufferTimeoutInSeconds, telemetryApiEventsUrl)
    {
    }

    public async Task<HttpStatusCode> SendEvents()
    {
      var events = new List<TelemetryEvent>();

      while (_eventBuffer.TryTake(out TelemetryEvent currentEvent))
      {
        events.Add(currentEvent);
      }

      // Reset before the empty check, so even a flush with nothing to send restarts the timeout.
      _previousEventDeliveryDateTime = DateTime.Now;

      // Returning here avoids building the helper, so disposing an unused Create instance triggers
      // no configuration fetch or request.
      if (!events.Any())
      {
        return HttpStatusCode.OK;
      }

      // The status code is returned as is; a non-success status is not turned into an exception
      // here.
      return (await (await GetHttpRequestHelper()).PostAsJsonAsync(_telemetryApiEventsUrl, events)).StatusCode;
    }

    public void Dispose()
    {
      // Blocks until the final flush finishes; a failure in that send surfaces from Wait wrapped
      // in an AggregateException.
      SendEvents().Wait();
    }

    public async Task AddEvent(TelemetryEvent telemetryEvent)
    {
      if (!_enabled)
      {
        return;
      }

      _eventBuffer.Add(telemetryEvent);

      // The limits are checked only when an event is added; there is no timer. With size 10 and 9
      // buffered, the tenth event makes the count 10 and flushes; with timeout 30 and the last
      // delivery 31 seconds ago, even a single event flushes.
      if (_eventBuffer.Count >= _eventBufferSize
          || DateTime.Now.Subtract(_previousEventDeliveryDateTime).TotalSeconds >= _eventBufferTimeout)
      {
        // The status of this flush is not passed back to the caller.
        await SendEvents();
      }
    }

    /// <summary>
    /// Bypasses the buffer and leaves the delivery timestamp untouched; an empty collection is
    /// still posted.
    /// </summary>
    public async Task<HttpStatusCode> SendEvents(IEnumerable<TelemetryEvent> events)
    {
      if (!_enabled)
      {
        return HttpStatusCode.OK;
      }

      return (await (await GetHttpRequestHelper())
        .PostAsJsonAsync(_telemetryApiEventsUrl, events)).StatusCode;
    }

    #region methods for retrieving configuration from config api
    /// <summary>
    /// A new instance on every read, so a caller changing the result cannot alter the defaults.
    /// </summary>
    private static TelemetryConfigurationApiModel DefaultConfiguration
    {
      get
      {
        return new TelemetryConfigurationApiModel
        {
          TelemetryApiUrl = DefaultTelemetryApiEventsUrl,
          AuthorityUrl = DefaultAuthorityUrl,
          AllowedSchemes = DefaultAllowedSchemes,
          AuthScope = DefaultAuthScope
        };
      }
    }

    /// <summary>
    /// Any failure falls back to DefaultConfiguration rather than throwing. This covers an
    /// unrecognised environment type (response stays null), an error status, any exception,
    /// and a body that deserializes to null.
    /// </summary>
    private static async Task<TelemetryConfigurationApiModel> GetConfiguration(TelemetryEnvironment environment)
    {
      HttpResponseMessage response = null;

      try
      {
        using (var httpClient = new HttpClient())
        {
          if (environment is TelemetryProduction)
          {
            response = await httpClient.GetAsync("https://config.vendorcloud.example/api/telemetry/configuration");
          }
          else if (environment is TelemetryDevelopment)
          {
            response = await httpClient.GetAsync("https://devconfig.vendorcloud.example/api/telemetry/configuration");
          }
          else if (environment is TelemetryQA)
          {
            response = await httpClient.GetAsync("https://qaconfig.vendorcloud.example/api/telemetry/configuration");
          }
        }

        // A null response here means the environment matched none of the known types.
        var content = response?.Content;

        if (content == null || !response.IsSuccessStatusCode)
        {
          return DefaultConfiguration;
        }

        // Fields missing from the JSON stay null on the result; they are not filled from the
        // defaults.
        return JsonConvert.DeserializeObject<TelemetryConfigurationApiModel>(await content.ReadAsStringAsync()) ?? DefaultConfiguration;
      }
      catch (Exception)
      {
        return DefaultConfiguration;
      }
    }
    #endregion methods for retrieving configuration from config api
  }

  /// <summary>
  /// Filled from the configuration response by property name; Newtonsoft matches those names
  /// case-insensitively.
  /// </summary>
  internal class TelemetryConfigurationApiModel
  {
    public string AuthorityUrl { get; set; }
    public string TelemetryApiUrl { get; set; }
    public string AllowedSchemes { get; set; }
    public string AuthScope { get; set; }
  }
}
