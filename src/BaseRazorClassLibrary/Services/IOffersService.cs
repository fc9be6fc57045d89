using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.ViewModels.Offers;
using BaseRazorClassLibrary.ViewModels.Providers;
using Microsoft.AspNetCore.Components.Forms;

namespace BaseRazorClassLibrary.Services;

/// <summary>
/// The API's offers: the catalogue, offer prices, price lists and the marketplace publishers.
/// </summary>
public interface IOffersService
{
    /// <summary>Gets a page of a provider instance's offers (for a customer, when given) matching the filter.</summary>
    Task<PagedCollection<OfferListItem>> GetOffers(int pageNumber, int pageSize, SortFilter sortFilter,
        OffersFilterModel filter, string searchValue, string searchField, CancellationToken cancellationToken,
        Guid? customerId = null, Guid? resellerId = null);

    /// <summary>Gets an offer with its prices for a segment (and a customer's margins, when given).</summary>
    Task<OfferViewModel> GetOfferById(Guid offerId, Guid providerInstanceId, Guid? customerId,
        Guid? userContextResellerId, Segment segment, CancellationToken cancellationToken);

    /// <summary>Gets the revenue price of one unit of an offer for a customer, term and billing frequency.</summary>
    Task<PriceViewModel> GetOfferRevenuePrice(Guid offerId, Guid customerId, Guid providerInstanceId, Guid? resellerId,
        TermDuration termDuration, BillingFrequency billingFrequency, Segment segment,
        CancellationToken cancellationToken, PriceMargin margin = null);

    /// <summary>Gets the offer a (trial) subscription renews to, or null.</summary>
    Task<Guid?> GetSubscriptionNextTermOfferId(Guid subscriptionId, CancellationToken cancellationToken);

    /// <summary>Gets the offers one of which must be bought before an add-on offer.</summary>
    Task<IList<OfferListItem>> GetPreRequisiteOffers(Guid offerId, CancellationToken cancellationToken);

    /// <summary>Enables or disables an offer.</summary>
    Task<HttpResponseMessage> UpdateOfferEnabledStatus(Guid offerId, bool enabled, CancellationToken cancellationToken);

    /// <summary>Asks for a price list report file.</summary>
    Task<HttpResponseMessage> CreatePriceListReportFile(PriceListReportFileViewModel priceListReportFile,
        CancellationToken cancellationToken);

    /// <summary>Uploads a provider's price list file for an offer type, currencies and provider instances (comma separated).</summary>
    Task<HttpResponseMessage> UploadPriceListFile(IBrowserFile file, string providerId, string currencies,
        string offerType, string providerInstances, CancellationToken cancellationToken);

    /// <summary>Gets a page of the marketplace publishers the seller has selected.</summary>
    Task<PagedCollection<MarketplacePublisherViewModel>> GetSelectedMarketplacePublishers(int pageNumber,
        string searchValue, int pageSize, CancellationToken cancellationToken);

    /// <summary>Gets a page of all the marketplace publishers.</summary>
    Task<PagedCollection<MarketplacePublisherViewModel>> GetAllMarketplacePublishers(int pageNumber,
        string searchValue, int pageSize, CancellationToken cancellationToken);

    /// <summary>Replaces the seller's selected marketplace publishers.</summary>
    Task<HttpResponseMessage> UpdateSelectedMarketplacePublishers(List<MarketplacePublisherViewModel> publishers,
        CancellationToken cancellationToken);
}
