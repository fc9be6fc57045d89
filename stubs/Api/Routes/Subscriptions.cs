// Stand-in: the portal API's routes for customers' subscriptions and orders, kept in the in-memory store. A subscription
// stores its own values (name, quantity, status, term...) and takes the rest from its offer; "providerValues" on a
// subscription stand for the provider's differing copy (a conflict until it is synced).
using System.Globalization;
using System.Text.Json.Nodes;
using static Api.ApiErrors;

namespace Api.Routes;

/// <summary>
/// Registers the subscription, offer-price and order routes on the secured group, and all state
/// lives in the in-memory Store. Most writes go through Change, which checks the permission and the
/// user's customer context and can answer 409 while provider values differ. Its lambda returns
/// either an error text or the fields to store, and Change logs the old and new values to the audit
/// log. Upgrades, migrations and POST /Orders create subscriptions through AddSubscription, which
/// also stores an order with status Completed. Prices come from the offer's cost or unit price,
/// adjusted by any Markup or Margin rule and rounded to two decimals.
/// </summary>
public static class Subscriptions
{
    private const string SubscriptionRoute = "/Customers/{customerId}/Subscriptions/{id:guid}";

    public static void MapSubscriptions(this RouteGroupBuilder secured)
    {
        secured.MapGet("/Customers/{customerId}/Subscriptions", (string customerId, HttpRequest request, Store store) =>
        {
            if (CustomerOf(store, request, customerId) is not { } customer) return NotFound(request, "customer");
            var query = request.Query;
            var items = store.List("subscriptions").Where(s => Is(s, "customerId", customerId))
                .Select(s => ListItem(store, s, customer))
                .Where(i => (query["statuses"].Count == 0 || query["statuses"].Contains(Str(i, "subscriptionStatus")))
                    && (query["offerTypes"].Count == 0 || query["offerTypes"].Contains(Str(i, "offerType")))
                    && (string.IsNullOrEmpty(query["resellerId"]) || Is(i, "resellerId", query["resellerId"])));
            if (query["sortPropertyName"] == "Offer.Name")
            {
                items = query["AscendingOrder"] == "False" ? items.OrderByDescending(i => Str(i, "offerName")) : items.OrderBy(i => Str(i, "offerName"));
            }
            return Results.Json(Store.Page(items, request));
        });

        secured.MapGet("/Customers/{customerId}/Subscriptions/base-product/exists", (string customerId, HttpRequest request, Store store) =>
            Results.Json(BaseProduct(store, request, customerId) is not null));

        secured.MapGet("/Customers/{customerId}/Subscriptions/base-product", (string customerId, HttpRequest request, Store store) =>
            BaseProduct(store, request, customerId) is { } parent ? Results.Json(ListItem(store, parent, store.Find("customers", customerId))) : Results.NoContent());

        secured.MapGet(SubscriptionRoute, (string customerId, string id, HttpRequest request, Store store) =>
            Find(store, request, customerId, id) is { } s ? Results.Json(View(store, s)) : NotFound(request, "subscription"));

        secured.MapPatch(SubscriptionRoute, (string customerId, string id, JsonObject body, HttpRequest request, Store store) =>
            Change(store, request, customerId, id, "Update subscription", true, s =>
            {
                var offer = OfferOf(store, s);
                var quantity = (int?)Store.Prop(body, "quantity");
                if (string.IsNullOrWhiteSpace(Str(body, "name"))) return "The subscription name is required.";
                if (quantity is null || quantity < Min(store, offer) || quantity > Max(store, offer))
                    return $"The quantity must be between {Min(store, offer)} and {Max(store, offer)}.";
                var frequency = Str(body, "nextBillingFrequency");
                // The portal passes a new quantity on to the contracts the subscription is mapped to.
                foreach (var mapping in store.List("connectionSubscriptions").Where(m => Is(m, "subscriptionId", id)))
                    store.Update("connectionSubscriptions", Str(mapping, "id"), new JsonObject { ["quantity"] = quantity });
                return new JsonObject
                {
                    ["name"] = Str(body, "name"),
                    ["quantity"] = quantity,
                    ["autoRenew"] = (bool?)Store.Prop(body, "autoRenewEnabled") == true,
                    ["autoRenewSettings"] = Store.Prop(body, "autoRenewSettings")?.DeepClone(),
                    ["nextBillingFrequency"] = frequency is null || frequency == Frequency(store, s) ? null
                        : new JsonObject { ["billingFrequency"] = frequency, ["scheduledDate"] = Date(Str(s, "endDate"))?.AddDays(1).ToString("o") },
                };
            }));

        secured.MapDelete(SubscriptionRoute, (string customerId, string id, HttpRequest request, Store store) =>
            Change(store, request, customerId, id, "Cancel subscription", true, s =>
                Status(s) == "Deleted" ? "The subscription is already cancelled."
                : Date(Str(s, "cancellationAllowedUntil")) < DateTime.UtcNow
                    ? $"The subscription could only be cancelled until {Str(s, "cancellationAllowedUntil")}."
                    : new JsonObject { ["status"] = "Deleted", ["autoRenew"] = false }));

        secured.MapPost(SubscriptionRoute + "/suspend", (string customerId, string id, HttpRequest request, Store store) =>
            Change(store, request, customerId, id, "Suspend subscription", false, s =>
                Status(s) != "Active" ? "Only an active subscription can be suspended." : new JsonObject { ["status"] = "Suspended" }));

        secured.MapPost(SubscriptionRoute + "/reactivate", (string customerId, string id, HttpRequest request, Store store) =>
            Change(store, request, customerId, id, "Reactivate subscription", false, s =>
                Status(s) != "Suspended" ? "Only a suspended subscription can be reactivated." : new JsonObject { ["status"] = "Active" }));

        secured.MapPut(SubscriptionRoute + "/sync", (string customerId, string id, HttpRequest request, Store store) =>
            Change(store, request, customerId, id, "Sync subscription", false, s =>
            {
                var changes = (Store.Prop(s, "providerValues") as JsonObject)?.DeepClone().AsObject() ?? new JsonObject();
                changes["providerValues"] = null;
                return changes;
            }));

        secured.MapPost(SubscriptionRoute + "/owner-access", (string customerId, string id, HttpRequest request, Store store) =>
            Change(store, request, customerId, id, "Grant owner access", false, s =>
                OfferType(store, OfferOf(store, s)) != "AzurePlan" ? "Owner access is granted on Azure plans only." : new JsonObject { ["ownerAccessGranted"] = true }));

        secured.MapPatch(SubscriptionRoute + "/associated-reseller", (string customerId, string id, JsonObject body, HttpRequest request, Store store) =>
        {
            if (Settings.Denied(store, request, "Subscription.Manage", "CSP") is { } denied) return denied;
            var resellerId = Str(body, "resellerId");
            if (resellerId is not null && store.Find("resellers", resellerId) is null) return Settings.Error(request, "The reseller does not exist.");
            return Change(store, request, customerId, id, "Update subscription associated reseller", false,
                _ => new JsonObject { ["resellerId"] = resellerId }, _ => Results.Json(true));
        });

        secured.MapPatch(SubscriptionRoute + "/internal-id", (string customerId, string id, JsonObject body, HttpRequest request, Store store) =>
            Label(store, request, customerId, id, "internalId", Str(body, "internalId"), "Update subscription internal id"));

        secured.MapPatch(SubscriptionRoute + "/po-number", (string customerId, string id, JsonObject body, HttpRequest request, Store store) =>
            Label(store, request, customerId, id, "poNumber", Str(body, "poNumber"), "Update subscription PO number"));

        secured.MapPatch(SubscriptionRoute + "/price-margin", (string customerId, string id, JsonObject body, HttpRequest request, Store store) =>
        {
            if (Settings.Denied(store, request, "Subscription.Manage") is { } denied) return denied;
            var margin = Store.Prop(body, "margin") as JsonObject;
            if (margin is not null && MarginError(margin) is { } error) return Settings.Error(request, error);
            return Change(store, request, customerId, id, "Update subscription price margin", false,
                _ => new JsonObject { ["margin"] = margin?.DeepClone() });
        });

        secured.MapGet(SubscriptionRoute + "/revenue-price", (string customerId, string id, HttpRequest request, Store store) =>
        {
            if (Find(store, request, customerId, id) is not { } s) return NotFound(request, "subscription");
            var margin = QueryMargin(request) ?? Store.Prop(s, "margin") as JsonObject;
            if (margin is not null && MarginError(margin) is { } error) return Settings.Error(request, error);
            var offer = OfferOf(store, s);
            var price = PeriodPrice(TermPrice(offer, Term(store, s), margin), Term(store, s), request.Query["billingFrequency"]);
            return Results.Json(Price(price, offer));
        });

        secured.MapGet(SubscriptionRoute + "/audit-logs", (string customerId, string id, HttpRequest request, Store store) =>
        {
            if (Find(store, request, customerId, id) is null) return NotFound(request, "subscription");
            var logs = store.List("auditLogs")
                .Where(l => new[] { "oldValues", "newValues" }.Any(v => Store.Prop(l, v) is JsonObject values && Is(values, "subscriptionId", id)))
                .OrderByDescending(l => Date(Str(l, "timestamp")))
                .Select(l => new JsonObject { ["auditLog"] = l.DeepClone(), ["syncStatus"] = null });
            return Results.Json(Store.Page(logs, request));
        });

        secured.MapGet("/Subscriptions/{id:guid}/conflicts", (string id, HttpRequest request, Store store) =>
            Conflicts(store, Find(store, request, null, id)) is { } conflicts ? Results.Json(conflicts) : Results.NoContent());

        secured.MapGet(SubscriptionRoute + "/eligible-transitions", (string customerId, string id, HttpRequest request, Store store) =>
            Find(store, request, customerId, id) is { } s
                ? Results.Json(new JsonArray(Upgrades(store, s).Select(o => (JsonNode)Transition(store, o, Term(store, o), s)).ToArray()))
                : NotFound(request, "subscription"));

        secured.MapGet(SubscriptionRoute + "/eligible-subscriptions", (string customerId, string id, HttpRequest request, Store store) =>
        {
            if (Find(store, request, customerId, id) is null) return NotFound(request, "subscription");
            var customer = store.Find("customers", customerId);
            return Results.Json(new JsonArray(store.List("subscriptions")
                .Where(d => Is(d, "customerId", customerId) && Is(d, "offerId", request.Query["offerId"]) && Status(d) == "Active")
                .Select(d => (JsonNode)ListItem(store, d, customer)).ToArray()));
        });

        secured.MapPost(SubscriptionRoute + "/upgrade", (string customerId, string id, JsonObject body, HttpRequest request, Store store) =>
            Change(store, request, customerId, id, "Upgrade subscription", true, s =>
            {
                var target = Upgrades(store, s).FirstOrDefault(o => Is(o, "id", Str(body, "offerId")));
                var quantity = (int?)Store.Prop(body, "quantity") ?? 0;
                if (target is null) return "The subscription cannot be upgraded to that offer.";
                if (quantity < 1 || quantity > Quantity(s)) return $"The quantity must be between 1 and {Quantity(s)}.";
                var destination = Str(body, "destinationSubscriptionId") is { } destinationId ? Find(store, request, customerId, destinationId) : null;
                if (destination is not null && !Is(destination, "offerId", Str(target, "id"))) return "The destination subscription is not of that offer.";
                if (destination is not null)
                {
                    store.Update("subscriptions", Str(destination, "id"), new JsonObject
                    {
                        ["quantity"] = Quantity(destination) + quantity, ["autoRenewSettings"] = RenewalMoved(destination, quantity),
                    });
                }
                else
                {
                    AddSubscription(store, request, customerId, target, Str(target, "name"), quantity, Str(body, "termDuration") ?? Term(store, target),
                        Str(body, "billingFrequency") ?? Frequencies(target, Term(store, target))[0],
                        true, ResellerIdOf(store, s), "Upgrade");
                }
                return new JsonObject
                {
                    ["quantity"] = Quantity(s) - quantity, ["status"] = quantity == Quantity(s) ? "Deleted" : Status(s),
                    ["autoRenewSettings"] = RenewalMoved(s, -quantity),
                };
            }));

        secured.MapGet(SubscriptionRoute + "/Migrate/eligible-offers", (string customerId, string id, HttpRequest request, Store store) =>
            Find(store, request, customerId, id) is { } s
                ? Results.Json(new JsonArray(Migrations(store, s).Select(m => (JsonNode)m).ToArray()))
                : NotFound(request, "subscription"));

        secured.MapPost(SubscriptionRoute + "/Migrate", (string customerId, string id, JsonObject body, HttpRequest request, Store store) =>
            Change(store, request, customerId, id, "Migrate subscription", true, s =>
            {
                if (Status(s) != "Active") return "Only an active subscription can be migrated.";
                var choice = Migrations(store, s).FirstOrDefault(m => Is(m, "offerId", Str(body, "offerId")) && Is(m, "termDuration", Str(body, "termDuration")));
                if (choice is null) return "The subscription cannot be migrated to that offer and term.";
                AddSubscription(store, request, customerId, store.Find("offers", Str(choice, "offerId")), Str(s, "name"), Quantity(s),
                    Str(choice, "termDuration"), Str(choice, "billingFrequency"), Str(s, "autoRenew") == "true", ResellerIdOf(store, s), "Create");
                return new JsonObject { ["status"] = "Deleted", ["autoRenew"] = false };
            }));

        secured.MapGet(SubscriptionRoute + "/ConnectionSubscription", (string customerId, string id, HttpRequest request, Store store) =>
        {
            if (Find(store, request, customerId, id) is null) return NotFound(request, "subscription");
            var mapping = store.List("connectionSubscriptions").FirstOrDefault(m => Is(m, "subscriptionId", id)
                && store.Find("connectorConnections", Str(m, "connectorConnectionId")) is { } c && Is(c, "ownerId", Settings.ContextId(request)));
            return mapping is null ? Results.NoContent() : Results.Json(new JsonObject
            {
                ["connectorConnectionId"] = Str(mapping, "connectorConnectionId"),
                ["connectionContractId"] = Str(mapping, "connectionContractId"),
                ["connectionContractName"] = Str(mapping, "connectionContractName"),
            });
        });
        secured.MapOrderConnectionMappings();

        secured.MapGet("/Customers/{customerId}/Microsoft/AzurePlan/Exists", (string customerId, HttpRequest request, Store store) =>
            CustomerOf(store, request, customerId) is null ? NotFound(request, "customer")
                : Results.Json(store.List("subscriptions").Any(s => Is(s, "customerId", customerId) && Status(s) != "Deleted"
                    && OfferType(store, OfferOf(store, s)) == "AzurePlan")));

        // The offer routes that only the subscription pages use.
        secured.MapGet("/Offers/{offerId:guid}/revenue-price", (string offerId, HttpRequest request, Store store) =>
        {
            if (store.Find("offers", offerId) is not { } offer) return NotFound(request, "offer");
            var query = request.Query;
            var margin = QueryMargin(request);
            if (margin is not null && MarginError(margin) is { } error) return Settings.Error(request, error);
            var term = string.IsNullOrEmpty(query["termDuration"]) ? Term(store, offer) : (string)query["termDuration"];
            return Results.Json(Price(PeriodPrice(TermPrice(offer, term, margin), term, query["billingFrequency"]), offer));
        });

        secured.MapGet("/Offers/{offerId:guid}/prerequisites", (string offerId, HttpRequest request, Store store) =>
            store.Find("offers", offerId) is not { } offer ? NotFound(request, "offer")
                : Results.Json(new JsonArray(Prerequisites(offer).Select(id => store.Find("offers", id)).Where(o => o is not null)
                    .Select(o => (JsonNode)new JsonObject { ["id"] = Str(o, "id"), ["name"] = Str(o, "name"), ["providerName"] = Str(InstanceOf(store, o), "name") }).ToArray())));

        secured.MapGet("/Offers/next-term", (HttpRequest request, Store store) =>
            Find(store, request, null, request.Query["subscriptionId"]) is { } s && Str(OfferOf(store, s), "nextTermOfferId") is { } next
                ? Results.Json(next) : Results.NoContent());

        secured.MapGet("/Customers/{customerId}/orders/active", (string customerId, HttpRequest request, Store store) =>
        {
            if (CustomerOf(store, request, customerId) is null) return NotFound(request, "customer");
            var orders = store.List("orders").Where(o => Is(o, "customerId", customerId) && Str(o, "status") != "Completed")
                .OrderByDescending(o => Date(Str(o, "createdDate")));
            return Results.Json(Store.Page(orders, request));
        });

        secured.MapGet("/Orders/{id:guid}", (string id, HttpRequest request, Store store) =>
            store.Find("orders", id) is { } order && CustomerOf(store, request, Str(order, "customerId")) is not null
                ? Results.Json(order) : NotFound(request, "order"));

        secured.MapPost("/Orders", (JsonObject order, HttpRequest request, Store store) =>
        {
            var customerId = Str(order, "customerId");
            if (Settings.Denied(store, request, "Order.Create", owner: customerId) is { } denied) return denied;
            if (CustomerOf(store, request, customerId) is null) return NotFound(request, "customer");
            if (store.Find("offers", Str(order, "offerId")) is not { } offer) return NotFound(request, "offer");
            var name = Str(order, "subscriptionName");
            var quantity = (int?)Store.Prop(order, "quantity");
            var term = Str(order, "termDuration") ?? Term(store, offer);
            var frequency = Str(order, "billingFrequency") ?? Str(offer, "billingFrequency");
            if (string.IsNullOrWhiteSpace(name)) return Settings.Error(request, "The subscription name is required.");
            if (quantity is null || quantity < Min(store, offer) || quantity > Max(store, offer))
                return Settings.Error(request, $"The quantity must be between {Min(store, offer)} and {Max(store, offer)}.");
            if (!Terms(store, offer).Contains(term)) return Settings.Error(request, $"{Str(offer, "name")} cannot be bought for the term {term}.");
            if (Prerequisites(offer).Count > 0 && BaseProductOf(store, customerId, offer) is null)
                return Settings.Error(request, $"{Str(offer, "name")} is an add-on: the customer needs a subscription of its base product first.");
            if (Store.Prop(order, "subscriptionMargin") is JsonObject margin && MarginError(margin) is { } error) return Settings.Error(request, error);
            if (store.List("subscriptions").FirstOrDefault(s => Is(s, "customerId", customerId) && Is(s, "offerId", Str(offer, "id"))
                    && Status(s) != "Deleted" && Term(store, s) == term && Frequency(store, s) == frequency && Is(s, "name", name)) is { } duplicate)
                return Settings.Error(request, $"The customer already has the subscription {name} ({Str(duplicate, "id")}) of this offer, term and billing frequency.", 409);

            var subscription = AddSubscription(store, request, customerId, offer, name, quantity.Value, term, frequency,
                (bool?)Store.Prop(order, "autoRenewEnabled") == true, Str(order, "resellerId"), null, order);
            return Results.Json(new JsonObject { ["orderId"] = Str(subscription, "orderId") }, statusCode: 201);
        });
    }

