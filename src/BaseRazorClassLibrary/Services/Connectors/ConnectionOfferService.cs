/*
 * Reads, checks and creates the offer mappings of one connection under
 * /v1/Connectors/Connections/{connectionId}/Offers. A single offer is identified by its id
 * together with segment, term duration and billing frequency. OfferRoute puts those three in the
 * query string for both the eligibility check and the mapping read. Lists, searches and the
 * eligibility check throw on an error status. The mapping read returns null for a 204 or 404 via
 * ConnectorsHttp.GetOrNullAsync, and creation posts the mapping through ConnectorsHttp.SendAsync.
 */
using System.Net.Http.Json;
using BaseRazorClassLibrary.Models.Connectors;
using Microsoft.AspNetCore.WebUtilities;

namespace BaseRazorClassLibrary.Services.Connectors;

public class ConnectionOfferService : IConnectionOfferService
{
    private readonly IHttpClientFactory _clientFactory;

    public ConnectionOfferService(IHttpClientFactory clientFactory)
    {
        _clientFactory = clientFactory;
    }

    private static string Route(Guid connectionId) => $"/v1/Connectors/Connections/{connectionId}/Offers";

    /// <summary>
    /// Each null part becomes an empty string, so all three keys always appear in the query. For
    /// example, suffix "/Eligibility" with segment "Commercial", termDuration "P1M" and
    /// billingFrequency null gives
    /// .../Offers/{offerId}/Eligibility?segment=Commercial&amp;termDuration=P1M&amp;billingFrequency=,
    /// and the default empty suffix addresses the mapping itself.
    /// </summary>
    private static string OfferRoute(Guid connectionId, Guid offerId, string segment, string termDuration, string billingFrequency,
        string suffix = "") =>
        QueryHelpers.AddQueryString($"{Route(connectionId)}/{offerId}{suffix}", new Dictionary<string, string>
        {
            { "segment", segment ?? string.Empty },
            { "termDuration", termDuration ?? string.Empty },
            { "billingFrequency", billingFrequency ?? string.Empty },
        });

    /// <inheritdoc />
    public async Task<IEnumerable<ConnectionOfferViewModel>> GetConnectionOffersAsync(Guid connectionId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        return await client.GetFromJsonAsync<List<ConnectionOfferViewModel>>(Route(connectionId), cancellationToken);
    }

    /// <inheritdoc />
    public async Task<bool> GetOfferMappingEligibilityAsync(Guid connectionId, Guid offerId, string segment, string termDuration,
        string billingFrequency, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // The body is read as a JSON boolean, and a non-success status throws instead of yielding
        // false.
        return await client.GetFromJsonAsync<bool>(OfferRoute(connectionId, offerId, segment, termDuration, billingFrequency, "/Eligibility"),
            cancellationToken);
    }

    /// <inheritdoc />
    public async Task<ConnectionOfferViewModel> GetOfferConnectionMappingAsync(Guid connectionId, Guid offerId, string segment,
        string termDuration, string billingFrequency, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // Same offer key as the eligibility check but with no suffix; a 204 or 404 means no
        // mapping and yields null.
        return await ConnectorsHttp.GetOrNullAsync<ConnectionOfferViewModel>(client,
            OfferRoute(connectionId, offerId, segment, termDuration, billingFrequency), cancellationToken);
    }

    /// <inheritdoc />
    public async Task<IEnumerable<ConnectionOfferViewModel>> GetPossibleConnectionOffersAsync(Guid connectionId, string searchValue,
        CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // A null search is sent as an empty value, since AddQueryString takes no null.
        var url = QueryHelpers.AddQueryString($"{Route(connectionId)}/Possible", "searchValue", searchValue ?? string.Empty);
        return await client.GetFromJsonAsync<List<ConnectionOfferViewModel>>(url, cancellationToken);
    }

    /// <inheritdoc />
    public async Task CreateConnectionOfferAsync(ConnectionOfferViewModel mapping, Guid connectionId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // The mapping is posted to the connection's Offers collection as the JSON body.
        await ConnectorsHttp.SendAsync(client, HttpMethod.Post, Route(connectionId), mapping, cancellationToken);
    }
}
