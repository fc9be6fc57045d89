using System.ComponentModel.DataAnnotations;
using BaseRazorClassLibrary.Enumerations;

namespace BaseRazorClassLibrary.ViewModels.EmailDigests;

/// <summary>
/// The settings of an email digest that depend on its type.
/// </summary>
public class EmailDigestSpecificSettingsViewModel
{
    /// <summary>How many days ahead the upcoming subscription renewals digest looks for ending subscriptions.</summary>
    [Required]
    public DayRange SubscriptionEndDateRange { get; set; }
}
