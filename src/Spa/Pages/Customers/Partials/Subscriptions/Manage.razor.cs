/*
 * Drives the page that manages one subscription passed in through the Subscription parameter.
 * OnInitializedAsync reads the user's role and permissions, and SetDefaultValues builds an
 * editable copy plus cost and revenue prices. Users without view permission are sent to
 * /Forbidden; otherwise the page loads the reseller for non-customer roles and converts the next
 * billing date to local time. Later edits go through PriceChanged or MarginChanged into
 * GetNewOfferPrice, which for non-customer roles asks the service for a new revenue price.
 * Subscription must be set before initialization, because SetDefaultValues dereferences it without
 * a null check.
 */
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared.Layouts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels;
using BaseRazorClassLibrary.ViewModels.Resellers;
using BaseRazorClassLibrary.ViewModels.Subscriptions;
using BaseRazorClassLibrary.ViewModels.Subscriptions.Commit;
using BaseRazorClassLibrary.ViewModels.Subscriptions.Label;
using BaseRazorClassLibrary.ViewModels.Subscriptions.Manage;

namespace Spa.Pages.Customers.Partials.Subscriptions;

[Layout(typeof(PrivateLayout))]
public partial class Manage : ComponentWithCancellationToken
{
    /// <summary>
    /// True only while GetNewOfferPrice is awaiting a price for a non-customer role.
    /// </summary>
    public bool IsFetchingPrice;
    /// <summary>
    /// Flipped on every UpdatingChanged call, so start and end calls must come in pairs to return
    /// to false.
    /// </summary>
    public bool IsUpdating;
    public PriceViewModel RevenuePrice = null!;

    /// <summary>
    /// Cleared only at the end of OnInitializedAsync, so the early return for forbidden users
    /// leaves it true.
    /// </summary>
    private bool isInitializing = true;
    private bool showSuccessMessage = false;
    private bool showErrorMessage = false;
    private bool readOnly = false;
    private bool canViewAuditLogs = false;
    private string successResponse = string.Empty;
    private string tab = "General";

    private EditContext? editContext { get; set; }
    private SubscriptionBaseInfoViewModel editSubscription { get; set; } = new SubscriptionBaseInfoViewModel();
    private PriceViewModel? costPrice { get; set; } = null!;
    private ResellerViewModel? reseller { get; set; } = null!;
    private SubscriptionEditableFields? editableFields { get; set; } = null!;
    private ErrorResponseViewModel? errorResponse { get; set; } = null!;
    private UserRole userRole { get; set; } = null!;

    //Injections
    [Inject]
    private Spa.Services.IProvidersService providersService { get; set; } = null!;
    [Inject]
    private ISubscriptionsService subscriptionsService { get; set; } = null!;
    [Inject]
    private IClaimsTokenService claimsTokenService { get; set; } = null!;
    [Inject]
    private IDateTimeService dateTimeService { get; set; } = null!;
    [Inject]
    private IResellersService resellersService { get; set; } = null!;
    [Inject]
    private IOffersService offersService { get; set; } = null!;
    [Inject]
    private IStringLocalizer<Resources> localizer { get; set; } = null!;
    [Inject]
    private NavigationManager navigationManager { get; set; } = null!;

    //Parameters
    [Parameter]
    public SubscriptionViewModel? Subscription { get; set; }

