namespace BaseRazorClassLibrary.Models;

/// <summary>
/// The error body the API answers with; read with the default (case-sensitive) JSON options.
/// </summary>
public class ApiErrorResponseModel
{
    public string CorrelationId { get; set; }

    public static ApiErrorResponseModel Create(string correlationId) => new() { CorrelationId = correlationId };
}
