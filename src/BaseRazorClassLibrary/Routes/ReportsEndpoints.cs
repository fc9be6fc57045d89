namespace BaseRazorClassLibrary.Routes;

/// <summary>
/// Routes of the API's reports resource.
/// </summary>
public static class ReportsEndpoints
{
    private const string Base = "/v1/reports";

    public static string GeneratedReport(Guid id) => $"{Base}/generated-reports/{id}";
}
