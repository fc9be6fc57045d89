/*
 * Creates orders, lists a customer's active orders page by page, and fetches a single order.
 * Creation returns the raw response, and the list call deserializes through GetFromJsonAsync. The
 * single-order read goes through HttpClientRequestHelper.ExecuteAsync, whose ApiErrorException is
 * filtered so that a not-found error becomes null rather than an exception.
 */
using BaseRazorClassLibrary.Exceptions;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Routes;
using BaseRazorClassLibrary.ViewModels.Orders;
using Microsoft.AspNetCore.WebUtilities;
using System.Net.Http.Json;

namespace Spa.Services;

using BaseRazorClassLibrary.Helpers;

public class OrdersService : IOrdersService
{
    private readonly IHttpClientFactory _clientFactory;

    public OrdersService(IHttpClientFactory clientFactory)
    {
        _clientFactory = clientFactory;
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> CreateOrder(OrderViewModel order, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        return await client.PostAsJsonAsync("/v1/Orders", order, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<PagedCollection<OrderViewModel>?> GetActiveOrders(int pageNumber, int pageSize,
        SortFilter sortFilter, Guid customerId, Guid? resellerId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        IDictionary<string, string> ordersAPIPayload = new Dictionary<string, string>
        {
            { "pageNumber", $"{pageNumber}" },
            { "pageSize", $"{pageSize}" }
        };
        if (resellerId is not null)
        {
            // On a Guid? with a value, ToString gives the Guid text; the null case never reaches
            // here.
            ordersAPIPayload.Add("resellerId", resellerId.ToString());
        }
        if (sortFilter is not null)
        {
            ordersAPIPayload.Add("sortPropertyName", sortFilter.PropertyName);
            // Sorting keys match those used by the customer list, including the capitalised
            // AscendingOrder key.
            ordersAPIPayload.Add("AscendingOrder", sortFilter.AscendingOrder.ToString());
        }
        var url = QueryHelpers.AddQueryString(OrdersEndpoints.GetActiveOrders(customerId), ordersAPIPayload);
        return await client.GetFromJsonAsync<PagedCollection<OrderViewModel>>(url, cancellationToken);
    }
    
    /// <inheritdoc />
    public async Task<OrderViewModel?> GetOrderByIdAsync(Guid orderId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        // The request is built by hand because it must pass through ExecuteAsync, which raises
        // ApiErrorException carrying the server's error details.
        var request = new HttpRequestMessage(HttpMethod.Get, OrdersEndpoints.ById(orderId));
        HttpResponseMessage httpResponse;
        try
        {
            httpResponse = await HttpClientRequestHelper.ExecuteAsync(client, request, cancellationToken);
        }
        catch (ApiErrorException ex) when (ex.ErrorResponse?.Type is not null &&
                                           ex.ErrorResponse.Type.Equals("EntityNotFoundException",
                                               StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        // The response is read only after ExecuteAsync returned normally.
        return await httpResponse.Content.ReadFromJsonAsync<OrderViewModel>(cancellationToken);
    }
}
