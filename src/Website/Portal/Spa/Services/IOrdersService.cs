/*
 * Declares order operations: creating an order and returning the raw HTTP response, listing a
 * customer's active orders by page with sorting and optional reseller scope, and reading one
 * order, which may be null.
 */
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.ViewModels.Orders;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Spa.Services;

public interface IOrdersService
{
    Task<HttpResponseMessage> CreateOrder(OrderViewModel order, CancellationToken cancellationToken);
    Task<PagedCollection<OrderViewModel>> GetActiveOrders(int pageNumber, int pageSize, SortFilter sortFilter, 
        Guid customerId, Guid? resellerId, CancellationToken cancellationToken);
    Task<OrderViewModel?> GetOrderByIdAsync(Guid orderId, CancellationToken cancellationToken);
}
