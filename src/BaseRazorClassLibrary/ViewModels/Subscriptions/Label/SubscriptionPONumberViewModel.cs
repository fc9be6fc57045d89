namespace BaseRazorClassLibrary.ViewModels.Subscriptions.Label;

/// <summary>
/// The body that sets a subscription's purchase order number.
/// </summary>
public class SubscriptionPONumberViewModel
{
    public string PONumber { get; set; }
}
