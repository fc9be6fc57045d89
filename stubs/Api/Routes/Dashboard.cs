// Stand-in: the home page's counts, carousel and alert severities, computed from the store for the signed-in user's context.
using System.Text.Json.Nodes;

namespace Api.Routes;

public static class Dashboard
{
    public static void MapDashboard(this RouteGroupBuilder secured)
    {
        secured.MapGet("/Dashboard/Summary", (HttpRequest request, Store store) =>
        {
            var user = ApiAuth.CurrentUser(request);
            var role = Store.Str(user, "role");
            var customers = CustomersInContext(store, user);
            var subscriptions = SubscriptionsOf(store, customers);
            var seesRisks = role != "Customer";
            return Results.Json(new JsonObject
            {
                ["resellersCount"] = role == "CSP" ? store.List("resellers").Count : null,
                ["customersCount"] = role != "Customer" ? customers.Count : null,
                ["subscriptionsCount"] = subscriptions.Count,
                ["seatsCount"] = subscriptions.Sum(s => (int?)Store.Prop(s, "quantity") ?? 0),
                ["outdatedSubscriptionConsumptionsCount"] = seesRisks ? subscriptions.Count(s => (bool?)Store.Prop(s, "consumptionOutdated") == true) : null,
                ["subscriptionWithoutPECCount"] = seesRisks ? subscriptions.Count(s => (bool?)Store.Prop(s, "hasPec") == false) : null,
            });
        });

        secured.MapGet("/Dashboard/Carousel", (HttpRequest request, Store store) =>
        {
            var role = Store.Str(ApiAuth.CurrentUser(request), "role");
            var access = role == "Reseller" ? "resellerAccess" : role == "Customer" ? "customerAccess" : null;
            var panels = store.List("carouselPanels").Where(p => access is null || (bool?)Store.Prop(p, access) == true);
            return Results.Json(new JsonArray(panels.Select(p => (JsonNode)new JsonObject
            {
                ["imageUrl"] = Store.Str(p, "imageUrl"),
                ["link"] = Store.Str(p, "link"),
            }).ToArray()));
        });

        secured.MapGet("/Alerts/SeverityCount", (HttpRequest request, Store store) =>
        {
            var customerIds = CustomersInContext(store, ApiAuth.CurrentUser(request)).Select(c => Store.Str(c, "id")).ToHashSet();
            var unresolved = store.List("alerts")
                .Where(a => customerIds.Contains(Store.Str(a, "customerId")) && Store.Str(a, "status") != "Resolved").ToList();
            return Results.Json(new JsonArray(new[] { "high", "medium", "low", "informational" }.Select(severity => (JsonNode)new JsonObject
            {
                ["name"] = severity,
                ["value"] = unresolved.Count(a => string.Equals(Store.Str(a, "severity"), severity, StringComparison.OrdinalIgnoreCase)),
            }).ToArray()));
        });
    }

    /// <summary>The customers the user may see: all (CSP), the reseller's, or the user's own.</summary>
    public static List<JsonObject> CustomersInContext(Store store, JsonObject user)
    {
        var contextId = Store.Str(user, "contextId");
        var customers = store.List("customers").Where(c => (bool?)Store.Prop(c, "isDeleted") != true);
        return Store.Str(user, "role") switch
        {
            "CSP" => customers.ToList(),
            "Reseller" => customers.Where(c => Store.Str(c, "resellerId") == contextId).ToList(),
            _ => customers.Where(c => Store.Str(c, "id") == contextId).ToList(),
        };
    }

    private static List<JsonObject> SubscriptionsOf(Store store, List<JsonObject> customers)
    {
        var ids = customers.Select(c => Store.Str(c, "id")).ToHashSet();
        return store.List("subscriptions").Where(s => ids.Contains(Store.Str(s, "customerId"))).ToList();
    }
}
