// Stand-in: the portal API's routes for offers, catalogue, marketplace publishers and price lists, kept in the in-memory store.
using System.Globalization;
using System.Text.Json.Nodes;
using static Api.ApiErrors;

namespace Api.Routes;

public static class Offers
{
    public static void MapOffers(this RouteGroupBuilder secured)
    {
        secured.MapGet("/Offers", (HttpRequest request, Store store) =>
        {
            var query = request.Query;
            var user = ApiAuth.CurrentUser(request);
            var hideDisabled = Store.Str(user, "role") != "CSP" || !string.IsNullOrEmpty(query["customerId"]);
            var types = query["offerTypes"].Where(t => !string.IsNullOrEmpty(t)).ToHashSet(StringComparer.OrdinalIgnoreCase);
            string instanceId = query["providerInstanceId"], segment = query["segment"];
            var offers = store.List("offers").Where(o =>
                (string.IsNullOrEmpty(instanceId) || string.Equals(Store.Str(o, "providerInstanceId"), instanceId, StringComparison.OrdinalIgnoreCase))
                && (types.Count == 0 || types.Contains(TypeOf(o)))
                && (string.IsNullOrEmpty(segment) || Store.Prop(o, "segments") is not JsonArray segments || segments.Any(s => string.Equals((string)s, segment, StringComparison.OrdinalIgnoreCase)))
                && !(hideDisabled && IsDisabled(o)));
            return Results.Json(Store.Page(offers.Select(o => ListItem(store, o)), request));
        });

        secured.MapGet("/Offers/{id}", (string id, HttpRequest request, Store store) =>
        {
            var offer = store.Find("offers", id);
            string instanceId = request.Query["providerInstanceId"];
            if (offer is null || (!string.IsNullOrEmpty(instanceId) && !string.Equals(Store.Str(offer, "providerInstanceId"), instanceId, StringComparison.OrdinalIgnoreCase)))
                return Error(request, 404, "The offer does not exist on this provider instance.");
            var item = ListItem(store, offer);
            foreach (var key in new[] { "description", "isTrial", "minQuantity", "maxQuantity" }) item[key] = Store.Prop(offer, key)?.DeepClone();
            var hasPrerequisites = (Store.Prop(offer, "prerequisiteOfferIds") as JsonArray)?.Count > 0;
            item["isAddon"] = hasPrerequisites;
            item["hasPreRequisites"] = hasPrerequisites;
            item["prices"] = new JsonArray(PriceOf(offer));
            item["basePrices"] = new JsonArray(PriceOf(offer));
            return Results.Json(item);
        });

        secured.MapPatch("/Offers/{id}/enabled", (string id, JsonObject body, HttpRequest request, Store store) =>
        {
            var offer = store.Find("offers", id);
            if (offer is null) return Error(request, 404, "The offer does not exist.");
            var enabled = (bool?)Store.Prop(body, "enabled") ?? true;
            store.Update("offers", id, new JsonObject { ["isActive"] = enabled });
            AuditLogs.Record(store, request, enabled ? "Enable offer" : "Disable offer",
                new JsonObject { ["name"] = Store.Str(offer, "name"), ["isActive"] = !IsDisabled(offer) },
                new JsonObject { ["name"] = Store.Str(offer, "name"), ["isActive"] = enabled });
            return Results.NoContent();
        });

        secured.MapPost("/Providers/Instances/{instanceId}/offers", (string instanceId, JsonObject body, HttpRequest request, Store store) =>
            SaveOffer(store, request, instanceId, null, body));

        secured.MapPut("/Providers/Instances/{instanceId}/offers/{id}", (string instanceId, string id, JsonObject body, HttpRequest request, Store store) =>
            SaveOffer(store, request, instanceId, id, body));

        secured.MapPost("/Offers/price-list-report", (JsonObject body, HttpRequest request, Store store) =>
        {
            string instanceId = Store.Str(body, "providerInstanceId"), offerType = Store.Str(body, "offerType"), market = Store.Str(body, "market");
            var instance = store.Find("providerInstances", instanceId);
            if (instance is null) return Error(request, 404, "The provider instance does not exist.");
            if (string.IsNullOrWhiteSpace(offerType) || string.IsNullOrWhiteSpace(market))
                return Error(request, 400, "The offer type and the market are required.");
            if (Store.Prop(instance, "supportedCountries") is JsonArray countries && !countries.Any(c => (string)c == market))
                return Error(request, 400, $"The provider instance does not sell in {market}.");

            var rows = store.List("offers")
                .Where(o => Store.Str(o, "providerInstanceId") == Store.Str(instance, "id") && TypeOf(o) == offerType && !IsDisabled(o))
                .OrderBy(o => Store.Str(o, "name"))
                .Select(o => new[] { Store.Str(o, "name"), Store.Str(o, "sku"), TypeOf(o), Store.Str(o, "termDuration") ?? "NoTerm",
                    Store.Str(o, "billingFrequency"), Amount(o, "costPrice"), Amount(o, "unitPrice"), Store.Str(o, "currency") });
            var csv = Csv(["Offer", "Sku", "OfferType", "TermDuration", "BillingFrequency", "CostPrice", "RevenuePrice", "Currency"], rows, ",");
            var user = ApiAuth.CurrentUser(request);
            var role = Store.Str(user, "role");
            var customerId = role == "Customer" ? Store.Str(user, "contextId") : Store.Str(body, "customerId");
            var resellerId = role == "Reseller" ? Store.Str(user, "contextId") : role == "Customer" ? Store.Str(user, "contextResellerId") : Store.Str(body, "resellerId");
            var file = Reports.AddReportFile(store, "PriceList", $"{offerType} {market}", Store.Str(instance, "id"),
                $"PriceList_{offerType}_{market}_{DateTime.UtcNow:yyyy-MM-dd}.csv", csv, resellerId, customerId);
            AuditLogs.Record(store, request, "Request price list report", null,
                new JsonObject { ["providerInstanceId"] = Store.Str(instance, "id"), ["offerType"] = offerType, ["market"] = market, ["id"] = Store.Str(file, "id") },
                customerId, resellerId);
            return Results.Json(new JsonObject { ["id"] = Store.Str(file, "id") }, statusCode: 202);
        });

        secured.MapPost("/Offers/price-list", async (HttpRequest request, Store store) =>
        {
            if (!request.HasFormContentType) return Error(request, 400, "The price list file is required.");
            var form = await request.ReadFormAsync();
            var file = form.Files["file"];
            string providerId = form["providerId"], offerType = form["offerType"];
            var currencies = form["currencies"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var instances = LicenseLegacyInstances(store).Where(i => string.Equals(Store.Str(i, "providerId"), providerId, StringComparison.OrdinalIgnoreCase)).ToList();
            if (file is null || file.Length == 0) return Error(request, 400, "The price list file is required.");
            if (currencies.Length == 0 || currencies.Any(c => c.Length != 3 || !c.All(char.IsLetter)))
                return Error(request, 400, "The currencies must be ISO 4217 codes such as EUR.");
            if (offerType != "LicenseLegacy" || instances.Count == 0)
                return Error(request, 400, "The provider has no instance that sells LicenseLegacy offers.");

            using var reader = new StreamReader(file.OpenReadStream());
            var lines = (await reader.ReadToEndAsync()).Split('\n', StringSplitOptions.RemoveEmptyEntries).Length;
            var upload = store.Add("priceListUploads", new JsonObject
            {
                ["fileName"] = file.FileName,
                ["size"] = file.Length,
                ["lines"] = lines,
                ["providerId"] = providerId,
                ["providerInstanceIds"] = new JsonArray(instances.Select(i => (JsonNode)Store.Str(i, "id")).ToArray()),
                ["currencies"] = new JsonArray(currencies.Select(c => (JsonNode)c.ToUpperInvariant()).ToArray()),
                ["offerType"] = offerType,
                ["uploadedBy"] = Store.Str(ApiAuth.CurrentUser(request), "name"),
                ["uploadedAt"] = DateTime.UtcNow.ToString("o"),
            });
            AuditLogs.Record(store, request, "Upload price list file", null, upload);
            return Results.Json(new JsonObject { ["id"] = Store.Str(upload, "id") }, statusCode: 202);
        });

        secured.MapGet("/Offers/marketplace-publishers", (HttpRequest request, Store store) =>
            Results.Json(Store.Page(Publishers(store, false).Where(p => NameMatches(p, request)), request)));

        secured.MapGet("/Offers/marketplace-publishers/selected", (HttpRequest request, Store store) =>
            Results.Json(Store.Page(Publishers(store, true).Where(p => NameMatches(p, request)), request)));

        secured.MapPut("/Offers/marketplace-publishers/selected", (JsonArray body, HttpRequest request, Store store) =>
        {
            var ids = body.OfType<JsonObject>().Select(p => Store.Str(p, "id")).ToHashSet(StringComparer.OrdinalIgnoreCase);
            var all = store.List("marketplacePublishers");
            var unknown = ids.Where(id => all.All(p => !string.Equals(Store.Str(p, "id"), id, StringComparison.OrdinalIgnoreCase))).ToList();
            if (unknown.Count > 0) return Error(request, 400, $"Unknown marketplace publisher {unknown[0]}.");
            var before = Names(Publishers(store, true));
            foreach (var publisher in all)
                store.Update("marketplacePublishers", Store.Str(publisher, "id"), new JsonObject { ["isSelected"] = ids.Contains(Store.Str(publisher, "id")) });
            AuditLogs.Record(store, request, "Update marketplace publishers",
                new JsonObject { ["publishers"] = before }, new JsonObject { ["publishers"] = Names(Publishers(store, true)) });
            return Results.NoContent();
        });
    }

    /// <summary>A CSV text of the header and rows.</summary>
    internal static string Csv(string[] header, IEnumerable<string[]> rows, string separator)
    {
        string Cell(string value) => value is null ? "" : !value.Contains(separator) && value.IndexOfAny(['"', '\n']) < 0 ? value : $"\"{value.Replace("\"", "\"\"")}\"";
        return string.Join("\n", new[] { header }.Concat(rows).Select(r => string.Join(separator, r.Select(Cell)))) + "\n";
    }

    private static string TypeOf(JsonObject offer) => Store.Str(offer, "offerType") ?? "License";

    private static bool IsDisabled(JsonObject offer) => (bool?)Store.Prop(offer, "isActive") == false;

    private static string Amount(JsonObject offer, string field) =>
        ((decimal?)Store.Prop(offer, field) ?? (decimal?)Store.Prop(offer, "unitPrice") ?? 0).ToString("0.00", CultureInfo.InvariantCulture);

    private static JsonObject Money(JsonObject offer, string field) => new()
    {
        ["value"] = (decimal?)Store.Prop(offer, field) ?? (decimal?)Store.Prop(offer, "unitPrice") ?? 0,
        ["currency"] = Store.Str(offer, "currency"),
    };

    /// <summary>The stored offer's one price (for its term and billing frequency).</summary>
    private static JsonObject PriceOf(JsonObject offer) => new()
    {
        ["termDuration"] = Store.Str(offer, "termDuration") ?? "NoTerm",
        ["billingFrequencies"] = new JsonArray(Store.Str(offer, "billingFrequency") ?? "None"),
        ["costPrice"] = Money(offer, "costPrice"),
        ["revenuePrice"] = Money(offer, "unitPrice"),
    };

    /// <summary>The stored offer as a row of the offers list.</summary>
    private static JsonObject ListItem(Store store, JsonObject offer)
    {
        var instance = store.Find("providerInstances", Store.Str(offer, "providerInstanceId"));
        var type = TypeOf(offer);
        return new JsonObject
        {
            ["id"] = Store.Str(offer, "id"),
            ["name"] = Store.Str(offer, "name"),
            ["providerOfferId"] = Store.Str(offer, "sku"),
            ["providerName"] = instance is null ? null : Store.Str(instance, "providerType"),
            ["imageUrl"] = Store.Str(offer, "imageUrl"),
            ["isDisabled"] = IsDisabled(offer),
            ["offerType"] = type,
            ["billingType"] = type is "AzurePlan" or "AzureLegacy" ? "Usage" : "License",
            ["price"] = Money(offer, "unitPrice"),
        };
    }

    /// <summary>Creates (id null) or edits an offer of a Generic provider instance from the offer form's body.</summary>
    private static IResult SaveOffer(Store store, HttpRequest request, string instanceId, string id, JsonObject body)
    {
        var instance = store.Find("providerInstances", instanceId);
        if (instance is null) return Error(request, 404, "The provider instance does not exist.");
        if ((bool?)Store.Prop(instance, "isGeneric") != true) return Error(request, 400, "Only the offers of a Generic provider instance can be edited.");
        var existing = id is null ? null : store.Find("offers", id);
        if (id is not null && (existing is null || Store.Str(existing, "providerInstanceId") != Store.Str(instance, "id")))
            return Error(request, 404, "The offer does not exist on this provider instance.");

        var price = (Store.Prop(body, "prices") as JsonArray)?.OfType<JsonObject>().FirstOrDefault();
        string name = Store.Str(body, "name")?.Trim(), sku = Store.Str(body, "providerOfferId")?.Trim();
        if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(sku) || price is null)
            return Error(request, 400, "The offer's name, provider offer id and price are required.");
        if (store.List("offers").Any(o => Store.Str(o, "providerInstanceId") == Store.Str(instance, "id") && Store.Str(o, "sku") == sku && Store.Str(o, "id") != id))
            return Error(request, 409, $"An offer with the provider offer id {sku} already exists.");
        var minQuantity = (int?)Store.Prop(body, "minQuantity") ?? 1;
        var maxQuantity = (int?)Store.Prop(body, "maxQuantity") ?? minQuantity;
        if (minQuantity > maxQuantity) return Error(request, 400, "The minimum quantity cannot exceed the maximum quantity.");

        var revenue = Store.Prop(price, "revenuePrice") as JsonObject;
        var offer = new JsonObject
        {
            ["name"] = name,
            ["providerInstanceId"] = Store.Str(instance, "id"),
            ["sku"] = sku,
            ["description"] = Store.Str(body, "description"),
            ["offerType"] = Store.Str(body, "offerType") ?? "License",
            ["billingFrequency"] = (Store.Prop(price, "billingFrequencies") as JsonArray)?.Select(f => (string)f).FirstOrDefault(),
            ["termDuration"] = Store.Str(price, "termDuration"),
            ["costPrice"] = (Store.Prop(price, "costPrice") as JsonObject) is { } cost ? Store.Prop(cost, "value")?.DeepClone() : null,
            ["unitPrice"] = revenue is null ? null : Store.Prop(revenue, "value")?.DeepClone(),
            ["currency"] = (revenue is null ? null : Store.Str(revenue, "currency")) ?? Store.Str(store.Get("distributor").AsObject(), "currency"),
            ["isTrial"] = (bool?)Store.Prop(body, "isTrial") ?? false,
            ["minQuantity"] = minQuantity,
            ["maxQuantity"] = maxQuantity,
        };
        if (existing is null)
        {
            offer["isActive"] = true;
            var created = store.Add("offers", offer);
            AuditLogs.Record(store, request, "Create offer", null, created);
            return Results.Json(new JsonObject { ["id"] = Store.Str(created, "id") }, statusCode: 201);
        }
        var updated = store.Update("offers", id, offer);
        AuditLogs.Record(store, request, "Update offer", existing, updated);
        return Results.NoContent();
    }

    private static IEnumerable<JsonObject> LicenseLegacyInstances(Store store) =>
        store.List("providerInstances").Where(i => Store.Prop(i, "offerTypes") is JsonArray types && types.Any(t => (string)t == "LicenseLegacy"));

    private static IEnumerable<JsonObject> Publishers(Store store, bool selected) => store.List("marketplacePublishers")
        .Where(p => !selected || (bool?)Store.Prop(p, "isSelected") == true)
        .OrderBy(p => Store.Str(p, "publisherName"))
        .Select(p => new JsonObject { ["id"] = Store.Str(p, "id"), ["publisherName"] = Store.Str(p, "publisherName") });

    private static bool NameMatches(JsonObject publisher, HttpRequest request) =>
        Store.Str(publisher, "publisherName")?.Contains(request.Query["searchValue"].ToString(), StringComparison.OrdinalIgnoreCase) == true;

    private static JsonArray Names(IEnumerable<JsonObject> publishers) =>
        new(publishers.Select(p => (JsonNode)Store.Str(p, "publisherName")).ToArray());
}
