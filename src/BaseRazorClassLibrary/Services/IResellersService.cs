using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.ViewModels.Resellers;

namespace BaseRazorClassLibrary.Services;

public interface IResellersService
{
    /// <summary>
    /// Gets a page of the resellers in the current context, filtered and sorted.
    /// </summary>
    Task<PagedCollection<ResellerViewModel>> GetResellers(int pageNumber, int pageSize, string searchValue,
        string searchField, SortFilter sortFilter, CancellationToken cancellationToken);

    /// <summary>
    /// Gets every reseller in the current context, optionally only those related to a customer and/or
    /// having a relationship on a provider instance.
    /// </summary>
    Task<List<ResellerViewModel>> GetAllResellers(CancellationToken cancellationToken, Guid? customerId = null,
        Guid? providerInstanceId = null);

    Task<ResellerViewModel> GetResellerById(Guid resellerId, CancellationToken cancellationToken);

    Task<HttpResponseMessage> CreateReseller(ResellerViewModel reseller, CancellationToken cancellationToken);

    Task<HttpResponseMessage> UpdateAccountInfo(ResellerViewModel reseller, CancellationToken cancellationToken);

    Task<HttpResponseMessage> UpdateResellerInternalIdentifier(Guid resellerId, string internalIdentifier,
        CancellationToken cancellationToken);

    /// <summary>
    /// Creates the reseller's relationship on a provider instance.
    /// </summary>
    Task<HttpResponseMessage> AddProviderInstance(Guid resellerId, ProviderReseller providerReseller,
        CancellationToken cancellationToken);

    /// <summary>
    /// Updates the reseller's margins on the provider instance of <paramref name="providerReseller"/>.
    /// </summary>
    Task<HttpResponseMessage> UpdateMargins(Guid resellerId, ProviderReseller providerReseller,
        CancellationToken cancellationToken);

    /// <summary>
    /// Gets the reseller's custom domain (a host name), or null when it has none.
    /// </summary>
    Task<string> GetResellerCustomDomainById(Guid resellerId, CancellationToken cancellationToken);

    /// <summary>
    /// Registers the reseller's custom domain.
    /// </summary>
    Task<HttpResponseMessage> AddCustomDomain(Guid resellerId, CustomDomainViewModel customDomain,
        CancellationToken cancellationToken);

    /// <summary>
    /// Asks for the validation of the reseller's registered custom domain.
    /// </summary>
    Task<HttpResponseMessage> AddAzureCustomDomain(Guid resellerId, CustomDomainViewModel customDomain,
        CancellationToken cancellationToken);

    /// <summary>
    /// Gets the DNS records that must exist for the custom domain to be validated.
    /// </summary>
    Task<List<DNSRecord>> GetDNSRecordsForDomain(Guid resellerId, string customDomain, CancellationToken cancellationToken);

    Task<InvoiceSettings> GetInvoiceSettings(Guid resellerId, CancellationToken cancellationToken);

    Task<HttpResponseMessage> UpdateInvoiceSettings(Guid resellerId, InvoiceSettings settings, CancellationToken cancellationToken);
}
