/*
 * Reads and writes the subscription mappings of a connection and finds the contracts they can map
 * to. Most routes sit under /v1/Connectors/Connections/{connectionId}, which Route builds. The
 * single mapping read goes through a customer's subscription route instead, and the quantity and
 * order routes are written out in full. List, search and quantity reads throw on an error status,
 * the single mapping read returns null for a 204 or 404, and both writes post through
 * ConnectorsHttp.SendAsync.
 */
using System.Net.Http.Json;
using BaseRazorClassLibrary.Models.Connectors;
using Microsoft.AspNetCore.WebUtilities;

namespace BaseRazorClassLibrary.Services.Connectors;

public class ConnectionSubscriptionService : IConnectionSubscriptionService
{
    private readonly IHttpClientFactory _clientFactory;

    public ConnectionSubscriptionService(IHttpClientFactory clientFactory)
    {
        _clientFactory = clientFactory;
    }

    private static string Route(Guid connectionId) => $"/v1/Connectors/Connections/{connectionId}";

    /// <inheritdoc />
    public async Task<IEnumerable<ConnectionSubscriptionViewModel>> GetConnectionSubscriptionsAsync(Guid connectionId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        return await client.GetFromJsonAsync<List<ConnectionSubscriptionViewModel>>($"{Route(connectionId)}/Subscriptions", cancellationToken);
    }

    /// <inheritdoc />
    public async Task<IEnumerable<ConnectionContractViewModel>> GetPossibleConnectionContractsAsync(Guid connectionId, string searchValue,
        string connectionCompanyId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // Nulls become empty strings, so both keys are always sent: searchValue null with
        // connectionCompanyId "42" gives
        // .../Contracts/Possible?searchValue=&connectionCompanyId=42.
        var url = QueryHelpers.AddQueryString($"{Route(connectionId)}/Contracts/Possible", new Dictionary<string, string>
        {
            { "searchValue", searchValue ?? string.Empty },
            { "connectionCompanyId", connectionCompanyId ?? string.Empty },
        });
        return await client.GetFromJsonAsync<List<ConnectionContractViewModel>>(url, cancellationToken);
    }

    /// <inheritdoc />
    public async Task CreateConnectionSubscriptionMappingAsync(ConnectionSubscriptionViewModel mapping, Guid connectionId,
        CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // Creating a mapping posts to the same Subscriptions route that the list is read from.
        await ConnectorsHttp.SendAsync(client, HttpMethod.Post, $"{Route(connectionId)}/Subscriptions", mapping, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<ConnectionSubscriptionViewModel> GetConnectionSubscriptionBySubscriptionIdAsync(Guid customerId, Guid subscriptionId,
        CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // The lookup is keyed by customer and subscription, with no connection id, and a 204 or
        // 404 yields null.
        return await ConnectorsHttp.GetOrNullAsync<ConnectionSubscriptionViewModel>(client,
            $"/v1/Customers/{customerId}/Subscriptions/{subscriptionId}/ConnectionSubscription", cancellationToken);
    }

    /// <inheritdoc />
    public async Task<int?> GetSubscriptionQuantityOnConnection(Guid connectionId, Guid customerId, Guid subscriptionId,
        CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // The body is read as a nullable int, so a JSON null body gives null while an error status
        // throws.
        return await client.GetFromJsonAsync<int?>(
            $"/v1/Connectors/Connections/{connectionId}/Customers/{customerId}/Subscriptions/{subscriptionId}/Quantity", cancellationToken);
    }

    /// <inheritdoc />
    public async Task<IEnumerable<ConnectionContractViewModel>> GetPossibleContractsForOrderAsync(Guid connectionId, string searchValue,
        Guid orderId, string connectionCompanyId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // Builds the same query as the possible-contracts search, but on the order's route, so the
        // order id is in the path rather than in the query.
        var url = QueryHelpers.AddQueryString($"/v1/Connectors/Connections/{connectionId}/Orders/{orderId}/PossibleContracts",
            new Dictionary<string, string>
            {
                { "searchValue", searchValue ?? string.Empty },
                { "connectionCompanyId", connectionCompanyId ?? string.Empty },
            });
        return await client.GetFromJsonAsync<List<ConnectionContractViewModel>>(url, cancellationToken);
    }

    /// <inheritdoc />
    public async Task TriggerSubscriptionMappingAsync(Guid connectionId, Guid orderId, ConnectionSubscriptionViewModel mapping,
        CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // A new body is built instead of posting mapping. It carries ValueToMap as the contract id
        // and TextToDisplayIfMapped as the contract name, plus the connection id from the
        // argument, so other fields of mapping are not sent.
        var body = new ConnectionSubscriptionViewModel
        {
            ConnectorConnectionId = connectionId,
            ConnectionContractId = mapping.ValueToMap,
            ConnectionContractName = mapping.TextToDisplayIfMapped,
        };
        // The order id travels only in the route; the body carries no order id.
        await ConnectorsHttp.SendAsync(client, HttpMethod.Post,
            $"/v1/Connectors/Connections/{connectionId}/Orders/{orderId}/SubscriptionMapping", body, cancellationToken);
    }
}
