using BaseRazorClassLibrary.ViewModels.Providers;

namespace BaseRazorClassLibrary.Services;

public interface IProviderInstancesService
{
    /// <summary>
    /// Gets the currencies in which the provider instances bill.
    /// </summary>
    Task<ProviderInstancesBillingCurrenciesViewModel> GetProviderInstancesBillingCurrencies(CancellationToken cancellationToken);
}
