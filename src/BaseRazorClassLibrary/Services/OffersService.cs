/*
 * Wraps the API's offer endpoints. Each method takes a client from the injected factory under one
 * shared name and turns its arguments into route segments, a query string or a request body. It
 * then either reads JSON back or returns the raw response for the caller to inspect. Optional
 * filters enter the query only when set, so an unset value sends no parameter at all. The two
 * marketplace-publisher reads share one private helper that differs only in route. Reads through
 * GetFromJsonAsync throw on a non-success status, except the next-term lookup, which maps failures
 * and empty bodies to null.
 */
using System.Globalization;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.ViewModels.Offers;
using BaseRazorClassLibrary.ViewModels.Providers;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.WebUtilities;

namespace BaseRazorClassLibrary.Services;

public class OffersService : IOffersService
{
    private const string ClientName = "CloudCockpitAPIAuthenticatedClient";

    /// <summary>The largest price list file accepted for upload (50 MB).</summary>
    private const long MaxPriceListFileSize = 50 * 1024 * 1024;

    private readonly IHttpClientFactory _clientFactory;

    public OffersService(IHttpClientFactory clientFactory)
    {
        _clientFactory = clientFactory;
    }

    /// <inheritdoc />
    public async Task<PagedCollection<OfferListItem>> GetOffers(int pageNumber, int pageSize, SortFilter sortFilter,
        OffersFilterModel filter, string searchValue, string searchField, CancellationToken cancellationToken,
        Guid? customerId = null, Guid? resellerId = null)
    {
        var client = _clientFactory.CreateClient(ClientName);
        // This is a list rather than a dictionary because offerTypes is repeated once per filtered
        // type. For example, two types give offerTypes=A&offerTypes=B, which a dictionary's unique
        // keys could not hold.
        var query = new List<KeyValuePair<string, string>>
        {
            new("pageNumber", $"{pageNumber}"),
            new("pageSize", $"{pageSize}"),
        };
        // searchField is sent only alongside a non-blank search value; a blank or whitespace-only
        // search sends neither.
        if (!string.IsNullOrWhiteSpace(searchValue))
        {
            query.Add(new("searchValue", searchValue));
            query.Add(new("searchField", searchField));
        }
        if (sortFilter is not null)
        {
            query.Add(new("sortPropertyName", sortFilter.PropertyName));
            query.Add(new("AscendingOrder", sortFilter.AscendingOrder.ToString()));
        }
        // filter may be null, and the null-conditional checks then send only paging, sorting and
        // scope.
        if (filter?.ProviderInstanceId is not null)
        {
            query.Add(new("providerInstanceId", filter.ProviderInstanceId.Value.ToString()));
        }
        if (filter?.Segment is not null)
        {
            query.Add(new("segment", filter.Segment.Name));
        }
        // The empty collection expression stands in when filter or its offer types are null, so
        // the loop adds nothing.
        foreach (var offerType in filter?.FilteredOfferTypes ?? [])
        {
            query.Add(new("offerTypes", offerType.Name));
        }
        if (customerId.HasValue)
        {
            query.Add(new("customerId", customerId.Value.ToString()));
        }
        if (resellerId.HasValue)
        {
            query.Add(new("resellerId", resellerId.Value.ToString()));
        }

        var url = QueryHelpers.AddQueryString("/v1/Offers", query);
        return await client.GetFromJsonAsync<PagedCollection<OfferListItem>>(url, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<OfferViewModel> GetOfferById(Guid offerId, Guid providerInstanceId, Guid? customerId,
        Guid? userContextResellerId, Segment segment, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient(ClientName);
        var query = new Dictionary<string, string> { { "providerInstanceId", providerInstanceId.ToString() } };
        if (customerId.HasValue)
        {
            query.Add("customerId", customerId.Value.ToString());
        }
        if (userContextResellerId.HasValue)
        {
            query.Add("resellerId", userContextResellerId.Value.ToString());
        }
        if (segment is not null)
        {
            query.Add("segment", segment.Name);
        }

        // AddQueryString URL-encodes each key and value and appends them to the route after a
        // question mark, joined by ampersands.
        var url = QueryHelpers.AddQueryString($"/v1/Offers/{offerId}", query);
        return await client.GetFromJsonAsync<OfferViewModel>(url, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<PriceViewModel> GetOfferRevenuePrice(Guid offerId, Guid customerId, Guid providerInstanceId,
        Guid? resellerId, TermDuration termDuration, BillingFrequency billingFrequency, Segment segment,
        CancellationToken cancellationToken, PriceMargin margin = null)
    {
        var client = _clientFactory.CreateClient(ClientName);
        var query = new Dictionary<string, string>
        {
            { "customerId", customerId.ToString() },
            { "providerInstanceId", providerInstanceId.ToString() },
        };
        if (resellerId.HasValue)
        {
            query.Add("resellerId", resellerId.Value.ToString());
        }
        if (termDuration is not null)
        {
            query.Add("termDuration", termDuration.Name);
        }
        if (billingFrequency is not null)
        {
            query.Add("billingFrequency", billingFrequency.Name);
        }
        if (segment is not null)
        {
            query.Add("segment", segment.Name);
        }
        // The margin is sent only when both its rule and its value are set; a margin with just one
        // of them sends no margin parameters.
        if (margin?.MarginRule is not null && margin.Value.HasValue)
        {
            query.Add("marginRule", margin.MarginRule.Name);
            // This uses the invariant culture so that a value such as 12.5 is sent as "12.5" even
            // under a culture whose decimal separator is a comma.
            query.Add("marginValue", margin.Value.Value.ToString(CultureInfo.InvariantCulture));
        }

        var url = QueryHelpers.AddQueryString($"/v1/Offers/{offerId}/revenue-price", query);
        return await client.GetFromJsonAsync<PriceViewModel>(url, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<Guid?> GetSubscriptionNextTermOfferId(Guid subscriptionId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient(ClientName);
        var response = await client.GetAsync($"/v1/Offers/next-term?subscriptionId={subscriptionId}", cancellationToken);
        // Any failure status, a 204, or a declared zero-length body yields null before reading,
        // because deserialising an empty body as JSON would throw. When the length is not declared
        // (null), the body is still read.
        if (!response.IsSuccessStatusCode || response.StatusCode == HttpStatusCode.NoContent
            || response.Content.Headers.ContentLength == 0)
        {
            return null;
        }

        return await response.Content.ReadFromJsonAsync<Guid?>(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<IList<OfferListItem>> GetPreRequisiteOffers(Guid offerId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient(ClientName);
        return await client.GetFromJsonAsync<List<OfferListItem>>($"/v1/Offers/{offerId}/prerequisites",
            cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> UpdateOfferEnabledStatus(Guid offerId, bool enabled,
        CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient(ClientName);
        // The body is an anonymous object serialised as JSON with a single Enabled flag, sent as a
        // PATCH.
        return await client.PatchAsJsonAsync($"/v1/Offers/{offerId}/enabled", new { Enabled = enabled },
            cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> CreatePriceListReportFile(PriceListReportFileViewModel priceListReportFile,
        CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient(ClientName);
        return await client.PostAsJsonAsync("/v1/Offers/price-list-report", priceListReportFile, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> UploadPriceListFile(IBrowserFile file, string providerId, string currencies,
        string offerType, string providerInstances, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient(ClientName);
        // Disposing the multipart content after the request also disposes its parts, including the
        // stream over the browser file.
        using var content = new MultipartFormDataContent();
        // Reading fails once the stream passes MaxPriceListFileSize (52,428,800 bytes), and the
        // token cancels the read.
        var fileContent = new StreamContent(file.OpenReadStream(MaxPriceListFileSize, cancellationToken));
        // The browser can report no content type. The generic binary type then stands in, since
        // MediaTypeHeaderValue rejects an empty value.
        fileContent.Headers.ContentType = new MediaTypeHeaderValue(
            string.IsNullOrEmpty(file.ContentType) ? "application/octet-stream" : file.ContentType);
        content.Add(fileContent, "file", file.Name);
        // Every text field is always sent, with null turned into an empty string, because
        // StringContent does not accept null.
        content.Add(new StringContent(providerId ?? string.Empty), "providerId");
        content.Add(new StringContent(currencies ?? string.Empty), "currencies");
        content.Add(new StringContent(offerType ?? string.Empty), "offerType");
        content.Add(new StringContent(providerInstances ?? string.Empty), "providerInstances");
        return await client.PostAsync("/v1/Offers/price-list", content, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<PagedCollection<MarketplacePublisherViewModel>> GetSelectedMarketplacePublishers(int pageNumber,
        string searchValue, int pageSize, CancellationToken cancellationToken) =>
        await GetMarketplacePublishers("/v1/Offers/marketplace-publishers/selected", pageNumber, searchValue, pageSize,
            cancellationToken);

    /// <inheritdoc />
    public async Task<PagedCollection<MarketplacePublisherViewModel>> GetAllMarketplacePublishers(int pageNumber,
        string searchValue, int pageSize, CancellationToken cancellationToken) =>
        await GetMarketplacePublishers("/v1/Offers/marketplace-publishers", pageNumber, searchValue, pageSize,
            cancellationToken);

    /// <summary>
    /// Shared by the selected and the full publisher lists, which use the same paging and optional
    /// search and differ only in route.
    /// </summary>
    private async Task<PagedCollection<MarketplacePublisherViewModel>> GetMarketplacePublishers(string route,
        int pageNumber, string searchValue, int pageSize, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient(ClientName);
        var query = new Dictionary<string, string>
        {
            { "pageNumber", $"{pageNumber}" },
            { "pageSize", $"{pageSize}" },
        };
        if (!string.IsNullOrWhiteSpace(searchValue))
        {
            query.Add("searchValue", searchValue);
        }

        var url = QueryHelpers.AddQueryString(route, query);
        return await client.GetFromJsonAsync<PagedCollection<MarketplacePublisherViewModel>>(url, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> UpdateSelectedMarketplacePublishers(
        List<MarketplacePublisherViewModel> publishers, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient(ClientName);
        // PUT of the whole list; the response is returned unchecked for the caller to inspect.
        return await client.PutAsJsonAsync("/v1/Offers/marketplace-publishers/selected", publishers, cancellationToken);
    }
}
