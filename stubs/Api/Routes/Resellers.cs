// Stand-in: the portal API's routes for resellers, kept in the in-memory store.
using System.Text.Json;
using System.Text.Json.Nodes;
using static Api.ApiErrors;
using System.Text.RegularExpressions;

namespace Api.Routes;

public static class Resellers
{
    private static readonly string[] AccountFields =
        { "companyName", "country", "taxId", "addressLine1", "addressLine2", "city", "state", "zipCode", "firstName", "lastName", "email", "phone" };
    private static readonly string[] RequiredFields =
        { "companyName", "country", "addressLine1", "city", "state", "zipCode", "firstName", "lastName", "email", "phone" };
    private static readonly string[] RestrictedCompanyNames = { "inc", "ltd", "llc", "lda", "corp", "gmbh", "limited", "corporation" };
    private static readonly string[] RestrictedPersonNames = { "test", "admin", "nobody", "testing" };

    public static void MapResellers(this RouteGroupBuilder secured)
    {
        secured.MapGet("/Resellers", (HttpRequest request, Store store) =>
        {
            Rename(request, ("Company.Name", "companyName"), ("MpnId", "mpnId"), ("CustomDomain", "customDomain"));
            return Results.Json(Store.Page(InContext(store, request), request));
        });

        secured.MapGet("/Resellers/all", (HttpRequest request, Store store, string customerId, string providerInstanceId) =>
        {
            var ownerId = customerId is null ? null : Store.Str(store.Find("customers", customerId) ?? new JsonObject(), "resellerId");
            return Results.Json(new JsonArray(InContext(store, request)
                .Where(r => customerId is null || Same(Store.Str(r, "id"), ownerId))
                .Where(r => providerInstanceId is null || Relationships(r).Any(p =>
                    Same(Store.Str(p, "providerInstanceId"), providerInstanceId) && Store.Str(p, "status") == "Success"))
                .Select(r => (JsonNode)r).ToArray()));
        });

        // An unknown reseller reads as null, as an unknown customer does, which the page takes to the not-found page.
        secured.MapGet("/Resellers/{id}", (HttpRequest request, Store store, string id) => store.Find("resellers", id) is null
            ? Results.Text("null", "application/json") : Reseller(store, request, id, out var reseller) ?? Results.Json(reseller));

        secured.MapPost("/Resellers", (HttpRequest request, Store store, JsonObject body) =>
        {
            if (Store.Str(ApiAuth.CurrentUser(request), "role") != "CSP") return Error(request, 403, "Only the distributor can create resellers.");
            var refused = Refuse(body) ?? (Relationships(body).Any() ? null : "Choose at least one provider.");
            if (refused is null && store.List("resellers").Any(r => string.Equals(Store.Str(r, "companyName"), Store.Str(body, "companyName").Trim(), StringComparison.OrdinalIgnoreCase)))
                refused = $"A reseller named '{Store.Str(body, "companyName").Trim()}' already exists.";
            refused ??= Relationships(body).Select(p => Store.Str(p, "providerInstanceId"))
                .Where(pi => store.Find("providerInstances", pi) is null).Select(pi => $"Provider instance {pi} does not exist.").FirstOrDefault();
            refused ??= Relationships(body).Select(p => MarginError(Store.Prop(p, "priceMargin") as JsonObject)).FirstOrDefault(e => e is not null);
            if (refused is not null) return Error(request, 400, refused);

            var reseller = new JsonObject();
            foreach (var field in AccountFields.Append("internalIdentifier")) reseller[field] = Store.Str(body, field)?.Trim();
            reseller["name"] = reseller["companyName"]?.DeepClone();
            reseller["currency"] = "EUR";
            reseller["isActive"] = true;
            reseller["createdDate"] = DateTime.UtcNow.ToString("o");
            reseller["customDomain"] = null;
            reseller["providerResellers"] = new JsonArray(Relationships(body).Select(p => (JsonNode)Relationship(p)).ToArray());
            reseller["mpnId"] = MpnId(reseller);
            var created = store.Add("resellers", reseller);
            AuditLogs.Record(store, request, "CreateReseller", null, created, null, Store.Str(created, "id"));
            return Results.Json(created, statusCode: 201);
        });

        secured.MapMethods("/Resellers/{id}/account-info", new[] { "PATCH" }, (HttpRequest request, Store store, string id, JsonObject body) =>
        {
            if (Reseller(store, request, id, out var reseller) is { } notFound) return notFound;
            if (Refuse(body) is { } refused) return Error(request, 400, refused);
            var changes = new JsonObject();
            foreach (var field in AccountFields.Where(f => f != "country")) changes[field] = Store.Str(body, field)?.Trim();
            changes["name"] = changes["companyName"]?.DeepClone();
            return Change(store, request, "UpdateResellerAccountInfo", reseller, changes);
        });

        secured.MapMethods("/Resellers/{id}/internal-identifier", new[] { "PATCH" }, (HttpRequest request, Store store, string id, JsonObject body) =>
        {
            if (Reseller(store, request, id, out var reseller) is { } notFound) return notFound;
            var value = Store.Str(body, "internalIdentifier")?.Trim();
            if (value?.Length > 255) return Error(request, 400, "The internal identifier can have at most 255 characters.");
            return Change(store, request, "UpdateResellerInternalIdentifier", reseller, new JsonObject { ["internalIdentifier"] = value });
        });

        secured.MapPost("/Resellers/{id}/providers-instances", (HttpRequest request, Store store, string id, JsonObject body) =>
        {
            if (Reseller(store, request, id, out var reseller) is { } notFound) return notFound;
            var instanceId = Store.Str(body, "providerInstanceId");
            if (store.Find("providerInstances", instanceId) is null) return Error(request, 404, $"Provider instance {instanceId} does not exist.");
            if (Relationships(reseller).Any(p => Same(Store.Str(p, "providerInstanceId"), instanceId)))
                return Error(request, 409, "The reseller already has this provider instance.");
            if (MarginError(Store.Prop(body, "priceMargin") as JsonObject) is { } marginError) return Error(request, 400, marginError);
            var relationships = new JsonArray(Relationships(reseller).Append(Relationship(body)).Select(p => (JsonNode)p.DeepClone()).ToArray());
            var changes = new JsonObject { ["providerResellers"] = relationships };
            changes["mpnId"] = MpnId(changes);
            return Change(store, request, "AddResellerProviderInstance", reseller, changes);
        });

        secured.MapMethods("/Resellers/{id}/providers-instances/{instanceId}/margins", new[] { "PATCH" },
            (HttpRequest request, Store store, string id, string instanceId, JsonObject body) =>
        {
            if (Reseller(store, request, id, out var reseller) is { } notFound) return notFound;
            var relationships = Relationships(reseller).Select(p => p.DeepClone().AsObject()).ToList();
            var relationship = relationships.FirstOrDefault(p => Same(Store.Str(p, "providerInstanceId"), instanceId));
            if (relationship is null) return Error(request, 404, "The reseller does not have this provider instance.");
            var offerTypeMargins = Store.Prop(body, "offerTypeMargins") as JsonObject ?? new JsonObject();
            var marginError = new[] { Store.Prop(body, "margin") as JsonObject }.Concat(offerTypeMargins.Select(m => m.Value as JsonObject))
                .Select(m => MarginError(m)).FirstOrDefault(e => e is not null);
            if (marginError is not null) return Error(request, 400, marginError);
            relationship["priceMargin"] = Store.Prop(body, "margin")?.DeepClone();
            relationship["offerTypeMargins"] = offerTypeMargins.DeepClone();
            return Change(store, request, "UpdateResellerMargins", reseller,
                new JsonObject { ["providerResellers"] = new JsonArray(relationships.ToArray()) });
        });

        secured.MapGet("/Resellers/{id}/custom-domain", (HttpRequest request, Store store, string id) =>
            Reseller(store, request, id, out var reseller) ?? (Store.Prop(reseller, "customDomain") is { } domain ? Results.Json(domain) : JsonNull));

        secured.MapPost("/Resellers/{id}/custom-domain", (HttpRequest request, Store store, string id, JsonObject body) =>
        {
            if (Reseller(store, request, id, out var reseller) is { } notFound) return notFound;
            var domain = Store.Str(body, "customDomain")?.Trim().ToLowerInvariant();
            if (domain is null || !Regex.IsMatch(domain, @"^(?!-)[a-z0-9-]+(\.[a-z0-9-]+)+$"))
                return Error(request, 400, $"'{domain}' is not a valid domain name.");
            if (store.List("resellers").Any(r => !Same(Store.Str(r, "id"), id) && Store.Prop(r, "customDomain") is JsonObject d && Store.Str(d, "customDomain") == domain))
                return Error(request, 409, $"The domain '{domain}' is already used by another reseller.");
            return Change(store, request, "RegisterResellerCustomDomain", reseller,
                new JsonObject { ["customDomain"] = new JsonObject { ["customDomain"] = domain, ["status"] = "AwaitingUserInput" } });
        });

        secured.MapPost("/Resellers/{id}/custom-domain/validate", (HttpRequest request, Store store, string id, JsonObject body) =>
        {
            if (Reseller(store, request, id, out var reseller) is { } notFound) return notFound;
            if (Store.Prop(reseller, "customDomain") is not JsonObject registered
                || Store.Str(registered, "customDomain") != Store.Str(body, "customDomain")?.Trim().ToLowerInvariant())
                return Error(request, 400, "Register the domain before validating it.");
            return Change(store, request, "ValidateResellerCustomDomain", reseller,
                new JsonObject { ["customDomain"] = new JsonObject { ["customDomain"] = Store.Str(registered, "customDomain"), ["status"] = "Processing" } });
        });

        secured.MapGet("/Resellers/{id}/custom-domain/dns-records", (HttpRequest request, Store store, string id, string customDomain) =>
        {
            if (Reseller(store, request, id, out var reseller) is { } notFound) return notFound;
            if (Store.Prop(reseller, "customDomain") is not JsonObject registered || Store.Str(registered, "status") != "AwaitingUserInput"
                || Store.Str(registered, "customDomain") != customDomain?.ToLowerInvariant())
                return JsonNull;
            return Results.Json(new JsonArray(
                new JsonObject { ["type"] = "CNAME", ["name"] = customDomain, ["value"] = "portal.cloudcockpit.example" },
                new JsonObject { ["type"] = "TXT", ["name"] = "asuid." + customDomain, ["value"] = id.Replace("-", "").ToUpperInvariant() }));
        });
    }

