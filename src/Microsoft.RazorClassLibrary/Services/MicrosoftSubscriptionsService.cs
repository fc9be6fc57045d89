using System.Net.Http.Json;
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

    public async Task<HttpResponseMessage> MigrateSubscription(Guid customerId, Guid subscriptionId, Guid? resellerId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        var url = WithReseller($"/v1/Customers/{customerId}/Subscriptions/{subscriptionId}/Migrate", resellerId);
        return await client.PostAsync(url, null, cancellationToken);
    }

    private static string WithReseller(string url, Guid? resellerId) =>
        resellerId.HasValue
            ? QueryHelpers.AddQueryString(url, "resellerId", resellerId.Value.ToString())
            : url;
}
