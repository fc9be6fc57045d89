using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.ViewModels.Offers;

namespace BaseRazorClassLibrary.ViewModels.Commercial.Offers;

/// <summary>
/// An offer as its editing form holds it (a copy of an <see cref="OfferViewModel"/>).
/// </summary>
public class EditableOfferViewModel
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public string ProviderOfferId { get; set; }

    public OfferType OfferType { get; set; }

    public bool IsAddon { get; set; }

    public bool IsTrial { get; set; }

    public int MinQuantity { get; set; }

    public int MaxQuantity { get; set; }

    public List<OfferPriceViewModel> Prices { get; set; } = new();
}
