using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Models;

namespace BaseRazorClassLibrary.ViewModels.Offers;

/// <summary>
/// The price of an offer for one term: the price of the whole term, and the billing frequencies it can be paid with.
/// </summary>
public class OfferPriceViewModel
{
    public TermDuration TermDuration { get; set; }

    public List<BillingFrequency> BillingFrequencies { get; set; } = new();

    public PriceViewModel CostPrice { get; set; }

    public PriceViewModel RevenuePrice { get; set; }

    /// <summary>The frequency with the shortest billing period (monthly before annual); a one-time or no frequency last.</summary>
    public BillingFrequency GetShortestBillingFrequency() =>
        BillingFrequencies
            .OrderBy(frequency => frequency.Months == 0 ? int.MaxValue : frequency.Months)
            .FirstOrDefault();
}
