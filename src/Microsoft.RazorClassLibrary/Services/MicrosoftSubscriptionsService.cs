/*
 * Wraps three HTTP calls about a customer's Microsoft subscriptions: checking whether an Azure
 * plan exists, listing the eligible migration offers for a subscription, and posting a migration
 * request. Each call creates a client by name from the injected factory and builds a path under
 * /v1/Customers/{customerId}. For the existence check and the migration, WithReseller appends a
 * resellerId query parameter when a reseller is given.
 */
using System.Net.Http.Json;
using BaseRazorClassLibrary.ViewModels.Subscriptions;
using Microsoft.AspNetCore.WebUtilities;

namespace Microsoft.RazorClassLibrary.Services;

public class MicrosoftSubscriptionsService : IMicrosoftSubscriptionsService
{
    private readonly IHttpClientFactory _clientFactory;

    public MicrosoftSubscriptionsService(IHttpClientFactory clientFactory)
    {
        _clientFactory = clientFactory;
    }

    public async Task<bool> HasAzurePlan(Guid customerId, Guid? resellerId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        var url = WithReseller($"/v1/Customers/{customerId}/Microsoft/AzurePlan/Exists", resellerId);
        return await client.GetFromJsonAsync<bool>(url, cancellationToken);
    }

    public async Task<IEnumerable<SubscriptionTransitionViewModel>> GetMigrationOffers(Guid customerId, Guid subscriptionId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        return await client.GetFromJsonAsync<List<SubscriptionTransitionViewModel>>(
            $"/v1/Customers/{customerId}/Subscriptions/{subscriptionId}/Migrate/eligible-offers", cancellationToken);
    }

    public async Task<HttpResponseMessage> MigrateSubscription(Guid customerId, Guid subscriptionId, Guid? resellerId,
        SubscriptionTransitionViewModel migration, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        var url = WithReseller($"/v1/Customers/{customerId}/Subscriptions/{subscriptionId}/Migrate", resellerId);
        // The raw response is returned without a status check, so the caller decides what a
        // non-success status means.
        return await client.PostAsJsonAsync(url, migration, cancellationToken);
    }

    /// <summary>
    /// With a null resellerId the path is returned unchanged. Otherwise ".../Migrate" becomes
    /// ".../Migrate?resellerId=" followed by the Guid in its default hyphenated form, encoded by
    /// QueryHelpers.
    /// </summary>
    private static string WithReseller(string url, Guid? resellerId) =>
        resellerId.HasValue
            ? QueryHelpers.AddQueryString(url, "resellerId", resellerId.Value.ToString())
            : url;
}
