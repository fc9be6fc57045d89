// Stand-in: user routes of the stand-in back end (the claims token that the Spa's IClaimsTokenService reads).
using System.Text.Json.Nodes;

namespace Api.Routes;

public static class Users
{
    public static void MapUsers(this RouteGroupBuilder secured)
    {
        secured.MapGet("/Users/ClaimsToken", (HttpRequest request, Store store) =>
        {
            var user = ApiAuth.CurrentUser(request);
            var role = Store.Str(user, "role");
            var permissions = (store.Get("rolePermissions") as JsonObject)?[role]?.DeepClone() ?? new JsonArray();
            var now = Jwt.Now();

            var payload = new JsonObject
            {
                ["userId"] = Store.Str(user, "id"),
                ["role"] = role,
                ["contextId"] = Store.Str(user, "contextId"),
            };
            if (role == "Customer") payload["contextResellerId"] = Store.Str(user, "contextResellerId");
            payload["permission"] = permissions;
            payload["iat"] = now;
            payload["exp"] = now + 3600;

            return Results.Json(new JsonObject { ["claimsToken"] = Jwt.Create(payload) });
        });
    }
}
