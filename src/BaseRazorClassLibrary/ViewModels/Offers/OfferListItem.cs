using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Models;

namespace BaseRazorClassLibrary.ViewModels.Offers;

/// <summary>
/// An offer as a row of the offers list.
/// </summary>
public class OfferListItem
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public string ProviderName { get; set; }

    public string ImageUrl { get; set; }

    public bool IsDisabled { get; set; }

    public OfferType OfferType { get; set; }

    public BillingType BillingType { get; set; }

    /// <summary>The offer's price, as the list shows it.</summary>
    public PriceViewModel Price { get; set; }

    public string GetImageUrl() => ImageUrl ?? string.Empty;
}
