using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.ViewModels.Providers;
using Microsoft.RazorClassLibrary.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Spa.ViewModels.Providers;

public class ProviderInstanceViewModel
{
    /// <summary>
    /// Unique identifier for the Provider Instance.
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// Alias for the Provider Instance (Used only for Multiproviders).
    /// </summary>
    public string? Alias { get; set; }

    /// <summary>
    /// The Instance Provider identifier.
    /// </summary>
    public string InstanceProviderId { get; set; } = null!;

    /// <summary>
    /// The Provider Instance image.
    /// </summary>
    public string? ImageUrl { get; set; }

    /// <summary>
    /// Provider's specific data.
    /// </summary>
    public string ProviderData { get; set; } = null!;

    /// <summary>
    /// The supported offer types.
    /// </summary>
    public List<OfferType> OfferTypes { get; set; } = null!;

    /// <summary>
    /// Set of how all supported countries from all offers.
    /// </summary>
    public HashSet<string> SupportedCountries { get; set; } = null!;

    /// <summary>
    /// The provider object.
    /// </summary>
    public ProviderViewModel Provider { get; set; } = null!;

    /// <summary>
    /// Determines if the provider is an indirect provider.
    /// </summary>
    /// <returns> Returns <c>true</c> if the provider instance is indirect, otherwise <c>false</c>.</returns>
    public bool IsIndirectProvider()
    {
        // The match is ordinal and case-sensitive. Only a provider named exactly "Microsoft"
        // reaches the tier check, and every other provider returns false.
        if (Provider.Name.Equals("Microsoft"))
        {
            // ProviderData is read in the Microsoft instance shape, and only Tier2 counts as
            // indirect.
            var microsoftProviderInstance = JsonConvert.DeserializeObject<Microsoft.RazorClassLibrary.ViewModels.ProviderInstanceViewModel>(ProviderData);
            if (microsoftProviderInstance!.Tier == TenantTier.Tier2)
            {
                return true;
            }
        }

        return false;
    }

    public string? GetProviderInstanceBillingCurrency()
    {
        // Null or empty ProviderData means no currency, and nothing is parsed.
        if (string.IsNullOrEmpty(ProviderData))
        {
            return null;
        }
        // JObject.Parse throws unless ProviderData is a JSON object. The key lookup below is
        // case-sensitive.
        var json = JObject.Parse(ProviderData);
        if (json?.ContainsKey("BillingCurrency") != true)
        {
            return null;
        }

        // A string value comes back without quotes, while a nested object would come back as JSON
        // text.
        return json["BillingCurrency"]!.ToString();
    }

    public string? GetProviderName()
    {
        return Provider.Name;
    }
}
