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
}
