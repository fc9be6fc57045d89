using BaseRazorClassLibrary.Models.Connectors;

namespace BaseRazorClassLibrary.Services;

public interface IConnectorConnectionsService
{
    /// <summary>The connections within the signed-in user's context.</summary>
    Task<IEnumerable<ConnectorConnectionViewModel>> GetConnectorConnectionsAsync(CancellationToken cancellationToken);

    /// <summary>The connection; null when there is none with the id.</summary>
    Task<ConnectorConnectionViewModel> GetConnectionAsync(Guid connectionId, CancellationToken cancellationToken);

    /// <summary>Whether there is any connection within the signed-in user's context.</summary>
    Task<bool> HasConnectionsAsync(CancellationToken cancellationToken);

    /// <summary>Creates a connection.</summary>
    /// <exception cref="Exceptions.ApiErrorException">The API refused the connection.</exception>
    Task CreateConnectorConnectionAsync(ConnectorConnectionCreationRequest request, CancellationToken cancellationToken);
}
