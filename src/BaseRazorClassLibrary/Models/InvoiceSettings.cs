namespace BaseRazorClassLibrary.Models;

/// <summary>
/// How invoices are computed, for the distributor or a reseller.
/// </summary>
public class InvoiceSettings
{
    public bool MarkupLimit { get; set; }

    public bool DiscountLimit { get; set; }

    public bool RIsMarginOverERP { get; set; }

    /// <summary>Each provider's own invoice setting, by provider id.</summary>
    public Dictionary<Guid, string> ProvidersInvoiceSettings { get; set; } = [];
}
