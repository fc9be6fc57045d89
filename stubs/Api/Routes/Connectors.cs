// Stand-in: the portal API's routes for connectors, connections and their mappings, kept in the in-memory store.
// A connection belongs to the context (distributor or reseller) of the user who created it ("ownerId"). Autotask itself
// can't be had: its companies, services and contracts are the seeded "autotaskCompanies", "autotaskServices" and
// "autotaskContracts". Mappings are stored in "connectionCustomers", "connectionOffers" and "connectionSubscriptions".
using System.Text.Json.Nodes;
using static Api.ApiErrors;

namespace Api.Routes;

public static class Connectors
{
    private const string Connection = "/Connectors/Connections/{connectionId}";

    public static void MapConnectors(this RouteGroupBuilder secured)
    {
        secured.MapGet("/Connectors", (Store store) => Results.Json(new JsonArray(store.List("connectors").Select(c => c.DeepClone()).ToArray())));

        secured.MapGet("/Connectors/{connectorId:int}", (string connectorId, Store store) =>
            store.Find("connectors", connectorId) is { } connector ? Results.Json(connector) : Results.NotFound());

        secured.MapGet("/Connectors/Connections", (HttpRequest request, Store store) =>
            Results.Json(new JsonArray(ConnectionsInContext(store, request).Select(c => (JsonNode)View(c)).ToArray())));

        secured.MapGet(Connection, (string connectionId, HttpRequest request, Store store) =>
            FindConnection(store, request, connectionId) is { } connection ? Results.Json(View(connection)) : Results.NotFound());

        secured.MapPost("/Connectors/Connections", (JsonObject body, HttpRequest request, Store store) =>
        {
            var alias = Store.Str(body, "alias")?.Trim();
            if (string.IsNullOrEmpty(alias)) return Error(request, 400, "The alias is required.", "ValidationException");
            var connector = store.Find("connectors", Store.Str(body, "connectorId"));
            if (connector is null) return Error(request, 404, "The connector does not exist.", "EntityNotFoundException");
            var data = Store.Prop(body, "connectionData") as JsonObject ?? new JsonObject();
            var missing = new[] { "Username", "Secret", "IntegrationCode" }.Where(f => string.IsNullOrWhiteSpace(Store.Str(data, f))).ToList();
            if (Store.Str(connector, "name") == "Autotask" && missing.Count > 0)
                return Error(request, 400, $"Autotask refused the credentials: {string.Join(", ", missing)} missing.", "ValidationException");
            if (ConnectionsInContext(store, request).Any(c => string.Equals(Store.Str(c, "alias"), alias, StringComparison.OrdinalIgnoreCase)))
                return Error(request, 409, $"A connection named {alias} already exists.", "ConflictException");

            var connection = store.Add("connectorConnections", new JsonObject
            {
                ["alias"] = alias,
                ["connectorId"] = Store.Prop(connector, "id")!.DeepClone(),
                ["connectorName"] = Store.Str(connector, "name"),
                ["ownerId"] = Store.Str(ApiAuth.CurrentUser(request), "contextId"),
                ["username"] = Store.Str(data, "Username"),
                ["integrationCode"] = Store.Str(data, "IntegrationCode"),
            });
            AuditLogs.Record(store, request, "Create connector connection", null, View(connection), null, ResellerOf(request));
            return Results.Json(View(connection), statusCode: 201);
        });

        // Customers: each customer in context with the Autotask company it is mapped to.
        secured.MapGet(Connection + "/Customers", (string connectionId, HttpRequest request, Store store) =>
            InConnection(store, request, connectionId, () => new JsonArray(Dashboard.CustomersInContext(store, ApiAuth.CurrentUser(request))
                .Select(c => (JsonNode)CustomerMapping(store, connectionId, c)).ToArray())));

        secured.MapGet(Connection + "/Customers/Possible", (string connectionId, HttpRequest request, Store store) =>
            InConnection(store, request, connectionId, () => FarSide(store, request, "autotaskCompanies", null, "connectionCompanyId", "connectionCompanyName")));

        secured.MapGet(Connection + "/Customers/{customerId:guid}", (string connectionId, string customerId, HttpRequest request, Store store) =>
            InConnection(store, request, connectionId, () =>
                Dashboard.CustomersInContext(store, ApiAuth.CurrentUser(request)).FirstOrDefault(c => Store.Str(c, "id") == customerId) is { } customer
                && CustomerMapping(store, connectionId, customer) is var mapping && Store.Str(mapping, "connectionCompanyId") is not null ? mapping : null));

        secured.MapPost(Connection + "/Customers", (string connectionId, JsonObject body, HttpRequest request, Store store) =>
        {
            var customerId = Store.Str(body, "customerId");
            var customer = Dashboard.CustomersInContext(store, ApiAuth.CurrentUser(request)).FirstOrDefault(c => Store.Str(c, "id") == customerId);
            var company = store.Find("autotaskCompanies", Store.Str(body, "connectionCompanyId"));
            var taken = store.List("connectionCustomers").FirstOrDefault(m => Store.Str(m, "connectorConnectionId") == connectionId
                && Store.Str(m, "connectionCompanyId") == Store.Str(company ?? new JsonObject(), "id") && Store.Str(m, "customerId") != customerId);
            var refused = customer is null ? "The customer does not exist." : company is null ? "The company does not exist on the connection."
                : taken is null ? null : $"{Store.Str(company, "name")} is already mapped to another customer.";
            return SaveMapping(store, request, connectionId, refused, "connectionCustomers", $"{connectionId}:{customerId}", new JsonObject
            {
                ["customerId"] = customerId,
                ["connectionCompanyId"] = Store.Str(company ?? new JsonObject(), "id"),
                ["connectionCompanyName"] = Store.Str(company ?? new JsonObject(), "name"),
            }, "Map customer to connection", customerId);
        });

        // Offers: each offer with its term and billing frequency, and the Autotask service it is mapped to.
        secured.MapGet(Connection + "/Offers", (string connectionId, HttpRequest request, Store store) =>
            InConnection(store, request, connectionId, () => new JsonArray(store.List("offers").Where(o => (bool?)Store.Prop(o, "isActive") != false)
                .Select(o => (JsonNode)OfferMapping(store, connectionId, Store.Str(o, "id"), Store.Str(o, "segment"), Store.Str(o, "termDuration"),
                    Store.Str(o, "billingFrequency"))).ToArray())));

        secured.MapGet(Connection + "/Offers/Possible", (string connectionId, HttpRequest request, Store store) =>
            InConnection(store, request, connectionId, () => FarSide(store, request, "autotaskServices", null, "connectionOfferId", "connectionOfferName")));

        secured.MapGet(Connection + "/Offers/{offerId:guid}/Eligibility", (string connectionId, string offerId, HttpRequest request, Store store) =>
            InConnection(store, request, connectionId, () => JsonValue.Create(store.Find("offers", offerId) is not null)));

        secured.MapGet(Connection + "/Offers/{offerId:guid}", (string connectionId, string offerId, HttpRequest request, Store store) =>
            InConnection(store, request, connectionId, () => OfferMapping(store, connectionId, offerId, request.Query["segment"], request.Query["termDuration"],
                request.Query["billingFrequency"]) is var mapping && Store.Str(mapping, "connectionOfferId") is not null ? mapping : null));

        secured.MapPost(Connection + "/Offers", (string connectionId, JsonObject body, HttpRequest request, Store store) =>
        {
            var offerId = Store.Str(body, "offerId");
            var service = store.Find("autotaskServices", Store.Str(body, "connectionOfferId"));
            var refused = store.Find("offers", offerId) is null ? "The offer does not exist." : service is null ? "The service does not exist on the connection." : null;
            var key = string.Join(":", connectionId, offerId, Store.Str(body, "offerSegment"), Store.Str(body, "offerTerm"), Store.Str(body, "offerBillingFrequency"));
            return SaveMapping(store, request, connectionId, refused, "connectionOffers", key, new JsonObject
            {
                ["offerId"] = offerId,
                ["offerSegment"] = Store.Str(body, "offerSegment"),
                ["offerTerm"] = Store.Str(body, "offerTerm"),
                ["offerBillingFrequency"] = Store.Str(body, "offerBillingFrequency"),
                ["connectionOfferId"] = Store.Str(service ?? new JsonObject(), "id"),
                ["connectionOfferName"] = Store.Str(service ?? new JsonObject(), "name"),
            }, "Map offer to connection", null);
        });

        // Subscriptions: each subscription in context with the Autotask contract it is mapped to.
        secured.MapGet(Connection + "/Subscriptions", (string connectionId, HttpRequest request, Store store) =>
            InConnection(store, request, connectionId, () =>
            {
                var customers = Dashboard.CustomersInContext(store, ApiAuth.CurrentUser(request)).ToDictionary(c => Store.Str(c, "id"));
                return new JsonArray(store.List("subscriptions").Where(s => customers.ContainsKey(Store.Str(s, "customerId"))).Select(s =>
                {
                    var customer = customers[Store.Str(s, "customerId")];
                    var mapping = store.Find("connectionSubscriptions", $"{connectionId}:{Store.Str(s, "id")}");
                    return (JsonNode)new JsonObject
                    {
                        ["connectorConnectionId"] = connectionId,
                        ["subscriptionId"] = Store.Str(s, "id"),
                        ["subscriptionName"] = Store.Str(s, "name"),
                        ["customerName"] = Store.Str(customer, "name"),
                        ["connectionCompanyId"] = Store.Str(CustomerMapping(store, connectionId, customer), "connectionCompanyId"),
                        ["connectionContractId"] = mapping is null ? null : Store.Str(mapping, "connectionContractId"),
                        ["connectionContractName"] = mapping is null ? null : Store.Str(mapping, "connectionContractName"),
                    };
                }).ToArray());
            }));

        secured.MapGet(Connection + "/Contracts/Possible", (string connectionId, HttpRequest request, Store store) =>
            InConnection(store, request, connectionId, () =>
                FarSide(store, request, "autotaskContracts", request.Query["connectionCompanyId"], "contractConnectionId", "contractName")));

        secured.MapPost(Connection + "/Subscriptions", (string connectionId, JsonObject body, HttpRequest request, Store store) =>
        {
            var subscriptionId = Store.Str(body, "subscriptionId");
            var customers = Dashboard.CustomersInContext(store, ApiAuth.CurrentUser(request));
            var subscription = store.List("subscriptions").FirstOrDefault(s => Store.Str(s, "id") == subscriptionId
                && customers.Any(c => Store.Str(c, "id") == Store.Str(s, "customerId")));
            var customer = subscription is null ? null : customers.First(c => Store.Str(c, "id") == Store.Str(subscription, "customerId"));
            var companyId = customer is null ? null : Store.Str(CustomerMapping(store, connectionId, customer), "connectionCompanyId");
            var contract = store.Find("autotaskContracts", Store.Str(body, "connectionContractId"));
            var refused = subscription is null ? "The subscription does not exist." : companyId is null ? "Map the subscription's customer to a company first."
                : contract is null || Store.Str(contract, "companyId") != companyId ? "The contract does not belong to the company the customer is mapped to." : null;
            return SaveMapping(store, request, connectionId, refused, "connectionSubscriptions", $"{connectionId}:{subscriptionId}", new JsonObject
            {
                ["subscriptionId"] = subscriptionId,
                ["connectionContractId"] = Store.Str(contract ?? new JsonObject(), "id"),
                ["connectionContractName"] = Store.Str(contract ?? new JsonObject(), "name"),
            }, "Map subscription to connection", customer is null ? null : Store.Str(customer, "id"));
        });
    }

