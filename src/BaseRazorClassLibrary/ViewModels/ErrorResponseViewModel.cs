using System.Net.Http.Json;

namespace BaseRazorClassLibrary.ViewModels;

/// <summary>
/// The error body the API answers with when a request fails.
/// </summary>
public class ErrorResponseViewModel
{
    public string CorrelationId { get; set; }

    public string Description { get; set; }

    public string LocalizedDescription { get; set; }

    /// <summary>
    /// The kind of error the API reports, e.g. "EntityNotFoundException".
    /// </summary>
    public string Type { get; set; }

    /// <summary>
    /// Reads the error an unsuccessful response holds; when its body is empty or holds none, an error with the status's reason.
    /// </summary>
    public static async Task<ErrorResponseViewModel> ReadFromAsync(HttpResponseMessage response, CancellationToken cancellationToken = default)
    {
        ErrorResponseViewModel errorResponse = null;
        try
        {
            errorResponse = await response.Content.ReadFromJsonAsync<ErrorResponseViewModel>(cancellationToken);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            // The body is not an error response: keep the status only.
        }
        return errorResponse ?? new ErrorResponseViewModel { Description = response.ReasonPhrase };
    }
}
