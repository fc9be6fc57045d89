/*
 * Drives a subscription cancellation through a set of flags, and BuildRenderTree shows at most one
 * dialog at a time. In priority order these are a spinner while loading, the confirmation, the
 * expired-window notice and the conflict modal. A parent calls one of the OpenModal overloads,
 * which copy the subscription's ids, name, deadline, provider name and offer type into fields and
 * open the confirmation. Confirming runs CancelSubscription, and the HTTP status it gets back
 * selects the success, conflict or error modal. From the conflict modal the user can move to the
 * embedded SyncSubscription component, whose completion is passed on to the parent.
 */
using System;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using BaseRazorClassLibrary.ViewModels.Subscriptions;
using BaseRazorClassLibrary.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.ViewModels;
using BaseRazorClassLibrary.Partials.Subscriptions;
using Spa.Services;

namespace Spa.Pages.Customers.Partials.Subscriptions
{
    [Layout(typeof(PrivateLayout))]
    public class Cancel : ComponentWithCancellationToken
    {
        /// <summary>
        /// Shared by both dialog headers. It is added with AddMarkupContent, so it renders as raw
        /// HTML.
        /// </summary>
        private const string CloseIconMarkup = "<div class=\"btn btn-icon btn-sm btn-active-light-primary ms-2\" data-bs-dismiss=\"modal\" aria-label=\"Close\"><span class=\"svg-icon svg-icon-2x\"></span></div>";

        [Inject]
        private IDateTimeService dateTimeService { get; set; }= null!;

        [Inject]
        private ISubscriptionsService subscriptionsService { get; set; } = null!;

        [Inject]
        private IStringLocalizer<Resources> localizer { get; set; } = default!;

        [Inject]
        private IProvidersService providersService { get; set; } = null!;

        /// <summary>
        /// Set by OpenModal and read by CancelSubscription and SyncSubscription. They hold their
        /// defaults until an OpenModal overload has run.
        /// </summary>
        private Guid subscriptionId;
        private Guid customerId;
        private DateTime? cancellationAllowedUntil;
        private string? subscriptionName;
        /// <summary>
        /// Local, culture-formatted form of cancellationAllowedUntil, or an empty string when there
        /// is no deadline.
        /// </summary>
        private string localDate;
        private string providerName;
        private OfferType offerType;
        /// <summary>
        /// BuildRenderTree checks isLoading first and then the confirm, cancellation and conflict
        /// flags in that order, so only the earliest set flag shows. The error and success flags
        /// instead feed the Show parameter of modals that are always rendered.
        /// </summary>
        private bool showConfirmMessage = false;
        private bool showCancellationMessage = false;
        private bool showErrorMessage = false;
        private bool showSuccessMessage = false;
        private bool showConflictMessage = false;
        private bool isLoading = false;
        private ConflictingSubscriptionsViewModel? conflictingSubscriptions;
        /// <summary>
        /// Filled by the reference capture when the SyncSubscription child renders.
        /// SyncSubscription calls OpenModal on it.
        /// </summary>
        private SyncSubscription? syncSubscriptionComponent;

        private ErrorResponseViewModel? errorResponse;

        [Parameter]
        public EventCallback SubscriptionCancelledEventCallback { get; set; }