    /// <summary>The customer, when it is in the signed-in user's context.</summary>
    private static JsonObject CustomerOf(Store store, HttpRequest request, string customerId) =>
        Dashboard.CustomersInContext(store, ApiAuth.CurrentUser(request)).FirstOrDefault(c => Is(c, "id", customerId));

    /// <summary>The subscription, when its customer (the one given, if any) is in the user's context.</summary>
    private static JsonObject Find(Store store, HttpRequest request, string customerId, string id) =>
        store.Find("subscriptions", id) is { } s && (customerId is null || Is(s, "customerId", customerId))
            && CustomerOf(store, request, Str(s, "customerId")) is not null ? s : null;

    /// <summary>
    /// Applies what <paramref name="change"/> makes of the subscription: an error text (400), or the changes to store and
    /// record in the audit log. A subscription whose provider copy differs answers 409 when <paramref name="checkConflicts"/>.
    /// </summary>
    private static IResult Change(Store store, HttpRequest request, string customerId, string id, string operation, bool checkConflicts,
        Func<JsonObject, object> change, Func<JsonObject, IResult> answer = null)
    {
        if (Settings.Denied(store, request, "Subscription.Manage", owner: customerId) is { } denied) return denied;
        if (Find(store, request, customerId, id) is not { } s) return NotFound(request, "subscription");
        if (checkConflicts && Conflicts(store, s) is { } conflicts) return Results.Json(conflicts, statusCode: 409);
        var result = change(s);
        if (result is string error) return Settings.Error(request, error);
        var changes = (JsonObject)result;
        var old = new JsonObject { ["subscriptionId"] = id };
        foreach (var (key, _) in changes) old[key] = Store.Prop(s, key)?.DeepClone();
        var updated = store.Update("subscriptions", id, changes);
        var values = changes.DeepClone().AsObject();
        values["subscriptionId"] = id;
        AuditLogs.Record(store, request, operation, old, values, Str(s, "customerId"), ResellerIdOf(store, s));
        return answer?.Invoke(updated) ?? Results.Json(View(store, updated));
    }

