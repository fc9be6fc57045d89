using BaseRazorClassLibrary.ViewModels;

namespace BaseRazorClassLibrary.Models;

/// <summary>
/// A provider's part of the customer forms (Microsoft, Generic...), which the page validates before it submits.
/// </summary>
public interface IProviderCustomer
{
    ProviderCustomerViewModel ProviderCustomer { get; set; }

    bool IsFormValid();

    void UpdatedCountryValidationRules(CountryRules countryRules);
}
