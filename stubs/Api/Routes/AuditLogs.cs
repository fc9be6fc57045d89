// Stand-in: the portal API's audit-log routes; the other routes record here each change they make to the store.
using System.Globalization;
using System.Text.Json.Nodes;

namespace Api.Routes;

public static class AuditLogs
{
    public static void MapAuditLogs(this RouteGroupBuilder secured)
    {
        // Newest first; filters: startDate, endDate, operations (a|b), status, customer and reseller (part of the name).
        secured.MapGet("/AuditLogs", (HttpRequest request, Store store) =>
        {
            var query = request.Query;
            var operations = ((string)query["operations"])?.Split('|');
            var logs = InContext(store, request)
                .Where(l => !DateTime.TryParse(query["startDate"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var start) || Time(l) >= start)
                .Where(l => !DateTime.TryParse(query["endDate"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var end) || Time(l) <= end)
                .Where(l => operations is null || operations.Contains(Store.Str(l, "operation")))
                .Where(l => string.IsNullOrEmpty(query["status"]) || Store.Str(l, "status") == query["status"])
                .Where(l => Matches(l, "customer", query["customer"]) && Matches(l, "reseller", query["reseller"]))
                .OrderByDescending(Time);
            return Results.Json(Store.Page(logs, request));
        });

        secured.MapGet("/AuditLogs/operations", (HttpRequest request, Store store) => Results.Json(new JsonArray(
            InContext(store, request).Select(l => Store.Str(l, "operation")).Distinct().Order().Select(o => (JsonNode)o).ToArray())));
    }

    /// <summary>Records a change made by the signed-in user: what was done, to whom, and the values before and after.</summary>
    public static void Record(Store store, HttpRequest request, string operation, JsonObject oldValues, JsonObject newValues,
        string customerId = null, string resellerId = null)
    {
        var customer = customerId is null ? null : store.Find("customers", customerId);
        resellerId ??= customer is null ? null : Store.Str(customer, "resellerId");
        var reseller = resellerId is null ? null : store.Find("resellers", resellerId);
        store.Add("auditLogs", new JsonObject
        {
            ["timestamp"] = DateTime.UtcNow.ToString("o"),
            ["operation"] = operation,
            ["status"] = "Succeded",
            ["origin"] = "Portal",
            ["user"] = Store.Str(ApiAuth.CurrentUser(request), "name"),
            ["userId"] = Store.Str(ApiAuth.CurrentUser(request), "id"),
            ["customerId"] = customerId,
            ["customer"] = customer is null ? null : Store.Str(customer, "name"),
            ["resellerId"] = resellerId,
            ["reseller"] = reseller is null ? null : Store.Str(reseller, "companyName") ?? Store.Str(reseller, "name"),
            ["correlationId"] = Guid.TryParse(request.Headers["X-Correlation-Id"].ToString(), out var id) ? id.ToString() : null,
            ["oldValues"] = Pascal(oldValues),
            ["newValues"] = Pascal(newValues),
        });
    }

    /// <summary>A copy whose property names start upper-case, as the API's audit log keeps them (the Spa humanizes them).</summary>
    private static JsonNode Pascal(JsonNode node) => node switch
    {
        JsonObject o => new JsonObject(o.Select(p => KeyValuePair.Create(p.Key.Length == 0 ? p.Key : char.ToUpperInvariant(p.Key[0]) + p.Key[1..], Pascal(p.Value)))),
        JsonArray a => new JsonArray(a.Select(Pascal).ToArray()),
        _ => node?.DeepClone(),
    };

    private static DateTime Time(JsonObject log) =>
        DateTime.Parse(Store.Str(log, "timestamp"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);

    private static bool Matches(JsonObject log, string field, string text) =>
        string.IsNullOrWhiteSpace(text) || Store.Str(log, field)?.Contains(text.Trim(), StringComparison.OrdinalIgnoreCase) == true;

    /// <summary>The logs the user may see: all (CSP), those of the reseller and its customers, or those of the user's customer.</summary>
    private static IEnumerable<JsonObject> InContext(Store store, HttpRequest request)
    {
        var user = ApiAuth.CurrentUser(request);
        var field = Store.Str(user, "role") switch { "CSP" => null, "Reseller" => "resellerId", _ => "customerId" };
        return store.List("auditLogs").Where(l => field is null
            || string.Equals(Store.Str(l, field), Store.Str(user, "contextId"), StringComparison.OrdinalIgnoreCase));
    }
}
