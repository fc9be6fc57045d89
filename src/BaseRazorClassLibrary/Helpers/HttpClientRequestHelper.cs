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

        throw new ApiErrorException(await ErrorResponseViewModel.ReadFromAsync(response, cancellationToken));
    }
}