    private static IResult Label(Store store, HttpRequest request, string customerId, string id, string field, string value, string operation) =>
        value?.Length > 50 ? Settings.Error(request, $"{value} is longer than 50 characters.")
        : value is not null && !System.Text.RegularExpressions.Regex.IsMatch(value, @"^[\w\-/. ]*$")
            ? Settings.Error(request, $"{value} may only have letters, digits, spaces and - / . _")
            : Change(store, request, customerId, id, operation, false, _ => new JsonObject { [field] = value });

    private static JsonObject AddSubscription(Store store, HttpRequest request, string customerId, JsonObject offer, string name, int quantity,
        string term, string frequency, bool autoRenew, string resellerId, string operation, JsonObject order = null)
    {
        var now = DateTime.UtcNow;
        var months = Months(term);
        var subscription = store.Add("subscriptions", new JsonObject
        {
            ["customerId"] = customerId,
            ["offerId"] = Str(offer, "id"),
            ["name"] = name,
            ["quantity"] = quantity,
            ["status"] = "Active",
            ["autoRenew"] = autoRenew && months > 0,
            ["startDate"] = now.ToString("o"),
            ["endDate"] = months > 0 ? now.Date.AddMonths(months).AddDays(-1).ToString("o") : null,
            ["termDuration"] = term,
            ["billingFrequency"] = frequency,
            ["resellerId"] = resellerId,
            ["providerSubscriptionId"] = Guid.NewGuid().ToString(),
            ["cancellationAllowedUntil"] = InstanceOf(store, offer) is { } i && Str(i, "providerType") == "Microsoft" ? now.AddDays(7).ToString("o") : null,
            ["internalId"] = order is null ? null : Str(order, "subscriptionInternalId"),
            ["poNumber"] = order is null ? null : Str(order, "poNumber"),
            ["parentSubscriptionId"] = order is null ? null : Str(order, "parentSubscriptionId"),
            ["segment"] = order is null ? "Commercial" : Str(order, "segment"),
            ["margin"] = order is null ? null : Store.Prop(order, "subscriptionMargin")?.DeepClone(),
            ["autoRenewSettings"] = autoRenew && months > 0 ? new JsonObject { ["term"] = term, ["billingFrequency"] = frequency, ["quantity"] = quantity } : null,
            ["hasPec"] = true,
            ["consumptionOutdated"] = false,
        });
        var stored = order?.DeepClone().AsObject() ?? new JsonObject
        {
            ["customerId"] = customerId, ["resellerId"] = resellerId, ["providerInstanceId"] = Str(offer, "providerInstanceId"), ["offerId"] = Str(offer, "id"),
            ["subscriptionName"] = name, ["quantity"] = quantity, ["termDuration"] = term, ["billingFrequency"] = frequency, ["segment"] = "Commercial",
        };
        stored.Remove("id");
        stored.Remove("price");
        stored["subscriptionId"] = Str(subscription, "id");
        stored["operation"] = operation ?? "Create";
        stored["status"] = "Completed";
        stored["createdDate"] = now.ToString("o");
        var added = store.Add("orders", stored);
        if (operation is null) AuditLogs.Record(store, request, "Create order", null, stored, customerId, resellerId);
        subscription["orderId"] = Str(added, "id");
        return subscription;
    }