    private static List<JsonObject> ConnectionsInContext(Store store, HttpRequest request)
    {
        var contextId = Store.Str(ApiAuth.CurrentUser(request), "contextId");
        return store.List("connectorConnections").Where(c => string.Equals(Store.Str(c, "ownerId"), contextId, StringComparison.OrdinalIgnoreCase)).ToList();
    }

    private static JsonObject FindConnection(Store store, HttpRequest request, string connectionId) =>
        ConnectionsInContext(store, request).FirstOrDefault(c => string.Equals(Store.Str(c, "id"), connectionId, StringComparison.OrdinalIgnoreCase));

    private static JsonObject View(JsonObject connection) => new()
    {
        ["id"] = Store.Str(connection, "id"),
        ["alias"] = Store.Str(connection, "alias"),
        ["connectorId"] = Store.Prop(connection, "connectorId")?.DeepClone(),
        ["connectorName"] = Store.Str(connection, "connectorName"),
    };

    private static string ResellerOf(HttpRequest request) =>
        Store.Str(ApiAuth.CurrentUser(request), "role") == "Reseller" ? Store.Str(ApiAuth.CurrentUser(request), "contextId") : null;

    /// <summary>Answers the value (204 when null), or 404 when the connection is not the user's.</summary>
    private static IResult InConnection(Store store, HttpRequest request, string connectionId, Func<JsonNode> answer) =>
        FindConnection(store, request, connectionId) is null
            ? Error(request, 404, "The connection does not exist.", "EntityNotFoundException")
            : answer() is { } value ? Results.Json(value) : Results.NoContent();

