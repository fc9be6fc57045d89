namespace BaseRazorClassLibrary.ViewModels.Reports;

/// <summary>
/// Where a generated report file can be downloaded, and the name to save it as.
/// </summary>
public class ReportFileDownloadViewModel
{
    public string FileName { get; set; }

    public string FileLocation { get; set; }
}