    /// <summary>The subscription as its page reads it (SubscriptionViewModel).</summary>
    private static JsonObject View(Store store, JsonObject s)
    {
        var offer = OfferOf(store, s);
        var term = Term(store, s);
        return new JsonObject
        {
            ["id"] = Str(s, "id"),
            ["customerId"] = Str(s, "customerId"),
            ["resellerId"] = ResellerIdOf(store, s),
            ["providerInstanceId"] = Str(offer, "providerInstanceId") ?? Str(s, "providerInstanceId"),
            ["providerSubscriptionId"] = Str(s, "providerSubscriptionId") ?? Str(s, "id"),
            ["name"] = Str(s, "name"),
            ["internalId"] = Str(s, "internalId"),
            ["poNumber"] = Str(s, "poNumber"),
            ["status"] = Status(s),
            ["offer"] = OfferView(store, offer),
            ["offerPrice"] = OfferPrice(offer, term, Store.Prop(s, "margin") as JsonObject),
            ["segment"] = Str(s, "segment") ?? "Commercial",
            ["termDuration"] = term,
            ["billingFrequency"] = Frequency(store, s),
            ["nextBillingFrequency"] = Store.Prop(s, "nextBillingFrequency")?.DeepClone(),
            ["quantity"] = Quantity(s),
            ["startDate"] = Str(s, "startDate"),
            ["endDate"] = Str(s, "endDate"),
            ["cancellationAllowedUntil"] = Str(s, "cancellationAllowedUntil"),
            ["autoRenewEnabled"] = Str(s, "autoRenew") == "true",
            ["autoRenewSettings"] = RenewSettings(store, s),
            ["margin"] = Store.Prop(s, "margin")?.DeepClone(),
        };
    }

