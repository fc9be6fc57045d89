// Stand-in: the portal API's routes for customers, their provider relationships, imports, price margins and validations, kept in the in-memory store.
using System.Text.Json;
using System.Text.Json.Nodes;
using static Api.ApiErrors;
using System.Text.RegularExpressions;

namespace Api.Routes;

public static class Customers
{
    private static readonly string[] AccountFields =
        { "companyName", "country", "taxId", "addressLine1", "addressLine2", "city", "state", "zip", "firstName", "middleName", "lastName", "email", "phone" };

    public static void MapCustomers(this RouteGroupBuilder secured)
    {
        secured.MapGet("/Customers", (HttpRequest request, Store store, string resellerId) =>
        {
            Resellers.Rename(request, ("Company.Name", "companyName"), ("ProviderCustomerId", "microsoftTenantId"));
            var customers = Dashboard.CustomersInContext(store, ApiAuth.CurrentUser(request))
                .Where(c => string.IsNullOrEmpty(resellerId) || Same(Store.Str(c, "resellerId"), resellerId));
            var page = Store.Page(customers, request);
            var context = MarginContext(request, resellerId);
            page["items"] = new JsonArray(page["items"].AsArray().Select(c => (JsonNode)View(store, c.AsObject(), context)).ToArray());
            return Results.Json(page);
        });

        secured.MapGet("/Customers/{id:guid}", (HttpRequest request, Store store, string id, string resellerId) =>
            Find(store, request, id, out var customer) ?? Results.Json(View(store, customer, MarginContext(request, resellerId))));

        secured.MapPost("/Customers", (HttpRequest request, Store store, JsonObject body) =>
        {
            var user = ApiAuth.CurrentUser(request);
            if (!Can(store, user, "Customer.Create")) return Error(request, 403, "You may not create customers.");
            var resellerId = Store.Str(user, "role") == "Reseller" ? Store.Str(user, "contextId") : Store.Str(body, "resellerId");
            var requested = (Store.Prop(body, "providerCustomers") as JsonObject ?? new JsonObject()).Select(p => p.Value as JsonObject).ToList();
            var refused = AccountFields.Where(f => f is not ("taxId" or "addressLine2" or "middleName")).FirstOrDefault(f => string.IsNullOrWhiteSpace(Store.Str(body, f))) is { } empty
                ? $"The field {empty} is required." : requested.Count == 0 ? "Choose at least one provider." : null;
            refused ??= requested.Select(p => ProviderCustomerError(store, p)).FirstOrDefault(e => e is not null);
            if (refused is not null) return Error(request, 400, refused);

            var customer = new JsonObject();
            foreach (var field in AccountFields.Append("internalIdentifier")) customer[field] = Store.Str(body, field)?.Trim();
            customer["name"] = customer["companyName"]?.DeepClone();
            customer["resellerId"] = resellerId;
            customer["isDeleted"] = false;
            customer["createdDate"] = DateTime.UtcNow.ToString("o");
            customer["providerCustomers"] = new JsonObject();
            var context = resellerId ?? "direct";
            foreach (var providerCustomer in requested) AddProviderCustomer(customer, providerCustomer, context);
            var created = store.Add("customers", customer);
            AuditLogs.Record(store, request, "CreateCustomer", null, created, Store.Str(created, "id"), resellerId);
            return Results.Json(View(store, created, MarginContext(request, resellerId)), statusCode: 201);
        });

        secured.MapGet("/Customers/validations/address", (Store store, string addressLine1, string city, string zipCode, string country) =>
        {
            var postalCode = Store.Str(Rules(store, country), "postalCodeRegex");
            return Results.Json(Regex.IsMatch(addressLine1 ?? "", @"\d") && !string.IsNullOrWhiteSpace(city)
                && (postalCode is null || Regex.IsMatch(zipCode ?? "", postalCode)));
        });

        secured.MapGet("/Validations/CountryRules", (Store store, string country) => Results.Json(Rules(store, country)));

        secured.MapMethods("/Customers/{id:guid}/account-info", new[] { "PATCH" }, (HttpRequest request, Store store, string id, JsonObject body) =>
        {
            if (Find(store, request, id, out var customer, "Customer.Manage") is { } refused) return refused;
            var account = Store.Prop(body, "customer") as JsonObject ?? new JsonObject();
            if (AccountFields.Where(f => f is not ("taxId" or "addressLine2" or "middleName")).FirstOrDefault(f => string.IsNullOrWhiteSpace(Store.Str(account, f))) is { } empty)
                return Error(request, 400, $"The field {empty} is required.");
            var changes = new JsonObject();
            foreach (var field in AccountFields.Where(f => f != "country")) changes[field] = Store.Str(account, field)?.Trim();
            changes["name"] = changes["companyName"]?.DeepClone();
            if ((bool?)Store.Prop(body, "retryFailedProviderCustomersFromCompanyInfo") == true)
            {
                var providerCustomers = ProviderCustomers(customer).DeepClone().AsObject();
                foreach (var (_, providerCustomer) in providerCustomers.Where(p => Store.Str(p.Value.AsObject(), "status") == "Failed"))
                {
                    providerCustomer["status"] = "Success";
                    providerCustomer["customerCreationError"] = null;
                }
                changes["providerCustomers"] = providerCustomers;
            }
            return Change(store, request, "UpdateCustomerAccountInfo", customer, changes);
        });

        secured.MapMethods("/Customers/{id:guid}/internal-identifier", new[] { "PATCH" }, (HttpRequest request, Store store, string id, JsonObject body) =>
        {
            if (Find(store, request, id, out var customer, "Customer.Manage") is { } refused) return refused;
            var value = Store.Str(body, "internalIdentifier")?.Trim();
            if (value?.Length > 255) return Error(request, 400, "The internal identifier can have at most 255 characters.");
            return Change(store, request, "UpdateCustomerInternalIdentifier", customer, new JsonObject { ["internalIdentifier"] = value });
        });

        secured.MapMethods("/Customers/{id:guid}/providers-instances/{instanceId:guid}/margins", new[] { "PATCH" },
            (HttpRequest request, Store store, string id, string instanceId, JsonObject body) =>
        {
            if (Find(store, request, id, out var customer, "Customer.Manage") is { } refused) return refused;
            var providerCustomers = ProviderCustomers(customer).DeepClone().AsObject();
            if (Store.Prop(providerCustomers, instanceId) is not JsonObject providerCustomer)
                return Error(request, 404, "The customer does not have this provider instance.");
            var context = MarginContext(request, Store.Str(body, "resellerId"));
            if (context is null || Store.Prop(providerCustomer, "margins")?[context] is null)
                return Error(request, 400, "You have no relationship with this customer on this provider instance.");
            if (MarginsError(body) is { } marginError) return Error(request, 400, marginError);
            providerCustomer["margins"][context] = Margins(body);
            return Change(store, request, "UpdateCustomerMargins", customer, new JsonObject { ["providerCustomers"] = providerCustomers });
        });

        secured.MapPut("/Customers/{id:guid}/providers-instances/{instanceId:guid}/sync", (HttpRequest request, Store store, string id, string instanceId) =>
            SetStatus(store, request, id, instanceId, "SyncCustomerWithProvider", s => s == "Success" ? null : "Only a customer created on the provider can be synchronized."));

        secured.MapPost("/Customers/{id:guid}/providers-instances/{instanceId:guid}/retry", (HttpRequest request, Store store, string id, string instanceId) =>
            SetStatus(store, request, id, instanceId, "RetryCustomerCreationOnProvider", s => s == "Failed" ? null : "The customer's creation on this provider instance did not fail."));

        secured.MapGet("/Customers/{id:guid}/providers-instances/creatable", (HttpRequest request, Store store, string id, string resellerId) =>
        {
            if (Find(store, request, id, out var customer) is { } refused) return refused;
            var owner = Store.Str(ApiAuth.CurrentUser(request), "role") == "Reseller" ? Store.Str(ApiAuth.CurrentUser(request), "contextId") : resellerId;
            var reseller = owner is null ? null : store.Find("resellers", owner);
            var allowed = (Store.Prop(reseller ?? new JsonObject(), "providerResellers") as JsonArray)?.OfType<JsonObject>()
                .Where(p => Store.Str(p, "status") == "Success").Select(p => Store.Str(p, "providerInstanceId")).ToList();
            return Results.Json(new JsonArray(store.List("providerInstances")
                .Where(pi => (bool?)Store.Prop(pi, "isActive") != false && (reseller is null || allowed?.Any(a => Same(a, Store.Str(pi, "id"))) == true))
                .Where(pi => Store.Prop(ProviderCustomers(customer), Store.Str(pi, "id")) is null)
                .Select(pi => (JsonNode)Providers.InstanceView(store, pi)).ToArray()));
        });

        secured.MapPost("/Customers/{id:guid}/providers-instances", (HttpRequest request, Store store, string id, string resellerId, JsonObject body) =>
        {
            if (Find(store, request, id, out var customer, "Customer.Manage") is { } refused) return refused;
            if (Store.Prop(ProviderCustomers(customer), Store.Str(body, "providerInstanceId") ?? "") is not null)
                return Error(request, 409, "The customer already has this provider instance.");
            if (ProviderCustomerError(store, body) is { } error) return Error(request, 400, error);
            var changed = customer.DeepClone().AsObject();
            AddProviderCustomer(changed, body, MarginContext(request, resellerId) ?? "direct");
            return Change(store, request, "AddCustomerProviderInstance", customer, new JsonObject { ["providerCustomers"] = ProviderCustomers(changed).DeepClone() });
        });

        secured.MapPost("/Customers/{id:guid}/direct-relationship", (HttpRequest request, Store store, string id, JsonObject body) =>
        {
            if (Find(store, request, id, out var customer, "Customer.Manage") is { } refused) return refused;
            if (Store.Str(ApiAuth.CurrentUser(request), "role") != "CSP") return Error(request, 403, "Only the distributor can have a direct relationship.");
            var providerCustomers = ProviderCustomers(customer).DeepClone().AsObject();
            if (Store.Prop(providerCustomers, Store.Str(body, "providerInstanceId") ?? "") is not JsonObject providerCustomer)
                return Error(request, 404, "The customer does not have this provider instance.");
            if (providerCustomer["margins"]?["direct"] is not null) return Error(request, 409, "The customer already has a direct relationship on this provider instance.");
            if (MarginsError(body) is { } marginError) return Error(request, 400, marginError);
            (providerCustomer["margins"] ??= new JsonObject())["direct"] = Margins(body);
            return Change(store, request, "AddCustomerDirectRelationship", customer, new JsonObject { ["providerCustomers"] = providerCustomers });
        });

        secured.MapGet("/Customers/{id:guid}/direct-relationship/exists", (HttpRequest request, Store store, string id, string providerInstanceId) =>
            Find(store, request, id, out var customer) ?? Results.Json(Store.Prop(ProviderCustomers(customer), providerInstanceId ?? "")?["margins"]?["direct"] is not null));

        secured.MapDelete("/Customers/{id:guid}", (HttpRequest request, Store store, string id) =>
        {
            if (Find(store, request, id, out var customer, "Customer.Manage") is { } refused) return refused;
            if (Store.Str(ApiAuth.CurrentUser(request), "role") != "CSP") return Error(request, 403, "Only the distributor can delete customers.");
            if (store.List("subscriptions").Any(s => Same(Store.Str(s, "customerId"), id) && Store.Str(s, "status") == "Active"))
                return Error(request, 409, $"{Store.Str(customer, "companyName")} has active subscriptions; cancel them before deleting the customer.");
            return Change(store, request, "DeleteCustomer", customer, new JsonObject { ["isDeleted"] = true });
        });

        // The Microsoft tabs: what the stand-in holds for the customer's tenant.
        foreach (var (route, field) in new[] { ("Users", "microsoftUsers"), ("GdapRelationships", "gdapRelationships"), ("Licenses", "microsoftLicenses") })
        {
            secured.MapGet($"/Customers/{{id:guid}}/Microsoft/{route}", (HttpRequest request, Store store, string id) =>
                Find(store, request, id, out var customer) ?? Results.Json(Store.Prop(customer, field) ?? new JsonArray()));
        }

        secured.MapDelete("/Customers/{id:guid}/ProviderInstances/{instanceId:guid}/Relationship", (HttpRequest request, Store store, string id, string instanceId) =>
        {
            if (Find(store, request, id, out var customer, "Customer.Manage") is { } refused) return refused;
            if (Store.Str(ApiAuth.CurrentUser(request), "role") != "CSP") return Error(request, 403, "Only the distributor can remove a relationship.");
            var providerCustomers = ProviderCustomers(customer).DeepClone().AsObject();
            var key = providerCustomers.Select(p => p.Key).FirstOrDefault(k => Same(k, instanceId));
            if (key is null) return Error(request, 404, "The customer does not have this provider instance.");
            providerCustomers.Remove(key);
            return Change(store, request, "RemoveCustomerRelationship", customer, new JsonObject { ["providerCustomers"] = providerCustomers });
        });

        secured.MapGet("/Microsoft/CustomerRelationshipRequests", (Store store) =>
            Results.Json(new JsonArray(store.List("providerInstances").Where(pi => Store.Str(pi, "providerType") == "Microsoft").Select(pi => (JsonNode)new JsonObject
            {
                ["providerInstanceId"] = Store.Str(pi, "id"),
                ["providerInstanceAlias"] = Store.Str(pi, "name"),
                ["url"] = $"https://admin.microsoft.com/Adminportal/Home?invType=ResellerRelationship&partnerId={Store.Str(pi, "partnerTenantId")}#/BillingAccounts/partner-invitation",
            }).ToArray())));
    }

