/*
 * Maps an offer type to the subscription fields its page may edit, and the init-only flags make
 * each returned set fixed. Every type can edit the name. Quantity, billing frequency and
 * auto-renew are granted per type, and unmatched types get the name only.
 */
using BaseRazorClassLibrary.Enumerations;

namespace BaseRazorClassLibrary.ViewModels.Subscriptions;

/// <summary>
/// Which values of a subscription can be changed, by offer type.
/// </summary>
public class SubscriptionEditableFields
{
    public bool CanEditName { get; init; }

    public bool CanEditQuantity { get; init; }

    public bool CanEditBillingFrequency { get; init; }

    public bool CanEditAutoRenew { get; init; }

    /// <summary>
    /// Auto-renew is shown exactly when it can be edited, so a type without it hides the control.
    /// </summary>
    public bool ShowAutoRenew => CanEditAutoRenew;

    public static SubscriptionEditableFields GetSubscriptionEditableFieldsByOfferType(OfferType offerType)
    {
        if (OfferType.License.Equals(offerType) || OfferType.SoftwareSubscription.Equals(offerType))
        {
            return new() { CanEditName = true, CanEditQuantity = true, CanEditBillingFrequency = true, CanEditAutoRenew = true };
        }

        if (OfferType.LicenseLegacy.Equals(offerType))
        {
            // Legacy licenses get the same flags as licenses, except that the billing frequency
            // stays fixed.
            return new() { CanEditName = true, CanEditQuantity = true, CanEditAutoRenew = true };
        }

        if (OfferType.AzureReservation.Equals(offerType) || OfferType.AzureSavingsPlan.Equals(offerType))
        {
            return new() { CanEditName = true, CanEditAutoRenew = true };
        }

        if (OfferType.Marketplace.Equals(offerType))
        {
            return new() { CanEditName = true, CanEditQuantity = true, CanEditAutoRenew = true };
        }

        // Types not matched above fall through to a name-only set.
        return new() { CanEditName = true };
    }
}
