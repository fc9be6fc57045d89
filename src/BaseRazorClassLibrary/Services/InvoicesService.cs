/*
 * Builds query strings for the invoice endpoints and sends them through a client from the injected
 * factory. A page of invoices comes back as JSON. Asking for an invoice's line-items file and
 * downloading it both return the raw response for the caller to check. Every request starts from
 * ContextQuery, which adds the reseller and customer scope only when they are given, and then
 * appends the call's own parameters.
 */
using System.Net.Http.Json;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.ViewModels.Invoices;
using Microsoft.AspNetCore.WebUtilities;

namespace BaseRazorClassLibrary.Services;

public class InvoicesService : IInvoicesService
{
    private const string Route = "/v1/Invoices";

    private readonly IHttpClientFactory _clientFactory;

    public InvoicesService(IHttpClientFactory clientFactory)
    {
        _clientFactory = clientFactory;
    }

    /// <inheritdoc />
    public async Task<PagedCollection<InvoiceViewModel>> GetInvoices(Guid providerInstanceId, string type, int pageNumber, int pageSize,
        SortFilter sortFilter, Guid? resellerId, Guid? customerId, CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        var query = ContextQuery(resellerId, customerId);
        query.Add("providerInstanceId", providerInstanceId.ToString());
        query.Add("type", type);
        query.Add("pageNumber", $"{pageNumber}");
        query.Add("pageSize", $"{pageSize}");
        if (sortFilter is not null)
        {
            query.Add("sortPropertyName", sortFilter.PropertyName);
            query.Add("AscendingOrder", sortFilter.AscendingOrder.ToString());
        }
        // GetFromJsonAsync throws on a non-success status, so the caller gets an exception rather
        // than an empty page.
        return await client.GetFromJsonAsync<PagedCollection<InvoiceViewModel>>(QueryHelpers.AddQueryString(Route, query), cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> GenerateInvoiceLineItemsFile(Guid invoiceId, Guid? resellerId, Guid? customerId, string fileFormat,
        CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        var query = ContextQuery(resellerId, customerId);
        query.Add("fileFormat", fileFormat);
        // The POST has no body, and the file format travels in the query. It targets the same
        // LineItemsFile path that DownloadInvoiceLineItemsFile reads with a GET.
        return await client.PostAsync(QueryHelpers.AddQueryString($"{Route}/{invoiceId}/LineItemsFile", query), null, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> DownloadInvoiceLineItemsFile(Guid invoiceId, Guid? resellerId, Guid? customerId,
        CancellationToken cancellationToken)
    {
        var client = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");
        return await client.GetAsync(QueryHelpers.AddQueryString($"{Route}/{invoiceId}/LineItemsFile", ContextQuery(resellerId, customerId)),
            cancellationToken);
    }

    /// <summary>
    /// Returns a fresh dictionary that each caller adds to. None of the callers' keys clash with
    /// resellerId or customerId, which matters because Dictionary.Add throws on a repeated key.
    /// With both ids null the query is empty and only the route is sent.
    /// </summary>
    private static Dictionary<string, string> ContextQuery(Guid? resellerId, Guid? customerId)
    {
        var query = new Dictionary<string, string>();
        if (resellerId.HasValue)
        {
            query.Add("resellerId", resellerId.Value.ToString());
        }
        if (customerId.HasValue)
        {
            query.Add("customerId", customerId.Value.ToString());
        }
        return query;
    }
}
