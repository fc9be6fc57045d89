using BaseRazorClassLibrary.Models.Connectors;

namespace BaseRazorClassLibrary.Services;

public interface IConnectorsService
{
    /// <summary>The connector; null when there is none with the id.</summary>
    Task<ConnectorViewModel> GetByIdAsync(byte connectorId, CancellationToken cancellationToken);

    /// <summary>The connectors a connection can be made to.</summary>
    Task<List<ConnectorViewModel>> GetAllAsync(CancellationToken cancellationToken);
}
