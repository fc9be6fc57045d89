// Stand-in: the portal API's routes for reports and generated report files, kept in the in-memory store. The Power BI
// reports cannot be embedded here: their descriptions come from the seed with an embed token made up per request.
using System.Text;
using System.Text.Json.Nodes;
using static Api.ApiErrors;

namespace Api.Routes;

public static class Reports
{
    /// <summary>
    /// Maps the routes; the files' contents are served under <paramref name="open"/> (no bearer token), as the Spa
    /// downloads them with a plain client, like files of a storage account.
    /// </summary>
    public static void MapReports(this RouteGroupBuilder secured, RouteGroupBuilder open = null)
    {
        secured.MapGet("/reports/generated-reports", (HttpRequest request, Store store) =>
        {
            var files = FilesInContext(store, request).OrderByDescending(f => Store.Prop(f, "lastUpdate")?.ToJsonString());
            return Results.Json(Store.Page(files.Select(f => WithLocation(request, f)), request));
        });

        secured.MapGet("/reports/generated-reports/{id}", (string id, HttpRequest request, Store store) =>
        {
            var file = FilesInContext(store, request).FirstOrDefault(f => string.Equals(Store.Str(f, "id"), id, StringComparison.OrdinalIgnoreCase));
            if (file is null) return Error(request, 404, "The report file does not exist.");
            if (Store.Str(file, "status") != "Available") return Error(request, 400, "The report file is not available yet.");
            return Results.Json(new JsonObject { ["fileName"] = Store.Str(file, "fileName"), ["fileLocation"] = Location(request, "reportFiles", id) });
        });

        (open ?? secured).MapGet("/files/{collection}/{id}", (string collection, string id, Store store) =>
            collection is "reportFiles" or "invoiceFiles" && store.Find(collection, id) is { } file
                ? Results.File(Encoding.UTF8.GetBytes(Store.Str(file, "content") ?? ""), "text/csv", Store.Str(file, "fileName"))
                : Results.NotFound());

        secured.MapGet("/reports/{name}", (string name, HttpRequest request, Store store) =>
        {
            var user = ApiAuth.CurrentUser(request);
            if ((store.Get("powerBIReports") as JsonObject)?[name] is not JsonObject report) return Error(request, 404, "The report does not exist.");
            var roles = Store.Prop(report, "roles") as JsonArray;
            if (roles is not null && !roles.Any(r => (string)r == Store.Str(user, "role")))
                return Error(request, 403, "The report is not available to the user's role.");
            var expiration = DateTime.UtcNow.AddMinutes((int?)Store.Prop(report, "tokenMinutes") ?? 60);
            var token = new JsonObject
            {
                ["reportId"] = Store.Str(report, "reportId"),
                ["role"] = Store.Str(user, "role"),
                ["contextId"] = Store.Str(user, "contextId"),
                ["exp"] = expiration,
            };
            return Results.Json(new JsonObject
            {
                ["embedToken"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(token.ToJsonString())),
                ["embedTokenExpiration"] = expiration,
                ["embedUrl"] = $"https://app.powerbi.com/reportEmbed?reportId={Store.Str(report, "reportId")}",
                ["reportId"] = Store.Str(report, "reportId"),
                ["datasetId"] = Store.Str(report, "datasetId"),
            });
        });
    }

    /// <summary>Stores an available report file with its CSV content for a reseller's or customer's context (null: the distributor's).</summary>
    public static JsonObject AddReportFile(Store store, string reportType, string suffix, string providerInstanceId, string fileName,
        string content, string resellerId, string customerId) => store.Add("reportFiles", new JsonObject
        {
            ["reportType"] = reportType,
            ["suffix"] = suffix,
            ["providerInstanceId"] = providerInstanceId,
            ["lastUpdate"] = DateTime.UtcNow.ToString("o"),
            ["status"] = "Available",
            ["fileName"] = fileName,
            ["content"] = content,
            ["resellerId"] = resellerId,
            ["customerId"] = customerId,
        });

    /// <summary>Where the Spa downloads a stored file from.</summary>
    public static string Location(HttpRequest request, string collection, string id) =>
        $"{request.Scheme}://{request.Host}/v1/files/{collection}/{id}";

    /// <summary>
    /// The report files the user may see, narrowed to the resellerId or customerId asked for: the distributor sees all,
    /// a reseller its own and its customers', a customer its own.
    /// </summary>
    private static IEnumerable<JsonObject> FilesInContext(Store store, HttpRequest request)
    {
        var user = ApiAuth.CurrentUser(request);
        var customerIds = Dashboard.CustomersInContext(store, user).Select(c => Store.Str(c, "id")).ToHashSet(StringComparer.OrdinalIgnoreCase);
        string role = Store.Str(user, "role"), resellerId = request.Query["resellerId"], customerId = request.Query["customerId"];
        return store.List("reportFiles").Where(f =>
            (role == "CSP"
                || (role == "Reseller" && (Store.Str(f, "resellerId") == Store.Str(user, "contextId") || customerIds.Contains(Store.Str(f, "customerId") ?? "")))
                || (role == "Customer" && Store.Str(f, "customerId") == Store.Str(user, "contextId")))
            && (string.IsNullOrEmpty(resellerId) || string.Equals(Store.Str(f, "resellerId"), resellerId, StringComparison.OrdinalIgnoreCase))
            && (string.IsNullOrEmpty(customerId) || string.Equals(Store.Str(f, "customerId"), customerId, StringComparison.OrdinalIgnoreCase)));
    }

    private static JsonObject WithLocation(HttpRequest request, JsonObject file)
    {
        var row = file.DeepClone().AsObject();
        row.Remove("content");
        row["fileLocation"] = Store.Str(file, "status") == "Available" ? Location(request, "reportFiles", Store.Str(file, "id")) : null;
        return row;
    }
}
