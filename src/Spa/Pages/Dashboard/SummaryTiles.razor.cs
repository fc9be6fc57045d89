/*
 * Decides which dashboard summary tiles appear and how wide they are, based on the parent's role,
 * loading flag and counts. Each tile appears while loading or once its count has a value. The
 * resellers tile is limited to CSP, and the customer, outdated-consumption and without-PEC tiles
 * are limited to CSP and Reseller.
 */
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Partials.Customers;
using BaseRazorClassLibrary.Partials.Resellers;
using BaseRazorClassLibrary.Partials.Subscriptions;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Spa.Pages.Dashboard;

[Layout(typeof(PrivateLayout))]
public partial class SummaryTiles : ComponentBase
{
    [Inject]
    private IStringLocalizer<Resources> localizer { get; set; } = null!;

    [Parameter]
    public bool IsLoading { get; set; } = false;

    [Parameter]
    public UserRole Role { get; set; }

    [Parameter]
    public int? ResellerCount { get; set; }

    [Parameter]
    public int? CustomerCount { get; set; }

    [Parameter]
    public int? SubscriptionsCount { get; set; }

    [Parameter]
    public int? SeatsCount { get; set; }

    [Parameter]
    public int? OutdatedSubscriptionConsumptionsCount { get; set; }

    [Parameter]
    public int? SubscriptionWithoutPECCount { get; set; }

    public bool ShowResellersTile
    {
        // A null ResellerCount hides the tile once loading ends, while a count of 0 still shows
        // it.
        get { return (Role == UserRole.CSP) && (IsLoading || ResellerCount.HasValue); }
    }

    public bool ShowCustomersTile
    {
        get { return ((Role == UserRole.CSP) || (Role == UserRole.Reseller)) && (IsLoading || CustomerCount.HasValue); }
    }

    public bool ShowSubscriptionsTile
    {
        // The subscriptions and seats tiles have no role check, so they are the only tiles any
        // other role can see.
        get { return IsLoading || SubscriptionsCount.HasValue; }
    }

    public bool ShowSeatsTile
    {
        get { return IsLoading || SeatsCount.HasValue; }
    }

    public bool ShowOutdatedSubscriptionConsumptionsTile
    {
        get { return ((Role == UserRole.CSP) || (Role == UserRole.Reseller)) && (IsLoading || OutdatedSubscriptionConsumptionsCount.HasValue); }
    }

    public bool ShowSubscriptionWithoutPECTile
    {
        get { return ((Role == UserRole.CSP) || (Role == UserRole.Reseller)) && (IsLoading || SubscriptionWithoutPECCount.HasValue); }
    }

    public string GetCssClass()
    {
        // On a 12-column grid, CSP gets four tiles per row, Reseller three, and any other role
        // two, which fills a row with its two possible tiles.
        return Role == UserRole.CSP ? "col-md-3 col-lg-3 col-sm-3" : Role == UserRole.Reseller ? "col-md-4 col-lg-4 col-sm-4" : "col-md-6 col-lg-6 col-sm-6";
    }
}
