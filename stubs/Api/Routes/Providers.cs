// Stand-in: the portal API's routes for providers, provider instances and their customers, kept in the in-memory store.
using System.Text.Json.Nodes;
using static Api.ApiErrors;

namespace Api.Routes;

public static class Providers
{
    public static void MapProviders(this RouteGroupBuilder secured)
    {
        secured.MapGet("/Providers", (Store store) => Results.Json(store.List("providers")));

        secured.MapGet("/Providers/Instances", (HttpRequest request, Store store) =>
            Results.Json(Store.Page(Active(store).Select(pi => InstanceView(store, pi)), request)));

        secured.MapGet("/Providers/Instances/SupportLicenseLegacyOfferType", (HttpRequest request, Store store) =>
            Results.Json(Store.Page(Active(store).Where(pi => (Store.Prop(pi, "offerTypes") as JsonArray)?.Any(t => t?.ToString() == "LicenseLegacy") == true)
                .Select(pi => InstanceView(store, pi)), request)));

        // An unknown provider instance reads as null, as an unknown customer does, which the pages take to the not-found page.
        secured.MapGet("/Providers/Instances/{id:guid}", (Store store, string id) =>
            store.Find("providerInstances", id) is { } instance
                ? Results.Json(InstanceView(store, instance))
                : Results.Text("null", "application/json"));

        // The customers the provider instance has that are not yet in the portal, in the user's (or the given reseller's) context.
        secured.MapGet("/Providers/Instances/{id:guid}/customers", (HttpRequest request, Store store, string id, string resellerId) =>
        {
            var imported = store.List("customers").Where(c => (bool?)Store.Prop(c, "isDeleted") != true)
                .Select(c => Store.Str(c, "microsoftTenantId")).Where(t => t is not null).ToHashSet(StringComparer.OrdinalIgnoreCase);
            var owner = ResellerContext(request, resellerId);
            var customers = store.List("providerInstanceCustomers")
                .Where(c => string.Equals(Store.Str(c, "providerInstanceId"), id, StringComparison.OrdinalIgnoreCase) && !imported.Contains(Store.Str(c, "id")))
                .Where(c => owner is null || string.Equals(Store.Str(c, "resellerId"), owner, StringComparison.OrdinalIgnoreCase))
                .Select(c => new JsonObject { ["id"] = Store.Str(c, "id"), ["companyName"] = Store.Str(c, "companyName"), ["domain"] = Store.Str(c, "domain") });
            return Results.Json(Store.Page(customers, request));
        });

        secured.MapGet("/Providers/Instances/{id:guid}/customers/{customerId}/subscriptions", (HttpRequest request, Store store, string id, string customerId) =>
            ProviderCustomer(store, request, id, customerId, out var customer)
                ?? Results.Json(new JsonArray((Store.Prop(customer, "subscriptions") as JsonArray ?? new JsonArray())
                    .Select(s => (JsonNode)new JsonObject { ["name"] = Store.Str(s.AsObject(), "name"), ["term"] = Store.Str(s.AsObject(), "term"), ["quantity"] = Store.Prop(s.AsObject(), "quantity")?.DeepClone() })
                    .ToArray())));

        // Imports the provider's customer into the portal with its subscriptions; answers the new customer's id.
        secured.MapPost("/Providers/Instances/{id:guid}/customers/{customerId}/import", (HttpRequest request, Store store, string id, string customerId, string resellerId) =>
        {
            if (ProviderCustomer(store, request, id, customerId, out var source) is { } notFound) return notFound;
            if (store.List("customers").Any(c => (bool?)Store.Prop(c, "isDeleted") != true && string.Equals(Store.Str(c, "microsoftTenantId"), customerId, StringComparison.OrdinalIgnoreCase)))
                return Error(request, 409, $"{Store.Str(source, "companyName")} is already a customer of the portal.");
            var instance = store.Find("providerInstances", id);
            var owner = ResellerContext(request, resellerId) ?? Store.Str(source, "resellerId");
            var customer = new JsonObject();
            foreach (var field in new[] { "companyName", "country", "addressLine1", "city", "state", "zip", "firstName", "lastName", "email", "phone" })
                customer[field] = Store.Str(source, field);
            customer["name"] = Store.Str(source, "companyName");
            customer["resellerId"] = owner;
            customer["isDeleted"] = false;
            customer["createdDate"] = DateTime.UtcNow.ToString("o");
            var domain = Store.Str(source, "domain")?.Split('.')[0];
            Customers.AddProviderCustomer(customer, new JsonObject
            {
                ["providerInstanceId"] = id,
                ["instanceProviderId"] = Store.Str(instance, "instanceProviderId"),
                ["providerCustomerData"] = new JsonObject { ["Domain"] = domain, ["Segments"] = new JsonArray() }.ToJsonString(),
            }, owner ?? "direct", customerId);
            var created = store.Add("customers", customer);
            var createdId = Store.Str(created, "id");
            foreach (var subscription in (Store.Prop(source, "subscriptions") as JsonArray ?? new JsonArray()).OfType<JsonObject>())
            {
                var offer = store.List("offers").FirstOrDefault(o => Store.Str(o, "providerInstanceId") == id && Store.Str(o, "name") == Store.Str(subscription, "name"));
                var term = Store.Str(subscription, "term");
                store.Add("subscriptions", new JsonObject
                {
                    ["customerId"] = createdId,
                    ["offerId"] = offer is null ? null : Store.Str(offer, "id"),
                    ["providerInstanceId"] = id,
                    ["name"] = Store.Str(subscription, "name"),
                    ["quantity"] = Store.Prop(subscription, "quantity")?.DeepClone(),
                    ["status"] = "Active",
                    ["autoRenew"] = true,
                    ["startDate"] = DateTime.UtcNow.Date.ToString("o"),
                    ["endDate"] = term switch { "P1M" => DateTime.UtcNow.Date.AddMonths(1).ToString("o"), "P1Y" => DateTime.UtcNow.Date.AddYears(1).ToString("o"), "P3Y" => DateTime.UtcNow.Date.AddYears(3).ToString("o"), _ => null },
                    ["hasPec"] = false,
                    ["consumptionOutdated"] = false,
                });
            }
            AuditLogs.Record(store, request, "ImportCustomer", null, created, createdId, owner);
            return Results.Json(createdId);
        });
    }

