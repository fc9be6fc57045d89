/*
 * Renders a confirmation dialog that asks the customers service to retry creating a customer on
 * one provider instance, and reports the outcome through the parent Account page. The parent
 * passes in the customer, the provider instance and itself. This component writes the parent's
 * success or error fields and its ShowRetryCustomerCreation flag, then calls RefreshState so the
 * parent re-renders and closes or keeps the dialog. A private request flag links the request to
 * the markup: while it is set, both buttons are disabled and the confirm button shows a spinner.
 */
using System.Threading.Tasks;
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels;
using BaseRazorClassLibrary.ViewModels.Customers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Spa.Services;
using Spa.ViewModels.Providers;

namespace Spa.Pages.Customers.Partials
{
    [Layout(typeof(PrivateLayout))]
    public class RetryCustomerCreationOnProvider : ComponentWithCancellationToken
    {
        [Inject]
        private IStringLocalizer<Resources> localizer { get; set; } = null!;

        [Inject]
        private ICustomersService customersService { get; set; } = null!;

        [Inject]
        private IProvidersService providersService { get; set; } = null!;

        [Parameter]
        public CustomerViewModel Customer { get; set; } = null!;

        [Parameter]
        public Account ParentPage { get; set; } = null!;

        [Parameter]
        public ProviderInstanceViewModel ProviderInstance { get; set; } = null!;

        /// <summary>
        /// Set only while PerformRetryCustomerCreationOnProvider runs. BuildRenderTree reads it to
        /// disable both buttons and to swap the Yes label for a spinner, which blocks a second
        /// request while one is pending.
        /// </summary>
        private bool requestingCustomerRecreationOnProvider = false;

        /// <summary>
        /// Each sequence number is a fixed literal tied to its position, as Blazor's diffing needs.
        /// The spinner and the Yes text fill the same slot on different renders, so they carry
        /// different numbers.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "swal2-container swal2-center swal2-backdrop-show");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "modal d-block");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "modal-dialog grid-center modal-dialog-centered mw-650px");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "modal-content");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "modal-header border-0 pb-0");
            builder.OpenElement(10, "h4");
            builder.AddAttribute(11, "class", "modal-title");
            builder.AddContent(12, localizer["RetryCustomerCreationOnProvider"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(14, "<div class=\"btn btn-icon btn-sm btn-active-light-primary ms-2\" data-bs-dismiss=\"modal\" aria-label=\"Close\"><span class=\"svg-icon svg-icon-2x\"></span></div>");
            builder.CloseElement();

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "modal-body");
            builder.OpenElement(18, "p");
            // The localized description has a {providerInstanceName} placeholder that is replaced
            // with the instance alias. AddContent renders the result as text, so the alias is not
            // read as markup.
            builder.AddContent(19, localizer["RetryCustomerCreationOnProviderDescription"].Value.Replace("{providerInstanceName}", ProviderInstance.Alias));
            builder.CloseElement();

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "text-center pt-5");
            builder.OpenComponent<ButtonWithConfirmationDialog>(23);
            builder.AddComponentParameter(24, "ButtonCss", "btn btn-light me-2");
            builder.AddComponentParameter(25, "ButtonDisabled", requestingCustomerRecreationOnProvider);
            builder.AddComponentParameter(26, "ConfirmationMessage", localizer["AreYouSureYouWantToCancel"].Value);
            // Cancelling sends no request. After the user confirms, it only clears the parent's
            // dialog flag and re-renders the parent.
            builder.AddComponentParameter(27, "ConfirmationYesAction", EventCallback.Factory.Create(this, () => { ParentPage.ShowRetryCustomerCreation = false; ParentPage.RefreshState(); }));
            builder.AddComponentParameter(28, "IconType", IconType.Warning);
            builder.AddAttribute(29, "ChildContent", (RenderFragment)(content => content.AddContent(30, localizer["Cancel"].Value)));
            builder.CloseComponent();
            builder.OpenElement(32, "button");
            builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(PerformRetryCustomerCreationOnProvider)));
            builder.AddAttribute(34, "class", "btn btn-primary");
            builder.AddAttribute(35, "disabled", requestingCustomerRecreationOnProvider);
            if (requestingCustomerRecreationOnProvider)
            {
                builder.OpenComponent<SmallSpinner>(36);
                builder.CloseComponent();
            }
            else
            {
                builder.AddContent(37, localizer["Yes"].Value);
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// A success status shows the parent's success message and sets this customer's entry for
        /// the provider instance to Processing locally, so the parent shows the retry without
        /// reloading. Any other status reads the error body and shows the parent's error message
        /// with a localized description. If the response or its content is null, no message is set
        /// and the dialog stays open. In every case the flag is cleared and the parent is
        /// refreshed.
        /// </summary>
        private async Task PerformRetryCustomerCreationOnProvider()
        {
            // Raised before the await so that a render during the request disables the buttons and
            // shows the spinner.
            requestingCustomerRecreationOnProvider = true;

            var res = await customersService.RetryProviderCustomerCreation(Customer.Id, ProviderInstance.Id, ComponentCancellationToken);
            if (res != null && res.Content != null)
            {
                if (res.IsSuccessStatusCode)
                {
                    ParentPage.successResponse = localizer["SuccessRetryingCustomerCreationOnProvider"];
                    ParentPage.showSuccessMessage = true;
                    Customer.ProviderCustomers[ProviderInstance.Id].Status = EntityStatus.Processing;
                }
                else
                {
                    ParentPage.errorResponse = await ErrorResponseViewModel.ReadFromAsync(res);
                    ParentPage.errorResponse.LocalizedDescription = localizer["ErrorRetryingCustomerCreationOnProvider"];
                    ParentPage.showErrorMessage = true;
                }

                ParentPage.ShowRetryCustomerCreation = false;
            }

            requestingCustomerRecreationOnProvider = false;

            ParentPage.RefreshState();
        }
    }
}
