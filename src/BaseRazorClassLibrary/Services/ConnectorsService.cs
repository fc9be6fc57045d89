/*
 * Reads connectors from the API: all of them, or one by its byte id, which returns null for a 204
 * or 404 through ConnectorsHttp.GetOrNullAsync.
 */
using System.Net.Http.Json;
using BaseRazorClassLibrary.Models.Connectors;

namespace BaseRazorClassLibrary.Services;

public class ConnectorsService : IConnectorsService
{
    private readonly IHttpClientFactory _clientFactory;

    public ConnectorsService(IHttpClientFactory clientFactory)
    {
        _clientFactory = clientFactory;
    }

    /// <inheritdoc />
    public async Task<ConnectorViewModel> GetByIdAsync(byte connectorId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // The byte is formatted in decimal, so id 7 gives /v1/Connectors/7.
        return await ConnectorsHttp.GetOrNullAsync<ConnectorViewModel>(client, $"/v1/Connectors/{connectorId}", cancellationToken);
    }

    /// <inheritdoc />
    public async Task<List<ConnectorViewModel>> GetAllAsync(CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // A JSON null body becomes an empty list so callers never get null, while an error status
        // still throws.
        return await client.GetFromJsonAsync<List<ConnectorViewModel>>("/v1/Connectors", cancellationToken) ?? [];
    }
}