    /// <summary>
    /// Whose margins the user sees and sets: the reseller's (its own, or the one whose page a distributor is on),
    /// the distributor's own ("direct"), or none for a customer user.
    /// </summary>
    public static string MarginContext(HttpRequest request, string resellerId)
    {
        var user = ApiAuth.CurrentUser(request);
        return Store.Str(user, "role") switch
        {
            "Reseller" => Store.Str(user, "contextId"),
            "CSP" => string.IsNullOrEmpty(resellerId) ? "direct" : resellerId,
            _ => null,
        };
    }

    /// <summary>The customer as the Spa's CustomerViewModel, with the margins of the given context.</summary>
    public static JsonObject View(Store store, JsonObject customer, string context)
    {
        var view = new JsonObject { ["id"] = Store.Str(customer, "id") };
        foreach (var field in AccountFields.Append("internalIdentifier").Append("resellerId")) view[field] = Store.Str(customer, field);
        view["companyName"] ??= Store.Str(customer, "name");
        var providerCustomers = new JsonObject();
        foreach (var (instanceId, node) in ProviderCustomers(customer))
        {
            var providerCustomer = node.AsObject();
            var margins = context is null ? null : Store.Prop(providerCustomer, "margins")?[context];
            providerCustomers[instanceId] = new JsonObject
            {
                ["providerInstanceId"] = instanceId,
                ["instanceProviderId"] = Store.Str(providerCustomer, "instanceProviderId"),
                ["status"] = Store.Str(providerCustomer, "status"),
                ["customerCreationError"] = Store.Str(providerCustomer, "customerCreationError"),
                ["providerCustomerData"] = Store.Str(providerCustomer, "providerCustomerData"),
                ["margin"] = margins?["margin"]?.DeepClone(),
                ["offerTypeMargins"] = margins is null ? null : margins["offerTypeMargins"]?.DeepClone() ?? new JsonObject(),
            };
        }
        view["providerCustomers"] = providerCustomers;
        var resellerId = Store.Str(customer, "resellerId");
        var reseller = resellerId is null ? null : store.Find("resellers", resellerId);
        var associations = new JsonArray();
        if (reseller is not null) associations.Add(new JsonObject { ["resellerId"] = resellerId, ["name"] = Store.Str(reseller, "companyName") ?? Store.Str(reseller, "name") });
        if (reseller is null || ProviderCustomers(customer).Any(p => p.Value?["margins"]?["direct"] is not null))
            associations.Add(new JsonObject { ["resellerId"] = null, ["name"] = null });
        view["customerAssociations"] = associations;
        return view;
    }

