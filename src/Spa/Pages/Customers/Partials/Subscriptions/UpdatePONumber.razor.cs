/*
 * Lets a user edit a subscription's purchase-order number in a form bound to the Subscription
 * parameter and saves it through the subscriptions service. On initialization it reads the user's
 * role and sets ReadOnly from it. OnParametersSet keeps the value to restore and builds the form's
 * EditContext. HandleSubmit flags the request, notifies the parent, sends the new number, then
 * shows a localized success message or restores the old number with a localized error. Afterwards
 * it resets the flags, closes the form and notifies the parent again.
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
    public partial class UpdatePONumber : ComponentWithCancellationToken
    {
        #region Injections 👇

        [Inject]
        IClaimsTokenService claimsTokenService { get; set; } = default!;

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
        /// While the form is open, initialPONumber is frozen, so a failed save can return to the
        /// number shown when editing began.
        /// </summary>
        bool showPONumberForm;
        bool isPerfomingRequestToUpdatePONumber;
        bool showSuccessMessage;
        bool showErrorMessage;
        string initialPONumber = default!;
        string successResponse = string.Empty;
        EditContext editContext = default!;
        ErrorResponseViewModel errorResponse = default!;

        #endregion

        #region Methods 👇

        protected override async Task OnInitializedAsync()
        {
            var userRoleResponse = await claimsTokenService.GetUserRole();

            // A Customer role sets ReadOnly to true and any other role sets it to false, replacing
            // whatever value the parent passed in.
            ReadOnly = UserRole.FromName(userRoleResponse!).Equals(UserRole.Customer);
        }

        protected override async void OnParametersSet()
        {
            // While the form is open, the value to put back is the one it opened with.
            if (!showPONumberForm)
            {
                initialPONumber = Subscription.PONumber;
            }
            // Rebuilt on every parameter set, so the form's validation state always refers to the
            // current Subscription instance.
            editContext = new EditContext(Subscription);
        }

        #endregion

        #region Events 👇

        public async Task HandleSubmit()
        {
            isPerfomingRequestToUpdatePONumber = true;

            // The parent is notified here and again after the request completes, marking the start
            // and end of the update.
            await UpdateChangedEventCallback.InvokeAsync();

            var request = await subscriptionService.UpdateSubscriptionPONumber(
                Subscription.CustomerId, Subscription.Id, Subscription.PONumber, ComponentCancellationToken);

            // With a null response no message is shown and the edited number stays in
            // Subscription, yet the form still closes below.
            if (request != null)
            {
                if (request.IsSuccessStatusCode)
                {
                    showSuccessMessage = true;
                    successResponse = localizer["SuccessEditingPONumber"];
                }
                else
                {
                    // The form has already written the rejected number into Subscription, so it is
                    // set back to the one captured when the form opened.
                    Subscription.PONumber = initialPONumber;

                    errorResponse = await ErrorResponseViewModel.ReadFromAsync(request);
                    errorResponse.LocalizedDescription = localizer["ErrorEditingPONumber"];
                    showErrorMessage = true;
                }
            }

            isPerfomingRequestToUpdatePONumber = false;
            showPONumberForm = false;

            await UpdateChangedEventCallback.InvokeAsync();
            // Renders this component again so the cleared flags, closed form and success or error
            // message appear.
            StateHasChanged();
        }

        #endregion
    }
}
