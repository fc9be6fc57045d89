/*
 * Wraps the subscription endpoints of the API: most routes hang under a customer's subscription
 * collection, built by two small path helpers, while a few cross-customer reports use
 * /v1/Subscriptions directly. Each method creates a client from the factory, adds only the filters
 * that were given, and either deserializes JSON or returns the raw response. List filters go in as
 * repeated query keys. Two lookups return null for empty or failed replies instead of throwing, as
 * GetFromJsonAsync would. The only state is the factory and the client name, so calls are
 * independent.
 */
using System.Net;
using System.Net.Http.Json;
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Helpers;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.ViewModels.AuditLogs;
using BaseRazorClassLibrary.ViewModels.Subscriptions;
using BaseRazorClassLibrary.ViewModels.Subscriptions.Commit;
using BaseRazorClassLibrary.ViewModels.Subscriptions.Label;
using Microsoft.AspNetCore.WebUtilities;

namespace BaseRazorClassLibrary.Services;

public class SubscriptionsService : ISubscriptionsService
{
    /// <summary>
    /// Every method here asks the factory for this named client, so the client's configuration is
    /// shared across all of them.
    /// </summary>
    private const string ClientName = "CloudCockpitAPIAuthenticatedClient";

    private readonly IHttpClientFactory _clientFactory;

    public SubscriptionsService(IHttpClientFactory clientFactory)
    {
        _clientFactory = clientFactory;
    }

    /// <summary>
    /// A customer id produces /v1/Customers/{customerId}/Subscriptions, which CustomerSubscription
    /// and the base-product routes extend.
    /// </summary>
    private static string CustomerSubscriptions(Guid customerId) => $"/v1/Customers/{customerId}/Subscriptions";

    private static string CustomerSubscription(Guid customerId, Guid subscriptionId) =>
        $"{CustomerSubscriptions(customerId)}/{subscriptionId}";

