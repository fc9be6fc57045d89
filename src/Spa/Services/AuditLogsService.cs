/*
 * Reads audit log pages and the list of known audit operations. GetAuditLogs turns an
 * AuditLogFilters instance into query parameters on /v1/AuditLogs. Each optional filter adds its
 * key only when it holds a value, so the server sees unset filters as absent rather than empty.
 * Both reads deserialize the JSON reply directly and throw on a non-success status.
 */
using BaseRazorClassLibrary.Extensions;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.ViewModels.AuditLogs;
using Microsoft.AspNetCore.WebUtilities;
using Spa.ViewModels.AuditLogs;
using System.Net.Http.Json;

namespace Spa.Services;

using BaseRazorClassLibrary.Helpers;

public class AuditLogsService : IAuditLogsService
{
    private readonly IHttpClientFactory _clientFactory;

    public AuditLogsService(IHttpClientFactory clientFactory)
    {
        _clientFactory = clientFactory;
    }

    /// <inheritdoc />
    public async Task<PagedCollection<AuditLogViewModel>?> GetAuditLogs(int pageNumber, int pageSize, AuditLogFilters filters,
        CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // Paging is always sent. Every other key is added at most once below, so Dictionary.Add
        // never meets a duplicate key.
        IDictionary<string, string> auditLogsAPIPayload = new Dictionary<string, string>
        {
            { "pageNumber", $"{pageNumber}" },
            { "pageSize", $"{pageSize}" }
        };
        // filters must not be null, since it is dereferenced here. A null DateRangeFilter skips
        // both bounds, and each bound is sent on its own when it has a value.
        if (filters.DateRangeFilter is not null)
        {
            if (filters.DateRangeFilter.StartTime.HasValue)
            {
                // The "o" round-trip format gives a full ISO 8601 timestamp, so the query value
                // stays unambiguous.
                auditLogsAPIPayload.Add("startDate", filters.DateRangeFilter.StartTime.Value.ToString("o"));
            }

            if (filters.DateRangeFilter.EndTime.HasValue)
            {
                auditLogsAPIPayload.Add("endDate", filters.DateRangeFilter.EndTime.Value.ToString("o"));
            }
        }

        if (filters.FilteredOperations.Count > 0)
        {
            // Selected operations are packed into one value separated by pipes, e.g. ["Create",
            // "Delete"] becomes operations=Create|Delete. An empty list adds no key.
            auditLogsAPIPayload.Add("operations", string.Join("|", filters.FilteredOperations));
        }
        if (filters.Status is not null)
        {
            // The status is sent by its Name, not by a numeric value.
            auditLogsAPIPayload.Add("status", filters.Status.Name);
        }
        if (!string.IsNullOrWhiteSpace(filters.Customer))
        {
            auditLogsAPIPayload.Add("customer", filters.Customer);
        }
        if (!string.IsNullOrWhiteSpace(filters.Reseller))
        {
            auditLogsAPIPayload.Add("reseller", filters.Reseller);
        }


        // AddQueryString URL-encodes every key and value, so search text and timestamps with '+'
        // or ':' survive the round trip.
        var url = QueryHelpers.AddQueryString("/v1/AuditLogs", auditLogsAPIPayload);
        return await client.GetFromJsonAsync<PagedCollection<AuditLogViewModel>>(url, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<IList<string>?> GetAuditLogsOperations(CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        return await client.GetFromJsonAsync<IList<string>>("/v1/AuditLogs/operations", cancellationToken);
    }
}
