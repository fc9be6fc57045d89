namespace BaseRazorClassLibrary.Models.Connectors;

/// <summary>
/// An external system the portal can connect to (e.g. Autotask).
/// </summary>
public class ConnectorViewModel
{
    public byte Id { get; set; }

    public string Name { get; set; }
}