    //LifeCycle Methods
    protected override async Task OnInitializedAsync()
    {
        userRole = UserRole.FromName(await claimsTokenService.GetUserRole());

        // Runs before the permission check, so Subscription must be non-null even for users who
        // end up redirected.
        SetDefaultValues();

        // Wraps the editSubscription instance that SetDefaultValues has just created.
        editContext = new EditContext(editSubscription);

        var permissions = await claimsTokenService.GetPermissions();

        // The role and default values are already set at this point, but without this permission
        // nothing else is loaded.
        if (!permissions.Contains("Subscription.View"))
        {
            navigationManager.NavigateTo("/Forbidden", false, false);
            return;
        }

        //Permissions
        canViewAuditLogs = permissions.Contains("AuditLogs.View");

        await providersService.GetProviderInstanceById(Subscription!.ProviderInstanceId, ComponentCancellationToken);

        // Users who pass the view check but lack Subscription.Manage see the page read-only.
        readOnly = !claimsTokenService.IsAuthorized(permissions, ["Subscription.Manage"]);

        // Customer users never load the reseller, so it stays null for them even when ResellerId
        // is set.
        if (Subscription.ResellerId != null && !userRole.Equals(UserRole.Customer))
        {
            reseller = await resellersService.GetResellerById((Guid)Subscription.ResellerId!, ComponentCancellationToken);
        }

        if (Subscription.NextBillingFrequency != null)
        {
            // Overwrites the date on the parameter object in place, so the page shows local time
            // from here on.
            Subscription.NextBillingFrequency.ScheduledDate = await dateTimeService!.ToLocalTime(Subscription.NextBillingFrequency.ScheduledDate);

        }

        isInitializing = false;
    }

    //Methods
    public void RefreshState()
    {
        StateHasChanged();
    }

    public async Task MarginChanged()
    {
        await GetNewOfferPrice();
    }

    public void UpdatingChanged()
    {
        IsUpdating = !IsUpdating;

        StateHasChanged();
    }

    /// <summary>
    /// Customers get no refetch and no re-render; for AzurePlan offers the flags still toggle and
    /// the page re-renders, but RevenuePrice keeps its value.
    /// </summary>
    private async Task GetNewOfferPrice()
    {
        if (!userRole.Equals(UserRole.Customer))
        {
            IsFetchingPrice = true;

            // Check if the offer type is different from AzurePlan
            if (!Subscription!.Offer.OfferType.Equals(OfferType.AzurePlan))
            {
                RevenuePrice = await subscriptionsService.GetRevenuePrice(Subscription.CustomerId, Subscription.Id,
                    editSubscription.NextBillingFrequency, ComponentCancellationToken, Subscription.Margin);
            }

            IsFetchingPrice = false;

            StateHasChanged();
        }
    }

    /// <summary>
    /// Cost and revenue are scaled the same way, by the term duration and the editable billing
    /// frequency, while each keeps the currency of its own offer price.
    /// </summary>
    private void SetDefaultValues()
    {
        // Set editable default values
        editSubscription = SubscriptionBaseInfoViewModel.CreateNew(Subscription!);

        // Calculate the Cost Price
        var subscriptionPrice = Subscription!.OfferPrice;

        costPrice = new PriceViewModel
        {
            Value = Subscription.TermDuration.CalculatePriceWithBillingFrequency(subscriptionPrice.CostPrice.Value,
                editSubscription.NextBillingFrequency),
            Currency = subscriptionPrice.CostPrice.Currency
        };

        // Calculate the Revenue Price
        RevenuePrice = new PriceViewModel
        {
            Value = Subscription.TermDuration.CalculatePriceWithBillingFrequency(subscriptionPrice.RevenuePrice.Value,
                editSubscription.NextBillingFrequency),
            Currency = subscriptionPrice.RevenuePrice.Currency
        };

        // The offer type alone decides which fields the form lets the user edit.
        editableFields = SubscriptionEditableFields.GetSubscriptionEditableFieldsByOfferType(Subscription!.Offer.OfferType);
    }

    /// <summary>
    /// The cost price is mutated in place, so SetDefaultValues must have run first; it is
    /// recomputed for the newly chosen billing frequency before the revenue price is requested.
    /// </summary>
    private async Task PriceChanged()
    {
        var subscriptionPrice = Subscription!.OfferPrice;

        costPrice!.Value = Subscription.TermDuration.CalculatePriceWithBillingFrequency(
            subscriptionPrice.CostPrice.Value, editSubscription.NextBillingFrequency);

        await GetNewOfferPrice();
    }

    private async Task SubscriptionSynced()
    {
        // Only the editable copy is rebuilt after the reload; costPrice, RevenuePrice and
        // editableFields keep their earlier values.
        Subscription = await subscriptionsService.GetSubscriptionById(Subscription!.CustomerId, Subscription!.Id, ComponentCancellationToken);
        editSubscription = SubscriptionBaseInfoViewModel.CreateNew(Subscription);
    }
}
