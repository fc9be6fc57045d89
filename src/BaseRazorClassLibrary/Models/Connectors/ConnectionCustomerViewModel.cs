/*
 * Maps a customer to a company of a connection. The base class's mapped value and text are routed
 * to the company id and name.
 */
using BaseRazorClassLibrary.ViewModels.Connections;

namespace BaseRazorClassLibrary.Models.Connectors;

/// <summary>
/// A customer's mapping to a company of a connection.
/// </summary>
public class ConnectionCustomerViewModel : ConnectionMappingViewModel
{
    public Guid CustomerId { get; set; }

    public string CustomerName { get; set; }

    public string ConnectionCompanyId { get; set; }

    public string ConnectionCompanyName { get; set; }

    /// <summary>
    /// Reads and writes of MappedValue go straight to ConnectionCompanyId, so the two always hold
    /// the same value.
    /// </summary>
    protected override string MappedValue { get => ConnectionCompanyId; set => ConnectionCompanyId = value; }

    protected override string MappedText { get => ConnectionCompanyName; set => ConnectionCompanyName = value; }
}
