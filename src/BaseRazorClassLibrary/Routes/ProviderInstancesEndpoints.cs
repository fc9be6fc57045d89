/*
 * Builds relative routes under "/v1/Providers/Instances" for billing currencies, an instance's
 * customers and their actions.
 */
namespace BaseRazorClassLibrary.Routes;

/// <summary>
/// Routes of the API's provider instances resource.
/// </summary>
public static class ProviderInstancesEndpoints
{
    private const string Base = "/v1/Providers/Instances";

    public static string GetProviderInstancesBillingCurrencies() => $"{Base}/billing-currencies";

    public static string GetProviderInstanceCustomers(Guid providerInstanceId) => $"{Base}/{providerInstanceId}/customers";

    /// <summary>
    /// The customer id is a free string, so it passes through Uri.EscapeDataString. A slash in it
    /// becomes "%2F" and cannot add a path segment.
    /// </summary>
    public static string ImportProviderInstanceCustomer(Guid providerInstanceId, string customerId) =>
        $"{GetProviderInstanceCustomers(providerInstanceId)}/{Uri.EscapeDataString(customerId)}/import";

    /// <summary>
    /// Same escaping as the import route, ending in "/subscriptions" instead.
    /// </summary>
    public static string GetCustomerProviderInstanceSubscriptions(Guid providerInstanceId, string customerId) =>
        $"{GetProviderInstanceCustomers(providerInstanceId)}/{Uri.EscapeDataString(customerId)}/subscriptions";
}
