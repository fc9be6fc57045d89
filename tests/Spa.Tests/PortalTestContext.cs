/*
 * Sets up every page test on the program's own service registrations, swapping in the pieces that
 * need a browser or an identity provider. Configuration comes from memory, every named HTTP client
 * sends through one TestHttpHandler, tokens and the host environment are fixed, authorization is
 * bUnit's and JS interop runs loose. A test calls SignIn, registers routes with Http.Answer,
 * renders a page and reads what was sent with Http.To. TestHttpHandler keys answers by method and
 * path, records each request with its body, and answers 404 for any route not registered. The
 * branding route is answered in every test.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Bunit;
using Bunit.TestDoubles;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Http;

namespace Spa.Tests;

/// <summary>
/// The program's own registrations (Program.AddPortalServices), with the HTTP transport under the named
/// clients, the access token and the signed-in user replaced.
/// </summary>
public class PortalTestContext : BunitContext
{
    /// <summary>
    /// Handler matching uses only the path, so this host is never contacted.
    /// </summary>
    public const string ApiUrl = "https://api.test";

    /// <summary>
    /// One handler is shared by every client the factory builds for this context, so Requests holds
    /// all API traffic of a test.
    /// </summary>
    public TestHttpHandler Http { get; } = new();

    public BunitAuthorizationContext Auth { get; }

    public PortalTestContext()
    {
        // These are the only keys supplied. Any other key the program reads comes back null.
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["ApiUrl"] = ApiUrl,
            ["ApiAccessScope"] = "api://test/access_as_user",
            ["AzureAd:Authority"] = "https://login.test/stub",
            ["AzureAd:ClientId"] = "client",
            ["AuthenticationMiddleware:PostLoginURI"] = "http://localhost/authentication/login-callback",
        }).Build();
        // Registered as well as passed in, so services that inject IConfiguration see the same
        // in-memory values.
        Services.AddSingleton<IConfiguration>(configuration);
        Program.AddPortalServices(Services, configuration);
        // Added after the program's registrations, this action runs after theirs for every named
        // client. It replaces only the primary handler, so any delegating handlers the program
        // adds still run before a request reaches Http.
        Services.ConfigureAll<HttpClientFactoryOptions>(options =>
            options.HttpMessageHandlerBuilderActions.Add(builder => builder.PrimaryHandler = Http));
        // The later registration wins when a single service is resolved, so these replace any
        // token provider or host environment the program registered.
        Services.AddSingleton<IAccessTokenProvider>(new TestAccessTokenProvider());
        Services.AddSingleton<IWebAssemblyHostEnvironment>(new TestHostEnvironment());
        Auth = AddAuthorization();
        // Loose mode answers any JS call not set up with a default value instead of failing the
        // render.
        JSInterop.Mode = JSRuntimeMode.Loose;
        // Local storage reports no keys, while SignIn sets up the claims token read separately.
        JSInterop.Setup<IList<string>>("blazorExtensions.getLocalStorageKeys").SetResult(new List<string>());
        JSInterop.SetupModule("./js/themeColor.js");
        Http.Answer(HttpMethod.Get, "/v1/PortalAdministration/Branding",
            new { pageTitle = "Test Portal", themePrimaryColor = "#123456" });
    }

    /// <summary>Signs in a user holding the claims token of the given role and permissions.</summary>
    public void SignIn(string role, params string[] permissions)
    {
        // Marks the user authorized and grants HasClaimsToken as the only policy.
        Auth.SetAuthorized("Test User");
        Auth.SetPolicies("HasClaimsToken");
        // The token is served for localStorage.getItem with the "claimsToken" argument, with a
        // fresh contextId on each sign-in.
        JSInterop.Setup<string>("localStorage.getItem", "claimsToken")
            .SetResult(ClaimsToken(role, Guid.NewGuid(), null, permissions));
    }

    /// <summary>An unsigned claims token as the API issues it.</summary>
    public static string ClaimsToken(string role, Guid contextId, Guid? contextResellerId, params string[] permissions)
    {
        // The role is lower-cased, so "CSP" becomes "csp". exp is one hour ahead in Unix seconds,
        // so the token stays unexpired during the test.
        var payload = new Dictionary<string, object>
        {
            ["userId"] = Guid.NewGuid().ToString(),
            ["role"] = role.ToLowerInvariant(),
            ["contextId"] = contextId.ToString(),
            ["permission"] = permissions,
            ["exp"] = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds(),
        };
        // contextResellerId is added only when given. SignIn passes null, so its tokens never
        // carry it.
        if (contextResellerId.HasValue)
        {
            payload["contextResellerId"] = contextResellerId.Value.ToString();
        }
        // Base64url: padding is removed and + and / become - and _, as JWT segments use.
        static string Encode(string json) => Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        // The token is the header, the payload and an empty signature after the final dot.
        return $"{Encode("{\"alg\":\"none\",\"typ\":\"JWT\"}")}.{Encode(JsonSerializer.Serialize(payload))}.";
    }
}

/// <summary>Answers the API's routes from the test and records every request.</summary>
public class TestHttpHandler : HttpMessageHandler
{
    /// <summary>
    /// Keys join method and path, e.g. "GET /v1/Offers". The query string plays no part, and
    /// answering the same key again replaces the earlier answer.
    /// </summary>
    private readonly Dictionary<string, Func<HttpRequestMessage, HttpResponseMessage>> answers = new();

    /// <summary>
    /// Each request is stored with its body as text, or null when it has no content.
    /// </summary>
    public List<(HttpRequestMessage Request, string Body)> Requests { get; } = new();

    /// <summary>How long each answer takes; above zero, the caller awaits it as it awaits the browser's fetch.</summary>
    public TimeSpan Latency { get; set; }

    public void Answer(HttpMethod method, string path, Func<HttpRequestMessage, HttpResponseMessage> answer) =>
        answers[$"{method} {path}"] = answer;

    public void Answer(HttpMethod method, string path, object json, HttpStatusCode status = HttpStatusCode.OK) =>
        Answer(method, path, _ => new HttpResponseMessage(status)
        {
            Content = new StringContent(JsonSerializer.Serialize(json), Encoding.UTF8, "application/json")
        });

    /// <summary>
    /// Matches on path alone, so requests of every method to one route are returned together.
    /// </summary>
    public IEnumerable<(HttpRequestMessage Request, string Body)> To(string path) =>
        Requests.Where(r => r.Request.RequestUri.AbsolutePath == path);

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // The content is read here, before the answer is produced, so tests can inspect the body
        // after the response has been returned.
        var body = request.Content is null ? null : await request.Content.ReadAsStringAsync(cancellationToken);
        if (Latency > TimeSpan.Zero) await Task.Delay(Latency, cancellationToken);
        // The lock keeps concurrent sends from adding to the list at the same time.
        lock (Requests)
        {
            Requests.Add((request, body));
        }
        // Unregistered routes get a 404 with no content rather than an exception.
        return answers.TryGetValue($"{request.Method} {request.RequestUri.AbsolutePath}", out var answer)
            ? answer(request)
            : new HttpResponseMessage(HttpStatusCode.NotFound);
    }
}

public class TestAccessTokenProvider : IAccessTokenProvider
{
    /// <summary>
    /// Every token request succeeds with this value, valid for an hour from the request.
    /// </summary>
    public const string Token = "test-access-token";

    public ValueTask<AccessTokenResult> RequestAccessToken() => RequestAccessToken(null);

    public ValueTask<AccessTokenResult> RequestAccessToken(AccessTokenRequestOptions options) =>
        ValueTask.FromResult(new AccessTokenResult(AccessTokenResultStatus.Success,
            new AccessToken { Value = Token, Expires = DateTimeOffset.UtcNow.AddHours(1) }, null, null));
}

/// <summary>
/// A fixed environment name and base address for services that read the host environment.
/// </summary>
public class TestHostEnvironment : IWebAssemblyHostEnvironment
{
    public string Environment => "Test";

    public string BaseAddress => "http://localhost/";
}
