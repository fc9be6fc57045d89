namespace BaseRazorClassLibrary.ViewModels.Orders;

/// <summary>
/// The API's answer to a created order.
/// </summary>
public class CreateOrderResponseViewModel
{
    public Guid OrderId { get; set; }
}
