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
}
