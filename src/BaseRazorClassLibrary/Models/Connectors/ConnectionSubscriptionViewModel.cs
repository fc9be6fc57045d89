using BaseRazorClassLibrary.ViewModels.Connections;

namespace BaseRazorClassLibrary.Models.Connectors;

/// <summary>
/// A subscription's mapping to a contract of a connection.
/// </summary>
public class ConnectionSubscriptionViewModel : ConnectionMappingViewModel
{
    public Guid ConnectorConnectionId { get; set; }

    public Guid SubscriptionId { get; set; }

    public string SubscriptionName { get; set; }

    public string CustomerName { get; set; }

    /// <summary>The company the subscription's customer is mapped to, whose contracts it can be mapped to.</summary>
    public string ConnectionCompanyId { get; set; }

    public string ConnectionContractId { get; set; }

    public string ConnectionContractName { get; set; }

    protected override string MappedValue { get => ConnectionContractId; set => ConnectionContractId = value; }

    protected override string MappedText { get => ConnectionContractName; set => ConnectionContractName = value; }
}
