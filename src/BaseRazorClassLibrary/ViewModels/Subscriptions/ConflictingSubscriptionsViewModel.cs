namespace BaseRazorClassLibrary.ViewModels.Subscriptions;

/// <summary>
/// A subscription's values in the portal and at the provider, when they differ (the body of a 409 answer).
/// </summary>
public class ConflictingSubscriptionsViewModel
{
    public SubscriptionBaseInfoViewModel PortalSubscription { get; set; }

    public SubscriptionBaseInfoViewModel ProviderSubscription { get; set; }
}
