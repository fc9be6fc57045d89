// Stand-in: bearer-token check of the stand-in back end (decodes the stand-in's unsigned access token; no signature check).
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Api;

public static class ApiAuth
{
    private const string UserItem = "Api.CurrentUser";

    /// <summary>
    /// The seeded user named by the "oid" claim of the request's "Authorization: Bearer" token,
    /// or null when there is no token, it cannot be read, it has expired or its user is unknown.
    /// </summary>
    public static JsonObject CurrentUser(HttpRequest request)
    {
        if (request.HttpContext.Items[UserItem] is JsonObject known) return known;

        string header = request.Headers.Authorization;
        if (header == null || !header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return null;
        var claims = Jwt.Read(header["Bearer ".Length..].Trim());
        if (claims == null) return null;
        if (claims["exp"] is JsonValue exp && exp.GetValueKind() == JsonValueKind.Number && exp.GetValue<long>() < Jwt.Now())
            return null;
        var oid = claims["oid"] is JsonValue o && o.GetValueKind() == JsonValueKind.String ? o.GetValue<string>() : null;

        var user = request.HttpContext.RequestServices.GetRequiredService<Store>().Find("users", oid);
        if (user != null) request.HttpContext.Items[UserItem] = user;
        return user;
    }

    /// <summary>Answers 401 for every route of the group unless <see cref="CurrentUser"/> finds a user.</summary>
    public static RouteGroupBuilder RequireBearer(this RouteGroupBuilder group)
    {
        group.AddEndpointFilter(async (context, next) =>
        {
            if (CurrentUser(context.HttpContext.Request) == null)
            {
                context.HttpContext.Response.Headers.WWWAuthenticate = "Bearer";
                return Results.Unauthorized();
            }
            return await next(context);
        });
        return group;
    }
}