    /// <summary>A provider instance as the Spa's ProviderInstanceViewModel (its provider data as a JSON string).</summary>
    public static JsonObject InstanceView(Store store, JsonObject instance)
    {
        var provider = store.Find("providers", Store.Str(instance, "providerId") ?? "");
        return new JsonObject
        {
            ["id"] = Store.Str(instance, "id"),
            ["alias"] = Store.Str(instance, "name"),
            ["instanceProviderId"] = Store.Str(instance, "instanceProviderId") ?? Store.Str(instance, "partnerTenantId"),
            ["imageUrl"] = Store.Str(instance, "imageUrl"),
            ["providerData"] = Store.Prop(instance, "providerData")?.ToJsonString(),
            ["offerTypes"] = Store.Prop(instance, "offerTypes")?.DeepClone() ?? new JsonArray(),
            ["supportedCountries"] = Store.Prop(instance, "supportedCountries")?.DeepClone() ?? new JsonArray("None"),
            ["provider"] = provider ?? new JsonObject { ["name"] = Store.Str(instance, "providerType") },
        };
    }

    private static IEnumerable<JsonObject> Active(Store store) =>
        store.List("providerInstances").Where(pi => (bool?)Store.Prop(pi, "isActive") != false);

    /// <summary>The reseller whose customers the user works with: its own for a reseller, the given one for a distributor.</summary>
    private static string ResellerContext(HttpRequest request, string resellerId)
    {
        var user = ApiAuth.CurrentUser(request);
        return Store.Str(user, "role") == "Reseller" ? Store.Str(user, "contextId") : string.IsNullOrEmpty(resellerId) ? null : resellerId;
    }

    private static IResult ProviderCustomer(Store store, HttpRequest request, string id, string customerId, out JsonObject customer)
    {
        customer = store.List("providerInstanceCustomers").FirstOrDefault(c =>
            string.Equals(Store.Str(c, "providerInstanceId"), id, StringComparison.OrdinalIgnoreCase) && string.Equals(Store.Str(c, "id"), customerId, StringComparison.OrdinalIgnoreCase));
        return customer is null ? Error(request, 404, $"The provider instance has no customer {customerId}.") : null;
    }
}
