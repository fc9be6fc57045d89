namespace BaseRazorClassLibrary.ViewModels.Providers;

/// <summary>
/// The billing currencies of the provider instances (ISO 4217 codes such as "EUR").
/// </summary>
public class ProviderInstancesBillingCurrenciesViewModel
{
    public List<string> BillingCurrencies { get; set; } = new();
}
