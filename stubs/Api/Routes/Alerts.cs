// Stand-in: the portal API's risk-centre routes (alerts, outdated Azure consumptions, subscriptions without PEC and their
// exports), computed from the in-memory store for the signed-in user's context. Exports add a file through Reports.AddReportFile.
using System.Text.Json.Nodes;
using static Api.ApiErrors;

namespace Api.Routes;

public static class Alerts
{
    public static void MapAlerts(this RouteGroupBuilder secured)
    {
        secured.MapGet("/Alerts", (HttpRequest request, Store store) =>
            Results.Json(Store.Page(FilteredAlerts(store, request), request)));

        secured.MapGet("/Alerts/UnresolvedCount", (HttpRequest request, Store store) =>
            Results.Json(AlertsInContext(store, request).Count(a => Store.Str(a, "status") != "Resolved")));

        secured.MapGet("/Alerts/LastSevenDaysCount", (HttpRequest request, Store store) =>
            Results.Json(AlertsInContext(store, request).Count(a =>
                DateTime.TryParse(Store.Str(a, "startDate"), out var start) && start >= DateTime.UtcNow.AddDays(-7))));

        secured.MapPut("/Alerts/{id}/Resolution", (string id, JsonObject body, HttpRequest request, Store store) =>
        {
            var alert = AlertsInContext(store, request).FirstOrDefault(a => Store.Str(a, "id") == id);
            if (alert is null) return Error(request, 404, "The alert does not exist.", "EntityNotFoundException");
            var resolution = Store.Str(body, "resolution");
            if (resolution is not ("Fixed" or "Dismissed")) return Error(request, 400, "The resolution is not valid.", "ValidationException");
            if (Store.Str(alert, "status") == "Resolved") return Error(request, 409, "The alert is already resolved.", "ConflictException");

            var changes = new JsonObject { ["resolution"] = resolution, ["status"] = "Resolved" };
            store.Update("alerts", id, changes);
            AuditLogs.Record(store, request, "Update alert resolution",
                new JsonObject { ["resolution"] = Store.Str(alert, "resolution"), ["status"] = Store.Str(alert, "status") },
                changes, Store.Str(alert, "customerId"));
            return Results.NoContent();
        });

        secured.MapPost("/Alerts/Export", (HttpRequest request, Store store) =>
        {
            var alerts = FilteredAlerts(store, request);
            if (!string.IsNullOrWhiteSpace(request.Query["sortPropertyName"]))
                alerts = Store.Page(alerts, request)["items"]!.AsArray().Select(a => a!.AsObject()).ToList();
            return AddReportFile(store, request, "Alerts", null,
                ["Policy", "Entity", "EntityId", "Status", "StartDate", "LastObserved", "Severity", "Resolution"],
                alerts.Select(a => new[] { "policy", "entityName", "entityId", "status", "startDate", "lastDetected", "severity", "resolution" }
                    .Select(p => Store.Str(a, p)).ToArray()));
        });

        secured.MapGet("/Subscriptions/outdated-consumptions", (HttpRequest request, Store store) =>
            Results.Json(Store.Page(OutdatedConsumptions(store, request, request.Query["providerInstanceId"]), request)));

        secured.MapGet("/Subscriptions/outdated-consumptions/count", (HttpRequest request, Store store) =>
            Results.Json(OutdatedConsumptions(store, request, null).Count));

        secured.MapPost("/Subscriptions/outdated-consumptions/report-file", (HttpRequest request, Store store) =>
        {
            string providerInstanceId = request.Query["providerInstanceId"];
            if (store.Find("providerInstances", providerInstanceId) is null)
                return Error(request, 404, "The provider instance does not exist.", "EntityNotFoundException");
            return AddReportFile(store, request, "OutdatedSubscriptionConsumptions", providerInstanceId,
                ["LastUpdate", "Subscription", "Reseller", "Customer"],
                OutdatedConsumptions(store, request, providerInstanceId).Select(s => new[] { "lastUpdate", "subscriptionName", "resellerName", "customerName" }
                    .Select(p => Store.Str(s, p)).ToArray()));
        });

        secured.MapGet("/Subscriptions/without-pec", (HttpRequest request, Store store) =>
            Results.Json(Store.Page(WithoutPec(store, request), request)));

        secured.MapGet("/Subscriptions/without-pec/count", (HttpRequest request, Store store) =>
            Results.Json(WithoutPec(store, request).Count));

        secured.MapPost("/Subscriptions/without-pec/export", (HttpRequest request, Store store) =>
            AddReportFile(store, request, "SubscriptionsWithoutPec", null, ["Subscription", "Reseller", "Customer"],
                WithoutPec(store, request).Select(s => new[] { "subscriptionName", "resellerName", "customerName" }
                    .Select(p => Store.Str(s, p)).ToArray())));

        secured.MapGet("/Customers/{customerId}/Subscriptions/{subscriptionId}/resources-without-pec",
            (string customerId, string subscriptionId, HttpRequest request, Store store) =>
            {
                var subscription = SubscriptionsInContext(store, request)
                    .FirstOrDefault(s => Store.Str(s, "id") == subscriptionId && Store.Str(s, "customerId") == customerId);
                if (subscription is null) return Error(request, 404, "The subscription does not exist.", "EntityNotFoundException");
                return Results.Json(Store.Prop(subscription, "resourcesWithoutPec") ?? new JsonArray());
            });
    }

