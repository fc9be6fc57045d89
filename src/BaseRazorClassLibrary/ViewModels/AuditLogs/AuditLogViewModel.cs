using BaseRazorClassLibrary.Enumerations;

namespace BaseRazorClassLibrary.ViewModels.AuditLogs;

/// <summary>
/// One operation recorded by the API: who did what, when, and the values before and after.
/// </summary>
public class AuditLogViewModel
{
    public DateTime Timestamp { get; set; }

    public string Operation { get; set; }

    public AuditLogStatus Status { get; set; }

    public AuditLogOrigin Origin { get; set; }

    public string User { get; set; }

    public string Reseller { get; set; }

    public string Customer { get; set; }

    public string Message { get; set; }

    public Guid? CorrelationId { get; set; }

    public Dictionary<string, object> OldValues { get; set; }

    public Dictionary<string, object> NewValues { get; set; }
}
