using BaseRazorClassLibrary.Enumerations;

namespace BaseRazorClassLibrary.ViewModels.Subscriptions;

/// <summary>
/// What a subscription renews to when its term ends.
/// </summary>
public class AutoRenewSettings
{
    public TermDuration Term { get; set; }

    public BillingFrequency BillingFrequency { get; set; }

    public int? Quantity { get; set; }

    /// <summary>The end date chosen for the next term, when it is not the term's natural end.</summary>
    public DateTime? CustomTermEndDate { get; set; }
}
