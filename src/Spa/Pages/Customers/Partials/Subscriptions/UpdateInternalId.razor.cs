/*
 * Lets a user edit a subscription's internal identifier in a form bound directly to the
 * Subscription parameter and saves it through the subscriptions service. OnParametersSet remembers
 * the value before editing and builds the EditContext the form uses. HandleSubmit flags the
 * request as running, notifies the parent, sends the new value, then shows a localized success
 * message or puts the remembered value back with a localized error. It then clears the flags,
 * closes the form and notifies the parent again.
 */
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels;
using BaseRazorClassLibrary.ViewModels.Subscriptions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System.Security.Claims;

namespace Spa.Pages.Customers.Partials.Subscriptions
{
    [Layout(typeof(PrivateLayout))]
    public partial class UpdateInternalId : ComponentWithCancellationToken
    {
        #region Injections 👇

        [Inject]
        IStringLocalizer<Resources> localizer { get; set; } = default!;

        [Inject]
        ISubscriptionsService subscriptionService { get; set; } = default!;

        #endregion

        #region Properties 👇

        [Parameter]
        public SubscriptionViewModel Subscription { get; set; } = default!;

        [Parameter]
        public bool ReadOnly { get; set; }

        [Parameter]
        public bool IsUpdating { get; set; }

        [Parameter]
        public EventCallback UpdateChangedEventCallback { get; set; } = default!;

        #endregion

        #region Variables 👇

        /// <summary>
        /// While true, OnParametersSet leaves initialInternalId alone, so parent re-renders during
        /// editing do not overwrite the rollback value.
        /// </summary>
        bool showInternalIdForm;
        bool isPerfomingRequestToUpdateInternalId;
        bool showSuccessMessage;
        bool showErrorMessage;
        string initialInternalId = default!;
        string successResponse = string.Empty;
        EditContext editContext = default!;
        ErrorResponseViewModel errorResponse = default!;

        #endregion

        #region Methods 👇

        protected override void OnParametersSet()
        {
            // While the form is open, the value to put back is the one it opened with.
            if (!showInternalIdForm)
            {
                initialInternalId = Subscription.InternalId;
            }
            // A new EditContext is built on every parameter set, so validation and modified-field
            // state start fresh for the current Subscription object.
            editContext = new EditContext(Subscription);
        }

        #endregion

        #region Events 👇

        public async Task HandleSubmit()
        {
            isPerfomingRequestToUpdateInternalId = true;

            // The callback is invoked both before the request and after it, so the parent hears of
            // the update when it starts and when it ends.
            await UpdateChangedEventCallback.InvokeAsync();

            var request = await subscriptionService.UpdateSubscriptionInternalId(
                Subscription.CustomerId, Subscription.Id, Subscription.InternalId, ComponentCancellationToken);

            // A null response shows neither message and keeps the edited value, but the flags
            // below are still reset and the form closes.
            if (request != null)
            {
                if (request.IsSuccessStatusCode)
                {
                    showSuccessMessage = true;
                    successResponse = localizer["SuccessEditingInternalIdentifier"];
                }
                else
                {
                    // The form has already written the rejected value into Subscription, so it is
                    // replaced by the value captured when the form opened.
                    Subscription.InternalId = initialInternalId;

                    errorResponse = await ErrorResponseViewModel.ReadFromAsync(request);
                    errorResponse.LocalizedDescription = localizer["ErrorEditingInternalIdentifier"];
                    showErrorMessage = true;
                }
            }

            // Both flags are reset after success, failure or a null response alike.
            isPerfomingRequestToUpdateInternalId = false;
            showInternalIdForm = false;

            await UpdateChangedEventCallback.InvokeAsync();
            StateHasChanged();
        }

        #endregion
    }
}
