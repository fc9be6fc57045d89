using System.Net;
using System.Net.Http.Json;
using BaseRazorClassLibrary.Exceptions;
using BaseRazorClassLibrary.Helpers;
using BaseRazorClassLibrary.ViewModels;

namespace BaseRazorClassLibrary.Services;

/// <summary>
/// The requests of the connector services: a missing entity reads as null, a refused change throws.
/// </summary>
internal static class ConnectorsHttp
{
    /// <summary>The entity at the route; null when the API has none (204 or 404).</summary>
    /// <exception cref="Exceptions.ApiErrorException">The API answered with another error.</exception>
    public static async Task<T> GetOrNullAsync<T>(HttpClient client, string route, CancellationToken cancellationToken)
    {
        var response = await client.GetAsync(route, cancellationToken);
        if (response.StatusCode is HttpStatusCode.NoContent or HttpStatusCode.NotFound)
        {
            return default;
        }
        if (!response.IsSuccessStatusCode)
        {
            throw new ApiErrorException(await ErrorResponseViewModel.ReadFromAsync(response, cancellationToken));
        }
        return await response.Content.ReadFromJsonAsync<T>(cancellationToken);
    }

    /// <summary>Sends the body; throws when the API refuses it.</summary>
    /// <exception cref="Exceptions.ApiErrorException">The API answered with an error.</exception>
    public static async Task<HttpResponseMessage> SendAsync<T>(HttpClient client, HttpMethod method, string route, T body,
        CancellationToken cancellationToken)
    {
        var request = new HttpRequestMessage(method, route) { Content = body is null ? null : JsonContent.Create(body) };
        return await HttpClientRequestHelper.ExecuteAsync(client, request, cancellationToken);
    }
}
