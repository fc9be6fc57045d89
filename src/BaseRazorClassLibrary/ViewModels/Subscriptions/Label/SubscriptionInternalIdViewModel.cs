namespace BaseRazorClassLibrary.ViewModels.Subscriptions.Label;

/// <summary>
/// The body that sets a subscription's internal identifier.
/// </summary>
public class SubscriptionInternalIdViewModel
{
    public string InternalId { get; set; }
}