    /// <summary>The alerts of the customers in the user's context, shaped as the portal's alert view model.</summary>
    private static List<JsonObject> AlertsInContext(Store store, HttpRequest request)
    {
        var customerIds = Dashboard.CustomersInContext(store, ApiAuth.CurrentUser(request)).Select(c => Store.Str(c, "id")).ToHashSet();
        return store.List("alerts").Where(a => customerIds.Contains(Store.Str(a, "customerId"))).Select(a => new JsonObject
        {
            ["id"] = Store.Str(a, "id"),
            ["customerId"] = Store.Str(a, "customerId"),
            ["policy"] = Store.Str(a, "policy"),
            ["entityId"] = Store.Str(a, "entityId"),
            ["entityName"] = Store.Str(a, "entityName"),
            ["status"] = Store.Str(a, "status"),
            ["startDate"] = Store.Str(a, "createdDate"),
            ["lastDetected"] = Store.Str(a, "lastDetected") ?? Store.Str(a, "createdDate"),
            ["severity"] = Store.Str(a, "severity"),
            ["resolution"] = Store.Str(a, "resolution") ?? "None",
            ["alertTriggerData"] = Store.Str(a, "alertTriggerData"),
        }).ToList();
    }

    /// <summary>The alerts matching searchText (entity name or id) and the severities, statuses and policies asked for (none: any).</summary>
    private static List<JsonObject> FilteredAlerts(Store store, HttpRequest request)
    {
        var query = request.Query;
        string search = query["searchText"];
        bool In(JsonObject alert, string field, string parameter) =>
            query[parameter].Count == 0 || query[parameter].Contains(Store.Str(alert, field), StringComparer.OrdinalIgnoreCase);
        return AlertsInContext(store, request).Where(a =>
            (string.IsNullOrWhiteSpace(search) || $"{Store.Str(a, "entityName")} {Store.Str(a, "entityId")}".Contains(search, StringComparison.OrdinalIgnoreCase))
            && In(a, "severity", "severities") && In(a, "status", "statuses") && In(a, "policy", "policies")).ToList();
    }

    private static List<JsonObject> SubscriptionsInContext(Store store, HttpRequest request)
    {
        var customerIds = Dashboard.CustomersInContext(store, ApiAuth.CurrentUser(request)).Select(c => Store.Str(c, "id")).ToHashSet();
        return store.List("subscriptions").Where(s => customerIds.Contains(Store.Str(s, "customerId"))).ToList();
    }

    /// <summary>The subscriptions in context (of the resellerId asked for, if any) that match, as rows naming their customer and reseller.</summary>
    private static List<JsonObject> RiskRows(Store store, HttpRequest request, Func<JsonObject, bool> match, Func<JsonObject, JsonObject> row)
    {
        string resellerId = request.Query["resellerId"];
        var rows = new List<JsonObject>();
        foreach (var subscription in SubscriptionsInContext(store, request).Where(match))
        {
            var customer = store.Find("customers", Store.Str(subscription, "customerId"));
            var reseller = store.Find("resellers", Store.Str(customer, "resellerId"));
            if (!string.IsNullOrEmpty(resellerId) && !string.Equals(Store.Str(customer, "resellerId"), resellerId, StringComparison.OrdinalIgnoreCase)) continue;
            var item = row(subscription);
            item["subscriptionName"] = Store.Str(subscription, "name");
            item["customerId"] = Store.Str(customer, "id");
            item["customerName"] = Store.Str(customer, "name");
            item["resellerId"] = reseller is null ? null : Store.Str(reseller, "id");
            item["resellerName"] = reseller is null ? null : Store.Str(reseller, "name");
            rows.Add(item);
        }
        return rows;
    }

    private static List<JsonObject> OutdatedConsumptions(Store store, HttpRequest request, string providerInstanceId) =>
        RiskRows(store, request,
            s => (bool?)Store.Prop(s, "consumptionOutdated") == true && (providerInstanceId is null ||
                string.Equals(Store.Str(store.Find("offers", Store.Str(s, "offerId")) ?? new JsonObject(), "providerInstanceId"), providerInstanceId, StringComparison.OrdinalIgnoreCase)),
            s => new JsonObject
            {
                ["id"] = Store.Str(s, "id"),
                ["parentSubscriptionId"] = Store.Str(s, "parentSubscriptionId"),
                ["lastUpdate"] = Store.Str(s, "consumptionLastUpdate"),
            });

    private static List<JsonObject> WithoutPec(Store store, HttpRequest request) =>
        RiskRows(store, request, s => (bool?)Store.Prop(s, "hasPec") == false, s => new JsonObject { ["subscriptionId"] = Store.Str(s, "id") });

    /// <summary>Stores a generated report file (a CSV of the rows) for the user's context, as Reports serves them.</summary>
    private static IResult AddReportFile(Store store, HttpRequest request, string reportType, string providerInstanceId,
        string[] header, IEnumerable<string[]> rows)
    {
        var csv = Offers.Csv(header, rows, ",");
        var user = ApiAuth.CurrentUser(request);
        var role = Store.Str(user, "role");
        var file = Reports.AddReportFile(store, reportType, null, providerInstanceId, $"{reportType}-{DateTime.UtcNow:yyyyMMddHHmmss}.csv", csv,
            role == "Reseller" ? Store.Str(user, "contextId") : role == "Customer" ? Store.Str(user, "contextResellerId") : null,
            role == "Customer" ? Store.Str(user, "contextId") : null);
        AuditLogs.Record(store, request, "Request report file", null, new JsonObject { ["reportType"] = reportType, ["id"] = Store.Str(file, "id") });
        return Results.Json(new JsonObject { ["id"] = Store.Str(file, "id") });
    }
}
