// Stand-in: the portal API's routes for carousel panels, terms and conditions, alert and e-mail digest settings and
// API accesses, kept in the in-memory store; and the helpers that the settings routes share.
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace Api.Routes;

public static class Settings
{
    public static void MapSettings(this RouteGroupBuilder secured)
    {
        // Carousel panels: the distributor's (no owner) or a reseller's own, in their order.
        secured.MapGet("/Dashboard/Carousel/Editable", (HttpRequest request, Store store) =>
            Results.Json(new JsonArray(PanelsOf(store, PanelOwner(request)).Select(p => (JsonNode)p).ToArray())));
        secured.MapPut("/Dashboard/Carousel", async (HttpRequest request, Store store) =>
        {
            if (Denied(store, request, "PortalBranding.Manage") is { } denied) return denied;
            var form = await request.ReadFormAsync();
            var owner = PanelOwner(request);
            var old = PanelsOf(store, owner).ToDictionary(p => Store.Str(p, "id"));
            var panels = new List<JsonObject>();
            for (var i = 0; form.ContainsKey($"panels[{i}].link"); i++)
            {
                var image = form.Files[$"panels[{i}].image"];
                var id = (string)form[$"panels[{i}].id"];
                if (image == null && (id == null || !old.ContainsKey(id))) return Error(request, $"Panel {i + 1} needs an image.");
                if (image != null && !image.ContentType.StartsWith("image/")) return Error(request, $"{image.FileName} is not an image.");
                panels.Add(new JsonObject
                {
                    ["id"] = image == null ? id : Guid.NewGuid().ToString(),
                    ["imageUrl"] = image == null ? Store.Str(old[id], "imageUrl") : await Upload(store, request, image),
                    ["link"] = (string)form[$"panels[{i}].link"],
                    ["resellerAccess"] = owner == null && form[$"panels[{i}].resellerAccess"] == "True",
                    ["customerAccess"] = form[$"panels[{i}].customerAccess"] == "True",
                    ["ownerId"] = owner,
                });
            }
            if (panels.Count > 6) return Error(request, "A carousel has at most 6 panels.");
            foreach (var id in old.Keys) store.Remove("carouselPanels", id);
            panels.ForEach(p => store.Add("carouselPanels", p));
            AuditLogs.Record(store, request, "Update carousel", new JsonObject { ["panels"] = old.Count }, new JsonObject { ["panels"] = panels.Count });
            return Results.Json(new JsonArray(PanelsOf(store, owner).Select(p => (JsonNode)p).ToArray()));
        }).DisableAntiforgery();

        // Terms and conditions: the context's own, or for a customer its reseller's, else the distributor's.
        secured.MapGet("/TermsConditions/Active", (HttpRequest request, Store store) =>
        {
            var user = ApiAuth.CurrentUser(request);
            var terms = store.Find("termsConditions", ContextId(request))
                ?? store.Find("termsConditions", Store.Str(user, "contextResellerId"))
                ?? store.List("termsConditions").FirstOrDefault(t => (bool?)Store.Prop(t, "isDistributor") == true);
            return terms == null ? Results.NoContent() : Results.Json(new JsonObject { ["type"] = "File", ["value"] = Store.Str(terms, "value") });
        });
        secured.MapPost("/TermsConditions/File", async (HttpRequest request, Store store) =>
        {
            if (Denied(store, request, "TermsConditions.Manage") is { } denied) return denied;
            var file = (await request.ReadFormAsync()).Files["file"];
            if (file == null) return Error(request, "A PDF file is required.");
            if (file.ContentType != "application/pdf" && !file.FileName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                return Error(request, $"{file.FileName} is not a PDF file.");
            if (file.Length > 10 * 1024 * 1024) return Error(request, "The file is larger than 10 MB.");
            var id = ContextId(request);
            var old = store.Find("termsConditions", id);
            var saved = Save(store, "termsConditions", id, new JsonObject
            {
                ["type"] = "File",
                ["value"] = await Upload(store, request, file),
                ["isDistributor"] = Store.Str(ApiAuth.CurrentUser(request), "role") == "CSP",
            });
            AuditLogs.Record(store, request, "Update terms and conditions", old, saved);
            return Results.Json(saved);
        }).DisableAntiforgery();

        // Alert settings of the signed-in context.
        secured.MapGet("/Alerts/Settings", (HttpRequest request, Store store) => Results.Json(AlertSettingsOf(store, ContextId(request))));
        secured.MapPut("/Alerts/Settings", (JsonObject body, HttpRequest request, Store store) =>
        {
            if (Denied(store, request, "Alerts.Create") is { } denied) return denied;
            string[] severities = ["Informational", "Low", "Medium", "High"], policies = ["BudgetThreshold", "UnexpectedConsumption"];
            if (!severities.Contains(Store.Str(body, "notificationSeverityThreshold"))) return Error(request, "A notification severity threshold is required.");
            foreach (var trigger in (Store.Prop(body, "alertTriggers") as JsonArray ?? []).OfType<JsonObject>())
            {
                if (!policies.Contains(Store.Str(trigger, "policy"))) return Error(request, "Each alert needs a policy.");
                if (!decimal.TryParse(Store.Str(trigger, "value"), out var value) || value <= 0) return Error(request, "Each alert needs a value above 0%.");
                if (!severities.Contains(Store.Str(trigger, "severity"))) return Error(request, "Each alert needs a severity.");
            }
            var id = ContextId(request);
            var old = AlertSettingsOf(store, id);
            var saved = Save(store, "alertSettings", id, body);
            AuditLogs.Record(store, request, "Update alert settings", old, saved);
            return Results.Json(saved);
        });

        // E-mail digests of the distributor or a reseller, one of each type.
        secured.MapGet("/email-digests", (HttpRequest request, Store store) =>
        {
            string resellerId = request.Query["resellerId"], type = request.Query["digestType"];
            return Denied(store, request, "EmailDigests.Manage", owner: resellerId ?? ContextId(request))
                ?? JsonOrNull(store.Find("emailDigests", $"{resellerId}:{type}"));
        });
        secured.MapPost("/email-digests", (JsonObject body, HttpRequest request, Store store) =>
        {
            var resellerId = Store.Str(body, "resellerId");
            if (Denied(store, request, "EmailDigests.Manage", owner: resellerId ?? ContextId(request)) is { } denied) return denied;
            if (string.IsNullOrWhiteSpace(Store.Str(body, "subject"))) return Error(request, "The digest's subject is required.");
            var recipients = (Store.Str(body, "recipients") ?? "").Split([',', ';', ' '], StringSplitOptions.RemoveEmptyEntries);
            if (recipients.Length == 0) return Error(request, "The digest needs at least one recipient.");
            if (recipients.FirstOrDefault(r => !MailAddress.TryCreate(r, out _)) is { } wrong) return Error(request, $"{wrong} is not an e-mail address.");
            if (string.IsNullOrEmpty(Store.Str(body, "recurrency"))) return Error(request, "The digest's recurrency is required.");
            var id = $"{resellerId}:{Store.Str(body, "digestType")}";
            var old = store.Find("emailDigests", id);
            var saved = Save(store, "emailDigests", id, body);
            AuditLogs.Record(store, request, "Configure e-mail digest", old, saved, resellerId: store.Find("resellers", resellerId) is null ? null : resellerId);
            return Results.Json(saved);
        });

        // API access of the distributor, a reseller or a customer: one client with a secret shown only when generated.
        foreach (var prefix in new[] { "", "/Resellers/{ownerId}", "/Customers/{ownerId}" })
        {
            secured.MapGet(prefix + "/api-access", (HttpRequest request, Store store, string ownerId = null) =>
                Denied(store, request, "ApiAccess.View", owner: ownerId ?? ContextId(request))
                    ?? JsonOrNull(Masked(store.Find("apiAccesses", ownerId ?? ContextId(request)))));
            secured.MapPost(prefix + "/api-access", (List<JsonObject> groups, HttpRequest request, Store store, string ownerId = null) =>
            {
                var owner = ownerId ?? ContextId(request);
                if (Denied(store, request, "ApiAccess.Create", owner: owner) is { } denied) return denied;
                if (store.Find("apiAccesses", owner) != null) return Error(request, "The API access is already enabled.");
                if (GroupsError(store, request, groups) is { } invalid) return invalid;
                var secret = NewSecret();
                var saved = Save(store, "apiAccesses", owner, new JsonObject
                {
                    ["clientId"] = Guid.NewGuid().ToString(),
                    ["clientSecret"] = Hint(secret),
                    ["endDateTime"] = DateTimeOffset.UtcNow.AddYears(1),
                    ["groups"] = new JsonArray(groups.Select(g => (JsonNode)g).ToArray()),
                });
                AuditLogs.Record(store, request, "Enable API access", null, Masked(saved), CustomerOf(store, owner));
                var answer = Masked(saved);
                answer["clientSecret"] = secret;
                return Results.Json(answer);
            });
            secured.MapPut(prefix + "/api-access", (List<JsonObject> groups, HttpRequest request, Store store, string ownerId = null) =>
            {
                var owner = ownerId ?? ContextId(request);
                if (Denied(store, request, "ApiAccess.Manage", owner: owner) is { } denied) return denied;
                if (store.Find("apiAccesses", owner) is not { } old) return Error(request, "The API access is not enabled.", 404);
                if (GroupsError(store, request, groups) is { } invalid) return invalid;
                var saved = store.Update("apiAccesses", owner, new JsonObject { ["groups"] = new JsonArray(groups.Select(g => (JsonNode)g).ToArray()) });
                AuditLogs.Record(store, request, "Update API access", Masked(old), Masked(saved), CustomerOf(store, owner));
                return Results.Json(Masked(saved));
            });
            secured.MapDelete(prefix + "/api-access", (HttpRequest request, Store store, string ownerId = null) =>
            {
                var owner = ownerId ?? ContextId(request);
                if (Denied(store, request, "ApiAccess.Manage", owner: owner) is { } denied) return denied;
                if (store.Find("apiAccesses", owner) is not { } old) return Error(request, "The API access is not enabled.", 404);
                store.Remove("apiAccesses", owner);
                AuditLogs.Record(store, request, "Disable API access", Masked(old), null, CustomerOf(store, owner));
                return Results.NoContent();
            });
            secured.MapPost(prefix + "/api-access/secret", (HttpRequest request, Store store, string ownerId = null) =>
            {
                var owner = ownerId ?? ContextId(request);
                if (Denied(store, request, "ApiAccess.Manage", owner: owner) is { } denied) return denied;
                if (store.Find("apiAccesses", owner) is null) return Error(request, "The API access is not enabled.", 404);
                var secret = NewSecret();
                store.Update("apiAccesses", owner, new JsonObject { ["clientSecret"] = Hint(secret), ["endDateTime"] = DateTimeOffset.UtcNow.AddYears(1) });
                AuditLogs.Record(store, request, "Generate API access secret", null, null, CustomerOf(store, owner));
                return Results.Text(secret);
            });
        }
    }

    /// <summary>The signed-in user's context (the distributor, reseller or customer id).</summary>
    public static string ContextId(HttpRequest request) => Store.Str(ApiAuth.CurrentUser(request), "contextId");

    /// <summary>
    /// A 403 error unless the user's role has the permission (and is <paramref name="role"/>, when given) and may act
    /// on <paramref name="owner"/> (a distributor sees everyone; a reseller itself and its customers; a customer itself).
    /// </summary>
    public static IResult Denied(Store store, HttpRequest request, string permission, string role = null, string owner = null)
    {
        var userRole = Store.Str(ApiAuth.CurrentUser(request), "role");
        var permissions = (store.Get("rolePermissions") as JsonObject)?[userRole] as JsonArray ?? [];
        var context = ContextId(request);
        var customer = owner == null ? null : store.Find("customers", owner);
        var allowed = permissions.Any(p => p?.ToString() == permission) && (role == null || role == userRole)
            && (owner == null || userRole == "CSP" || owner == context
                || (userRole == "Reseller" && customer != null && Store.Str(customer, "resellerId") == context));
        return allowed ? null : Error(request, $"The signed-in user may not do this ({permission}).", 403);
    }

    /// <summary>An error answer in the API's shape.</summary>
    public static IResult Error(HttpRequest request, string description, int status = 400) => ApiErrors.Error(request, status, description);

    /// <summary>Stores the item under the id, replacing what was there; returns the stored copy.</summary>
    public static JsonObject Save(Store store, string collection, string id, JsonObject item)
    {
        var copy = item.DeepClone().AsObject();
        copy.Remove("id");
        copy.Insert(0, "id", id);
        store.Remove(collection, id);
        return store.Add(collection, copy);
    }

    /// <summary>Keeps an uploaded file and answers the address it is served from.</summary>
    public static async Task<string> Upload(Store store, HttpRequest request, IFormFile file)
    {
        using var buffer = new MemoryStream();
        await file.CopyToAsync(buffer);
        var stored = store.Add("uploadedFiles", new JsonObject
        {
            ["name"] = file.FileName,
            ["contentType"] = file.ContentType,
            ["data"] = Convert.ToBase64String(buffer.ToArray()),
        });
        return $"{request.Scheme}://{request.Host}/v1/PortalAdministration/Files/{Store.Str(stored, "id")}";
    }

    /// <summary>The item, or a JSON null when there is none (the API's answer for "not configured yet").</summary>
    private static IResult JsonOrNull(JsonObject item) => item == null ? Results.Text("null", "application/json") : Results.Json(item);

    private static string PanelOwner(HttpRequest request) =>
        Store.Str(ApiAuth.CurrentUser(request), "role") == "Reseller" ? ContextId(request) : null;

    private static List<JsonObject> PanelsOf(Store store, string owner) =>
        store.List("carouselPanels").Where(p => Store.Str(p, "ownerId") == owner).ToList();

    private static JsonObject AlertSettingsOf(Store store, string id)
    {
        var settings = store.Find("alertSettings", id) ?? new JsonObject { ["notificationSeverityThreshold"] = "High", ["alertTriggers"] = new JsonArray() };
        settings.Remove("id");
        return settings;
    }

    private static IResult GroupsError(Store store, HttpRequest request, List<JsonObject> groups)
    {
        if (groups == null || groups.Count == 0) return Error(request, "Choose at least one group.");
        var known = store.List("userGroups").Select(g => Store.Str(g, "id")).ToHashSet(StringComparer.OrdinalIgnoreCase);
        return known.Count > 0 && groups.FirstOrDefault(g => !known.Contains(Store.Str(g, "id"))) is { } unknown
            ? Error(request, $"There is no group {Store.Str(unknown, "id")}.")
            : null;
    }

    private static string NewSecret() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(30)).Replace('+', '-').Replace('/', '_');

    private static string Hint(string secret) => secret[..3] + new string('*', 12);

    /// <summary>The stored access as the API answers it: without its id, the secret only as its hint.</summary>
    private static JsonObject Masked(JsonObject access)
    {
        if (access == null) return null;
        var copy = access.DeepClone().AsObject();
        copy.Remove("id");
        return copy;
    }

    private static string CustomerOf(Store store, string owner) => store.Find("customers", owner) is null ? null : owner;
}
