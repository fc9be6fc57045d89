using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.ViewModels.Offers;

namespace BaseRazorClassLibrary.Services;

/// <summary>
/// Picks prices among an offer's prices (no API call).
/// </summary>
public interface IOfferPriceService
{
    /// <summary>
    /// The offer's price for a term: for offer types priced per billing frequency, the one that has
    /// <paramref name="billingFrequency"/> if any; otherwise the term's first price. Null when the offer has no price for the term.
    /// </summary>
    OfferPriceViewModel GetPriceForTermAndBillingFrequency(OfferViewModel offer, TermDuration termDuration,
        BillingFrequency billingFrequency);
}
