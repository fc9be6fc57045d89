/*
 * Renders a subscription's summary card from a hand-built render tree. It shows a spinner until
 * OnInitializedAsync has loaded the provider instance and the user's role. It then shows the offer
 * header and one of two bodies: the Azure plan summary for a Microsoft provider with an AzurePlan
 * offer, or otherwise a price table, the subscription details and an actions menu. The action
 * menus and the Azure summary call back into this component, which opens one of four modal
 * components through captured references. When a modal finishes, its callback either changes
 * Subscription.Status locally or passes a sync on to the parent. The modals are rendered outside
 * the card on every render, including while loading, so their references exist before any action
 * can fire.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using BaseRazorClassLibrary.Constants;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Partials.Subscriptions;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels.Subscriptions;
using BaseRazorClassLibrary.Enumerations;
using Microsoft.RazorClassLibrary.Partials.Subscriptions;
using Generic.RazorClassLibrary.Partials.Subscriptions;
using Spa.Services;
using Spa.ViewModels.Providers;

namespace Spa.Pages.Customers.Partials.Subscriptions;

[Layout(typeof(PrivateLayout))]
public class Summary : ComponentWithCancellationToken
{
    /// <summary>
    /// Shared by both provider-specific action menus, so the Microsoft and generic menus render
    /// with the same styling.
    /// </summary>
    private const string ActionsMenuCssClasses = "fw-bold py-4 w-250px fs-6";
    private const string ActionsItemsCssClasses = "px-5";

    /// <summary>
    /// Must be non-null before initialization, because OnInitializedAsync reads Subscription.Offer
    /// and Subscription.ProviderInstanceId right away.
    /// </summary>
    [Parameter] public SubscriptionViewModel Subscription { get; set; }
    /// <summary>
    /// Supplies the next billing frequency and the quantity used for the price labels and totals,
    /// rather than Subscription.
    /// </summary>
    [Parameter] public SubscriptionBaseInfoViewModel EditSubscription { get; set; }
    [Parameter] public bool ReadOnly { get; set; }
    [Parameter] public bool IsUpdating { get; set; }
    /// <summary>
    /// CostPrice and RevenuePrice are read without null checks whenever the price table renders,
    /// which is every non-Azure-plan body.
    /// </summary>
    [Parameter] public PriceViewModel CostPrice { get; set; }
    [Parameter] public PriceViewModel RevenuePrice { get; set; }
    /// <summary>
    /// Raised by SubscriptionSynced after the Cancel or SyncSubscription modal reports a sync.
    /// </summary>
    [Parameter] public EventCallback SubscriptionSyncedEventCallback { get; set; }
    [Inject] IStringLocalizer<Resources> localizer { get; set; }
    [Inject] IProvidersService providersService { get; set; }
    [Inject] IClaimsTokenService claimsTokenService { get; set; }

    /// <summary>
    /// The four modal references are assigned by the reference captures in RenderModals, so they
    /// stay null until the first render has finished.
    /// </summary>
    private Cancel cancelComponent;
    private Suspend suspendComponent;
    private Reactivate reactivateComponent;
    private SyncSubscription syncSubscriptionComponent;
    private SubscriptionEditableFields editableFields;
    /// <summary>
    /// Stays null if the lookup returns null. In that case the Azure plan branch is skipped and no
    /// action menu is rendered.
    /// </summary>
    private ProviderInstanceViewModel providerInstance;
    /// <summary>
    /// Holds the enum's default until initialization finishes. RenderPriceRow compares it to decide
    /// whether to show the revenue line.
    /// </summary>
    private UserRole userRole;
    /// <summary>
    /// The spinner branch keeps every member that reads providerInstance or userRole from running
    /// until OnInitializedAsync clears this flag.
    /// </summary>
    private bool isInitializing = true;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals. Each helper uses its own range (24–42 header, 44–52
        // Azure summary, 53–92 price table, 98–123 actions, 125–140 modals), so the numbers stay
        // stable between renders whichever branch is taken.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex-column flex-lg-row-auto w-lg-250px w-xl-300px mb-10 order-1 order-lg-2");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "card");
        builder.AddAttribute(4, "id", "kt_sticky_subscription");
        builder.AddAttribute(5, "data-kt-sticky", "true");
        builder.AddAttribute(6, "data-kt-sticky-name", "subscription-summary");
        builder.AddAttribute(7, "data-kt-sticky-offset", "{default: false, lg: '200px'}");
        builder.AddAttribute(8, "data-kt-sticky-width", "{lg: '300px', xl: '300px'}");
        builder.AddAttribute(9, "data-kt-sticky-left", "auto");
        builder.AddAttribute(10, "data-kt-sticky-top", "100px");
        builder.AddAttribute(11, "data-kt-sticky-animation", "true");
        builder.AddAttribute(12, "data-kt-sticky-zindex", "95");

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "card-header border-0");
        builder.OpenElement(15, "h3");
        builder.AddAttribute(16, "class", "card-title");
        builder.AddContent(17, localizer["Summary"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "card-body pt-0");
        if (isInitializing)
        {
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "d-flex justify-content-center pt-10 mb-10");
            builder.OpenComponent<LoadingSpinner>(23);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            RenderOfferHeader(builder);
            builder.AddMarkupContent(43, "<div class=\"separator separator-dashed mb-7\"></div>");

            // The null check comes first so that Provider is only dereferenced when an instance
            // was found. The provider name must match "Microsoft" exactly.
            if (providerInstance != null && providerInstance.Provider.Name.Equals("Microsoft") && Subscription.Offer.OfferType.Equals(OfferType.AzurePlan))
            {
                RenderAzurePlanSummary(builder);
            }
            else
            {
                RenderPriceDetails(builder);
                builder.AddMarkupContent(95, "<div class=\"separator separator-dashed mb-7\"></div>");
                builder.OpenComponent<SummarySubscriptionDetails>(96);
                builder.AddComponentParameter(97, "Subscription", Subscription);
                builder.CloseComponent();

                // Deleted subscriptions get no action menu. The providerInstance check also guards
                // RenderActions, which dereferences it without a check.
                if (!Subscription.Status.Equals(SubscriptionStatus.Deleted) && providerInstance != null)
                {
                    RenderActions(builder);
                }
            }
        }
        // Closes the card body. The next two lines close the card and the outer column, in that
        // order.
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        // Modals sit outside the card markup but are emitted on every render, so their references
        // are captured even while the spinner shows.
        RenderModals(builder);
    }

    /// <summary>
    /// Shows the offer image, name and provider name, all read from Subscription.Offer.
    /// </summary>
    private void RenderOfferHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "mb-6");
        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "d-flex align-items-center");

        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "symbol symbol-50px symbol-square me-3");
        builder.OpenElement(30, "img");
        builder.AddAttribute(31, "src", Subscription.Offer.GetImageUrl());
        builder.AddAttribute(32, "alt", "image");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "d-flex flex-column");
        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "text-gray-800 fw-bolder fs-4 me-2");
        builder.AddContent(38, Subscription.Offer.Name);
        builder.CloseElement();
        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "text-gray-500 fw-bold ");
        builder.AddContent(42, Subscription.Offer.ProviderName);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderAzurePlanSummary(RenderTreeBuilder builder)
    {
        // The Azure summary gets callbacks for suspend, reactivate and sync but none for cancel.
        // Reactivate runs directly instead of opening a modal.
        builder.OpenComponent<SummaryAzurePlan>(44);
        builder.AddComponentParameter(45, "Subscription", Subscription);
        builder.AddComponentParameter(46, "ReadOnly", ReadOnly);
        builder.AddComponentParameter(47, "IsUpdating", IsUpdating);
        builder.AddComponentParameter(48, "CostPrice", CostPrice);
        builder.AddComponentParameter(49, "RevenuePrice", RevenuePrice);
        builder.AddComponentParameter(50, "OpenSuspendEventCallback", EventCallback.Factory.Create(this, OpenSuspendModal));
        builder.AddComponentParameter(51, "OpenReactivateEventCallback", EventCallback.Factory.Create(this, ReactivateSubscription));
        builder.AddComponentParameter(52, "OpenSyncSubscriptionEventCallback", EventCallback.Factory.Create(this, OpenSyncSubscriptionModal));
        builder.CloseComponent();
    }

    private void RenderPriceDetails(RenderTreeBuilder builder)
    {
        builder.OpenElement(53, "div");
        builder.AddAttribute(54, "class", "mb-7");
        builder.OpenElement(55, "h5");
        builder.AddAttribute(56, "class", "mb-4");
        builder.AddContent(57, localizer["PriceDetails"].Value);
        builder.CloseElement();

        builder.OpenElement(59, "table");
        builder.AddAttribute(60, "class", "table fs-6 fw-bold gs-0 gy-2 gx-2");
        builder.OpenElement(61, "tbody");
        // Each row uses offsets 0–13 from its start, so these two rows take 62–75 and 79–92
        // without overlapping each other or the separator at 95.
        RenderPriceRow(builder, 62, GetPriceLabel("UnitPrice", "UnitFrequencyPrice"), CostPrice.Value, RevenuePrice.Value);
        // The total row multiplies each price by the quantity; see CalculatePriceWithQuantity for
        // how a missing or negative quantity is handled.
        RenderPriceRow(builder, 79, GetPriceLabel("TotalPrice", "TotalFrequencyPrice"), CalculatePriceWithQuantity(CostPrice.Value), CalculatePriceWithQuantity(RevenuePrice.Value));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Callers must leave at least fourteen sequence numbers between rows, because the row uses
    /// offsets up to sequence + 13.
    /// </summary>
    private void RenderPriceRow(RenderTreeBuilder builder, int sequence, string label, decimal cost, decimal revenue)
    {
        builder.OpenElement(sequence, "tr");

        builder.OpenElement(sequence + 1, "td");
        builder.AddAttribute(sequence + 2, "class", "text-gray-400");
        builder.AddContent(sequence + 3, label);
        builder.CloseElement();

        builder.OpenElement(sequence + 4, "td");
        builder.AddAttribute(sequence + 5, "class", "text-gray-800 text-end");
        builder.AddContent(sequence + 6, cost);
        builder.AddContent(sequence + 7, " ");
        // The currency symbol comes from CostPrice, not from the row's arguments, so both rows
        // show the cost currency.
        builder.AddContent(sequence + 8, CultureConstants.CurrencyMapping[CostPrice.Currency.Name]);
        // Every role except Customer also sees the revenue amount, under the cost.
        if (!userRole.Equals(UserRole.Customer))
        {
            builder.OpenElement(sequence + 9, "span");
            builder.AddAttribute(sequence + 10, "class", "text-muted text-muted d-block fs-7");
            builder.AddContent(sequence + 11, revenue);
            builder.AddContent(sequence + 12, " ");
            builder.AddContent(sequence + 13, CultureConstants.CurrencyMapping[RevenuePrice.Currency.Name]);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// For None or OneTime billing it returns the plain label. Otherwise it fills the "{frequency}"
    /// placeholder in the frequency template with the localized frequency name. For example, a
    /// template "Total / {frequency}" and a frequency whose localized name is "month" give "Total /
    /// month".
    /// </summary>
    private string GetPriceLabel(string plainKey, string frequencyKey)
    {
        var frequency = EditSubscription.NextBillingFrequency;
        if (frequency.Equals(BillingFrequency.None) || frequency.Equals(BillingFrequency.OneTime))
        {
            return localizer[plainKey].Value;
        }

        return localizer[frequencyKey].Value.Replace("{frequency}", localizer[frequency.Name].Value);
    }

    private void RenderActions(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(98, "<div class=\"separator mb-7\"></div>");

        builder.OpenElement(99, "button");
        // The button is disabled while the subscription is Pending or a parent update is running.
        // SubscriptionUpdated sets Pending after a cancel or suspend, so the menu locks on the
        // next render.
        builder.AddAttribute(100, "disabled", Subscription.Status.Equals(SubscriptionStatus.Pending) || IsUpdating);
        builder.AddAttribute(101, "id", "kt_subscription_actions");
        builder.AddAttribute(102, "class", "btn btn-primary w-100");
        builder.AddAttribute(103, "data-kt-menu-trigger", "click");
        builder.AddAttribute(104, "data-kt-menu-placement", "bottom-end");
        builder.OpenElement(105, "span");
        builder.AddAttribute(106, "class", "svg-icon svg-icon-2");
        builder.AddMarkupContent(107, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"none\"><path d=\"M11.4343 12.7344L7.25 8.55005C6.83579 8.13583 6.16421 8.13584 5.75 8.55005C5.33579 8.96426 5.33579 9.63583 5.75 10.05L11.2929 15.5929C11.6834 15.9835 12.3166 15.9835 12.7071 15.5929L18.25 10.05C18.6642 9.63584 18.6642 8.96426 18.25 8.55005C17.8358 8.13584 17.1642 8.13584 16.75 8.55005L12.5657 12.7344C12.2533 13.0468 11.7467 13.0468 11.4343 12.7344Z\" fill=\"currentColor\"></path></svg>\n                                    ");
        builder.AddContent(108, localizer["Actions"].Value);
        builder.CloseElement();
        builder.CloseElement();

        // Microsoft subscriptions get reactivate, suspend, sync and cancel actions; every other
        // provider gets cancel only. The SubscriptionListItem argument is dropped, and each
        // handler acts on Subscription.
        if (providerInstance.Provider.Name.Equals("Microsoft"))
        {
            builder.OpenComponent<MicrosoftSubscriptionActions>(109);
            builder.AddComponentParameter(110, "MenuCssClasses", ActionsMenuCssClasses);
            builder.AddComponentParameter(111, "ItemsCssClasses", ActionsItemsCssClasses);
            builder.AddComponentParameter(112, "CustomerId", Subscription.CustomerId);
            builder.AddComponentParameter(113, "SubscriptionViewModel", Subscription);
            builder.AddComponentParameter(114, "ReactivateSubscriptionEventCallback", EventCallback.Factory.Create<SubscriptionListItem>(this, ReactivateSubscription));
            builder.AddComponentParameter(115, "SuspendSubscriptionEventCallback", EventCallback.Factory.Create<SubscriptionListItem>(this, OpenSuspendModal));
            builder.AddComponentParameter(116, "SyncSubscriptionEventCallback", EventCallback.Factory.Create<SubscriptionListItem>(this, OpenSyncSubscriptionModal));
            builder.AddComponentParameter(117, "CancelSubscriptionEventCallback", EventCallback.Factory.Create<SubscriptionListItem>(this, OpenCancelModal));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<GenericProviderSubscriptionActions>(118);
            builder.AddComponentParameter(119, "MenuCssClasses", ActionsMenuCssClasses);
            builder.AddComponentParameter(120, "ItemsCssClasses", ActionsItemsCssClasses);
            builder.AddComponentParameter(121, "CustomerId", Subscription.CustomerId);
            builder.AddComponentParameter(122, "SubscriptionViewModel", Subscription);
            builder.AddComponentParameter(123, "CancelSubscriptionEventCallback", EventCallback.Factory.Create<SubscriptionListItem>(this, OpenCancelModal));
            builder.CloseComponent();
        }
    }

    private void RenderModals(RenderTreeBuilder builder)
    {
        // Cancel can report either a cancellation or a sync, so it gets both completion callbacks.
        builder.OpenComponent<Cancel>(125);
        builder.AddComponentParameter(126, "SubscriptionCancelledEventCallback", EventCallback.Factory.Create(this, SubscriptionUpdated));
        builder.AddComponentParameter(127, "SubscriptionSyncedEventCallback", EventCallback.Factory.Create(this, SubscriptionSynced));
        builder.AddComponentReferenceCapture(128, value => cancelComponent = (Cancel)value);
        builder.CloseComponent();

        builder.OpenComponent<Suspend>(130);
        builder.AddComponentParameter(131, "SubscriptionSuspendedEventCallback", EventCallback.Factory.Create(this, SubscriptionUpdated));
        builder.AddComponentReferenceCapture(132, value => suspendComponent = (Suspend)value);
        builder.CloseComponent();

        builder.OpenComponent<Reactivate>(134);
        builder.AddComponentParameter(135, "SubscriptionReactivatedEventCallback", EventCallback.Factory.Create(this, SubscriptionReactivated));
        builder.AddComponentReferenceCapture(136, value => reactivateComponent = (Reactivate)value);
        builder.CloseComponent();

        builder.OpenComponent<SyncSubscription>(138);
        builder.AddComponentParameter(139, "SubscriptionSyncedEventCallback", EventCallback.Factory.Create(this, SubscriptionSynced));
        builder.AddComponentReferenceCapture(140, value => syncSubscriptionComponent = (SyncSubscription)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// isInitializing is cleared last, so the first non-spinner render already has providerInstance
    /// and userRole. Only the provider lookup receives the component's cancellation token.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        editableFields = SubscriptionEditableFields.GetSubscriptionEditableFieldsByOfferType(Subscription.Offer.OfferType);
        providerInstance = await providersService.GetProviderInstanceById(Subscription.ProviderInstanceId, ComponentCancellationToken);
        userRole = UserRole.FromName(await claimsTokenService.GetUserRole());
        isInitializing = false;
    }

    /// <summary>
    /// Like the other open methods, this relies on the reference captured in RenderModals. It is
    /// only reached through callbacks wired after a render, by which point the reference is set.
    /// </summary>
    private async Task OpenCancelModal()
    {
        await cancelComponent.OpenModal(Subscription);
    }
    
    private void OpenSuspendModal()
    {
        suspendComponent.OpenModal(Subscription);
    }
    
    /// <summary>
    /// Marks the subscription Pending only in the local view model after a cancel or suspend.
    /// Because the callback's receiver is this component, Blazor re-renders it afterwards, which
    /// disables the actions button.
    /// </summary>
    private void SubscriptionUpdated()
    {
        Subscription.Status = SubscriptionStatus.Pending;
    }
    
    /// <summary>
    /// Lets the parent refresh its data first, then re-renders this component so it picks up any
    /// parameter changes.
    /// </summary>
    private async Task SubscriptionSynced()
    {
        await SubscriptionSyncedEventCallback.InvokeAsync();
        StateHasChanged();
    }
    
    /// <summary>
    /// Sets the status to Active locally after the Reactivate component reports success, with no
    /// reload.
    /// </summary>
    private void SubscriptionReactivated()
    {
        Subscription.Status = SubscriptionStatus.Active;
    }
    
    /// <summary>
    /// Reactivation goes straight to the Reactivate component's method instead of opening a modal
    /// first.
    /// </summary>
    private async Task ReactivateSubscription()
    {
        await reactivateComponent.ReactivateSubscription(Subscription);
    }
    
    /// <summary>
    /// Builds a relative path from the subscription's customer id. For example, customer c and
    /// subscription s give "/Customers/c/Subscriptions/s/Upgrade".
    /// </summary>
    private string GetUpgradeSubscriptionUrl(Guid subscriptionId)
    {
        return $"/Customers/{Subscription.CustomerId}/Subscriptions/{subscriptionId}/Upgrade";
    }
    
    /// <summary>
    /// A missing or negative quantity gives zero. Otherwise it multiplies: a price of 12.50 with
    /// quantity 3 gives 37.50, and quantity 0 gives 0.
    /// </summary>
    private decimal CalculatePriceWithQuantity(decimal price) => !EditSubscription.Quantity.HasValue || EditSubscription.Quantity < 0 ? decimal.Zero : price * EditSubscription.Quantity.Value;
    
    /// <summary>
    /// Called from either the Azure summary or the Microsoft action menu, and opens the sync modal
    /// for the current Subscription.
    /// </summary>
    private void OpenSyncSubscriptionModal()
    {
        syncSubscriptionComponent.OpenModal(Subscription);
    }
}
