namespace BaseRazorClassLibrary.Models.Connectors;

/// <summary>
/// A connection to a connector's system.
/// </summary>
public class ConnectorConnectionViewModel
{
    public Guid Id { get; set; }

    public string Alias { get; set; }

    public byte ConnectorId { get; set; }

    public string ConnectorName { get; set; }
}
