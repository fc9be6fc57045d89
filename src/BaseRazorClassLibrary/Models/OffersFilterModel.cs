/*
 * Filters for the offers list, by provider instance, segment and offer type.
 */
using BaseRazorClassLibrary.Enumerations;

namespace BaseRazorClassLibrary.Models;

/// <summary>
/// The filters of the offers list.
/// </summary>
public class OffersFilterModel
{
    public Guid? ProviderInstanceId { get; set; }

    public Segment Segment { get; set; }

    /// <summary>
    /// Starts with four offer types selected. Each instance gets its own list.
    /// </summary>
    public List<OfferType> FilteredOfferTypes { get; set; } = new()
    {
        OfferType.License, OfferType.AzurePlan, OfferType.PerpetualSoftware, OfferType.SoftwareSubscription
    };
}
