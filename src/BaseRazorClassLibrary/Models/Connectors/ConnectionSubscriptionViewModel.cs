using BaseRazorClassLibrary.ViewModels.Connections;

namespace BaseRazorClassLibrary.Models.Connectors;

/// <summary>
/// A subscription's mapping to a contract of a connection.
/// </summary>
public class ConnectionSubscriptionViewModel : ConnectionMappingViewModel
{
    public Guid ConnectorConnectionId { get; set; }

    public string ConnectionContractId { get; set; }

    public string ConnectionContractName { get; set; }

    protected override string MappedValue { get => ConnectionContractId; set => ConnectionContractId = value; }

    protected override string MappedText { get => ConnectionContractName; set => ConnectionContractName = value; }
}
