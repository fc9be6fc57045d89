// Stand-in: telemetry routes of the stand-in back end (keeps what the Spa sends, in memory, to look at by hand).
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Api.Routes;

public static class Telemetry
{
    private const int MaxEntries = 1000;

    public static void MapTelemetry(this RouteGroupBuilder secured)
    {
        secured.MapPost("/Telemetry/Logs", (HttpContext context, Store store) => Keep(context, store, "log"));
        secured.MapPost("/Telemetry/Exceptions", (HttpContext context, Store store) => Keep(context, store, "exception"));
        secured.MapPost("/Telemetry/BusinessMetrics", (HttpContext context, Store store) => Keep(context, store, "businessMetric"));

        // Optional ?kind=log|exception|businessMetric, plus the usual paging parameters.
        secured.MapGet("/Telemetry", (HttpRequest request, Store store) =>
        {
            string kind = request.Query["kind"];
            var entries = store.List("telemetry").Where(e => string.IsNullOrEmpty(kind) || Store.Str(e, "kind") == kind);
            return Results.Json(Store.Page(entries, request));
        });
    }

    private static async Task<IResult> Keep(HttpContext context, Store store, string kind)
    {
        JsonNode body;
        try
        {
            body = context.Request.ContentLength == 0 ? null : await JsonNode.ParseAsync(context.Request.Body);
        }
        catch (JsonException e)
        {
            return Results.Json(new JsonObject { ["error"] = "The body is not JSON: " + e.Message }, statusCode: 400);
        }

        store.AddCapped("telemetry", new JsonObject
        {
            ["kind"] = kind,
            ["receivedAt"] = DateTimeOffset.UtcNow.ToString("O"),
            ["userId"] = Store.Str(ApiAuth.CurrentUser(context.Request), "id"),
            ["correlationId"] = (string)context.Request.Headers["X-Correlation-Id"],
            ["body"] = body,
        }, MaxEntries);
        return Results.NoContent();
    }
}
