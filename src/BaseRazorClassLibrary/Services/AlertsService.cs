/*
 * Calls the API's alerts routes through the named authenticated HTTP client and gets a new client
 * from the factory on every call. Reads use GetFromJsonAsync, which throws on an unsuccessful
 * status. The export and the settings update go through HttpClientRequestHelper.ExecuteAsync,
 * which turns an error status into an ApiErrorException. The resolution update returns the raw
 * response, so its caller must check the status. The list and the export share FilterQuery, so the
 * same search, sort and filters give the same query, and only the list adds paging.
 */
using System.Net.Http.Json;
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Helpers;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.ViewModels.Alerts;
using Microsoft.AspNetCore.WebUtilities;

namespace BaseRazorClassLibrary.Services;

public class AlertsService : IAlertsService
{
    private const string AlertsRoute = "/v1/Alerts";

    /// <summary>
    /// No client is kept between calls; each method creates its own from this factory.
    /// </summary>
    private readonly IHttpClientFactory _clientFactory;

    public AlertsService(IHttpClientFactory clientFactory)
    {
        _clientFactory = clientFactory;
    }

    /// <inheritdoc />
    public async Task<List<AlertSeverityCountModel>> GetAlertsBySeverityCount(CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        return await client.GetFromJsonAsync<List<AlertSeverityCountModel>>($"{AlertsRoute}/SeverityCount", cancellationToken);
    }

    /// <inheritdoc />
    public async Task<PagedCollection<AlertViewModel>> GetAlerts(string searchText, IEnumerable<AlertSeverity> filteredSeverities,
        IEnumerable<AlertStatus> filteredStatus, IEnumerable<AlertPolicy> filteredPolicies, int currentPage, int itemsPerPage,
        SortFilter sortFilter, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        var query = FilterQuery(searchText, sortFilter, filteredSeverities, filteredStatus, filteredPolicies);
        // Paging is appended after the filters. With currentPage 2 and itemsPerPage 25, the query
        // ends "pageNumber=2&pageSize=25".
        query.Add(new("pageNumber", $"{currentPage}"));
        query.Add(new("pageSize", $"{itemsPerPage}"));
        // AddQueryString URL-encodes each key and value and writes one pair per entry, so repeated
        // keys such as several severities arrive as repeated parameters.
        return await client.GetFromJsonAsync<PagedCollection<AlertViewModel>>(QueryHelpers.AddQueryString(AlertsRoute, query), cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> UpdateAlertResolution(Guid alertId, AlertResolution resolution, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // The body is an object with a single Resolution property holding the resolution's name.
        // No status check happens here, so the caller owns the response and must inspect it.
        return await client.PutAsJsonAsync($"{AlertsRoute}/{alertId}/Resolution", new { Resolution = resolution.Name }, cancellationToken);
    }

    /// <inheritdoc />
    public async Task RequestAlertExport(string searchText, SortFilter sortFilter, IEnumerable<AlertSeverity> filteredSeverities,
        IEnumerable<AlertStatus> filteredStatus, IEnumerable<AlertPolicy> filteredPolicies, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        var query = FilterQuery(searchText, sortFilter, filteredSeverities, filteredStatus, filteredPolicies);
        // A POST with no body and no paging parameters. Only the search, sort and filters narrow
        // the export.
        var request = new HttpRequestMessage(HttpMethod.Post, QueryHelpers.AddQueryString($"{AlertsRoute}/Export", query));
        // The response is not read. An error status surfaces as ApiErrorException.
        await HttpClientRequestHelper.ExecuteAsync(client, request, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<int?> GetUnresolvedAlertsCount(CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // A JSON null body yields null rather than 0.
        return await client.GetFromJsonAsync<int?>($"{AlertsRoute}/UnresolvedCount", cancellationToken);
    }

    /// <inheritdoc />
    public async Task<int?> GetLastSevenDaysAlertsCount(CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        return await client.GetFromJsonAsync<int?>($"{AlertsRoute}/LastSevenDaysCount", cancellationToken);
    }

    /// <inheritdoc />
    public async Task<AlertSettingsViewModel> GetAlertSettings(CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        return await client.GetFromJsonAsync<AlertSettingsViewModel>($"{AlertsRoute}/Settings", cancellationToken);
    }

    /// <inheritdoc />
    public async Task UpdateAlertSettings(AlertSettingsViewModel settings, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // The whole settings object is sent as the JSON body of a PUT.
        var request = new HttpRequestMessage(HttpMethod.Put, $"{AlertsRoute}/Settings") { Content = JsonContent.Create(settings) };
        await HttpClientRequestHelper.ExecuteAsync(client, request, cancellationToken);
    }

    /// <summary>The search, sort and filters as query parameters; a filter gives one parameter per value.</summary>
    private static List<KeyValuePair<string, string>> FilterQuery(string searchText, SortFilter sortFilter,
        IEnumerable<AlertSeverity> severities, IEnumerable<AlertStatus> statuses, IEnumerable<AlertPolicy> policies)
    {
        var query = new List<KeyValuePair<string, string>>();
        // Blank or whitespace search text is left out instead of being sent as an empty parameter.
        if (!string.IsNullOrWhiteSpace(searchText))
        {
            query.Add(new("searchText", searchText));
        }
        if (sortFilter is not null)
        {
            query.Add(new("sortPropertyName", sortFilter.PropertyName));
            // bool.ToString writes "True" or "False".
            query.Add(new("AscendingOrder", sortFilter.AscendingOrder.ToString()));
        }
        // A null filter collection counts as empty. Each value adds its own pair, so two
        // severities add two "severities" parameters.
        query.AddRange((severities ?? []).Select(severity => new KeyValuePair<string, string>("severities", severity.Name)));
        query.AddRange((statuses ?? []).Select(status => new KeyValuePair<string, string>("statuses", status.Name)));
        query.AddRange((policies ?? []).Select(policy => new KeyValuePair<string, string>("policies", policy.Name)));
        return query;
    }
}
