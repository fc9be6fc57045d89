using BaseRazorClassLibrary.Models.Connectors;

namespace BaseRazorClassLibrary.Services.Connectors;

/// <summary>Maps offers (with segment, term and billing frequency) to the services of a connection.</summary>
public interface IConnectionOfferService
{
    /// <summary>The offers (with segment, term and billing frequency) within the signed-in user's context, each with its mapping on the connection.</summary>
    Task<IEnumerable<ConnectionOfferViewModel>> GetConnectionOffersAsync(Guid connectionId, CancellationToken cancellationToken);

    /// <summary>Whether the offer can be mapped on the connection.</summary>
    Task<bool> GetOfferMappingEligibilityAsync(Guid connectionId, Guid offerId, string segment, string termDuration, string billingFrequency,
        CancellationToken cancellationToken);

    /// <summary>The offer's mapping on the connection; null when it has none.</summary>
    Task<ConnectionOfferViewModel> GetOfferConnectionMappingAsync(Guid connectionId, Guid offerId, string segment, string termDuration,
        string billingFrequency, CancellationToken cancellationToken);

    /// <summary>The connection's services whose name matches the search.</summary>
    Task<IEnumerable<ConnectionOfferViewModel>> GetPossibleConnectionOffersAsync(Guid connectionId, string searchValue, CancellationToken cancellationToken);

    /// <exception cref="Exceptions.ApiErrorException">The API refused the mapping.</exception>
    Task CreateConnectionOfferAsync(ConnectionOfferViewModel mapping, Guid connectionId, CancellationToken cancellationToken);
}
