using System.Text.Json.Serialization;
using BaseRazorClassLibrary.Enumerations;

namespace BaseRazorClassLibrary.ViewModels.Alerts;

/// <summary>
/// The alert settings of the signed-in user's context.
/// </summary>
public class AlertSettingsViewModel
{
    /// <summary>Alerts of this severity or higher are notified to the users.</summary>
    public AlertSeverity NotificationSeverityThreshold { get; set; }

    public List<AlertTriggerViewModel> AlertTriggers { get; set; } = [];

    [JsonIgnore]
    public IEnumerable<AlertTriggerViewModel> BudgetThresholdAlerts =>
        AlertTriggers.Where(trigger => AlertPolicy.BudgetThreshold.Equals(trigger.Policy));

    [JsonIgnore]
    public IEnumerable<AlertTriggerViewModel> UnexpectedConsumptionsAlerts =>
        AlertTriggers.Where(trigger => AlertPolicy.UnexpectedConsumption.Equals(trigger.Policy));
}
