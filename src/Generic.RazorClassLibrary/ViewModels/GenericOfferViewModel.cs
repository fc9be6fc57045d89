/*
 * Flattens an offer into a form with a single price and converts it back. FromEditableOffer reads
 * only the first price and that price's first billing frequency, so further prices or frequencies
 * are dropped on a round trip. ToEditableOffer rebuilds exactly one price, with both amounts in
 * the given currency. Nullable fields marked [Required] make empty inputs fail validation rather
 * than default to zero.
 */
using System.ComponentModel.DataAnnotations;
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.ViewModels.Commercial.Offers;
using BaseRazorClassLibrary.ViewModels.Offers;

namespace Generic.RazorClassLibrary.ViewModels;

/// <summary>
/// The form's fields of an offer that is created or edited on a Generic provider instance: one price, for one term and billing frequency.
/// </summary>
public class GenericOfferViewModel
{
    public Guid Id { get; set; }

    [Required]
    [StringLength(256)]
    public string Name { get; set; }

    public string Description { get; set; }

    [Required]
    public string ProviderOfferId { get; set; }

    [Required]
    public OfferType OfferType { get; set; }

    public bool IsTrial { get; set; }

    [Required]
    public TermDuration TermDuration { get; set; }

    [Required]
    public BillingFrequency BillingFrequency { get; set; }

    /// <summary>
    /// Nullable with [Required], so a blank amount is rejected; the range keeps it between 0 and
    /// 999999999 inclusive.
    /// </summary>
    [Required]
    [Range(0, 999999999)]
    public decimal? CostPrice { get; set; }

    [Required]
    [Range(0, 999999999)]
    public decimal? RevenuePrice { get; set; }

    /// <summary>
    /// Both quantities start at 1 and must be at least 1.
    /// </summary>
    [Range(1, int.MaxValue)]
    public int MinQuantity { get; set; } = 1;

    [Range(1, int.MaxValue)]
    public int MaxQuantity { get; set; } = 1;

    /// <summary>Reads the form's fields from an offer (its first price).</summary>
    public static GenericOfferViewModel FromEditableOffer(EditableOfferViewModel offer)
    {
        // An offer with null or empty Prices yields null here, which leaves the term, the
        // frequency and both amounts null on the form.
        var price = offer.Prices?.FirstOrDefault();
        return new GenericOfferViewModel
        {
            Id = offer.Id,
            Name = offer.Name,
            Description = offer.Description,
            ProviderOfferId = offer.ProviderOfferId,
            OfferType = offer.OfferType,
            IsTrial = offer.IsTrial,
            MinQuantity = offer.MinQuantity,
            MaxQuantity = offer.MaxQuantity,
            TermDuration = price?.TermDuration,
            BillingFrequency = price?.BillingFrequencies?.FirstOrDefault(),
            CostPrice = price?.CostPrice?.Value,
            RevenuePrice = price?.RevenuePrice?.Value,
        };
    }

    /// <summary>Writes the form's fields as an offer whose prices are in <paramref name="currency"/>.</summary>
    public EditableOfferViewModel ToEditableOffer(Currency currency) => new()
    {
        Id = Id,
        Name = Name,
        Description = Description,
        ProviderOfferId = ProviderOfferId,
        OfferType = OfferType,
        IsTrial = IsTrial,
        MinQuantity = MinQuantity,
        MaxQuantity = MaxQuantity,
        Prices = new List<OfferPriceViewModel>
        {
            new()
            {
                // Unset amounts are written as 0, and the single chosen frequency becomes a
                // one-item list.
                TermDuration = TermDuration,
                BillingFrequencies = new List<BillingFrequency> { BillingFrequency },
                CostPrice = new PriceViewModel { Value = CostPrice ?? 0, Currency = currency },
                RevenuePrice = new PriceViewModel { Value = RevenuePrice ?? 0, Currency = currency },
            },
        },
    };
}
