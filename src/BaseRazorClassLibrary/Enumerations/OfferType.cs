using System.ComponentModel;
using System.Text.Json.Serialization;

namespace BaseRazorClassLibrary.Enumerations;

/// <summary>
/// The kind of an offer (and of the subscriptions bought from it).
/// </summary>
[JsonConverter(typeof(EnumerationJsonConverter))]
[TypeConverter(typeof(EnumerationTypeConverter))]
public class OfferType : Enumeration<OfferType>
{
    public static readonly OfferType License = new(1, nameof(License));
    public static readonly OfferType LicenseLegacy = new(2, nameof(LicenseLegacy));
    public static readonly OfferType SoftwareSubscription = new(3, nameof(SoftwareSubscription));
    public static readonly OfferType PerpetualSoftware = new(4, nameof(PerpetualSoftware));
    public static readonly OfferType AzurePlan = new(5, nameof(AzurePlan));
    public static readonly OfferType AzureReservation = new(6, nameof(AzureReservation));
    public static readonly OfferType AzureLegacy = new(7, nameof(AzureLegacy));
    public static readonly OfferType AzureSavingsPlan = new(8, nameof(AzureSavingsPlan));
    public static readonly OfferType Marketplace = new(9, nameof(Marketplace));

    private OfferType(int id, string name) : base(id, name) { }

    /// <summary>The offer types a user can filter by.</summary>
    public static IEnumerable<OfferType> AvailableList() => List();

    /// <summary>
    /// Whether offers of a type can have, within one term, a different price for each billing frequency.
    /// </summary>
    public static bool SupportsHavingDifferentPricesWithinSameTerm(OfferType offerType) =>
        License.Equals(offerType) || SoftwareSubscription.Equals(offerType);
}
