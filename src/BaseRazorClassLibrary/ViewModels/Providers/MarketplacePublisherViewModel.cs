namespace BaseRazorClassLibrary.ViewModels.Providers;

/// <summary>
/// A publisher of the marketplace catalogue, which a reseller can select to sell its offers.
/// </summary>
public class MarketplacePublisherViewModel
{
    public Guid Id { get; set; }

    public string PublisherName { get; set; }
}