    /// <summary>Adds the customer's account on a provider instance, created at once, with the creator's margins.</summary>
    public static void AddProviderCustomer(JsonObject customer, JsonObject providerCustomer, string context, string providerCustomerId = null)
    {
        var instanceId = Store.Str(providerCustomer, "providerInstanceId");
        var domain = MicrosoftDomain(providerCustomer);
        if (domain is not null)
        {
            customer["domain"] = $"{domain}.onmicrosoft.com";
            customer["microsoftTenantId"] = providerCustomerId ?? Guid.NewGuid().ToString();
            var name = string.Join(" ", new[] { "firstName", "lastName" }.Select(f => Store.Str(customer, f)).Where(n => !string.IsNullOrEmpty(n)));
            customer["microsoftUsers"] ??= new JsonArray(new JsonObject { ["displayName"] = name, ["userPrincipalName"] = $"admin@{domain}.onmicrosoft.com" });
        }
        ProviderCustomers(customer)[instanceId] = new JsonObject
        {
            ["instanceProviderId"] = Store.Str(providerCustomer, "instanceProviderId"),
            ["status"] = "Success",
            ["customerCreationError"] = null,
            ["providerCustomerData"] = Store.Str(providerCustomer, "providerCustomerData"),
            ["margins"] = new JsonObject { [context] = Margins(providerCustomer) },
        };
    }

