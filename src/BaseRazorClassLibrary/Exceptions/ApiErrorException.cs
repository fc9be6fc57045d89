using BaseRazorClassLibrary.ViewModels;

namespace BaseRazorClassLibrary.Exceptions;

/// <summary>
/// Thrown when an API endpoint answers with an unsuccessful status code.
/// </summary>
public class ApiErrorException : Exception
{
    public ApiErrorException(ErrorResponseViewModel errorResponse)
        : base(errorResponse?.Description ?? "The API request failed.")
    {
        ErrorResponse = errorResponse;
    }

    /// <summary>
    /// The error body the API answered with, when it could be read.
    /// </summary>
    public ErrorResponseViewModel ErrorResponse { get; }
}
