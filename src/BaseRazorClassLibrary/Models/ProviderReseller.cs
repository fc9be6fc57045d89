using BaseRazorClassLibrary.Enumerations;

namespace BaseRazorClassLibrary.Models;

/// <summary>
/// A reseller's relationship on one provider instance, with its margins.
/// </summary>
public class ProviderReseller
{
    public ProviderReseller()
    {
    }

    public ProviderReseller(Guid providerInstanceId)
    {
        ProviderInstanceId = providerInstanceId;
    }

    public Guid ProviderInstanceId { get; set; }

    public EntityStatus Status { get; set; }

    public PriceMargin PriceMargin { get; set; } = new();

    public Dictionary<string, PriceMargin> OfferTypeMargins { get; set; } = new();

    /// <summary>
    /// The provider's own data of the reseller, as JSON.
    /// </summary>
    public string ResellerProviderData { get; set; }
}