    private static readonly IResult JsonNull = Results.Text("null", "application/json");

    /// <summary>Renames the values of searchField and sortPropertyName that the Spa sends to the store's property names.</summary>
    internal static void Rename(HttpRequest request, params (string From, string To)[] names)
    {
        var query = request.Query.ToDictionary(q => q.Key, q => q.Value);
        foreach (var key in new[] { "searchField", "sortPropertyName" })
            if (query.TryGetValue(key, out var value) && names.FirstOrDefault(n => n.From == value).To is { } to) query[key] = to;
        request.Query = new QueryCollection(query);
    }

    private static bool Same(string a, string b) => a is not null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    private static List<JsonObject> InContext(Store store, HttpRequest request)
    {
        var user = ApiAuth.CurrentUser(request);
        return store.List("resellers").Where(r => Store.Str(user, "role") == "CSP"
            || Store.Str(user, "role") == "Reseller" && Same(Store.Str(r, "id"), Store.Str(user, "contextId"))).ToList();
    }

    /// <summary>Finds a reseller the signed-in user may see; null when found, otherwise the error answer.</summary>
    private static IResult Reseller(Store store, HttpRequest request, string id, out JsonObject reseller)
    {
        reseller = InContext(store, request).FirstOrDefault(r => Same(Store.Str(r, "id"), id));
        return reseller is null ? Error(request, 404, $"Reseller {id} was not found.") : null;
    }

