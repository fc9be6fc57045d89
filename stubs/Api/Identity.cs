// Stand-in: the Microsoft identity platform for MSAL.js (discovery, authorize with a user chooser, token with PKCE, logout).
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace Api;

public static class Identity
{
    private const string SessionCookie = "stub_session";
    private static readonly string[] OidcScopes = { "openid", "profile", "offline_access", "email" };
    private static readonly object sync = new();
    private static readonly Dictionary<string, CodeGrant> codes = new();
    private static readonly Dictionary<string, Grant> refreshTokens = new();

    private record Grant(string UserId, string ClientId, string Scope);

    private record CodeGrant(string UserId, string ClientId, string RedirectUri, string Scope, string Nonce,
        string Challenge, string ChallengeMethod, DateTimeOffset Expires);

    /// <summary>The authority the Spa is configured with, e.g. https://127.0.0.1:5081/stub.</summary>
    public static string Authority(HttpRequest request) => $"{request.Scheme}://{request.Host}/stub";

    /// <summary>The "iss" of every token, as given in the discovery document.</summary>
    public static string Issuer(HttpRequest request) => Authority(request) + "/v2.0";

    public static void MapIdentity(this WebApplication app)
    {
        app.MapGet("/stub/v2.0/.well-known/openid-configuration", Discovery);
        app.MapGet("/stub/.well-known/openid-configuration", Discovery);
        // Returns an empty key set, while the Microsoft identity platform publishes its signing
        // keys here. The discovery document matches this by advertising only the none signing
        // algorithm.
        app.MapGet("/stub/discovery/v2.0/keys", () => Results.Json(new JsonObject { ["keys"] = new JsonArray() }));
        app.MapGet("/stub/oauth2/v2.0/authorize", Authorize);
        app.MapGet("/stub/oauth2/v2.0/authorize/select", Select);
        app.MapPost("/stub/oauth2/v2.0/token", Token);
        app.MapGet("/stub/oauth2/v2.0/logout", Logout);
    }

    private static IResult Discovery(HttpRequest request)
    {
        var authority = Authority(request);
        return Results.Json(new JsonObject
        {
            ["issuer"] = Issuer(request),
            ["authorization_endpoint"] = authority + "/oauth2/v2.0/authorize",
            ["token_endpoint"] = authority + "/oauth2/v2.0/token",
            ["end_session_endpoint"] = authority + "/oauth2/v2.0/logout",
            ["jwks_uri"] = authority + "/discovery/v2.0/keys",
            ["response_types_supported"] = new JsonArray("code"),
            ["response_modes_supported"] = new JsonArray("query", "fragment", "form_post"),
            ["grant_types_supported"] = new JsonArray("authorization_code", "refresh_token"),
            ["subject_types_supported"] = new JsonArray("pairwise"),
            ["id_token_signing_alg_values_supported"] = new JsonArray("none"),
            ["token_endpoint_auth_methods_supported"] = new JsonArray("none"),
            ["code_challenge_methods_supported"] = new JsonArray("S256", "plain"),
            ["scopes_supported"] = new JsonArray("openid", "profile", "email", "offline_access"),
            ["claims_supported"] = new JsonArray("iss", "aud", "sub", "oid", "tid", "name", "preferred_username",
                "nonce", "iat", "nbf", "exp", "ver", "amr"),
            ["request_uri_parameter_supported"] = false,
        });
    }