    /// <summary>The subscription as a row of the customer's list (SubscriptionListItem).</summary>
    private static JsonObject ListItem(Store store, JsonObject s, JsonObject customer)
    {
        var offer = OfferOf(store, s);
        var term = Term(store, s);
        var type = OfferType(store, offer);
        return new JsonObject
        {
            ["id"] = Str(s, "id"),
            ["providerInstanceId"] = Str(offer, "providerInstanceId") ?? Str(s, "providerInstanceId"),
            ["providerSubscriptionId"] = Str(s, "providerSubscriptionId") ?? Str(s, "id"),
            ["internalId"] = Str(s, "internalId"),
            ["parentSubscriptionId"] = Str(s, "parentSubscriptionId"),
            ["subscriptionName"] = Str(s, "name"),
            ["offerName"] = Str(offer, "name"),
            ["offerType"] = type,
            ["isAddonOffer"] = Prerequisites(offer).Count > 0,
            ["subscriptionStatus"] = Status(s),
            ["startDate"] = Str(s, "startDate"),
            ["endDate"] = Str(s, "endDate") ?? DateTime.MaxValue.ToString("o"),
            ["cancellationAllowedUntil"] = Str(s, "cancellationAllowedUntil"),
            ["termDuration"] = term,
            ["billingFrequency"] = Frequency(store, s),
            ["billingType"] = type == "AzurePlan" ? "Usage" : "License",
            ["quantity"] = Quantity(s),
            ["autoRenewal"] = Str(s, "autoRenew") == "true",
            ["autoRenewSettings"] = RenewSettings(store, s),
            ["listPrice"] = Price(TermPrice(offer, term, null), offer),
            ["revenuePrice"] = Price(TermPrice(offer, term, Store.Prop(s, "margin") as JsonObject), offer),
            ["resellerId"] = ResellerIdOf(store, s) ?? (customer is null ? null : Str(customer, "resellerId")),
        };
    }

