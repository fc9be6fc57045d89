namespace BaseRazorClassLibrary.Models;

/// <summary>
/// How many unresolved alerts have a severity (lower-case name: high, medium, low, informational).
/// </summary>
public class AlertSeverityCountModel
{
    public string Name { get; set; }

    public int Value { get; set; }
}
