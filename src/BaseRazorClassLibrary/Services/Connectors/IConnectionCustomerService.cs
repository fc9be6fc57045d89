using BaseRazorClassLibrary.Models.Connectors;

namespace BaseRazorClassLibrary.Services.Connectors;

/// <summary>Maps customers to the companies of a connection.</summary>
public interface IConnectionCustomerService
{
    /// <summary>The customers within the signed-in user's context, each with its mapping on the connection.</summary>
    Task<IEnumerable<ConnectionCustomerViewModel>> GetConnectionCustomersAsync(Guid connectionId, CancellationToken cancellationToken);

    /// <summary>The customer's mapping on the connection; null when it has none.</summary>
    Task<ConnectionCustomerViewModel> GetCustomerConnectionMappingAsync(Guid connectionId, Guid customerId, CancellationToken cancellationToken);

    /// <summary>The connection's companies whose name matches the search.</summary>
    Task<IEnumerable<ConnectionCustomerViewModel>> GetPossibleConnectionCustomersAsync(Guid connectionId, string searchValue, CancellationToken cancellationToken);

    /// <exception cref="Exceptions.ApiErrorException">The API refused the mapping.</exception>
    Task CreateConnectionCustomerMappingAsync(ConnectionCustomerViewModel mapping, Guid connectionId, CancellationToken cancellationToken);
}
