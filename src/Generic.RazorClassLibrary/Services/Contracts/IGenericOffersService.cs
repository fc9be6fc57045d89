using BaseRazorClassLibrary.ViewModels.Commercial.Offers;

namespace Generic.RazorClassLibrary.Services.Contracts;

/// <summary>
/// Creates and updates the offers of a Generic provider instance.
/// </summary>
public interface IGenericOffersService
{
    /// <summary>
    /// Creates an offer on the provider instance.
    /// </summary>
    Task<HttpResponseMessage> CreateOffer(Guid providerInstanceId, EditableOfferViewModel offer, CancellationToken cancellationToken);

    /// <summary>
    /// Updates an offer of the provider instance.
    /// </summary>
    Task<HttpResponseMessage> UpdateOffer(Guid providerInstanceId, EditableOfferViewModel offer, CancellationToken cancellationToken);
}
