using BaseRazorClassLibrary.Enumerations;

namespace BaseRazorClassLibrary.ViewModels.Subscriptions;

/// <summary>
/// A subscription a customer has at a provider (shown before the customer is imported).
/// </summary>
public class ProviderSubscriptionViewModel
{
    public string Name { get; set; }

    public TermDuration Term { get; set; }

    public int Quantity { get; set; }
}
