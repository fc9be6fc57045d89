/*
 * Picks an offer's price for a term from the prices with that term. For offer types that allow
 * several prices per term, it takes the first one listing the billing frequency. Otherwise, or
 * when none lists it, it takes the term's first price, or null when the term has none.
 */
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.ViewModels.Offers;

namespace BaseRazorClassLibrary.Services;

public class OfferPriceService : IOfferPriceService
{
    /// <inheritdoc />
    public OfferPriceViewModel GetPriceForTermAndBillingFrequency(OfferViewModel offer, TermDuration termDuration,
        BillingFrequency billingFrequency)
    {
        var termPrices = offer.Prices.Where(price => price.TermDuration.Equals(termDuration)).ToList();
        if (OfferType.SupportsHavingDifferentPricesWithinSameTerm(offer.OfferType))
        {
            var frequencyPrice = termPrices.FirstOrDefault(price =>
                price.BillingFrequencies.Any(frequency => frequency.Equals(billingFrequency)));
            if (frequencyPrice is not null)
            {
                return frequencyPrice;
            }
        }

        return termPrices.FirstOrDefault();
    }
}
