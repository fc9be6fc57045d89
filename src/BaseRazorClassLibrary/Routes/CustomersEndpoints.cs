/*
 * Builds relative routes for the API's customers resource. Each route nests under Customer, which
 * nests under Base, so changing Base moves every route. A Guid is written in its default
 * hyphenated form.
 */
namespace BaseRazorClassLibrary.Routes;

/// <summary>
/// Routes of the API's customers resource.
/// </summary>
public static class CustomersEndpoints
{
    private const string Base = "/v1/Customers";

    public static string Customer(Guid customerId) => $"{Base}/{customerId}";

    public static string AccountInfo(Guid customerId) => $"{Customer(customerId)}/account-info";

    public static string CustomerInternalIdentifier(Guid customerId) => $"{Customer(customerId)}/internal-identifier";

    /// <summary>
    /// For example, ProvidersInstances(id) gives "/v1/Customers/{id}/providers-instances". The four
    /// routes below are built on top of it.
    /// </summary>
    public static string ProvidersInstances(Guid customerId) => $"{Customer(customerId)}/providers-instances";

    public static string GetCustomerCreatableProviderInstances(Guid customerId) => $"{ProvidersInstances(customerId)}/creatable";

    /// <summary>
    /// Adds the instance id and an action segment, giving
    /// ".../providers-instances/{instanceId}/sync".
    /// </summary>
    public static string SyncProviderCustomer(Guid customerId, Guid providerInstanceId) =>
        $"{ProvidersInstances(customerId)}/{providerInstanceId}/sync";

    public static string UpdateMargins(Guid customerId, Guid providerInstanceId) =>
        $"{ProvidersInstances(customerId)}/{providerInstanceId}/margins";

    public static string RetryProviderCustomerCreation(Guid customerId, Guid providerInstanceId) =>
        $"{ProvidersInstances(customerId)}/{providerInstanceId}/retry";

    public static string DirectRelationship(Guid customerId) => $"{Customer(customerId)}/direct-relationship";

    /// <summary>
    /// Builds on DirectRelationship, giving ".../direct-relationship/exists".
    /// </summary>
    public static string HasDirectRelationship(Guid customerId) => $"{DirectRelationship(customerId)}/exists";
}
