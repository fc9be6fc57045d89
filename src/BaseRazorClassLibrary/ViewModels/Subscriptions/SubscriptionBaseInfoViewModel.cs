/*
 * Holds the editable values of a subscription for its form and update body, and CreateNew fills
 * them from a SubscriptionViewModel. The next billing frequency prefers a scheduled change over
 * the current frequency. The auto-renew settings are copied into a new object, so editing them on
 * the form leaves the subscription's own settings untouched.
 */
using System.ComponentModel.DataAnnotations;
using BaseRazorClassLibrary.Enumerations;

namespace BaseRazorClassLibrary.ViewModels.Subscriptions;

/// <summary>
/// The editable values of a subscription (the form of its page, and the body of its update).
/// </summary>
public class SubscriptionBaseInfoViewModel
{
    [Required]
    public string Name { get; set; }

    /// <summary>
    /// This is nullable so that an empty field fails [Required]; a plain int could never be null
    /// and would quietly become 0.
    /// </summary>
    [Required]
    public int? Quantity { get; set; }

    public BillingFrequency NextBillingFrequency { get; set; }

    public bool AutoRenewEnabled { get; set; }

    /// <summary>
    /// [ValidateComplexType] lets an object-graph validator descend into the nested settings. It is
    /// null when the subscription has no auto-renew settings.
    /// </summary>
    [ValidateComplexType]
    public AutoRenewSettings AutoRenewSettings { get; set; }

    /// <summary>The subscription's current values.</summary>
    public static SubscriptionBaseInfoViewModel CreateNew(SubscriptionViewModel subscription) => new()
    {
        Name = subscription.Name,
        Quantity = subscription.Quantity,
        NextBillingFrequency = subscription.NextBillingFrequency?.BillingFrequency ?? subscription.BillingFrequency,
        AutoRenewEnabled = subscription.AutoRenewEnabled,
        AutoRenewSettings = subscription.AutoRenewSettings is null
            ? null
            : new AutoRenewSettings
            {
                Term = subscription.AutoRenewSettings.Term,
                BillingFrequency = subscription.AutoRenewSettings.BillingFrequency,
                Quantity = subscription.AutoRenewSettings.Quantity,
                CustomTermEndDate = subscription.AutoRenewSettings.CustomTermEndDate,
            },
    };
}
