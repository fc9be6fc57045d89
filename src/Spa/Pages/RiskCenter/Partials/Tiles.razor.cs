/*
 * Decides which risk-center summary tiles appear, based on the caller's role, a loading flag and
 * four nullable counts. A tile shows while loading, or once its count has a value, with null
 * meaning no data. The two subscription tiles also require the CSP or Reseller role.
 */
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Partials.Alerts;
using BaseRazorClassLibrary.Partials.Subscriptions;
using BaseRazorClassLibrary.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Spa.Pages.RiskCenter.Partials;

public partial class Tiles
{
    [Inject] private IStringLocalizer<BaseRazorClassLibrary.Shared.ResourceFiles.Resources> localizer { get; set; }
    [Parameter] public bool IsLoading { get; set; }
    [Parameter] public int? LastSevenDaysAlertsCount { get; set; }
    [Parameter] public int? UnresolvedAlertsCount { get; set; }
    [Parameter] public UserRole Role { get; set; }
    [Parameter] public int? OutdatedSubscriptionConsumptionsCount { get; set; }
    [Parameter] public int? SubscriptionWithoutPECCount { get; set; }

    /// <summary>
    /// Example: a Reseller with IsLoading false and a count of 0 sees the tile, since 0 is a value.
    /// With a null count the tile is hidden, and any other role hides it regardless.
    /// </summary>
    public bool ShowOutdatedSubscriptionConsumptionsTile
    {
        get
        {
            if (Role == UserRole.CSP || Role == UserRole.Reseller)
            {
                return IsLoading || OutdatedSubscriptionConsumptionsCount.HasValue;
            }
            return false;
        }
    }

    public bool ShowSubscriptionWithoutPECTile
    {
        get
        {
            if (Role == UserRole.CSP || Role == UserRole.Reseller)
            {
                return IsLoading || SubscriptionWithoutPECCount.HasValue;
            }
            return false;
        }
    }
    public bool ShowLastSevenDaysAlertsTile => IsLoading || LastSevenDaysAlertsCount.HasValue;
    public bool ShowUnresolvedAlertsTile => IsLoading || UnresolvedAlertsCount.HasValue;
}
