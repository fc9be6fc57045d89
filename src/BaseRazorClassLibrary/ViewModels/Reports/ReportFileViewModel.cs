using BaseRazorClassLibrary.Enumerations;

namespace BaseRazorClassLibrary.ViewModels.Reports;

/// <summary>
/// A report file generated on request (an export).
/// </summary>
public class ReportFileViewModel
{
    public Guid Id { get; set; }

    public ReportType ReportType { get; set; }

    /// <summary>What the report was restricted to (e.g. a currency), shown beside its type; may be empty.</summary>
    public string Suffix { get; set; }

    public Guid? ProviderInstanceId { get; set; }

    public DateTime LastUpdate { get; set; }

    public FileStatus Status { get; set; }

    public string FileLocation { get; set; }

    public string GetReportSuffix() => Suffix;
}
