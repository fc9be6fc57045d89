/*
 * Maps each status enumeration value to the Bootstrap "text-bg-*" class of its badge, with one
 * read-only dictionary per status type. Keys are the enumeration instances, whose equality and
 * hash go by Id within one type, so a value read back from JSON or a form resolves to the same
 * entry. Each map holds an entry for every value its type declares, so a new status value needs an
 * entry here, or an indexer lookup throws KeyNotFoundException. Only the sync map is keyed by
 * plain strings, compared without regard to case.
 */
using BaseRazorClassLibrary.Enumerations;

namespace BaseRazorClassLibrary.Constants;

/// <summary>
/// The Bootstrap badge classes that colour a status, by status value.
/// </summary>
public static class MappersToCss
{
    /// <summary>
    /// Colours rise with the Id order of the severities: Informational is info, Low secondary,
    /// Medium warning and High danger.
    /// </summary>
    public static readonly IReadOnlyDictionary<AlertSeverity, string> AlertSeverityMapper = new Dictionary<AlertSeverity, string>
    {
        { AlertSeverity.Informational, "text-bg-info" },
        { AlertSeverity.Low, "text-bg-secondary" },
        { AlertSeverity.Medium, "text-bg-warning" },
        { AlertSeverity.High, "text-bg-danger" },
    };

    /// <summary>
    /// An Active alert shares the danger class with High severity; Resolved turns green.
    /// </summary>
    public static readonly IReadOnlyDictionary<AlertStatus, string> AlertStatusMapper = new Dictionary<AlertStatus, string>
    {
        { AlertStatus.Active, "text-bg-danger" },
        { AlertStatus.Resolved, "text-bg-success" },
    };

    public static readonly IReadOnlyDictionary<AuditLogStatus, string> AuditLogStatusMapper = new Dictionary<AuditLogStatus, string>
    {
        { AuditLogStatus.Succeded, "text-bg-success" },
        { AuditLogStatus.Failed, "text-bg-danger" },
    };

    public static readonly IReadOnlyDictionary<CustomDomainStatus, string> CustomDomainStatusMapper = new Dictionary<CustomDomainStatus, string>
    {
        { CustomDomainStatus.Processing, "text-bg-info" },
        { CustomDomainStatus.AwaitingUserInput, "text-bg-warning" },
        { CustomDomainStatus.Failed, "text-bg-danger" },
    };

    public static readonly IReadOnlyDictionary<EntityStatus, string> EntityStatusMapper = new Dictionary<EntityStatus, string>
    {
        { EntityStatus.Processing, "text-bg-info" },
        { EntityStatus.Success, "text-bg-success" },
        { EntityStatus.Failed, "text-bg-danger" },
    };

    /// <summary>
    /// NotRequested, the value with Id 0, is the one status here given the light class.
    /// </summary>
    public static readonly IReadOnlyDictionary<FileStatus, string> FileStatusMapper = new Dictionary<FileStatus, string>
    {
        { FileStatus.NotRequested, "text-bg-light" },
        { FileStatus.Queued, "text-bg-secondary" },
        { FileStatus.Processing, "text-bg-info" },
        { FileStatus.Available, "text-bg-success" },
        { FileStatus.Failed, "text-bg-danger" },
    };

    public static readonly IReadOnlyDictionary<InvoiceStatus, string> InvoiceStatusMapper = new Dictionary<InvoiceStatus, string>
    {
        { InvoiceStatus.Pending, "text-bg-warning" },
        { InvoiceStatus.Completed, "text-bg-success" },
    };

    /// <summary>
    /// Provisioning is the one status in these maps given the primary class.
    /// </summary>
    public static readonly IReadOnlyDictionary<OrderStatus, string> OrderStatusMapper = new Dictionary<OrderStatus, string>
    {
        { OrderStatus.Pending, "text-bg-secondary" },
        { OrderStatus.InProgress, "text-bg-info" },
        { OrderStatus.Provisioning, "text-bg-primary" },
        { OrderStatus.Completed, "text-bg-success" },
        { OrderStatus.Failed, "text-bg-danger" },
    };

    /// <summary>
    /// Suspended is shown as a warning, while Deleted is shown as danger.
    /// </summary>
    public static readonly IReadOnlyDictionary<SubscriptionStatus, string> SubscriptionStatusMapper = new Dictionary<SubscriptionStatus, string>
    {
        { SubscriptionStatus.Active, "text-bg-success" },
        { SubscriptionStatus.Pending, "text-bg-info" },
        { SubscriptionStatus.Suspended, "text-bg-warning" },
        { SubscriptionStatus.Deleted, "text-bg-danger" },
    };

    /// <summary>
    /// The synchronisation state of an audit log with a connection ("synced", "outofsync").
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> SyncStatusMapper = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        { "synced", "text-bg-success" },
        { "outofsync", "text-bg-warning" },
    };
}
