using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.ViewModels.AuditLogs;
using BaseRazorClassLibrary.ViewModels.Subscriptions;

namespace BaseRazorClassLibrary.Services;

/// <summary>
/// The API's subscriptions: a customer's subscriptions and their changes, and the subscriptions of the risk centre.
/// </summary>
public interface ISubscriptionsService
{
    /// <summary>Gets a page of a customer's subscriptions with one of the statuses and offer types.</summary>
    Task<PagedCollection<SubscriptionListItem>> GetSubscriptions(int pageNumber, string searchValue, int pageSize,
        SortFilter sortFilter, HashSet<SubscriptionStatus> statuses, HashSet<OfferType> offerTypes, Guid customerId,
        string resellerId, CancellationToken cancellationToken);

    /// <summary>Gets a customer's subscription.</summary>
    Task<SubscriptionViewModel> GetSubscriptionById(Guid customerId, Guid subscriptionId, CancellationToken cancellationToken);

    /// <summary>Cancels a subscription (409 with a <see cref="ConflictingSubscriptionsViewModel"/> when it is outdated).</summary>
    Task<HttpResponseMessage> CancelSubscription(Guid customerId, Guid subscriptionId, CancellationToken cancellationToken);

    /// <summary>Suspends a subscription.</summary>
    Task<HttpResponseMessage> SuspendSubscription(Guid customerId, Guid subscriptionId, CancellationToken cancellationToken);

    /// <summary>Reactivates a suspended subscription.</summary>
    Task<HttpResponseMessage> ReactivateSubscription(Guid customerId, Guid subscriptionId, CancellationToken cancellationToken);

    /// <summary>Updates the portal's copy of a subscription from the provider.</summary>
    Task<HttpResponseMessage> SyncSubscription(Guid customerId, Guid subscriptionId, CancellationToken cancellationToken);

    /// <summary>Grants the customer owner access to a subscription (an Azure plan) at the provider.</summary>
    Task<HttpResponseMessage> GrantOwnerAccess(Guid customerId, Guid subscriptionId, CancellationToken cancellationToken);

    /// <summary>Gets the revenue price of one unit of a subscription for a billing frequency, with a margin if given.</summary>
    Task<PriceViewModel> GetRevenuePrice(Guid customerId, Guid subscriptionId, BillingFrequency billingFrequency,
        CancellationToken cancellationToken, PriceMargin margin = null);

    /// <summary>Gets a page of a subscription's audit logs.</summary>
    Task<PagedCollection<SynchronizableAuditLogViewModel>> GetSubscriptionAuditLogs(Guid subscriptionId, Guid customerId,
        int pageNumber, int pageSize, CancellationToken cancellationToken);

    /// <summary>Changes a subscription's editable values (409 with a <see cref="ConflictingSubscriptionsViewModel"/> when it is outdated).</summary>
    Task<HttpResponseMessage> UpdateSubscription(Guid customerId, Guid subscriptionId,
        SubscriptionBaseInfoViewModel subscription, CancellationToken cancellationToken);

    /// <summary>Gets how a subscription differs from the provider's, or null when it does not.</summary>
    Task<ConflictingSubscriptionsViewModel> GetSubscriptionConflicts(Guid subscriptionId, CancellationToken cancellationToken);

    /// <summary>Associates a subscription with a reseller (or none); the body says whether the support contact was updated too.</summary>
    Task<HttpResponseMessage> UpdateSubscriptionAssociatedReseller(Guid customerId, Guid subscriptionId, Guid? resellerId,
        CancellationToken cancellationToken);

    Task<HttpResponseMessage> UpdateSubscriptionInternalId(Guid customerId, Guid subscriptionId, string internalId,
        CancellationToken cancellationToken);

    Task<HttpResponseMessage> UpdateSubscriptionPONumber(Guid customerId, Guid subscriptionId, string poNumber,
        CancellationToken cancellationToken);

    /// <summary>Sets a subscription's own price margin (a margin without a rule removes it).</summary>
    Task<HttpResponseMessage> UpdateSubscriptionPriceMargin(Guid customerId, Guid subscriptionId, PriceMargin priceMargin,
        CancellationToken cancellationToken);

    /// <summary>Whether the customer has a subscription that an add-on offer can be bought for.</summary>
    Task<bool> HasBaseProduct(Guid customerId, Guid offerId, Guid? resellerId, Guid providerInstanceId,
        CancellationToken cancellationToken);

    /// <summary>Gets the customer's subscription that an add-on offer would belong to, or null.</summary>
    Task<SubscriptionListItem> GetBaseProduct(Guid customerId, Guid offerId, string resellerId, Guid providerInstanceId,
        CancellationToken cancellationToken);

    /// <summary>Gets the offers a subscription can be upgraded to.</summary>
    Task<IEnumerable<SubscriptionTransitionViewModel>> GetSubscriptionEligibleTransitions(Guid subscriptionId, Guid customerId,
        CancellationToken cancellationToken);

    /// <summary>Gets the customer's subscriptions of an offer that an upgrade of a subscription can move to.</summary>
    Task<IList<SubscriptionListItem>> GetEligibleSubscriptions(Guid customerId, Guid subscriptionId, Guid offerId,
        string resellerId, CancellationToken cancellationToken);

    /// <summary>Upgrades a subscription to another offer.</summary>
    Task<HttpResponseMessage> UpgradeSubscription(Guid customerId, Guid subscriptionId,
        SubscriptionTransitionViewModel subscriptionTransition, CancellationToken cancellationToken);

    /// <summary>Gets a page of a provider instance's subscriptions whose consumption is outdated.</summary>
    Task<PagedCollection<OutdatedSubscriptionConsumptionViewModel>> GetOutdatedSubscriptionConsumptions(
        Guid providerInstanceId, int pageNumber, int pageSize, Guid? resellerId, CancellationToken cancellationToken);

    Task<int> GetOutdatedSubscriptionConsumptionsCount(Guid? resellerId, CancellationToken cancellationToken);

    /// <summary>Asks for a report file of a provider instance's subscriptions whose consumption is outdated.</summary>
    Task<HttpResponseMessage> CreateOutdatedSubscriptionConsumptionsReportFile(Guid providerInstanceId,
        CancellationToken cancellationToken);

    /// <summary>Gets a page of the subscriptions without partner earned credit.</summary>
    Task<PagedCollection<SubscriptionsWithoutPECViewModel>> GetSubscriptionsWithoutPEC(int pageNumber, int pageSize,
        Guid? resellerId, CancellationToken cancellationToken);

    Task<int> GetSubscriptionsWithoutPECCount(CancellationToken cancellationToken);

    /// <summary>Asks for an export of the subscriptions without partner earned credit.</summary>
    /// <exception cref="Exceptions.ApiErrorException">The API endpoint failed.</exception>
    Task<HttpResponseMessage> RequestSubscriptionsWithoutPecExport(CancellationToken cancellationToken);

    /// <summary>Gets a subscription's resources without partner earned credit.</summary>
    Task<IEnumerable<ResourcesWithoutPECViewModel>> GetResourcesWithoutPEC(Guid customerId, Guid subscriptionId,
        CancellationToken cancellationToken);
}
