using BaseRazorClassLibrary.Models.Connectors;

namespace BaseRazorClassLibrary.Services.Connectors;

/// <summary>Maps subscriptions to the contracts of a connection.</summary>
public interface IConnectionSubscriptionService
{
    /// <summary>The subscriptions within the signed-in user's context, each with its mapping on the connection.</summary>
    Task<IEnumerable<ConnectionSubscriptionViewModel>> GetConnectionSubscriptionsAsync(Guid connectionId, CancellationToken cancellationToken);

    /// <summary>The contracts of the connection (of one company, when given) whose name matches the search.</summary>
    Task<IEnumerable<ConnectionContractViewModel>> GetPossibleConnectionContractsAsync(Guid connectionId, string searchValue, string connectionCompanyId,
        CancellationToken cancellationToken);

    /// <summary>Maps a subscription to a contract of the connection.</summary>
    /// <exception cref="Exceptions.ApiErrorException">The API refused the mapping.</exception>
    Task CreateConnectionSubscriptionMappingAsync(ConnectionSubscriptionViewModel mapping, Guid connectionId, CancellationToken cancellationToken);

    /// <summary>The subscription's mapping; null when it has none.</summary>
    Task<ConnectionSubscriptionViewModel> GetConnectionSubscriptionBySubscriptionIdAsync(Guid customerId, Guid subscriptionId,
        CancellationToken cancellationToken);

    /// <summary>The subscription's quantity on the connection's contract; null when unknown.</summary>
    Task<int?> GetSubscriptionQuantityOnConnection(Guid connectionId, Guid customerId, Guid subscriptionId, CancellationToken cancellationToken);

    /// <summary>The contracts of the mapped company that an order's subscription can be mapped to, matching the search.</summary>
    Task<IEnumerable<ConnectionContractViewModel>> GetPossibleContractsForOrderAsync(Guid connectionId, string searchValue, Guid orderId,
        string connectionCompanyId, CancellationToken cancellationToken);

    /// <summary>Maps the order's subscription to the picked contract.</summary>
    /// <exception cref="Exceptions.ApiErrorException">The API refused the mapping.</exception>
    Task TriggerSubscriptionMappingAsync(Guid connectionId, Guid orderId, ConnectionSubscriptionViewModel mapping, CancellationToken cancellationToken);
}
