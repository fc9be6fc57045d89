namespace BaseRazorClassLibrary.Models.Connectors;

/// <summary>
/// A contract of a connection that a subscription can be mapped to.
/// </summary>
public class ConnectionContractViewModel
{
    public string ContractConnectionId { get; set; }

    public string ContractName { get; set; }
}
