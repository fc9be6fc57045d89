using BaseRazorClassLibrary.Enumerations;

namespace BaseRazorClassLibrary.ViewModels.Alerts;

/// <summary>
/// An alert raised by a policy on an entity (a subscription, customer...).
/// </summary>
public class AlertViewModel
{
    public Guid Id { get; set; }

    public AlertPolicy Policy { get; set; }

    public string EntityId { get; set; }

    public string EntityName { get; set; }

    public AlertStatus Status { get; set; }

    public DateTime StartDate { get; set; }

    public DateTime LastDetected { get; set; }

    public AlertSeverity Severity { get; set; }

    public AlertResolution Resolution { get; set; }

    /// <summary>The policy's data at the time the alert was raised, as JSON (see <see cref="Alerts.AlertTriggerData"/>).</summary>
    public string AlertTriggerData { get; set; }
}
