// Stand-in: the portal API's routes for invoices and invoicing, kept in the in-memory store. An invoice's subtotal and
// line-items file cover the lines of the context asked for (all, a reseller's customers, or one customer).
using System.Globalization;
using System.Text.Json.Nodes;
using static Api.ApiErrors;

namespace Api.Routes;

public static class Invoices
{
    public static void MapInvoices(this RouteGroupBuilder secured)
    {
        secured.MapGet("/Invoices", (HttpRequest request, Store store) =>
        {
            if (Context(store, request) is not { } context) return Error(request, 403, "The invoices of this context are not available to the user.");
            string instanceId = request.Query["providerInstanceId"], type = request.Query["type"];
            var invoices = store.List("invoices")
                .Where(i => string.Equals(Store.Str(i, "providerInstanceId"), instanceId, StringComparison.OrdinalIgnoreCase)
                    && (string.IsNullOrEmpty(type) || Store.Str(i, "type") == type))
                .Select(i => (Invoice: i, Lines: LinesOf(i, context.CustomerIds)))
                .Where(x => context.Key == "all" || x.Lines.Count > 0)
                .Select(x => Row(store, x.Invoice, x.Lines, context.Key));
            return Results.Json(Store.Page(invoices, request));
        });

        secured.MapPost("/Invoices/{id}/LineItemsFile", (string id, HttpRequest request, Store store) =>
        {
            if (Context(store, request) is not { } context) return Error(request, 403, "The invoices of this context are not available to the user.");
            var invoice = store.Find("invoices", id);
            if (invoice is null) return Error(request, 404, "The invoice does not exist.");
            if (Store.Str(invoice, "status") != "Completed") return Error(request, 400, "The invoice is not completed yet.");
            string fileFormat = request.Query["fileFormat"];
            CultureInfo culture = null;
            try { if (!string.IsNullOrEmpty(fileFormat)) culture = CultureInfo.GetCultureInfo(fileFormat, predefinedOnly: true); }
            catch (CultureNotFoundException) { }
            if (culture is null) return Error(request, 400, $"The file format {fileFormat} is not supported.");

            var lines = LinesOf(invoice, context.CustomerIds);
            var customers = store.List("customers").ToDictionary(c => Store.Str(c, "id"), c => Store.Str(c, "name"));
            var rows = lines.Select(l => new[]
            {
                customers.GetValueOrDefault(Store.Str(l, "customerId") ?? "") ?? Store.Str(l, "customerId"), Store.Str(l, "offerName"),
                ((decimal?)Store.Prop(l, "quantity") ?? 0).ToString(culture), ((decimal?)Store.Prop(l, "unitPrice") ?? 0).ToString("N2", culture),
                Total(l).ToString("N2", culture), Store.Str(invoice, "currency"),
            });
            var csv = Offers.Csv(["Customer", "Offer", "Quantity", "UnitPrice", "Subtotal", "Currency"], rows, culture.TextInfo.ListSeparator);
            var previous = store.List("invoiceFiles").FirstOrDefault(f => Store.Str(f, "invoiceId") == Store.Str(invoice, "id") && Store.Str(f, "context") == context.Key);
            if (previous is not null) store.Remove("invoiceFiles", Store.Str(previous, "id"));
            var file = store.Add("invoiceFiles", new JsonObject
            {
                ["invoiceId"] = Store.Str(invoice, "id"),
                ["context"] = context.Key,
                ["status"] = "Available",
                ["fileFormat"] = culture.Name,
                ["fileName"] = $"Invoice_{Store.Str(invoice, "type")}_{Store.Str(invoice, "invoiceDate")?[..10]}.csv",
                ["content"] = csv,
            });
            AuditLogs.Record(store, request, "Generate invoice line items file", null,
                new JsonObject { ["invoiceId"] = Store.Str(invoice, "id"), ["fileFormat"] = culture.Name, ["lines"] = lines.Count },
                context.CustomerId, context.ResellerId);
            return Results.Json(new JsonObject { ["id"] = Store.Str(file, "id") }, statusCode: 202);
        });

        secured.MapGet("/Invoices/{id}/LineItemsFile", (string id, HttpRequest request, Store store) =>
        {
            if (Context(store, request) is not { } context) return Error(request, 403, "The invoices of this context are not available to the user.");
            var file = FileOf(store, id, context.Key);
            if (file is null) return Error(request, 404, "The invoice has no line items file.");
            return Results.Json(new JsonObject
            {
                ["status"] = Store.Str(file, "status"),
                ["fileFormat"] = Store.Str(file, "fileFormat"),
                ["location"] = Reports.Location(request, "invoiceFiles", Store.Str(file, "id")),
            });
        });
    }