    /// <summary>Finds a customer the user may see (and change, when a permission is named); null when found, otherwise the answer.</summary>
    public static IResult Find(Store store, HttpRequest request, string id, out JsonObject customer, string permission = null)
    {
        var user = ApiAuth.CurrentUser(request);
        customer = Dashboard.CustomersInContext(store, user).FirstOrDefault(c => Same(Store.Str(c, "id"), id));
        if (customer is null)
        {
            var stored = store.Find("customers", id);
            // An unknown customer reads as null, which the pages take to the not-found page.
            return stored is null || (bool?)Store.Prop(stored, "isDeleted") == true
                ? Results.Text("null", "application/json")
                : Error(request, 403, "The customer is not in your context.");
        }
        return permission is null || Can(store, user, permission) ? null : Error(request, 403, $"You need the permission {permission}.");
    }

    private static bool Can(Store store, JsonObject user, string permission) =>
        (store.Get("rolePermissions")?[Store.Str(user, "role")] as JsonArray)?.Any(p => p?.ToString() == permission) == true;

    private static bool Same(string a, string b) => a is not null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    private static JsonObject ProviderCustomers(JsonObject customer) =>
        (customer["providerCustomers"] ??= new JsonObject()).AsObject();

    private static JsonObject Rules(Store store, string country) =>
        store.Get("countryRules")?[country ?? ""]?.AsObject() ?? new JsonObject { ["defaultCulture"] = "en-US" };

