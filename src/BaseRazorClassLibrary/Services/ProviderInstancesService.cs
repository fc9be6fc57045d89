/*
 * Fetches the billing currencies of provider instances from the API through a named client from
 * IHttpClientFactory, using the path built by ProviderInstancesEndpoints.
 */
using System.Net.Http.Json;
using BaseRazorClassLibrary.Routes;
using BaseRazorClassLibrary.ViewModels.Providers;

namespace BaseRazorClassLibrary.Services;

public class ProviderInstancesService : IProviderInstancesService
{
    private readonly IHttpClientFactory _clientFactory;

    public ProviderInstancesService(IHttpClientFactory clientFactory)
    {
        _clientFactory = clientFactory;
    }

    /// <inheritdoc />
    public async Task<ProviderInstancesBillingCurrenciesViewModel> GetProviderInstancesBillingCurrencies(CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // GetFromJsonAsync throws on a non-success status instead of returning null, and the token
        // cancels both the request and the body read.
        return await client.GetFromJsonAsync<ProviderInstancesBillingCurrenciesViewModel>(
            ProviderInstancesEndpoints.GetProviderInstancesBillingCurrencies(), cancellationToken);
    }
}
