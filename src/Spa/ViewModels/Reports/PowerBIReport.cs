/*
 * Bundles an embed token with its expiry, an embed URL, a report id and an optional dataset id.
 */
namespace Spa.ViewModels.Reports;

public class PowerBIReport
{
    public string EmbedToken { get; set; }
    public DateTime EmbedTokenExpiration { get; set; }
    public string EmbedUrl { get; set; }
    public Guid ReportId { get; set; }
    public string? DatasetId { get; set; }
}
