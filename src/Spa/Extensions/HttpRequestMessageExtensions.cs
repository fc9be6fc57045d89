using System.Net.Http.Headers;

namespace Spa.Extensions;

public static class HttpRequestMessageExtensions
{
    /// <summary>
    /// Looks for the X-Correlation-Id header to retrieve the correlation id.
    /// </summary>
    /// <param name="httpRequestMessage">The message to get the headers from.</param>
    /// <returns>Correlation if known; otherwise empty string.</returns>
    public static string GetCorrelationIdFromHeaders(this HttpRequestMessage httpRequestMessage)
    {
        var correlationId = string.Empty;

        // Each check short-circuits, so a null message, a missing header or a header whose first
        // value is null all fall through to the empty string.
        if (httpRequestMessage != null
            && httpRequestMessage.Headers != null
            && httpRequestMessage.Headers.TryGetValues("X-Correlation-Id", out var headerValues)
            && headerValues != null
            && headerValues.FirstOrDefault() != null)
        {
            correlationId = headerValues!.First();
        }

        return correlationId;
    }
}
