using BaseRazorClassLibrary.Enumerations;

namespace BaseRazorClassLibrary.ViewModels.Offers;

/// <summary>
/// An offer of a provider instance's catalogue, with its prices.
/// </summary>
public class OfferViewModel
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public string Description { get; set; } = string.Empty;

    public string ProviderName { get; set; }

    /// <summary>The offer's identifier at the provider.</summary>
    public string ProviderOfferId { get; set; }

    public string ImageUrl { get; set; }

    public OfferType OfferType { get; set; }

    public bool IsAddon { get; set; }

    public bool HasPreRequisites { get; set; }

    public bool IsTrial { get; set; }

    public int MinQuantity { get; set; }

    public int MaxQuantity { get; set; }

    /// <summary>The prices for the customer (with its margins), one per term (or per term and frequency).</summary>
    public List<OfferPriceViewModel> Prices { get; set; } = new();

    /// <summary>The offer's own prices, before any customer margin.</summary>
    public List<OfferPriceViewModel> BasePrices { get; set; } = new();

    public string GetImageUrl() => ImageUrl ?? string.Empty;

    /// <summary>The price with the lowest cost.</summary>
    public OfferPriceViewModel GetCheapestOfferPrice() =>
        Prices.OrderBy(price => price.CostPrice?.Value ?? decimal.MaxValue).FirstOrDefault();

    /// <summary>The terms the offer can be bought for, shortest first.</summary>
    public List<TermDuration> GetOfferTerms() =>
        Prices.Select(price => price.TermDuration).Distinct().OrderBy(term => term.Id).ToList();

    /// <summary>The billing frequencies the offer can be paid with for a term.</summary>
    public IEnumerable<BillingFrequency> GetOfferTermBillingFrequencies(TermDuration termDuration) =>
        Prices.Where(price => price.TermDuration.Equals(termDuration))
            .SelectMany(price => price.BillingFrequencies)
            .Distinct()
            .OrderBy(frequency => frequency.Id);
}
