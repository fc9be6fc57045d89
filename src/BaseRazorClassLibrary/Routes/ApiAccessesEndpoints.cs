namespace BaseRazorClassLibrary.Routes;

/// <summary>
/// Routes of the API access of the signed-in context, a reseller or a customer.
/// </summary>
public static class ApiAccessesEndpoints
{
    public static string GetBase(Guid? resellerId, Guid? customerId)
    {
        if (customerId.HasValue)
        {
            return $"/v1/Customers/{customerId.Value}/api-access";
        }

        if (resellerId.HasValue)
        {
            return $"/v1/Resellers/{resellerId.Value}/api-access";
        }

        return "/v1/api-access";
    }

    public static string GetGenerateNewSecret(Guid? resellerId, Guid? customerId) =>
        $"{GetBase(resellerId, customerId)}/secret";
}
