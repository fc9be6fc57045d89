using System.ComponentModel.DataAnnotations;

namespace BaseRazorClassLibrary.ViewModels.Offers;

/// <summary>
/// The request for a price list report file of a provider instance's offers of one type in one market.
/// </summary>
public class PriceListReportFileViewModel
{
    [Required]
    public Guid ProviderInstanceId { get; set; }

    /// <summary>The offer type's name.</summary>
    [Required]
    public string OfferType { get; set; }

    [Required]
    public string Market { get; set; }

    public Guid? ResellerId { get; set; }

    public Guid? CustomerId { get; set; }
}