        [Parameter]
        public EventCallback SubscriptionSyncedEventCallback { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (isLoading)
            {
                builder.OpenComponent<PageSpinner>(0);
                builder.CloseComponent();
            }
            else if (showConfirmMessage)
            {
                builder.OpenElement(1, "div");
                builder.AddAttribute(2, "class", "swal2-container swal2-center swal2-backdrop-show");
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "modal d-block");
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "modal-dialog grid-center modal-dialog-centered mw-650px");
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "modal-content");

                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "modal-header border-0 pb-0");
                builder.OpenElement(11, "h4");
                builder.AddAttribute(12, "class", "modal-title");
                builder.AddContent(13, localizer["CancelSubscription"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(15, CloseIconMarkup);
                builder.CloseElement();

                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "modal-body");
                builder.OpenElement(19, "p");
                // The subscription name is HTML-encoded because the message becomes a
                // MarkupString, which Blazor renders as raw HTML. Only the localized text is
                // treated as markup.
                builder.AddContent(20, new MarkupString(localizer["ConfirmCancelMessage"].Value.Replace("{offerName}", System.Net.WebUtility.HtmlEncode(subscriptionName))));
                builder.CloseElement();
                // The deadline hint appears only for the provider matched by this exact name, and
                // only when the offer is not a marketplace offer. Here localDate is added as plain
                // text, so it needs no encoding.
                if (providerName == "Microsoft" && offerType != OfferType.Marketplace)
                {
                    builder.OpenElement(21, "p");
                    builder.AddContent(22, localizer["CancelHintMessage"].Value.Replace("{date}", localDate));
                    builder.CloseElement();
                }
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "text-center pt-5 d-flex justify-content-end");
                builder.OpenElement(25, "button");
                // Declining only clears the confirmation flag, and the re-render that follows the
                // event removes the dialog.
                builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showConfirmMessage = false; }));
                builder.AddAttribute(27, "class", "btn btn-light me-3");
                builder.AddAttribute(28, "data-kt-users-modal-action", "cancel");
                builder.AddContent(29, localizer["NoCancel"].Value);
                builder.CloseElement();
                builder.OpenElement(31, "button");
                builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(CancelSubscription)));
                builder.AddAttribute(33, "class", "btn btn-danger");
                builder.AddAttribute(34, "data-kt-users-modal-action", "submit");
                builder.AddContent(35, localizer["YesCancel"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (showCancellationMessage)
            {
                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "swal2-container swal2-center swal2-backdrop-show");
                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "modal d-block");
                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "modal-dialog grid-center modal-dialog-centered mw-650px");
                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "modal-content");

                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "modal-header border-0 pb-0");
                builder.OpenElement(46, "h4");
                builder.AddAttribute(47, "class", "modal-title");
                builder.AddContent(48, localizer["CancelSubscription"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(50, CloseIconMarkup);
                builder.CloseElement();

                builder.OpenElement(52, "div");
                builder.AddAttribute(53, "class", "modal-body");
                var encodedSubscriptionName = System.Net.WebUtility.HtmlEncode(subscriptionName);
                // Both values are encoded here because the result is rendered as a MarkupString.
                // The long variant adds the formatted deadline when one exists, and the short one
                // names only the subscription.
                var message = cancellationAllowedUntil.HasValue
                    ? localizer["CancellationWindowExpiredLong"].Value.Replace("{offerName}", encodedSubscriptionName).Replace("{date}", System.Net.WebUtility.HtmlEncode(localDate))
                    : localizer["CancellationWindowExpired"].Value.Replace("{offerName}", encodedSubscriptionName);
                builder.OpenElement(54, "p");
                builder.AddContent(55, new MarkupString(message));
                builder.CloseElement();
                builder.OpenElement(56, "div");
                builder.AddAttribute(57, "class", "text-center pt-5");
                builder.OpenElement(58, "button");
                builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showCancellationMessage = false; }));
                builder.AddAttribute(60, "class", "btn btn-light me-3");
                builder.AddAttribute(61, "data-kt-users-modal-action", "cancel");
                builder.AddContent(62, localizer["OkMessage"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (showConflictMessage)
            {
                builder.OpenComponent<SubscriptionConflictModal>(63);
                builder.AddComponentParameter(64, "ConflictingSubscriptions", conflictingSubscriptions);
                builder.AddComponentParameter(65, "OnClosed", EventCallback.Factory.Create(this, () => { showConflictMessage = false; }));
                builder.AddComponentParameter(66, "OnSyncRequested", EventCallback.Factory.Create(this, new Action(SyncSubscription)));
                builder.CloseComponent();
            }

            // These three components render on every pass, outside the dialog branches. That keeps
            // the reference capture valid and lets the result modals show after the dialogs close,
            // with their Show flags controlling visibility.
            builder.OpenComponent<SyncSubscription>(67);
            builder.AddComponentParameter(68, "SubscriptionSyncedEventCallback", EventCallback.Factory.Create(this, new Func<Task>(SubscriptionSynced)));
            builder.AddComponentReferenceCapture(69, component => syncSubscriptionComponent = (SyncSubscription)component);
            builder.CloseComponent();

            builder.OpenComponent<ErrorModal>(71);
            builder.AddComponentParameter(72, "Message", errorResponse?.Description);
            builder.AddComponentParameter(73, "CorrelationId", errorResponse?.CorrelationId);
            builder.AddComponentParameter(74, "Show", showErrorMessage);
            builder.AddComponentParameter(75, "OnClosed", EventCallback.Factory.Create(this, () => { showErrorMessage = false; }));
            builder.CloseComponent();

            builder.OpenComponent<SuccessModal>(77);
            builder.AddComponentParameter(78, "Message", localizer["SubscriptionCancelledDelay"].Value);
            builder.AddComponentParameter(79, "Show", showSuccessMessage);
            builder.AddComponentParameter(80, "OnClosed", EventCallback.Factory.Create(this, () => { showSuccessMessage = false; }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Closes the confirmation and sets isLoading, so a render during the request shows only
        /// the spinner. A 2xx status opens the success modal and awaits the parent's cancelled
        /// callback before loading ends. A 409 Conflict reads the body as the conflicting
        /// subscriptions and opens the conflict modal. Any other status reads an error response for
        /// the error modal.
        /// </summary>
        async Task CancelSubscription()
        {
            showConfirmMessage = false;
            isLoading = true;
            var res = await subscriptionsService.CancelSubscription(customerId, subscriptionId, ComponentCancellationToken);
            if (res.IsSuccessStatusCode)
            {
                showSuccessMessage = true;
                await SubscriptionCancelledEventCallback.InvokeAsync();
            }
            else if (res.StatusCode == System.Net.HttpStatusCode.Conflict)
            {
                conflictingSubscriptions = await res.Content.ReadFromJsonAsync<ConflictingSubscriptionsViewModel>();
                showConflictMessage = true;
            }
            else
            {
                errorResponse = await ErrorResponseViewModel.ReadFromAsync(res);
                showErrorMessage = true;
            }
            isLoading = false;
            RefreshComponent();
        }

        /// <summary>
        /// A deadline, when present, is converted to local time and formatted in the current
        /// culture. The format gives the day, abbreviated month, four-digit year and 24-hour time,
        /// then a literal GMT and the offset, such as +02:00. The provider lookup is passed
        /// CancellationToken.None, so it is not tied to the component's token. StateHasChanged is
        /// called explicitly because a parent calls this method directly rather than through a
        /// Blazor event.
        /// </summary>
        public async Task OpenModal(SubscriptionViewModel subscription)
        {
            subscriptionId = subscription.Id;
            customerId = subscription.CustomerId;
            cancellationAllowedUntil = subscription.CancellationAllowedUntil;
            subscriptionName = subscription.Name;
            localDate = cancellationAllowedUntil != null ? (await dateTimeService.ToLocalTime((DateTime)cancellationAllowedUntil)).ToString("d MMM yyyy HH:mm \"GMT\"zzz", System.Globalization.CultureInfo.CurrentCulture) : string.Empty;

            var providerInstance = await providersService.GetProviderInstanceById(subscription.ProviderInstanceId, CancellationToken.None);
            providerName = providerInstance.Provider.Name;

            offerType = subscription.Offer.OfferType;

            showConfirmMessage = true;
            RefreshComponent();
        }

        /// <summary>
        /// Same steps as the other overload, for a list item. The caller supplies the customer id,
        /// and the name and offer type come from the item's own properties.
        /// </summary>
        public async Task OpenModal(SubscriptionListItem subscription, Guid customerId)
        {
            subscriptionId = subscription.Id;
            this.customerId = customerId;
            cancellationAllowedUntil = subscription.CancellationAllowedUntil;
            subscriptionName = subscription.SubscriptionName;
            localDate = cancellationAllowedUntil != null ? (await dateTimeService.ToLocalTime((DateTime)cancellationAllowedUntil)).ToString("d MMM yyyy HH:mm \"GMT\"zzz", System.Globalization.CultureInfo.CurrentCulture) : string.Empty;
            
            var providerInstance = await providersService.GetProviderInstanceById(subscription.ProviderInstanceId, CancellationToken.None);
            providerName = providerInstance.Provider.Name;
            
            offerType = subscription.OfferType;

            showConfirmMessage = true;
            RefreshComponent();
        }

        private void RefreshComponent()
        {
            StateHasChanged();
        }

        /// <summary>
        /// Closes the conflict modal and opens the sync dialog for the same subscription and
        /// customer. It depends on syncSubscriptionComponent having been captured by an earlier
        /// render.
        /// </summary>
        private void SyncSubscription()
        {
            showConflictMessage = false;
            syncSubscriptionComponent.OpenModal(subscriptionId, customerId, subscriptionName);
        }

        /// <summary>
        /// Passes the child's completion on to this component's parent, then re-renders.
        /// </summary>
        private async Task SubscriptionSynced()
        {
            await SubscriptionSyncedEventCallback.InvokeAsync();
            StateHasChanged();
        }
    }
}
