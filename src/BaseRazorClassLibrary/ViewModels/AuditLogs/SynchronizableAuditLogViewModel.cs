namespace BaseRazorClassLibrary.ViewModels.AuditLogs;

/// <summary>
/// An audit log of a subscription with the state of its synchronisation to a connection.
/// </summary>
public class SynchronizableAuditLogViewModel
{
    public AuditLogViewModel AuditLog { get; set; }

    /// <summary>
    /// The synchronisation state (e.g. "synced", "outofsync"), or null when there is no connection.
    /// </summary>
    public string SyncStatus { get; set; }
}