    /// <inheritdoc />
    public async Task<PagedCollection<SubscriptionListItem>> GetSubscriptions(int pageNumber, string searchValue,
        int pageSize, SortFilter sortFilter, HashSet<SubscriptionStatus> statuses, HashSet<OfferType> offerTypes,
        Guid customerId, string resellerId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient(ClientName);
        // A list of pairs is used instead of a dictionary because statuses and offer types repeat
        // the same key once per value.
        var query = new List<KeyValuePair<string, string>>
        {
            new("pageNumber", $"{pageNumber}"),
            new("pageSize", $"{pageSize}"),
        };
        if (!string.IsNullOrWhiteSpace(searchValue))
        {
            query.Add(new("searchValue", searchValue));
        }
        if (sortFilter is not null)
        {
            query.Add(new("sortPropertyName", sortFilter.PropertyName));
            query.Add(new("AscendingOrder", sortFilter.AscendingOrder.ToString()));
        }
        // A null set is treated as empty. Two statuses A and B add statuses=A&statuses=B, in the
        // set's enumeration order.
        foreach (var status in statuses ?? [])
        {
            query.Add(new("statuses", status.Name));
        }
        foreach (var offerType in offerTypes ?? [])
        {
            query.Add(new("offerTypes", offerType.Name));
        }
        // resellerId is a string here and is sent only when it is not blank.
        if (!string.IsNullOrWhiteSpace(resellerId))
        {
            query.Add(new("resellerId", resellerId));
        }

        // The customer id is part of the path, so it is never a query key; every collected pair is
        // URL-encoded onto that path.
        var url = QueryHelpers.AddQueryString(CustomerSubscriptions(customerId), query);
        return await client.GetFromJsonAsync<PagedCollection<SubscriptionListItem>>(url, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<SubscriptionViewModel> GetSubscriptionById(Guid customerId, Guid subscriptionId,
        CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient(ClientName);
        return await client.GetFromJsonAsync<SubscriptionViewModel>(CustomerSubscription(customerId, subscriptionId),
            cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> CancelSubscription(Guid customerId, Guid subscriptionId,
        CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient(ClientName);
        // The DELETE is sent through SendAsync and the response is returned unchecked, so the
        // caller decides what a failure means.
        var request = new HttpRequestMessage(HttpMethod.Delete, CustomerSubscription(customerId, subscriptionId));
        return await client.SendAsync(request, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> SuspendSubscription(Guid customerId, Guid subscriptionId,
        CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient(ClientName);
        // new object() serializes to an empty JSON object {}, so the POST carries a body even
        // though the action needs no data.
        return await client.PostAsJsonAsync($"{CustomerSubscription(customerId, subscriptionId)}/suspend", new object(),
            cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> ReactivateSubscription(Guid customerId, Guid subscriptionId,
        CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient(ClientName);
        return await client.PostAsJsonAsync($"{CustomerSubscription(customerId, subscriptionId)}/reactivate", new object(),
            cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> SyncSubscription(Guid customerId, Guid subscriptionId,
        CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient(ClientName);
        // Sync uses PUT rather than POST, again with an empty {} body.
        return await client.PutAsJsonAsync($"{CustomerSubscription(customerId, subscriptionId)}/sync", new object(),
            cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> GrantOwnerAccess(Guid customerId, Guid subscriptionId,
        CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient(ClientName);
        return await client.PostAsJsonAsync($"{CustomerSubscription(customerId, subscriptionId)}/owner-access",
            new object(), cancellationToken);
    }

    /// <inheritdoc />
    public async Task<PriceViewModel> GetRevenuePrice(Guid customerId, Guid subscriptionId,
        BillingFrequency billingFrequency, CancellationToken cancellationToken, PriceMargin margin = null)
    {
        var client = _clientFactory.CreateClient(ClientName);
        var query = new Dictionary<string, string>();
        // A null billing frequency leaves the key out.
        if (billingFrequency is not null)
        {
            query.Add("billingFrequency", billingFrequency.Name);
        }
        // Margin keys are sent only when both the rule and the value are present, so a rule
        // without a value sends neither.
        if (margin?.MarginRule is not null && margin.Value.HasValue)
        {
            query.Add("marginRule", margin.MarginRule.Name);
            // The invariant culture keeps the decimal point fixed. A value of 12.5 is sent as 12.5
            // even where the current culture would write 12,5.
            query.Add("marginValue", margin.Value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        var url = QueryHelpers.AddQueryString($"{CustomerSubscription(customerId, subscriptionId)}/revenue-price", query);
        return await client.GetFromJsonAsync<PriceViewModel>(url, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<PagedCollection<SynchronizableAuditLogViewModel>> GetSubscriptionAuditLogs(Guid subscriptionId,
        Guid customerId, int pageNumber, int pageSize, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient(ClientName);
        // This path includes both the customer and the subscription, although the parameter order
        // of the method puts the subscription id first.
        var query = new Dictionary<string, string>
        {
            { "pageNumber", $"{pageNumber}" },
            { "pageSize", $"{pageSize}" },
        };
        var url = QueryHelpers.AddQueryString($"{CustomerSubscription(customerId, subscriptionId)}/audit-logs", query);
        return await client.GetFromJsonAsync<PagedCollection<SynchronizableAuditLogViewModel>>(url, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> UpdateSubscription(Guid customerId, Guid subscriptionId,
        SubscriptionBaseInfoViewModel subscription, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient(ClientName);
        // PATCH sends the base-info model as the body to the subscription's own path.
        return await client.PatchAsJsonAsync(CustomerSubscription(customerId, subscriptionId), subscription,
            cancellationToken);
    }

    /// <inheritdoc />
    public async Task<ConflictingSubscriptionsViewModel> GetSubscriptionConflicts(Guid subscriptionId,
        CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient(ClientName);
        // GetAsync does not throw on a non-success status, which lets the checks below map
        // failures to null.
        var response = await client.GetAsync($"/v1/Subscriptions/{subscriptionId}/conflicts", cancellationToken);
        // Any failure status, 204, or a declared length of zero returns null. An unknown length
        // (null) falls through to deserialization.
        if (!response.IsSuccessStatusCode || response.StatusCode == HttpStatusCode.NoContent
            || response.Content.Headers.ContentLength == 0)
        {
            return null;
        }

        return await response.Content.ReadFromJsonAsync<ConflictingSubscriptionsViewModel>(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> UpdateSubscriptionAssociatedReseller(Guid customerId, Guid subscriptionId,
        Guid? resellerId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient(ClientName);
        // The reseller id may be null; it is wrapped in the view model and sent as-is.
        return await client.PatchAsJsonAsync($"{CustomerSubscription(customerId, subscriptionId)}/associated-reseller",
            new SubscriptionAssociatedResellerViewModel { ResellerId = resellerId }, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> UpdateSubscriptionInternalId(Guid customerId, Guid subscriptionId,
        string internalId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient(ClientName);
        return await client.PatchAsJsonAsync($"{CustomerSubscription(customerId, subscriptionId)}/internal-id",
            new SubscriptionInternalIdViewModel { InternalId = internalId }, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> UpdateSubscriptionPONumber(Guid customerId, Guid subscriptionId,
        string poNumber, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient(ClientName);
        return await client.PatchAsJsonAsync($"{CustomerSubscription(customerId, subscriptionId)}/po-number",
            new SubscriptionPONumberViewModel { PONumber = poNumber }, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> UpdateSubscriptionPriceMargin(Guid customerId, Guid subscriptionId,
        PriceMargin priceMargin, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient(ClientName);
        // A margin with no rule is replaced by null, so the PATCH body carries a null Margin
        // rather than a partly filled one.
        var margin = priceMargin?.MarginRule is null ? null : priceMargin;
        return await client.PatchAsJsonAsync($"{CustomerSubscription(customerId, subscriptionId)}/price-margin",
            new SubscriptionPriceMarginViewModel { Margin = margin }, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<bool> HasBaseProduct(Guid customerId, Guid offerId, Guid? resellerId, Guid providerInstanceId,
        CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient(ClientName);
        // The nullable Guid becomes a string, or null. BaseProductQuery then drops the resellerId
        // key when there is no reseller.
        var url = QueryHelpers.AddQueryString($"{CustomerSubscriptions(customerId)}/base-product/exists",
            BaseProductQuery(offerId, resellerId?.ToString(), providerInstanceId));
        // The endpoint must answer with a bare JSON boolean; a non-success status throws.
        return await client.GetFromJsonAsync<bool>(url, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<SubscriptionListItem> GetBaseProduct(Guid customerId, Guid offerId, string resellerId,
        Guid providerInstanceId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient(ClientName);
        var url = QueryHelpers.AddQueryString($"{CustomerSubscriptions(customerId)}/base-product",
            BaseProductQuery(offerId, resellerId, providerInstanceId));
        // Like GetSubscriptionConflicts, a failed or empty reply yields null instead of an
        // exception.
        var response = await client.GetAsync(url, cancellationToken);
        if (!response.IsSuccessStatusCode || response.StatusCode == HttpStatusCode.NoContent
            || response.Content.Headers.ContentLength == 0)
        {
            return null;
        }

        return await response.Content.ReadFromJsonAsync<SubscriptionListItem>(cancellationToken);
    }

    /// <summary>
    /// Shared by HasBaseProduct and GetBaseProduct so that both routes receive the same filter
    /// keys. offerId and providerInstanceId are always present, and resellerId only when it is not
    /// blank.
    /// </summary>
    private static Dictionary<string, string> BaseProductQuery(Guid offerId, string resellerId, Guid providerInstanceId)
    {
        var query = new Dictionary<string, string>
        {
            { "offerId", offerId.ToString() },
            { "providerInstanceId", providerInstanceId.ToString() },
        };
        if (!string.IsNullOrWhiteSpace(resellerId))
        {
            query.Add("resellerId", resellerId);
        }

        return query;
    }

    /// <inheritdoc />
    public async Task<IEnumerable<SubscriptionTransitionViewModel>> GetSubscriptionEligibleTransitions(
        Guid subscriptionId, Guid customerId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient(ClientName);
        return await client.GetFromJsonAsync<IEnumerable<SubscriptionTransitionViewModel>>(
            $"{CustomerSubscription(customerId, subscriptionId)}/eligible-transitions", cancellationToken);
    }

    /// <inheritdoc />
    public async Task<IList<SubscriptionListItem>> GetEligibleSubscriptions(Guid customerId, Guid subscriptionId,
        Guid offerId, string resellerId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient(ClientName);
        // offerId is always sent, and resellerId is added only when it is not blank.
        var query = new Dictionary<string, string> { { "offerId", offerId.ToString() } };
        if (!string.IsNullOrWhiteSpace(resellerId))
        {
            query.Add("resellerId", resellerId);
        }

        var url = QueryHelpers.AddQueryString(
            $"{CustomerSubscription(customerId, subscriptionId)}/eligible-subscriptions", query);
        // The reply is deserialized as a List, which satisfies the IList return type.
        return await client.GetFromJsonAsync<List<SubscriptionListItem>>(url, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> UpgradeSubscription(Guid customerId, Guid subscriptionId,
        SubscriptionTransitionViewModel subscriptionTransition, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient(ClientName);
        return await client.PostAsJsonAsync($"{CustomerSubscription(customerId, subscriptionId)}/upgrade",
            subscriptionTransition, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<PagedCollection<OutdatedSubscriptionConsumptionViewModel>> GetOutdatedSubscriptionConsumptions(
        Guid providerInstanceId, int pageNumber, int pageSize, Guid? resellerId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient(ClientName);
        // providerInstanceId and paging are always sent, while the reseller filter is optional.
        var query = new Dictionary<string, string>
        {
            { "providerInstanceId", providerInstanceId.ToString() },
            { "pageNumber", $"{pageNumber}" },
            { "pageSize", $"{pageSize}" },
        };
        if (resellerId.HasValue)
        {
            query.Add("resellerId", resellerId.Value.ToString());
        }

        var url = QueryHelpers.AddQueryString("/v1/Subscriptions/outdated-consumptions", query);
        return await client.GetFromJsonAsync<PagedCollection<OutdatedSubscriptionConsumptionViewModel>>(url,
            cancellationToken);
    }

    /// <inheritdoc />
    public async Task<int> GetOutdatedSubscriptionConsumptionsCount(Guid? resellerId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient(ClientName);
        var query = new Dictionary<string, string>();
        if (resellerId.HasValue)
        {
            query.Add("resellerId", resellerId.Value.ToString());
        }

        // Counts use the same path with /count appended. The reply must be a bare JSON integer.
        var url = QueryHelpers.AddQueryString("/v1/Subscriptions/outdated-consumptions/count", query);
        return await client.GetFromJsonAsync<int>(url, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> CreateOutdatedSubscriptionConsumptionsReportFile(Guid providerInstanceId,
        CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient(ClientName);
        // This overload of AddQueryString takes one key and value, producing
        // ...report-file?providerInstanceId={id}.
        var url = QueryHelpers.AddQueryString("/v1/Subscriptions/outdated-consumptions/report-file",
            "providerInstanceId", providerInstanceId.ToString());
        // An empty {} body is posted, and the response status is left to the caller.
        return await client.PostAsJsonAsync(url, new object(), cancellationToken);
    }

    /// <inheritdoc />
    public async Task<PagedCollection<SubscriptionsWithoutPECViewModel>> GetSubscriptionsWithoutPEC(int pageNumber,
        int pageSize, Guid? resellerId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient(ClientName);
        var query = new Dictionary<string, string>
        {
            { "pageNumber", $"{pageNumber}" },
            { "pageSize", $"{pageSize}" },
        };
        if (resellerId.HasValue)
        {
            query.Add("resellerId", resellerId.Value.ToString());
        }

        // Same paging pattern as the outdated-consumptions list, without a provider instance.
        var url = QueryHelpers.AddQueryString("/v1/Subscriptions/without-pec", query);
        return await client.GetFromJsonAsync<PagedCollection<SubscriptionsWithoutPECViewModel>>(url, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<int> GetSubscriptionsWithoutPECCount(CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient(ClientName);
        // This count takes no reseller filter, unlike GetOutdatedSubscriptionConsumptionsCount.
        return await client.GetFromJsonAsync<int>("/v1/Subscriptions/without-pec/count", cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> RequestSubscriptionsWithoutPecExport(CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient(ClientName);
        // The request is built by hand with an empty JSON object as content and is then passed to
        // HttpClientRequestHelper instead of being sent directly.
        var request = new HttpRequestMessage(HttpMethod.Post, "/v1/Subscriptions/without-pec/export")
        {
            Content = JsonContent.Create(new object()),
        };
        return await HttpClientRequestHelper.ExecuteAsync(client, request, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<IEnumerable<ResourcesWithoutPECViewModel>> GetResourcesWithoutPEC(Guid customerId,
        Guid subscriptionId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient(ClientName);
        // Resources are read from a sub-path of a single subscription, so both ids are needed.
        return await client.GetFromJsonAsync<IEnumerable<ResourcesWithoutPECViewModel>>(
            $"{CustomerSubscription(customerId, subscriptionId)}/resources-without-pec", cancellationToken);
    }
}