    private static JsonObject Margins(JsonObject body) => new()
    {
        ["margin"] = Store.Prop(body, "margin")?.DeepClone() ?? new JsonObject { ["marginRule"] = "Markup", ["value"] = 0 },
        ["offerTypeMargins"] = Store.Prop(body, "offerTypeMargins")?.DeepClone() ?? new JsonObject(),
    };

    /// <summary>Why a provider customer is refused (unknown instance, Microsoft domain taken, bad margin), or null.</summary>
    private static string ProviderCustomerError(Store store, JsonObject providerCustomer)
    {
        var instance = store.Find("providerInstances", Store.Str(providerCustomer, "providerInstanceId") ?? "");
        if (instance is null) return $"Provider instance {Store.Str(providerCustomer, "providerInstanceId")} does not exist.";
        var domain = MicrosoftDomain(providerCustomer);
        if (domain is not null && store.List("customers").Any(c => (bool?)Store.Prop(c, "isDeleted") != true
                && ProviderCustomers(c).Any(p => Same(MicrosoftDomain(p.Value.AsObject()), domain))))
            return $"The domain {domain}.onmicrosoft.com is already taken.";
        return Store.Prop(providerCustomer, "margin") is null ? null : MarginsError(providerCustomer);
    }

    /// <summary>Why the margins of a body are refused (no rule or value, below 0, 1000 or more, 100 or more as a Margin), or null.</summary>
    private static string MarginsError(JsonObject body)
    {
        var margins = new[] { Store.Prop(body, "margin") as JsonObject }
            .Concat((Store.Prop(body, "offerTypeMargins") as JsonObject ?? new JsonObject()).Select(m => m.Value as JsonObject));
        foreach (var margin in margins)
        {
            var rule = margin is null ? null : Store.Str(margin, "marginRule");
            var value = margin is null ? null : Store.Prop(margin, "value") is JsonValue v && v.GetValueKind() == JsonValueKind.Number ? v.GetValue<decimal>() : (decimal?)null;
            if (rule is null || value is null) return "The margin rule and the margin are required.";
            if (value < 0 || value >= 1000 || rule == "Margin" && value >= 100) return $"The margin {value} is not valid for the rule {rule}.";
        }
        return null;
    }