    private static IResult Authorize(HttpContext context, Store store)
    {
        var query = context.Request.Query;
        var invalid = Validate(query, out var redirectUri, out var responseMode);
        if (invalid != null) return invalid;

        if (query["prompt"] == "none")
        {
            var sessionUser = context.Request.Cookies.TryGetValue(SessionCookie, out var id) ? store.Find("users", id) : null;
            return sessionUser != null
                ? SignIn(context, store, sessionUser)
                : RedirectBack(redirectUri, responseMode, new()
                {
                    ["error"] = "login_required",
                    ["error_description"] = "No user is signed in at the stand-in identity platform.",
                    ["state"] = query["state"],
                });
        }

        string loginHint = query["login_hint"];
        var html = new StringBuilder();
        html.Append("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Sign in (stand-in)</title>")
            .Append("<style>body{font-family:sans-serif;max-width:36rem;margin:3rem auto;color:#222}")
            .Append("a.user{display:block;padding:.8rem 1rem;margin:.5rem 0;border:1px solid #ccc;border-radius:6px;")
            .Append("text-decoration:none;color:inherit}a.user:hover{border-color:#009ef7;background:#f1faff}")
            .Append(".hint{border-color:#009ef7}small{color:#666}</style></head><body>")
            .Append("<h1>Sign in</h1><p>Stand-in identity platform: choose the user to sign in as.</p>");
        // Every stored user is offered as a link, with no password or MFA step. login_hint only
        // highlights the matching entry, while the real platform prefills that account on its
        // sign-in page.
        foreach (var user in store.List("users"))
        {
            var userId = Store.Str(user, "id");
            var email = Store.Str(user, "email");
            var link = "/stub/oauth2/v2.0/authorize/select" + context.Request.QueryString.Add("user", userId);
            var hinted = !string.IsNullOrEmpty(loginHint) && string.Equals(loginHint, email, StringComparison.OrdinalIgnoreCase);
            html.Append($"<a class=\"user{(hinted ? " hint" : "")}\" id=\"user-{Enc(userId)}\" href=\"{Enc(link)}\">")
                .Append($"<strong>{Enc(Store.Str(user, "name"))}</strong><br><small>{Enc(email)} &middot; role {Enc(Store.Str(user, "role"))}</small></a>");
        }
        html.Append("</body></html>");
        return Results.Content(html.ToString(), "text/html; charset=utf-8");
    }

    private static IResult Select(HttpContext context, Store store)
    {
        var invalid = Validate(context.Request.Query, out _, out _);
        if (invalid != null) return invalid;
        var user = store.Find("users", context.Request.Query["user"]);
        if (user == null) return Page(HttpStatusCode.BadRequest, "Unknown user.");
        return SignIn(context, store, user);
    }

    /// <summary>Remembers the signed-in user and redirects back to the app with a one-time code.</summary>
    private static IResult SignIn(HttpContext context, Store store, JsonObject user)
    {
        var query = context.Request.Query;
        Validate(query, out var redirectUri, out var responseMode);
        var userId = Store.Str(user, "id");
        context.Response.Cookies.Append(SessionCookie, userId, new CookieOptions
        {
            Path = "/stub",
            HttpOnly = true,
            Secure = context.Request.IsHttps,
            SameSite = context.Request.IsHttps ? SameSiteMode.None : SameSiteMode.Lax,
        });

        var code = RandomToken();
        lock (sync)
        {
            foreach (var expired in codes.Where(c => c.Value.Expires < DateTimeOffset.UtcNow).Select(c => c.Key).ToList())
                codes.Remove(expired);
            codes[code] = new CodeGrant(userId, query["client_id"], redirectUri, query["scope"], query["nonce"],
                NullIfEmpty(query["code_challenge"]), NullIfEmpty(query["code_challenge_method"]) ?? "plain",
                DateTimeOffset.UtcNow.AddMinutes(10));
        }

        return RedirectBack(redirectUri, responseMode, new()
        {
            ["code"] = code,
            ["state"] = query["state"],
            ["client_info"] = ClientInfo(store, userId),
            ["session_state"] = Guid.NewGuid().ToString(),
        });
    }

