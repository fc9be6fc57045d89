/*
 * Wraps the API access endpoints for one reseller or customer scope. Each method gets the named
 * client from the factory and builds its address from the same resellerId and customerId pair,
 * then makes a single HTTP call. Enable and Update send the group list as JSON, and Get
 * deserializes the reply. The remaining methods return the raw response, so callers must inspect
 * its status.
 */
using BaseRazorClassLibrary.Routes;
using BaseRazorClassLibrary.ViewModels.Users;

namespace Spa.Services;

using BaseRazorClassLibrary.Helpers;
using System.Net.Http.Json;

public class ApiAccessesService : IApiAccessesService
{
    private readonly IHttpClientFactory _clientFactory;

    public ApiAccessesService(IHttpClientFactory clientFactory)
    {
        _clientFactory = clientFactory;
    }

    public async Task<HttpResponseMessage> EnableApiAccess(IList<GroupViewModel> groups,
        Guid? resellerId, Guid? customerId,
        CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // PostAsJsonAsync does not throw on a non-success status, so the caller has to check the
        // returned response itself.
        return await client.PostAsJsonAsync(ApiAccessesEndpoints.GetBase(resellerId, customerId), groups, cancellationToken);
    }
    
    public async Task<ApiAccessViewModel?> GetApiAccess(Guid? resellerId, Guid? customerId, 
        CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // GetFromJsonAsync throws HttpRequestException on a non-success status; null comes back
        // only when the body is JSON null.
        return await client.GetFromJsonAsync<ApiAccessViewModel>(ApiAccessesEndpoints.GetBase(resellerId, customerId), cancellationToken);
    }

    public async Task<HttpResponseMessage> DisableApiAccess(Guid? resellerId, Guid? customerId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        return await client.DeleteAsync(ApiAccessesEndpoints.GetBase(resellerId, customerId), cancellationToken);
    }
    
    public async Task<HttpResponseMessage> GenerateNewClientSecret(Guid? resellerId, Guid? customerId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // The secret has its own route and needs no data, so the body is just an empty JSON
        // string.
        return await client.PostAsJsonAsync(ApiAccessesEndpoints.GetGenerateNewSecret(resellerId, customerId),
            string.Empty,
            cancellationToken: cancellationToken);
    }
    
    public async Task<HttpResponseMessage> UpdateApiAccess(IList<GroupViewModel> groups, Guid? resellerId, Guid? customerId,
        CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // Update uses PUT on the same base address as Enable's POST, so only the HTTP verb tells
        // the two apart.
        return await client.PutAsJsonAsync(ApiAccessesEndpoints.GetBase(resellerId, customerId), groups, cancellationToken);
    }
}
