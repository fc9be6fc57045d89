// Stand-in: user routes of the stand-in back end (the claims token that the Spa's IClaimsTokenService reads; portal users and their groups).
using System.Text.Json.Nodes;
using static Api.ApiErrors;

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
                ["role"] = role.ToLowerInvariant(), // the portal compares roles in lower case ("csp", "reseller", "customer")
                ["contextId"] = Store.Str(user, "contextId"),
            };
            if (role == "Customer") payload["contextResellerId"] = Store.Str(user, "contextResellerId");
            payload["permission"] = permissions;
            payload["iat"] = now;
            payload["exp"] = now + 3600;

            return Results.Json(new JsonObject { ["claimsToken"] = Jwt.Create(payload) });
        });

        secured.MapGet("/Users/Groups", (Store store) => Results.Json(new JsonArray(store.List("userGroups").Select(g => (JsonNode)g).ToArray())));

        // The users of the signed-in context, or of ?resellerId; searched by name or e-mail, optionally in one of ?groupIds.
        secured.MapGet("/Users", (HttpRequest request, Store store, string resellerId) =>
        {
            if (Scope(store, request, resellerId, null) is not { } scope) return Error(request, 403, "You may not see these users.");
            var (role, contextId, _) = scope;
            var groupIds = request.Query["groupIds"].ToHashSet(StringComparer.OrdinalIgnoreCase);
            var users = store.List("users")
                .Where(u => Store.Str(u, "role") == role && string.Equals(Store.Str(u, "contextId"), contextId, StringComparison.OrdinalIgnoreCase))
                .Where(u => groupIds.Count == 0 || GroupIds(u).Any(groupIds.Contains))
                .Select(u => View(store, u));
            Resellers.Rename(request, ("Name", "fullName"), ("Email.Value", "email"));
            return Results.Json(Store.Page(users, request));
        });

        secured.MapPost("/Users", (HttpRequest request, Store store, string resellerId, string customerId, JsonObject body) =>
        {
            if (Scope(store, request, resellerId, customerId) is not { } scope) return Error(request, 403, "You may not add users here.");
            var (role, contextId, contextResellerId) = scope;
            var name = Store.Str(body, "fullName")?.Trim();
            var email = Store.Str(body, "email")?.Trim();
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(email)) return Error(request, 400, "The name and the e-mail are required.");
            if (!System.Text.RegularExpressions.Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) return Error(request, 400, $"'{email}' is not a valid e-mail.");
            if (store.List("users").Any(u => string.Equals(Store.Str(u, "email"), email, StringComparison.OrdinalIgnoreCase)))
                return Error(request, 409, $"A user with the e-mail {email} already exists.");
            var user = store.Add("users", new JsonObject
            {
                ["name"] = name, ["email"] = email, ["role"] = role, ["contextId"] = contextId,
                ["contextResellerId"] = contextResellerId, ["groupIds"] = Groups(store, body),
            });
            AuditLogs.Record(store, request, "CreateUser", null, View(store, user), role == "Customer" ? contextId : null, role == "Reseller" ? contextId : null);
            return Results.Json(View(store, user), statusCode: 201);
        });

        secured.MapPut("/Users/{id}", (HttpRequest request, Store store, string id, JsonObject body) =>
        {
            if (Visible(store, request, id) is not { } user) return Error(request, 404, $"User {id} was not found.");
            if (string.IsNullOrWhiteSpace(Store.Str(body, "fullName"))) return Error(request, 400, "The name is required.");
            var updated = store.Update("users", id, new JsonObject { ["name"] = Store.Str(body, "fullName").Trim(), ["groupIds"] = Groups(store, body) });
            Record(store, request, "UpdateUser", View(store, user), View(store, updated), updated);
            return Results.Json(View(store, updated));
        });

        secured.MapDelete("/Users/{id}", (HttpRequest request, Store store, string id) =>
        {
            if (Visible(store, request, id) is not { } user) return Error(request, 404, $"User {id} was not found.");
            if (string.Equals(id, Store.Str(ApiAuth.CurrentUser(request), "id"), StringComparison.OrdinalIgnoreCase))
                return Error(request, 400, "You can't delete your own user.");
            store.Remove("users", id);
            Record(store, request, "DeleteUser", View(store, user), null, user);
            return Results.NoContent();
        });
    }

    /// <summary>
    /// Role and context of the users asked for: those of a reseller (the distributor, or that reseller itself), of a customer
    /// (the distributor, or the customer's reseller), or the signed-in user's own; null when the user may not see them.
    /// </summary>
    private static (string Role, string ContextId, string ContextResellerId)? Scope(Store store, HttpRequest request, string resellerId, string customerId)
    {
        var user = ApiAuth.CurrentUser(request);
        var role = Store.Str(user, "role");
        var contextId = Store.Str(user, "contextId");
        if (customerId is not null && store.Find("customers", customerId) is { } customer)
        {
            var owner = Store.Str(customer, "resellerId");
            return role == "CSP" || role == "Reseller" && string.Equals(owner, contextId, StringComparison.OrdinalIgnoreCase)
                ? ("Customer", Store.Str(customer, "id"), owner) : null;
        }
        if (resellerId is not null && role != "Customer")
        {
            return role == "CSP" && store.Find("resellers", resellerId) is not null || string.Equals(resellerId, contextId, StringComparison.OrdinalIgnoreCase)
                ? ("Reseller", resellerId.ToLowerInvariant(), null) : null;
        }
        return (role, contextId, Store.Str(user, "contextResellerId"));
    }

    /// <summary>A user the signed-in user may manage: one of its own context, of its resellers or of their customers.</summary>
    private static JsonObject Visible(Store store, HttpRequest request, string id)
    {
        if (store.Find("users", id) is not { } user) return null;
        var role = Store.Str(user, "role");
        var contextId = Store.Str(user, "contextId");
        var scope = Scope(store, request, role == "Reseller" ? contextId : null, role == "Customer" ? contextId : null);
        return scope?.Role == role && string.Equals(scope?.ContextId, contextId, StringComparison.OrdinalIgnoreCase) ? user : null;
    }

    private static void Record(Store store, HttpRequest request, string operation, JsonObject oldValues, JsonObject newValues, JsonObject user) =>
        AuditLogs.Record(store, request, operation, oldValues, newValues,
            Store.Str(user, "role") == "Customer" ? Store.Str(user, "contextId") : null, Store.Str(user, "role") == "Reseller" ? Store.Str(user, "contextId") : null);

    private static IEnumerable<string> GroupIds(JsonObject user) =>
        (Store.Prop(user, "groupIds") as JsonArray)?.Select(g => g?.ToString()) ?? Enumerable.Empty<string>();

    /// <summary>The ids of the known groups among the body's "groups".</summary>
    private static JsonArray Groups(Store store, JsonObject body) => new((Store.Prop(body, "groups") as JsonArray ?? new JsonArray())
        .OfType<JsonObject>().Select(g => store.Find("userGroups", Store.Str(g, "id"))).Where(g => g is not null)
        .Select(g => (JsonNode)Store.Str(g, "id")).ToArray());

    /// <summary>A user as the Spa's UserViewModel reads it.</summary>
    private static JsonObject View(Store store, JsonObject user) => new()
    {
        ["id"] = Store.Str(user, "id"),
        ["fullName"] = Store.Str(user, "name"),
        ["email"] = Store.Str(user, "email"),
        ["groups"] = new JsonArray(GroupIds(user).Select(id => store.Find("userGroups", id)).Where(g => g is not null).Select(g => (JsonNode)g).ToArray()),
    };
}
