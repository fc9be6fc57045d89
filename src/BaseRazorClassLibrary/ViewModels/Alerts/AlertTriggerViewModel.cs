using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using BaseRazorClassLibrary.Enumerations;

namespace BaseRazorClassLibrary.ViewModels.Alerts;

/// <summary>
/// A trigger of an alert policy: the value (in percent) past which an alert of the given severity is raised.
/// </summary>
public class AlertTriggerViewModel
{
    [JsonConstructor]
    public AlertTriggerViewModel(AlertPolicy policy, decimal value, AlertSeverity severity)
    {
        Policy = policy;
        Value = value;
        Severity = severity;
    }

    public AlertPolicy Policy { get; set; }

    [Range(0d, double.MaxValue, MinimumIsExclusive = true, ErrorMessage = "The alert value must be above 0%.")]
    public decimal Value { get; set; }

    [Required]
    public AlertSeverity Severity { get; set; }
}