    /// <summary>The far side's records (of one company, when given) whose name matches searchValue, under the view model's names.</summary>
    private static JsonArray FarSide(Store store, HttpRequest request, string collection, string companyId, string idName, string nameName)
    {
        string search = request.Query["searchValue"];
        return new JsonArray(store.List(collection)
            .Where(r => string.IsNullOrEmpty(companyId) || Store.Str(r, "companyId") == companyId)
            .Where(r => string.IsNullOrWhiteSpace(search) || Store.Str(r, "name").Contains(search, StringComparison.OrdinalIgnoreCase))
            .Select(r => (JsonNode)new JsonObject { [idName] = Store.Str(r, "id"), [nameName] = Store.Str(r, "name") }).ToArray());
    }

    private static JsonObject CustomerMapping(Store store, string connectionId, JsonObject customer)
    {
        var mapping = store.Find("connectionCustomers", $"{connectionId}:{Store.Str(customer, "id")}");
        return new JsonObject
        {
            ["customerId"] = Store.Str(customer, "id"),
            ["customerName"] = Store.Str(customer, "name"),
            ["connectionCompanyId"] = mapping is null ? null : Store.Str(mapping, "connectionCompanyId"),
            ["connectionCompanyName"] = mapping is null ? null : Store.Str(mapping, "connectionCompanyName"),
        };
    }

