using BaseRazorClassLibrary.Models;

namespace BaseRazorClassLibrary.ViewModels.Subscriptions.Commit;

/// <summary>
/// The body that commits a subscription's own price margin (null removes it).
/// </summary>
public class SubscriptionPriceMarginViewModel
{
    public PriceMargin Margin { get; set; }
}