    private record InvoiceContext(string Key, HashSet<string> CustomerIds, string ResellerId, string CustomerId);

    /// <summary>
    /// Whose lines the request is about: the customerId or resellerId asked for, within what the user may see
    /// (null when the user may not see it).
    /// </summary>
    private static InvoiceContext Context(Store store, HttpRequest request)
    {
        var user = ApiAuth.CurrentUser(request);
        var visible = Dashboard.CustomersInContext(store, user);
        string role = Store.Str(user, "role"), resellerId = request.Query["resellerId"], customerId = request.Query["customerId"];
        if (role == "Reseller" && !string.IsNullOrEmpty(resellerId) && !string.Equals(resellerId, Store.Str(user, "contextId"), StringComparison.OrdinalIgnoreCase))
            return null;
        if (role == "Customer") customerId ??= Store.Str(user, "contextId");
        if (role == "Reseller") resellerId ??= Store.Str(user, "contextId");

        if (!string.IsNullOrEmpty(customerId))
        {
            var customer = visible.FirstOrDefault(c => string.Equals(Store.Str(c, "id"), customerId, StringComparison.OrdinalIgnoreCase));
            return customer is null ? null : new InvoiceContext($"customer:{Store.Str(customer, "id")}", [Store.Str(customer, "id")], Store.Str(customer, "resellerId"), Store.Str(customer, "id"));
        }
        if (!string.IsNullOrEmpty(resellerId))
        {
            var ids = visible.Where(c => string.Equals(Store.Str(c, "resellerId"), resellerId, StringComparison.OrdinalIgnoreCase)).Select(c => Store.Str(c, "id"));
            return new InvoiceContext($"reseller:{resellerId.ToLowerInvariant()}", ids.ToHashSet(), resellerId, null);
        }
        return new InvoiceContext("all", null, null, null);
    }

    /// <summary>The invoice's lines of the customers given (all when null).</summary>
    private static List<JsonObject> LinesOf(JsonObject invoice, HashSet<string> customerIds) =>
        (Store.Prop(invoice, "lineItems") as JsonArray ?? []).OfType<JsonObject>()
            .Where(l => customerIds is null || customerIds.Contains(Store.Str(l, "customerId") ?? "")).ToList();

    private static decimal Total(JsonObject line) => ((decimal?)Store.Prop(line, "quantity") ?? 0) * ((decimal?)Store.Prop(line, "unitPrice") ?? 0);

    private static JsonObject FileOf(Store store, string invoiceId, string context) => store.List("invoiceFiles")
        .FirstOrDefault(f => string.Equals(Store.Str(f, "invoiceId"), invoiceId, StringComparison.OrdinalIgnoreCase) && Store.Str(f, "context") == context);

    private static JsonObject Row(Store store, JsonObject invoice, List<JsonObject> lines, string context)
    {
        var file = FileOf(store, Store.Str(invoice, "id"), context);
        return new JsonObject
        {
            ["id"] = Store.Str(invoice, "id"),
            ["type"] = Store.Str(invoice, "type"),
            ["invoiceDate"] = Store.Str(invoice, "invoiceDate"),
            ["timestamp"] = Store.Str(invoice, "invoiceDate"),
            ["currency"] = Store.Str(invoice, "currency"),
            ["status"] = Store.Str(invoice, "status"),
            ["subtotal"] = lines.Sum(Total),
            ["lineItemsFile"] = file is null ? null : new JsonObject { ["status"] = Store.Str(file, "status"), ["fileFormat"] = Store.Str(file, "fileFormat") },
        };
    }
}
