namespace BaseRazorClassLibrary.ViewModels.Subscriptions;

/// <summary>
/// An Azure subscription with resources that earn no partner earned credit (PEC).
/// </summary>
public class SubscriptionsWithoutPECViewModel
{
    public Guid SubscriptionId { get; set; }

    public string SubscriptionName { get; set; }

    public Guid CustomerId { get; set; }

    public string CustomerName { get; set; }

    public Guid? ResellerId { get; set; }

    public string ResellerName { get; set; }
}
