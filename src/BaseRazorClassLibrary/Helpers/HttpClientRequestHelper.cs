using System.Net.Http.Json;
using BaseRazorClassLibrary.Exceptions;
using BaseRazorClassLibrary.ViewModels;

namespace BaseRazorClassLibrary.Helpers;

public static class HttpClientRequestHelper
{
    /// <summary>
    /// Sends the request and returns the response when it succeeded.
    /// </summary>
    /// <exception cref="ApiErrorException">The API answered with an unsuccessful status code.</exception>
    public static async Task<HttpResponseMessage> ExecuteAsync(HttpClient client, HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        var response = await client.SendAsync(request, cancellationToken);
        if (response.IsSuccessStatusCode)
        {
            return response;
        }

        ErrorResponseViewModel errorResponse = null;
        try
        {
            errorResponse = await response.Content.ReadFromJsonAsync<ErrorResponseViewModel>(cancellationToken);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            // The body is not an error response: keep the status only.
        }

        errorResponse ??= new ErrorResponseViewModel { Description = response.ReasonPhrase };
        throw new ApiErrorException(errorResponse);
    }
}
