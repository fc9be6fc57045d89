namespace Spa.Extensions;

public static class HttpResponseMessageExtensions
{
    /// <summary>
    /// Looks for the X-Correlation-Id header to retrieve the correlation id.
    /// </summary>
    /// <param name="httpResponseMessage">The message to get the headers from.</param>
    /// <returns>Correlation id if known; otherwise empty string.</returns>
    public static string GetCorrelationIdFromHeaders(this HttpResponseMessage httpResponseMessage)
    {
        var correlationId = string.Empty;

        // Only the first X-Correlation-Id value is used, and any missing piece yields the empty
        // string, never null.
        if (httpResponseMessage != null
            && httpResponseMessage.Headers != null
            && httpResponseMessage.Headers.TryGetValues("X-Correlation-Id", out var headerValues)
            && headerValues != null
            && headerValues.FirstOrDefault() != null)
        {
            correlationId = headerValues!.First();
        }

        return correlationId;
    }
}
