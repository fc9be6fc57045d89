namespace BaseRazorClassLibrary.ViewModels;

/// <summary>
/// The provider's data of an order (kept as JSON in <c>OrderViewModel.ProviderData</c>).
/// </summary>
public class OrderProviderDataViewModel
{
    /// <summary>The links the customer opens to activate what was ordered.</summary>
    public List<string> ActivationLinks { get; set; }
}
