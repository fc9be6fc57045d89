namespace BaseRazorClassLibrary.ViewModels.Subscriptions;

/// <summary>
/// An Azure subscription whose consumption was not updated lately.
/// </summary>
public class OutdatedSubscriptionConsumptionViewModel
{
    public Guid Id { get; set; }

    /// <summary>The Azure plan subscription that holds this one, if any; its page shows the consumption.</summary>
    public Guid? ParentSubscriptionId { get; set; }

    public string SubscriptionName { get; set; }

    /// <summary>When the consumption was last updated; null when never.</summary>
    public DateTime? LastUpdate { get; set; }

    public Guid CustomerId { get; set; }

    public string CustomerName { get; set; }

    public Guid? ResellerId { get; set; }

    public string ResellerName { get; set; }
}
