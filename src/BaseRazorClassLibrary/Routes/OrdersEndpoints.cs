namespace BaseRazorClassLibrary.Routes;

/// <summary>
/// Routes of the API's orders resource.
/// </summary>
public static class OrdersEndpoints
{
    private const string Base = "/v1/Orders";

    public static string ById(Guid orderId) => $"{Base}/{orderId}";

    public static string GetActiveOrders(Guid customerId) => $"/v1/Customers/{customerId}/orders/active";
}