    /// <summary>The offer as the subscription pages read it (OfferViewModel): its prices, one per term.</summary>
    public static JsonObject OfferView(Store store, JsonObject offer) => new()
    {
        ["id"] = Str(offer, "id") ?? Guid.Empty.ToString(),
        ["name"] = Str(offer, "name"),
        ["description"] = Str(offer, "description") ?? string.Empty,
        ["providerName"] = InstanceOf(store, offer) is { } instance ? Str(instance, "name") : null,
        ["providerOfferId"] = Str(offer, "sku"),
        ["imageUrl"] = Str(offer, "imageUrl"),
        ["offerType"] = OfferType(store, offer),
        ["isAddon"] = Prerequisites(offer).Count > 0,
        ["hasPreRequisites"] = Prerequisites(offer).Count > 0,
        ["isTrial"] = Str(offer, "isTrial") == "true",
        ["minQuantity"] = Min(store, offer),
        ["maxQuantity"] = Max(store, offer),
        ["prices"] = new JsonArray(Terms(store, offer).Select(t => (JsonNode)OfferPrice(offer, t, null)).ToArray()),
        ["basePrices"] = new JsonArray(Terms(store, offer).Select(t => (JsonNode)OfferPrice(offer, t, null)).ToArray()),
    };

    private static JsonObject OfferPrice(JsonObject offer, string term, JsonObject margin) => new()
    {
        ["termDuration"] = term,
        ["billingFrequencies"] = new JsonArray(Frequencies(offer, term).Select(f => (JsonNode)f).ToArray()),
        ["costPrice"] = Price(TermPrice(offer, term, null, true), offer),
        ["revenuePrice"] = Price(TermPrice(offer, term, margin), offer),
    };

    private static JsonObject Price(decimal value, JsonObject offer) => new() { ["value"] = value, ["currency"] = Str(offer, "currency") ?? "EUR" };

