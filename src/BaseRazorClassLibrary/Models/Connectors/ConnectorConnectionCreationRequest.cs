using System.ComponentModel.DataAnnotations;

namespace BaseRazorClassLibrary.Models.Connectors;

/// <summary>
/// A new connection to a connector's system.
/// </summary>
public class ConnectorConnectionCreationRequest
{
    [Required]
    public string Alias { get; set; }

    public byte ConnectorId { get; set; }

    /// <summary>The connector's own fields (e.g. Autotask's credentials), by field name.</summary>
    public Dictionary<string, string> ConnectionData { get; set; } = new();
}
