using BaseRazorClassLibrary.ViewModels.Subscriptions;

namespace Microsoft.RazorClassLibrary.Services;

/// <summary>Calls the API for the Microsoft-only subscription operations: Azure plans and migrations.</summary>
public interface IMicrosoftSubscriptionsService
{
    Task<bool> HasAzurePlan(Guid customerId, Guid? resellerId, CancellationToken cancellationToken);

    /// <summary>The offers, with their terms, that a legacy license subscription can be migrated to.</summary>
    Task<IEnumerable<SubscriptionTransitionViewModel>> GetMigrationOffers(Guid customerId, Guid subscriptionId, CancellationToken cancellationToken);

    /// <summary>Migrates a legacy license subscription to the chosen offer and term.</summary>
    Task<HttpResponseMessage> MigrateSubscription(Guid customerId, Guid subscriptionId, Guid? resellerId, SubscriptionTransitionViewModel migration,
        CancellationToken cancellationToken);
}
