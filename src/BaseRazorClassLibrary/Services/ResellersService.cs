/*
 * Wraps the reseller endpoints of the API under one base route. Each method creates a named client
 * from the factory, builds a path or query string, and either deserializes the JSON reply or hands
 * back the raw HttpResponseMessage. Nothing is shared between calls except the factory and the
 * route constant, so the methods can be called in any order. Read methods throw through
 * GetFromJsonAsync on a non-success status. Write methods leave the status to the caller.
 */
using System.Net.Http.Json;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.ViewModels.Resellers;
using Microsoft.AspNetCore.WebUtilities;

namespace BaseRazorClassLibrary.Services;

public class ResellersService : IResellersService
{
    /// <summary>
    /// Base of every path in this class; for example, GetResellerById with some id requests
    /// /v1/Resellers/{id}.
    /// </summary>
    private const string Route = "/v1/Resellers";

    private readonly IHttpClientFactory _clientFactory;

    public ResellersService(IHttpClientFactory clientFactory)
    {
        _clientFactory = clientFactory;
    }

    /// <inheritdoc />
    public async Task<PagedCollection<ResellerViewModel>> GetResellers(int pageNumber, int pageSize, string searchValue,
        string searchField, SortFilter sortFilter, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // Paging is always sent; the keys below are distinct, so Dictionary.Add cannot hit a
        // duplicate key.
        var queryParams = new Dictionary<string, string>
        {
            { "pageNumber", $"{pageNumber}" },
            { "pageSize", $"{pageSize}" }
        };
        // searchField is only sent together with a non-blank searchValue; a value of "  " sends
        // neither key.
        if (!string.IsNullOrWhiteSpace(searchValue))
        {
            queryParams.Add("searchValue", searchValue);
            queryParams.Add("searchField", searchField);
        }
        // Sorting keys are added only when a sort filter is given; otherwise the server's default
        // order applies to the page.
        if (sortFilter is not null)
        {
            queryParams.Add("sortPropertyName", sortFilter.PropertyName);
            queryParams.Add("AscendingOrder", sortFilter.AscendingOrder.ToString());
        }
        // AddQueryString URL-encodes each key and value and appends them after '?', e.g.
        // pageNumber 2 and pageSize 20 give /v1/Resellers?pageNumber=2&pageSize=20.
        return await client.GetFromJsonAsync<PagedCollection<ResellerViewModel>>(
            QueryHelpers.AddQueryString(Route, queryParams), cancellationToken);
    }

    /// <inheritdoc />
    public async Task<List<ResellerViewModel>> GetAllResellers(CancellationToken cancellationToken, Guid? customerId = null,
        Guid? providerInstanceId = null)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // With neither id given, the dictionary stays empty and the request goes to
        // /v1/Resellers/all with no query string.
        var queryParams = new Dictionary<string, string>();
        if (customerId.HasValue)
        {
            queryParams.Add("customerId", customerId.Value.ToString());
        }
        if (providerInstanceId.HasValue)
        {
            queryParams.Add("providerInstanceId", providerInstanceId.Value.ToString());
        }
        return await client.GetFromJsonAsync<List<ResellerViewModel>>(
            QueryHelpers.AddQueryString($"{Route}/all", queryParams), cancellationToken);
    }

    /// <inheritdoc />
    public async Task<ResellerViewModel> GetResellerById(Guid resellerId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        return await client.GetFromJsonAsync<ResellerViewModel>($"{Route}/{resellerId}", cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> CreateReseller(ResellerViewModel reseller, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // The whole view model is posted as JSON, and the response is returned without checking
        // its status.
        return await client.PostAsJsonAsync(Route, reseller, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> UpdateAccountInfo(ResellerViewModel reseller, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // The reseller's own Id picks the path, and the full model is sent as the PATCH body.
        return await client.PatchAsJsonAsync($"{Route}/{reseller.Id}/account-info", reseller, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> UpdateResellerInternalIdentifier(Guid resellerId, string internalIdentifier,
        CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // The anonymous object is serialized with the web JSON defaults, so the body is
        // {"internalIdentifier": ...}.
        var request = new { InternalIdentifier = internalIdentifier };
        return await client.PatchAsJsonAsync($"{Route}/{resellerId}/internal-identifier", request, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> AddProviderInstance(Guid resellerId, ProviderReseller providerReseller,
        CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        return await client.PostAsJsonAsync($"{Route}/{resellerId}/providers-instances", providerReseller, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> UpdateMargins(Guid resellerId, ProviderReseller providerReseller,
        CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // Only the margin fields are sent. PriceMargin goes out under the name Margin, while
        // ProviderInstanceId selects the path segment instead of the body.
        var request = new
        {
            Margin = providerReseller.PriceMargin,
            OfferTypeMargins = providerReseller.OfferTypeMargins
        };
        return await client.PatchAsJsonAsync(
            $"{Route}/{resellerId}/providers-instances/{providerReseller.ProviderInstanceId}/margins", request, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<string> GetResellerCustomDomainById(Guid resellerId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        var customDomain = await client.GetFromJsonAsync<CustomDomainViewModel>($"{Route}/{resellerId}/custom-domain", cancellationToken);
        // The null-conditional access returns null when the body deserializes to null, rather than
        // throwing.
        return customDomain?.CustomDomain;
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> AddCustomDomain(Guid resellerId, CustomDomainViewModel customDomain,
        CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        return await client.PostAsJsonAsync($"{Route}/{resellerId}/custom-domain", customDomain, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> AddAzureCustomDomain(Guid resellerId, CustomDomainViewModel customDomain,
        CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // Posts the same body as AddCustomDomain, but to the validate sub-path.
        return await client.PostAsJsonAsync($"{Route}/{resellerId}/custom-domain/validate", customDomain, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<List<DNSRecord>> GetDNSRecordsForDomain(Guid resellerId, string customDomain,
        CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // The domain goes in the query string, not the path, so AddQueryString encodes any
        // reserved characters in it.
        var url = QueryHelpers.AddQueryString($"{Route}/{resellerId}/custom-domain/dns-records",
            new Dictionary<string, string> { { "customDomain", customDomain } });
        return await client.GetFromJsonAsync<List<DNSRecord>>(url, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<InvoiceSettings> GetInvoiceSettings(Guid resellerId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        return await client.GetFromJsonAsync<InvoiceSettings>($"{Route}/{resellerId}/InvoiceSettings", cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> UpdateInvoiceSettings(Guid resellerId, InvoiceSettings settings,
        CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // PUT sends the whole settings object to the same path that GetInvoiceSettings reads from.
        return await client.PutAsJsonAsync($"{Route}/{resellerId}/InvoiceSettings", settings, cancellationToken);
    }
}
