using BaseRazorClassLibrary.Enumerations;

namespace BaseRazorClassLibrary.ViewModels.Subscriptions.Manage;

/// <summary>
/// A billing frequency change of a subscription that takes effect at a scheduled date.
/// </summary>
public class ScheduledBillingFrequencyViewModel
{
    public BillingFrequency BillingFrequency { get; set; }

    public DateTime ScheduledDate { get; set; }
}
