/*
 * Copies an offer into the editable model that its form binds to, member by member. Prices goes
 * into a new list through ToList, so adding or removing prices on the editable model leaves the
 * offer's own sequence unchanged. The offer and its Prices must not be null.
 */
using BaseRazorClassLibrary.ViewModels.Commercial.Offers;
using BaseRazorClassLibrary.ViewModels.Offers;

namespace BaseRazorClassLibrary.Models.Commercial.Offers;

public static class OfferViewModelExtensions
{
    /// <summary>
    /// Copies an offer into the model its editing form binds to.
    /// </summary>
    public static EditableOfferViewModel ToEditableOfferViewModel(this OfferViewModel offer) => new()
    {
        Id = offer.Id,
        Name = offer.Name,
        Description = offer.Description,
        ProviderOfferId = offer.ProviderOfferId,
        OfferType = offer.OfferType,
        IsAddon = offer.IsAddon,
        IsTrial = offer.IsTrial,
        MinQuantity = offer.MinQuantity,
        MaxQuantity = offer.MaxQuantity,
        Prices = offer.Prices.ToList(),
    };
}
