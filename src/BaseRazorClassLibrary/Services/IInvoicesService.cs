using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.ViewModels.Invoices;

namespace BaseRazorClassLibrary.Services;

public interface IInvoicesService
{
    /// <summary>A page of a provider instance's invoices of a type, for the distributor, a reseller or a customer.</summary>
    Task<PagedCollection<InvoiceViewModel>> GetInvoices(Guid providerInstanceId, string type, int pageNumber, int pageSize,
        SortFilter sortFilter, Guid? resellerId, Guid? customerId, CancellationToken cancellationToken);

    /// <summary>Asks for the invoice's line items file in a culture's format (e.g. en-US).</summary>
    Task<HttpResponseMessage> GenerateInvoiceLineItemsFile(Guid invoiceId, Guid? resellerId, Guid? customerId, string fileFormat,
        CancellationToken cancellationToken);

    /// <summary>Where the invoice's line items file can be downloaded (an <see cref="InvoiceLineItemsFileViewModel"/>).</summary>
    Task<HttpResponseMessage> DownloadInvoiceLineItemsFile(Guid invoiceId, Guid? resellerId, Guid? customerId,
        CancellationToken cancellationToken);
}