    /// <summary>
    /// The price of the whole term: the offer's "costPrice", or its price to customers "unitPrice" (both the prices of its
    /// term, as GET /Offers/{id} gives them), or the cost price with a subscription's own margin.
    /// </summary>
    private static decimal TermPrice(JsonObject offer, string term, JsonObject margin, bool cost = false)
    {
        var costPrice = (decimal?)Store.Prop(offer, "costPrice") ?? (decimal?)Store.Prop(offer, "unitPrice") ?? 0;
        var value = (decimal?)Store.Prop(margin ?? new JsonObject(), "value") ?? 0;
        var price = cost ? costPrice : Str(margin ?? new JsonObject(), "marginRule") switch
        {
            "Markup" => costPrice * (1 + value / 100),
            "Margin" => costPrice / (1 - value / 100),
            _ => (decimal?)Store.Prop(offer, "unitPrice") ?? costPrice,
        };
        return Math.Round(price, 2);
    }

    /// <summary>One billing period's price out of a term's price (as TermDuration.CalculatePriceWithBillingFrequency).</summary>
    private static decimal PeriodPrice(decimal termPrice, string term, string frequency) =>
        Months(term) == 0 || FrequencyMonths(frequency) == 0 ? termPrice : Math.Round(termPrice * FrequencyMonths(frequency) / Months(term), 2);

    /// <summary>The margin the query asks a price with (marginRule, marginValue), if any.</summary>
    private static JsonObject QueryMargin(HttpRequest request) => request.Query["marginRule"].Count == 0 ? null : new JsonObject
    {
        ["marginRule"] = (string)request.Query["marginRule"],
        ["value"] = decimal.TryParse(request.Query["marginValue"], CultureInfo.InvariantCulture, out var value) ? value : null,
    };

    private static string MarginError(JsonObject margin)
    {
        var value = (decimal?)Store.Prop(margin, "value");
        var rule = Str(margin, "marginRule");
        return rule is not ("Markup" or "Margin") || value is null ? "A margin needs a rule and a value."
            : value < 0 || value >= 1000 || (rule == "Margin" && value >= 100) ? $"{value.Value.ToString(CultureInfo.InvariantCulture)} is not a valid {rule.ToLowerInvariant()}."
            : null;
    }

    /// <summary>How the subscription differs from its provider's copy (ConflictingSubscriptionsViewModel), or null.</summary>
    private static JsonObject Conflicts(Store store, JsonObject s)
    {
        if (s is null || Store.Prop(s, "providerValues") is not JsonObject provider || provider.Count == 0) return null;
        var atProvider = s.DeepClone().AsObject();
        foreach (var (key, value) in provider) atProvider[key] = value?.DeepClone();
        return new JsonObject { ["portalSubscription"] = BaseInfo(store, s), ["providerSubscription"] = BaseInfo(store, atProvider) };
    }

    private static JsonObject BaseInfo(Store store, JsonObject s) => new()
    {
        ["name"] = Str(s, "name"),
        ["quantity"] = Quantity(s),
        ["nextBillingFrequency"] = Frequency(store, s),
        ["autoRenewEnabled"] = Str(s, "autoRenew") == "true",
    };

    /// <summary>The stored renewal settings with the seats an upgrade moves in or out; null when none are stored.</summary>
    private static JsonObject RenewalMoved(JsonObject s, int seats)
    {
        if (Store.Prop(s, "autoRenewSettings")?.DeepClone() is not JsonObject renewal) return null;
        renewal["quantity"] = Math.Max(((int?)Store.Prop(renewal, "quantity") ?? Quantity(s)) + seats, 0);
        return renewal;
    }

    private static JsonObject RenewSettings(Store store, JsonObject s) =>
        Str(s, "autoRenew") != "true" ? null
        : Store.Prop(s, "autoRenewSettings")?.DeepClone().AsObject()
            ?? new JsonObject { ["term"] = Term(store, s), ["billingFrequency"] = Frequency(store, s), ["quantity"] = Quantity(s) };

    /// <summary>The offers the subscription can be upgraded to: dearer offers of the same instance and type, add-ons only of add-ons.</summary>
    private static IEnumerable<JsonObject> Upgrades(Store store, JsonObject s)
    {
        var offer = OfferOf(store, s);
        return Status(s) != "Active" ? [] : store.List("offers").Where(o => Str(o, "isActive") != "false" && !Is(o, "id", Str(offer, "id"))
            && Is(o, "providerInstanceId", Str(offer, "providerInstanceId")) && OfferType(store, o) == OfferType(store, offer)
            && Prerequisites(o).Count > 0 == Prerequisites(offer).Count > 0
            && ((decimal?)Store.Prop(o, "unitPrice") ?? 0) > ((decimal?)Store.Prop(offer, "unitPrice") ?? 0));
    }

