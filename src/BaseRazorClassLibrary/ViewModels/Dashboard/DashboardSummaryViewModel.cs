namespace BaseRazorClassLibrary.ViewModels.Dashboard;

/// <summary>
/// The home page's counts within the signed-in user's context; a count the user may not see is null.
/// </summary>
public class DashboardSummaryViewModel
{
    public int? ResellersCount { get; set; }

    public int? CustomersCount { get; set; }

    public int? SubscriptionsCount { get; set; }

    public int? SeatsCount { get; set; }

    public int? OutdatedSubscriptionConsumptionsCount { get; set; }

    public int? SubscriptionWithoutPECCount { get; set; }
}