    /// <summary>The Microsoft domain (without .onmicrosoft.com) in a provider customer's data, or null.</summary>
    private static string MicrosoftDomain(JsonObject providerCustomer) =>
        Store.Str(providerCustomer, "providerCustomerData") is { } data && data.StartsWith('{') ? Store.Str(JsonNode.Parse(data).AsObject(), "Domain") : null;

    private static IResult SetStatus(Store store, HttpRequest request, string id, string instanceId, string operation, Func<string, string> refuse)
    {
        if (Find(store, request, id, out var customer, "Customer.Manage") is { } refused) return refused;
        var providerCustomers = ProviderCustomers(customer).DeepClone().AsObject();
        if (Store.Prop(providerCustomers, instanceId) is not JsonObject providerCustomer)
            return Error(request, 404, "The customer does not have this provider instance.");
        if (refuse(Store.Str(providerCustomer, "status")) is { } error) return Error(request, 400, error);
        providerCustomer["status"] = "Success";
        providerCustomer["customerCreationError"] = null;
        return Change(store, request, operation, customer, new JsonObject { ["providerCustomers"] = providerCustomers });
    }

    /// <summary>Stores the changes to a customer, records them in the audit log and answers with the customer.</summary>
    private static IResult Change(Store store, HttpRequest request, string operation, JsonObject customer, JsonObject changes)
    {
        var id = Store.Str(customer, "id");
        var old = new JsonObject(changes.Select(c => KeyValuePair.Create(c.Key, Store.Prop(customer, c.Key)?.DeepClone())));
        var updated = store.Update("customers", id, changes);
        AuditLogs.Record(store, request, operation, old, changes, id);
        return Results.Json(View(store, updated, MarginContext(request, null)));
    }
}