    private static IEnumerable<JsonObject> Relationships(JsonObject reseller) =>
        (Store.Prop(reseller, "providerResellers") as JsonArray)?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>();

    private static JsonObject Relationship(JsonObject body) => new()
    {
        ["providerInstanceId"] = Store.Str(body, "providerInstanceId"),
        ["status"] = "Success",
        ["priceMargin"] = Store.Prop(body, "priceMargin")?.DeepClone(),
        ["offerTypeMargins"] = Store.Prop(body, "offerTypeMargins")?.DeepClone() ?? new JsonObject(),
        ["resellerProviderData"] = Store.Str(body, "resellerProviderData"),
    };

    /// <summary>The reseller's Microsoft partner id: the indirect reseller id given on one of its provider instances.</summary>
    private static string MpnId(JsonObject reseller) => Relationships(reseller)
        .Select(p => Store.Str(p, "resellerProviderData")).Where(d => d?.StartsWith('{') == true)
        .Select(d => Store.Str(JsonNode.Parse(d).AsObject(), "IndirectResellerId")).FirstOrDefault(m => m is not null);

    /// <summary>Why the account data is refused (a required field empty, a bad e-mail, a restricted name), or null.</summary>
    private static string Refuse(JsonObject body)
    {
        var empty = RequiredFields.FirstOrDefault(f => string.IsNullOrWhiteSpace(Store.Str(body, f)));
        if (empty is not null) return $"The field {empty} is required.";
        if (!Regex.IsMatch(Store.Str(body, "email"), @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) return "The e-mail is not valid.";
        if (RestrictedCompanyNames.Contains(Store.Str(body, "companyName").Trim().ToLowerInvariant()))
            return $"The company name '{Store.Str(body, "companyName").Trim()}' is not allowed.";
        var person = new[] { "firstName", "lastName" }.FirstOrDefault(f => RestrictedPersonNames.Contains(Store.Str(body, f).Trim().ToLowerInvariant()));
        return person is null ? null : $"The name '{Store.Str(body, person).Trim()}' is not allowed.";
    }

    /// <summary>Why a price margin is refused (no rule or value, below 0, 1000 or more, 100 or more as a Margin), or null.</summary>
    private static string MarginError(JsonObject margin)
    {
        var rule = margin is null ? null : Store.Str(margin, "marginRule");
        var value = margin is null ? null : Store.Prop(margin, "value") is JsonValue v && v.GetValueKind() == JsonValueKind.Number ? v.GetValue<decimal>() : (decimal?)null;
        if (rule is null || value is null) return "The margin rule and the margin are required.";
        return value < 0 || value >= 1000 || rule == "Margin" && value >= 100 ? $"The margin {value} is not valid for the rule {rule}." : null;
    }

    /// <summary>Stores the changes to a reseller, records them in the audit log and answers with the reseller.</summary>
    private static IResult Change(Store store, HttpRequest request, string operation, JsonObject reseller, JsonObject changes)
    {
        var old = new JsonObject(changes.Select(c => KeyValuePair.Create(c.Key, Store.Prop(reseller, c.Key)?.DeepClone())));
        var updated = store.Update("resellers", Store.Str(reseller, "id"), changes);
        AuditLogs.Record(store, request, operation, old, changes, null, Store.Str(reseller, "id"));
        return Results.Json(updated);
    }
}