    private static JsonObject OfferMapping(Store store, string connectionId, string offerId, string segment, string term, string billingFrequency)
    {
        var mapping = store.Find("connectionOffers", string.Join(":", connectionId, offerId, segment, term, billingFrequency));
        return new JsonObject
        {
            ["offerId"] = offerId,
            ["offerName"] = Store.Str(store.Find("offers", offerId) ?? new JsonObject(), "name"),
            ["offerSegment"] = segment,
            ["offerTerm"] = term,
            ["offerBillingFrequency"] = billingFrequency,
            ["connectionOfferId"] = mapping is null ? null : Store.Str(mapping, "connectionOfferId"),
            ["connectionOfferName"] = mapping is null ? null : Store.Str(mapping, "connectionOfferName"),
        };
    }

    /// <summary>Stores the mapping under its key (replacing the previous one), unless the connection is not the user's or it is refused.</summary>
    private static IResult SaveMapping(Store store, HttpRequest request, string connectionId, string refused, string collection, string key,
        JsonObject mapping, string operation, string customerId)
    {
        if (FindConnection(store, request, connectionId) is null) return Error(request, 404, "The connection does not exist.", "EntityNotFoundException");
        if (refused is not null) return Error(request, 400, refused, "ValidationException");
        mapping["connectorConnectionId"] = connectionId;
        var previous = store.Find(collection, key);
        if (previous is null)
        {
            mapping.Insert(0, "id", key);
            store.Add(collection, mapping);
        }
        else
        {
            store.Update(collection, key, mapping);
        }
        AuditLogs.Record(store, request, operation, previous, mapping, customerId, ResellerOf(request));
        return Results.NoContent();
    }
}

