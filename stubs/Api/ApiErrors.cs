// Stand-in: the error body the portal's API answers with, as the Spa reads it (ErrorResponseViewModel).
using System.Text.Json.Nodes;

namespace Api;

public static class ApiErrors
{
    /// <summary>An error answer: the request's correlation id, the description, and the kind of error (from the status unless given).</summary>
    public static IResult Error(HttpRequest request, int status, string description, string type = null) => Results.Json(new JsonObject
    {
        ["CorrelationId"] = request.Headers["X-Correlation-Id"].ToString() is { Length: > 0 } id ? id : Guid.NewGuid().ToString(),
        ["Description"] = description,
        ["Type"] = type ?? status switch { 404 => "EntityNotFoundException", 403 => "ForbiddenException", 409 => "ConflictException", _ => "ValidationException" },
    }, statusCode: status);
}
