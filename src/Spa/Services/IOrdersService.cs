using BaseRazorClassLibrary.Helpers;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.ViewModels.Orders;

namespace Spa.Services;

/// <summary>
/// CreateOrder returns the raw response without a status check. GetOrderByIdAsync turns only an API
/// error of type EntityNotFoundException into null, and any other ApiErrorException propagates.
/// GetActiveOrders always sends pageNumber and pageSize, and adds resellerId and sorting only when
/// given.
/// </summary>
public interface IOrdersService
{
    /// <summary>
    /// Creates a new order.
    /// </summary>
    /// <param name="order">The order contract to create.</param>
    /// <param name="cancellationToken">A cancellationToken used to propagate notification that this operation should be canceled.</param>
    /// <returns>An instance of <see cref="HttpResponseMessage"/> that contains the 201 status code if order was created successfully.</returns>
    /// <exception cref="ApiErrorException">The api endpoint failed.</exception>
    /// <remarks>
    /// This endpoint returns a different status codes depending on the configurations of the Provider Instance. All of the posible status codes are the following:
    ///  <list type="bullet">
    ///         <item>
    ///             <description><see cref="ProductRequestStatus.PendingCompletion"/> When the operation is completed or needs customer plan agreement.</description>
    ///         </item>
    ///         <item>
    ///             <description><see cref="ProductRequestStatus.Failed"/> When the operation fails.</description>
    ///         </item>
    ///         <item>
    ///             <description><see cref="ProductRequestStatus.Timeout"/> When the operation timed out.</description>
    ///         </item>
    ///         <item>
    ///             <description><see cref="ProductRequestStatus.InProgress"/> When the operation is still in-progress.</description>
    ///         </item>
    ///         <item>
    ///             <description><see cref="ProductRequestStatus.SubscriptionCreationPending"/> When the operation is completed by resources are still being provisioned.</description>
    ///         </item>
    ///     </list>
    /// All of the notifications about the order status are sent via the [Order Notifications Topic](Notifications-Specification.md#order-notifications-topic).
    /// </remarks>
    Task<HttpResponseMessage> CreateOrder(OrderViewModel order, CancellationToken cancellationToken);
    
    /// <summary>
    /// Gets the active product orders for the specified customer.
    /// </summary>
    /// <param name="pageNumber">The page number to retrieve.</param>
    /// <param name="pageSize">The number of products to include per page.</param>
    /// <param name="sortFilter">Sorting option.</param>
    /// <param name="customerId">The customer unique identifier.</param>
    /// <param name="resellerId">The reseller unique identifier.</param>
    /// <param name="cancellationToken">A cancellationToken used to propagate notification that this operation should be canceled.</param>
    /// <returns>
    /// A <see cref="PagedCollection{OrderViewModel}"/> containing the list of active orders that match the filtering criteria and paging details, or <c>null</c> if an error occurred.
    /// </returns>
    Task<PagedCollection<OrderViewModel>?> GetActiveOrders(int pageNumber, int pageSize, SortFilter sortFilter, 
        Guid customerId, Guid? resellerId, CancellationToken cancellationToken);

    /// <summary>
    /// Gets the product order with the provided order id.
    /// </summary>
    /// <param name="orderId">The order unique identifier.</param>
    /// <param name="cancellationToken">A cancellationToken used to propagate notification that this operation should be canceled.</param>
    /// <returns>
    /// An instance of <see cref="OrderViewModel"/> containing the information of the found order, or <c>null</c> if was not found.
    /// </returns>
    Task<OrderViewModel?> GetOrderByIdAsync(Guid orderId, CancellationToken cancellationToken);
}