/// <summary>
/// An order's subscription mapped to a contract of a connection (the page that follows a new order), and the quantity a
/// mapped subscription has on its contract. Mapped with the subscriptions' routes.
/// </summary>
public static class OrderConnectionMappings
{
    public static void MapOrderConnectionMappings(this RouteGroupBuilder secured)
    {
        const string Order = "/Connectors/Connections/{connectionId}/Orders/{orderId:guid}";

        secured.MapGet(Order + "/PossibleContracts", (string connectionId, string orderId, HttpRequest request, Store store) =>
        {
            if (OrderIn(store, request, connectionId, orderId) is null) return Error(request, 404, "The order does not exist.", "EntityNotFoundException");
            string search = request.Query["searchValue"], companyId = request.Query["connectionCompanyId"];
            return Results.Json(new JsonArray(store.List("autotaskContracts")
                .Where(c => Store.Str(c, "companyId") == companyId && (string.IsNullOrWhiteSpace(search) || Store.Str(c, "name").Contains(search, StringComparison.OrdinalIgnoreCase)))
                .Select(c => (JsonNode)new JsonObject { ["contractConnectionId"] = Store.Str(c, "id"), ["contractName"] = Store.Str(c, "name") }).ToArray()));
        });

        secured.MapPost(Order + "/SubscriptionMapping", (string connectionId, string orderId, JsonObject body, HttpRequest request, Store store) =>
        {
            if (OrderIn(store, request, connectionId, orderId) is not { } order) return Error(request, 404, "The order does not exist.", "EntityNotFoundException");
            string customerId = Store.Str(order, "customerId"), subscriptionId = Store.Str(order, "subscriptionId");
            var company = store.Find("connectionCustomers", $"{connectionId}:{customerId}");
            var contract = store.Find("autotaskContracts", Store.Str(body, "connectionContractId"));
            if (company is null || contract is null || Store.Str(contract, "companyId") != Store.Str(company, "connectionCompanyId"))
                return Error(request, 400, "The contract does not belong to the company the customer is mapped to.", "ValidationException");
            var key = $"{connectionId}:{subscriptionId}";
            var previous = store.Find("connectionSubscriptions", key);
            store.Remove("connectionSubscriptions", key);
            var mapping = store.Add("connectionSubscriptions", new JsonObject
            {
                ["id"] = key,
                ["subscriptionId"] = subscriptionId,
                ["connectionContractId"] = Store.Str(contract, "id"),
                ["connectionContractName"] = Store.Str(contract, "name"),
                ["connectorConnectionId"] = connectionId,
                ["quantity"] = Store.Prop(store.Find("subscriptions", subscriptionId) ?? new JsonObject(), "quantity")?.DeepClone(),
            });
            AuditLogs.Record(store, request, "Map subscription to connection", previous, mapping, customerId);
            return Results.NoContent();
        });

        secured.MapGet("/Connectors/Connections/{connectionId}/Customers/{customerId:guid}/Subscriptions/{subscriptionId:guid}/Quantity",
            (string connectionId, string customerId, string subscriptionId, HttpRequest request, Store store) =>
                store.Find("connectionSubscriptions", $"{connectionId}:{subscriptionId}") is { } mapping
                    && store.Find("subscriptions", subscriptionId) is { } subscription && Store.Str(subscription, "customerId") == customerId
                    ? Results.Json(Store.Prop(mapping, "quantity")?.DeepClone() ?? Store.Prop(subscription, "quantity")?.DeepClone())
                    : Results.Json((int?)null));
    }

    /// <summary>The order, when the connection is the user's and the order's customer is in the user's context.</summary>
    private static JsonObject OrderIn(Store store, HttpRequest request, string connectionId, string orderId)
    {
        var user = ApiAuth.CurrentUser(request);
        var connection = store.Find("connectorConnections", connectionId);
        var order = store.Find("orders", orderId);
        return connection is not null && Store.Str(connection, "ownerId") == Store.Str(user, "contextId") && order is not null
            && Dashboard.CustomersInContext(store, user).Any(c => Store.Str(c, "id") == Store.Str(order, "customerId")) ? order : null;
    }
}
