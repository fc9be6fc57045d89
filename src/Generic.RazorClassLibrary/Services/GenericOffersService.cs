/*
 * Sends a Generic provider instance's offer to the API. Create posts the offer to the instance's
 * offers collection, and update puts it at that collection path plus the offer's id. Both use the
 * named authenticated client from the factory and return the raw response, so the caller must
 * check the status.
 */
using System.Net.Http.Json;
using BaseRazorClassLibrary.ViewModels.Commercial.Offers;
using Generic.RazorClassLibrary.Services.Contracts;

namespace Generic.RazorClassLibrary.Services;

public class GenericOffersService : IGenericOffersService
{
    private readonly IHttpClientFactory _clientFactory;

    public GenericOffersService(IHttpClientFactory clientFactory)
    {
        _clientFactory = clientFactory;
    }

    private static string Offers(Guid providerInstanceId) => $"/v1/Providers/Instances/{providerInstanceId}/offers";

    /// <inheritdoc />
    public async Task<HttpResponseMessage> CreateOffer(Guid providerInstanceId, EditableOfferViewModel offer, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        return await client.PostAsJsonAsync(Offers(providerInstanceId), offer, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> UpdateOffer(Guid providerInstanceId, EditableOfferViewModel offer, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // The offer's own Id picks the resource, so it must already be set for an update.
        return await client.PutAsJsonAsync($"{Offers(providerInstanceId)}/{offer.Id}", offer, cancellationToken);
    }
}
