namespace BaseRazorClassLibrary.ViewModels.Subscriptions.Commit;

/// <summary>
/// The body that commits the reseller a subscription is associated with (null for none).
/// </summary>
public class SubscriptionAssociatedResellerViewModel
{
    public Guid? ResellerId { get; set; }
}
