namespace Microsoft.RazorClassLibrary.Services;

/// <summary>Calls the API for the Microsoft-only subscription operations: Azure plans and migrations.</summary>
public interface IMicrosoftSubscriptionsService
{
    Task<bool> HasAzurePlan(Guid customerId, Guid? resellerId, CancellationToken cancellationToken);

    Task<HttpResponseMessage> MigrateSubscription(Guid customerId, Guid subscriptionId, Guid? resellerId, CancellationToken cancellationToken);
}