    /// <summary>The offers and terms a legacy license can be migrated to: the license offers of its instance.</summary>
    private static IEnumerable<JsonObject> Migrations(Store store, JsonObject s)
    {
        var offer = OfferOf(store, s);
        return OfferType(store, offer) != "LicenseLegacy" ? [] : store.List("offers")
            .Where(o => Str(o, "isActive") != "false" && Is(o, "providerInstanceId", Str(offer, "providerInstanceId")) && OfferType(store, o) == "License")
            .SelectMany(o => Terms(store, o).Select(t => Transition(store, o, t, s)));
    }

    private static JsonObject Transition(Store store, JsonObject offer, string term, JsonObject s) => new()
    {
        ["offerId"] = Str(offer, "id"),
        ["offerName"] = Str(offer, "name"),
        ["imageUrl"] = Str(offer, "imageUrl"),
        ["quantity"] = Quantity(s),
        ["termDuration"] = term,
        ["billingFrequency"] = Frequencies(offer, term).First(),
    };

    /// <summary>The customer's active subscription of a base product of the add-on offer asked for, if any.</summary>
    private static JsonObject BaseProduct(Store store, HttpRequest request, string customerId) =>
        CustomerOf(store, request, customerId) is not null && store.Find("offers", request.Query["offerId"]) is { } offer ? BaseProductOf(store, customerId, offer) : null;

    private static JsonObject BaseProductOf(Store store, string customerId, JsonObject offer) =>
        store.List("subscriptions").FirstOrDefault(s => Is(s, "customerId", customerId) && Status(s) == "Active" && Prerequisites(offer).Contains(Str(s, "offerId")));

    private static List<string> Prerequisites(JsonObject offer) =>
        (Store.Prop(offer, "prerequisiteOfferIds") as JsonArray ?? []).Select(p => p?.ToString()).ToList();

    private static JsonObject OfferOf(Store store, JsonObject s) => store.Find("offers", Str(s, "offerId")) ?? new JsonObject();

    private static JsonObject InstanceOf(Store store, JsonObject offer) => store.Find("providerInstances", Str(offer, "providerInstanceId"));

    /// <summary>The offer's type; seeded offers without one are Azure plans (no term), generic software or licenses.</summary>
    private static string OfferType(Store store, JsonObject offer) =>
        Str(offer, "offerType") ?? (Str(offer, "id") is null ? "License" : Str(offer, "termDuration") is null ? "AzurePlan"
            : InstanceOf(store, offer) is { } i && Str(i, "isGeneric") == "true" ? "SoftwareSubscription" : "License");

    private static List<string> Terms(Store store, JsonObject offer) =>
        Store.Prop(offer, "terms") is JsonArray terms ? terms.Select(t => t?.ToString()).ToList() : [Term(store, offer)];

    /// <summary>A subscription's term (or an offer's, given an offer).</summary>
    private static string Term(Store store, JsonObject item) =>
        Store.Prop(item, "customerId") is null ? Str(item, "termDuration") ?? "NoTerm"
            : Str(item, "termDuration") ?? Str(item, "term") ?? Term(store, OfferOf(store, item));

    private static string Frequency(Store store, JsonObject s) => Str(s, "billingFrequency") ?? Str(OfferOf(store, s), "billingFrequency") ?? "Monthly";

    /// <summary>The billing frequencies of a term: the offer's own, and for terms of a year or more also one bill per year or term.</summary>
    private static List<string> Frequencies(JsonObject offer, string term) =>
        new[] { Str(offer, "billingFrequency") ?? "Monthly", Months(term) >= 12 ? "Annual" : null, Months(term) == 36 ? "Triennial" : null }
            .Where(f => f is not null).Distinct().ToList();

    private static int Months(string term) => term switch { "P1M" => 1, "P1Y" => 12, "P3Y" => 36, _ => 0 };

    private static int FrequencyMonths(string frequency) => frequency switch { "Monthly" => 1, "Annual" => 12, "Biennial" => 24, "Triennial" => 36, _ => 0 };

    private static int Min(Store store, JsonObject offer) => (int?)Store.Prop(offer, "minQuantity") ?? 1;

    private static int Max(Store store, JsonObject offer) => (int?)Store.Prop(offer, "maxQuantity") ?? (OfferType(store, offer) == "AzurePlan" ? 1 : 300);

    private static int Quantity(JsonObject s) => (int?)Store.Prop(s, "quantity") ?? 0;

    private static string Status(JsonObject s) => Str(s, "status") ?? "Active";

    /// <summary>The reseller the subscription is associated with: its own, else its customer's.</summary>
    private static string ResellerIdOf(Store store, JsonObject s) =>
        s.ContainsKey("resellerId") ? Str(s, "resellerId") : store.Find("customers", Str(s, "customerId")) is { } c ? Str(c, "resellerId") : null;

    private static DateTime? Date(string value) =>
        DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var date) ? date : null;

    private static string Str(JsonObject item, string name) => item is null ? null : Store.Str(item, name);

    private static bool Is(JsonObject item, string name, string value) => string.Equals(Str(item, name), value, StringComparison.OrdinalIgnoreCase);

    private static IResult NotFound(HttpRequest request, string what) => Error(request, 404, $"The {what} does not exist.");
}
