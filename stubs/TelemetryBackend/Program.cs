// A stand-in for the vendor's telemetry back end, which can't be had on this machine: the configuration
// service, the sign-in provider (OIDC discovery and client-credentials tokens) and the events API, as the
// telemetry client and AccessTokenFetcher call them. One registered client, given at start:
//   dotnet TelemetryBackend.dll --ClientId <id> --ClientSecret <secret> --urls ... (stubs/start.sh does this)
// It prints one line for each event it takes and for each request it refuses.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();

string clientId = app.Configuration["ClientId"] ?? throw new ArgumentException("--ClientId is missing");
string clientSecret = app.Configuration["ClientSecret"] ?? throw new ArgumentException("--ClientSecret is missing");
const string ApiScope = "belvilix.telemetry.api";
const string WellKnown = "/.well-known/openid-configuration";

// Each environment's configuration host names its sign-in provider and events API (the telemetry client's TelemetryEnvironment).
var environments = new Dictionary<string, (string AuthorityUrl, string TelemetryApiUrl)>(StringComparer.OrdinalIgnoreCase)
{
    ["devconfig.vendorcloud.example"] = ("https://dev-auth.vendor.example", "https://devtelemetry.vendorcloud.example/api/Events"),
    ["qaconfig.vendorcloud.example"] = ("https://qa-auth.vendor.example", "https://qatelemetry.vendorcloud.example/api/Events"),
    ["config.vendorcloud.example"] = ("https://auth.vendor.example/authserver", "https://telemetry.vendor.example/api/Events"),
};

// Issued tokens with their expiry.
var tokens = new ConcurrentDictionary<string, DateTime>();

IResult Refuse(HttpRequest request, int status, string error, string reason)
{
    Console.WriteLine($"refused {request.Method} {request.Host}{request.Path}: {status} {reason}");
    return Results.Json(new { error, error_description = reason }, statusCode: status);
}

app.MapGet("/api/telemetry/configuration", (HttpRequest request) =>
    environments.TryGetValue(request.Host.Host, out var environment)
        ? Results.Json(new { environment.AuthorityUrl, environment.TelemetryApiUrl, AllowedSchemes = "Bearer", AuthScope = ApiScope }, JsonSerializerOptions.Default)
        : Refuse(request, 404, "not_found", "no environment has its configuration at this host"));

app.MapPost("/api/Events", async (HttpRequest request) =>
{
    string authorization = request.Headers.Authorization.ToString();
    if (!authorization.StartsWith("Bearer ") || !tokens.TryGetValue(authorization["Bearer ".Length..], out DateTime expiry) || expiry <= DateTime.UtcNow)
    {
        return Refuse(request, 403, "forbidden", "no bearer token that this server issued and that is still valid");
    }

    JsonArray? events;
    try
    {
        events = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync()) as JsonArray;
    }
    catch (JsonException)
    {
        events = null;
    }
    if (events == null || events.Any(e => e is not JsonObject))
    {
        return Refuse(request, 400, "invalid_request", "the body is not a JSON array of events");
    }

    foreach (JsonObject e in events.Cast<JsonObject>())
    {
        var line = new JsonObject { ["Id"] = e["Id"]?.DeepClone(), ["UserId"] = e["UserId"]?.DeepClone(), ["Data"] = e["Data"]?.DeepClone() };
        Console.WriteLine("event " + line.ToJsonString());
    }
    return Results.Ok();
});

// Discovery under any base path: the token endpoint is <base>/connect/token on the same host.
app.MapGet("/{**path}", (HttpRequest request) =>
    request.Path.Value!.EndsWith(WellKnown)
        ? Results.Json(new { token_endpoint = $"https://{request.Host}{request.Path.Value[..^WellKnown.Length]}/connect/token" })
        : Refuse(request, 404, "not_found", "no such resource"));

app.MapPost("/{**path}", async (HttpRequest request) =>
{
    if (!request.Path.Value!.EndsWith("/connect/token"))
    {
        return Refuse(request, 404, "not_found", "no such resource");
    }

    var form = request.HasFormContentType ? await request.ReadFormAsync() : FormCollection.Empty;
    if (form["grant_type"].ToString() != "client_credentials")
    {
        return Refuse(request, 400, "unsupported_grant_type", "grant_type must be client_credentials");
    }

    // AccessTokenFetcher URL-escapes the id and the secret before joining them.
    string authorization = request.Headers.Authorization.ToString();
    string[] credentials = authorization.StartsWith("Basic ")
        ? Encoding.UTF8.GetString(Convert.FromBase64String(authorization["Basic ".Length..])).Split(':', 2)
        : [];
    if (credentials.Length != 2 || Uri.UnescapeDataString(credentials[0]) != clientId || Uri.UnescapeDataString(credentials[1]) != clientSecret)
    {
        return Refuse(request, 401, "invalid_client", "the client id or secret is wrong");
    }

    if (form["scope"].ToString() != ApiScope)
    {
        return Refuse(request, 400, "invalid_scope", "scope must be " + ApiScope);
    }

    string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
    tokens[token] = DateTime.UtcNow.AddSeconds(3600);
    return Results.Json(new { access_token = token, token_type = "Bearer", expires_in = 3600 });
});

app.Run();
