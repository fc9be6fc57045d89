/*
 * Holds the audit log filter choices that AuditLogsService turns into query parameters.
 */
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Models;

namespace Spa.ViewModels.AuditLogs;

public class AuditLogFilters
{
    public AuditLogStatus? Status { get; set; }

    public string? Reseller { get; set; }

    public string? Customer { get; set; }

    /// <summary>
    /// Non-null defaults here and below let the service read these values without null checks.
    /// </summary>
    public DateRangeFilter? DateRangeFilter { get; set; } = DateRangeFilter.CreateNew(null, null);

    public IList<string> FilteredOperations { get; set; } = new List<string>();
}