    private static async Task<IResult> Token(HttpContext context, Store store)
    {
        if (!context.Request.HasFormContentType)
            return Error("invalid_request", "The request body must be application/x-www-form-urlencoded.");
        var form = await context.Request.ReadFormAsync();
        string clientId = form["client_id"];

        switch ((string)form["grant_type"])
        {
            case "authorization_code":
            {
                CodeGrant grant;
                lock (sync)
                {
                    codes.Remove((string)form["code"] ?? "", out grant);
                }
                if (grant == null || grant.Expires < DateTimeOffset.UtcNow)
                    return Error("invalid_grant", "The authorization code is invalid, expired or already used.");
                if (!string.IsNullOrEmpty(clientId) && clientId != grant.ClientId)
                    return Error("invalid_grant", "The authorization code was issued to another client.");
                if (form["redirect_uri"] != grant.RedirectUri)
                    return Error("invalid_grant", "redirect_uri does not match the one of the authorization request.");
                if (grant.Challenge != null)
                {
                    string verifier = form["code_verifier"];
                    if (string.IsNullOrEmpty(verifier))
                        return Error("invalid_grant", "code_verifier is missing.");
                    var computed = grant.ChallengeMethod == "S256"
                        ? Jwt.Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)))
                        : verifier;
                    if (computed != grant.Challenge)
                        return Error("invalid_grant", "code_verifier does not match the code_challenge.");
                }
                return Issue(context.Request, store, grant.UserId, grant.ClientId, grant.Scope, grant.Nonce);
            }
            case "refresh_token":
            {
                Grant grant;
                lock (sync)
                {
                    // The lookup leaves the token in the in-memory map, and nothing here ever
                    // expires it. Real refresh tokens expire.
                    refreshTokens.TryGetValue((string)form["refresh_token"] ?? "", out grant);
                }
                if (grant == null)
                    return Error("invalid_grant", "The refresh token is invalid.");
                if (!string.IsNullOrEmpty(clientId) && clientId != grant.ClientId)
                    return Error("invalid_grant", "The refresh token was issued to another client.");
                var scope = string.IsNullOrWhiteSpace(form["scope"]) ? grant.Scope : (string)form["scope"];
                return Issue(context.Request, store, grant.UserId, grant.ClientId, scope, null);
            }
            default:
                return Error("unsupported_grant_type", "grant_type must be authorization_code or refresh_token.");
        }
    }

    private static IResult Issue(HttpRequest request, Store store, string userId, string clientId, string scope, string nonce)
    {
        var user = store.Find("users", userId);
        if (user == null) return Error("invalid_grant", "The user no longer exists.");
        var tenantId = store.Get("tenantId")?.GetValue<string>();
        var now = Jwt.Now();
        const int lifetime = 3600;

        var scopes = (scope ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var apiScopes = scopes.Where(s => !OidcScopes.Contains(s, StringComparer.OrdinalIgnoreCase)).ToList();
        var withResource = apiScopes.FirstOrDefault(s => s.LastIndexOf('/') > 0);
        var resource = withResource?[..withResource.LastIndexOf('/')];
        var scp = apiScopes.Select(s => resource != null && s.StartsWith(resource + "/") ? s[(resource.Length + 1)..] : s);

        // sub equals oid here, and amr always claims password and MFA. On the real platform, sub
        // is pairwise per application and differs from oid, and amr reflects the methods actually
        // used.
        JsonObject Common() => new()
        {
            ["iss"] = Issuer(request),
            ["sub"] = userId,
            ["oid"] = userId,
            ["tid"] = tenantId,
            ["name"] = Store.Str(user, "name"),
            ["preferred_username"] = Store.Str(user, "email"),
            ["amr"] = new JsonArray("pwd", "mfa"),
            ["iat"] = now,
            ["nbf"] = now,
            ["exp"] = now + lifetime,
        };

        // The real platform sends app roles as a roles array rather than the single lower-cased
        // role string set below.
        var idClaims = Common();
        idClaims["aud"] = clientId;
        idClaims["ver"] = "2.0";
        // The app's role claim (UserOptions.RoleClaim "role"), as its [Authorize(Roles = "csp")] pages expect it.
        idClaims["role"] = Store.Str(user, "role").ToLowerInvariant();
        if (!string.IsNullOrEmpty(nonce)) idClaims["nonce"] = nonce;

        var accessClaims = Common();
        accessClaims["aud"] = resource ?? clientId;
        accessClaims["scp"] = string.Join(' ', scp);
        accessClaims["azp"] = clientId;
        accessClaims["ver"] = "2.0";

        var refreshToken = RandomToken();
        lock (sync)
        {
            refreshTokens[refreshToken] = new Grant(userId, clientId, scope);
        }

        return Results.Json(new JsonObject
        {
            ["token_type"] = "Bearer",
            ["scope"] = scope,
            ["expires_in"] = lifetime,
            ["ext_expires_in"] = lifetime,
            ["access_token"] = Jwt.Create(accessClaims),
            ["refresh_token"] = refreshToken,
            ["id_token"] = Jwt.Create(idClaims),
            ["client_info"] = ClientInfo(store, userId),
        });
    }

    private static IResult Logout(HttpContext context)
    {
        context.Response.Cookies.Delete(SessionCookie, new CookieOptions { Path = "/stub" });
        string target = context.Request.Query["post_logout_redirect_uri"];
        return IsLoopbackUri(target)
            ? Results.Redirect(target)
            : Page(HttpStatusCode.OK, "Signed out.");
    }

    /// <summary>Checks client_id and redirect_uri (loopback only) and response_type; null when the request is fine.</summary>
    private static IResult Validate(IQueryCollection query, out string redirectUri, out string responseMode)
    {
        redirectUri = query["redirect_uri"];
        responseMode = NullIfEmpty(query["response_mode"]) ?? "query";
        // Any non-empty client_id and any loopback redirect_uri are accepted. The real platform
        // checks both against the app registration.
        if (string.IsNullOrEmpty(query["client_id"]))
            return Page(HttpStatusCode.BadRequest, "client_id is missing.");
        if (!IsLoopbackUri(redirectUri))
            return Page(HttpStatusCode.BadRequest, "redirect_uri is missing or not a loopback address.");
        if (responseMode is not ("query" or "fragment" or "form_post"))
            return Page(HttpStatusCode.BadRequest, "response_mode must be query, fragment or form_post.");
        if (!((string)query["response_type"] ?? "").Split(' ').Contains("code"))
            return RedirectBack(redirectUri, responseMode, new()
            {
                ["error"] = "unsupported_response_type",
                ["error_description"] = "Only response_type=code is supported.",
                ["state"] = query["state"],
            });
        return null;
    }

    private static IResult RedirectBack(string redirectUri, string responseMode, Dictionary<string, string> values)
    {
        var present = values.Where(v => !string.IsNullOrEmpty(v.Value)).ToList();
        var target = redirectUri.Split('#')[0];
        if (responseMode == "form_post")
        {
            var inputs = string.Concat(present.Select(v => $"<input type=\"hidden\" name=\"{Enc(v.Key)}\" value=\"{Enc(v.Value)}\">"));
            return Results.Content($"<!DOCTYPE html><html><body onload=\"document.forms[0].submit()\"><form method=\"post\" action=\"{Enc(target)}\">{inputs}<noscript><button>Continue</button></noscript></form></body></html>",
                "text/html; charset=utf-8");
        }
        var pairs = string.Join("&", present.Select(v => Uri.EscapeDataString(v.Key) + "=" + Uri.EscapeDataString(v.Value)));
        return Results.Redirect(responseMode == "fragment"
            ? target + "#" + pairs
            : target + (target.Contains('?') ? "&" : "?") + pairs);
    }

    private static string ClientInfo(Store store, string userId) =>
        Jwt.Base64Url(Encoding.UTF8.GetBytes(new JsonObject
        {
            ["uid"] = userId,
            ["utid"] = store.Get("tenantId")?.GetValue<string>(),
        }.ToJsonString()));

    private static bool IsLoopbackUri(string uri) =>
        Uri.TryCreate(uri, UriKind.Absolute, out var parsed)
        && parsed.Scheme is "http" or "https"
        && (parsed.IsLoopback || parsed.Host == "localhost");

    private static IResult Error(string error, string description) =>
        Results.Json(new JsonObject { ["error"] = error, ["error_description"] = description }, statusCode: 400);

    private static IResult Page(HttpStatusCode status, string message) =>
        Results.Content($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Stand-in identity platform</title></head><body><p>{Enc(message)}</p></body></html>",
            "text/html; charset=utf-8", Encoding.UTF8, (int)status);

    private static string RandomToken() => Jwt.Base64Url(RandomNumberGenerator.GetBytes(32));

    private static string NullIfEmpty(string value) => string.IsNullOrEmpty(value) ? null : value;

    private static string Enc(string value) => WebUtility.HtmlEncode(value ?? "");
}
