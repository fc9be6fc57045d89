/*
 * Reads and creates the customer mappings of one connection under
 * /v1/Connectors/Connections/{connectionId}/Customers, which Route builds for every call. The list
 * and the search throw on an error status. A single mapping read returns null for a 204 or 404
 * through ConnectorsHttp.GetOrNullAsync, and a new mapping is posted to the collection route
 * through ConnectorsHttp.SendAsync.
 */
using System.Net.Http.Json;
using BaseRazorClassLibrary.Models.Connectors;
using Microsoft.AspNetCore.WebUtilities;

namespace BaseRazorClassLibrary.Services.Connectors;

public class ConnectionCustomerService : IConnectionCustomerService
{
    private readonly IHttpClientFactory _clientFactory;

    public ConnectionCustomerService(IHttpClientFactory clientFactory)
    {
        _clientFactory = clientFactory;
    }

    private static string Route(Guid connectionId) => $"/v1/Connectors/Connections/{connectionId}/Customers";

    /// <inheritdoc />
    public async Task<IEnumerable<ConnectionCustomerViewModel>> GetConnectionCustomersAsync(Guid connectionId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        return await client.GetFromJsonAsync<List<ConnectionCustomerViewModel>>(Route(connectionId), cancellationToken);
    }

    /// <inheritdoc />
    public async Task<ConnectionCustomerViewModel> GetCustomerConnectionMappingAsync(Guid connectionId, Guid customerId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // The customer id is one more path segment after the collection route, giving
        // .../Customers/{customerId}.
        return await ConnectorsHttp.GetOrNullAsync<ConnectionCustomerViewModel>(client, $"{Route(connectionId)}/{customerId}", cancellationToken);
    }

    /// <inheritdoc />
    public async Task<IEnumerable<ConnectionCustomerViewModel>> GetPossibleConnectionCustomersAsync(Guid connectionId, string searchValue,
        CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // AddQueryString rejects a null value, so a null search is sent as an empty one. The value
        // is URL-encoded, so "a b" becomes .../Possible?searchValue=a%20b.
        var url = QueryHelpers.AddQueryString($"{Route(connectionId)}/Possible", "searchValue", searchValue ?? string.Empty);
        return await client.GetFromJsonAsync<List<ConnectionCustomerViewModel>>(url, cancellationToken);
    }

    /// <inheritdoc />
    public async Task CreateConnectionCustomerMappingAsync(ConnectionCustomerViewModel mapping, Guid connectionId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // The connection comes from the route, and the mapping is serialized as the JSON body.
        await ConnectorsHttp.SendAsync(client, HttpMethod.Post, Route(connectionId), mapping, cancellationToken);
    }
}
