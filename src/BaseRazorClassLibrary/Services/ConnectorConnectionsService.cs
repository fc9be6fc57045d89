/*
 * Reads and creates connector connections through the authenticated API client, taking a fresh
 * named client from the factory on each call. The list read throws on an error status. The single
 * read goes through ConnectorsHttp.GetOrNullAsync, so a 204 or 404 yields null. Creation posts the
 * request through ConnectorsHttp.SendAsync, and HasConnectionsAsync builds on the list read.
 */
using System.Net.Http.Json;
using BaseRazorClassLibrary.Models.Connectors;

namespace BaseRazorClassLibrary.Services;

public class ConnectorConnectionsService : IConnectorConnectionsService
{
    private const string Route = "/v1/Connectors/Connections";

    private readonly IHttpClientFactory _clientFactory;

    public ConnectorConnectionsService(IHttpClientFactory clientFactory)
    {
        _clientFactory = clientFactory;
    }

    /// <inheritdoc />
    public async Task<IEnumerable<ConnectorConnectionViewModel>> GetConnectorConnectionsAsync(CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // GetFromJsonAsync throws HttpRequestException on a non-success status, and returns null
        // when the body is the JSON literal null.
        return await client.GetFromJsonAsync<List<ConnectorConnectionViewModel>>(Route, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<ConnectorConnectionViewModel> GetConnectionAsync(Guid connectionId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        return await ConnectorsHttp.GetOrNullAsync<ConnectorConnectionViewModel>(client, $"{Route}/{connectionId}", cancellationToken);
    }

    /// <inheritdoc />
    public async Task<bool> HasConnectionsAsync(CancellationToken cancellationToken)
    {
        var connections = await GetConnectorConnectionsAsync(cancellationToken);
        // The null check turns a body of JSON null into false instead of an exception from Any.
        return connections is not null && connections.Any();
    }

    /// <inheritdoc />
    public async Task CreateConnectorConnectionAsync(ConnectorConnectionCreationRequest request, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        await ConnectorsHttp.SendAsync(client, HttpMethod.Post, Route, request, cancellationToken);
    }
}
