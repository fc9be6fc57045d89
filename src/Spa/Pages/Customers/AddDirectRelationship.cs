/*
 * Blazor page for adding a direct relationship between one customer and one provider instance,
 * both identified by route segments. During initialization it parses the two ids, loads the
 * customer and the provider instance, and prepares a fresh ProviderCustomerViewModel and a sorted
 * list of offer types. The render tree shows a spinner until loading ends, then either an error
 * notice or a RelationshipMargins form, plus a footer with Cancel and Submit. Submit validates
 * through the captured RelationshipMargins reference, sends the shared providerCustomer through
 * CustomersService, and reports the outcome in an error or success modal. Closing the success
 * modal returns to the customer's details page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Json;
using System.Threading.Tasks;
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Partials.Customers;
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

namespace Spa.Pages.Customers
{
    /// <summary>
    /// Both route values arrive as raw strings and are only turned into Guids in SetupGuids, so a
    /// malformed URL still reaches this component.
    /// </summary>
    [Layout(typeof(PrivateLayout))]
    [Route("/Customers/{CustomerId}/AddDirectRelationship/{ProviderInstanceId}")]
    public class AddDirectRelationship : ComponentWithCancellationToken
    {
        [Inject]
        private IStringLocalizer<Resources> localizer { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private IProvidersService ProvidersService { get; set; }

        [Inject]
        private ICustomersService CustomersService { get; set; }

        /// <summary>
        /// The raw route text is reused unchanged in the breadcrumb link and in
        /// NavigateToCustomerDetails, not the parsed Guid.
        /// </summary>
        [Parameter]
        public string CustomerId { get; set; }

        [Parameter]
        public string ProviderInstanceId { get; set; }

        /// <summary>
        /// Filled by SetupGuids and passed to the service calls in SetupModels and Submit.
        /// </summary>
        private Guid _customerIdGuid;
        private Guid _providerInstanceIdGuid;

        private CustomerViewModel customer;
        private ProviderInstanceViewModel providerInstance;
        /// <summary>
        /// This same instance is handed to RelationshipMargins as a parameter and later sent by
        /// Submit, so whatever the form holds in it is what gets posted.
        /// </summary>
        private ProviderCustomerViewModel providerCustomer;
        /// <summary>
        /// Starts as an empty list so the field is never null, even before SetupModels replaces it.
        /// </summary>
        private List<OfferType> providerInstanceOfferTypes = new List<OfferType>();

        /// <summary>
        /// Starts true so the first render shows the spinner and an empty breadcrumb before any
        /// data exists.
        /// </summary>
        private bool isInitializing = true;
        private bool isSubmitting;
        /// <summary>
        /// A non-empty value hides the provider header, replaces the form with a danger notice and
        /// disables Submit.
        /// </summary>
        private string errorMessage = string.Empty;

        /// <summary>
        /// The modal fields are set by Submit and read on the next render; each modal's OnClosed
        /// callback clears its Show flag.
        /// </summary>
        private bool showModalErrorMessage;
        private string modalErrorMessage = string.Empty;
        private string modalCorrelationId = string.Empty;

        private bool showModalSuccessMessage;
        private string modalSuccessMessage = string.Empty;

        /// <summary>
        /// Assigned by the reference capture in RenderCardBody, so it stays null until the form
        /// branch has been rendered at least once.
        /// </summary>
        private RelationshipMargins relationshipMarginsComponent;

        /// <summary>
        /// Sequence numbers are fixed literals that Blazor uses to diff renders, and each helper
        /// keeps its own range (30s breadcrumb, 50s header, 80s body, 100s footer, 200s modals), so
        /// the ranges never collide.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Subheader>(0);
            builder.AddComponentParameter(1, "Title", localizer["AddDirectRelationship"].Value);
            builder.AddComponentParameter(2, "BreadCrumb", (RenderFragment)RenderBreadCrumb);
            builder.CloseComponent();

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "id", "kt_app_content");
            builder.AddAttribute(12, "class", "app-content flex-column-fluid");

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "id", "kt_app_content_container");
            builder.AddAttribute(15, "class", "app-container container-xxl");

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "card");

            if (isInitializing)
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "d-flex justify-content-center p-10");
                builder.OpenComponent<LoadingSpinner>(20);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                // The header reads providerInstance.Provider directly, so it is rendered only when
                // loading succeeded and no error message is set.
                if (string.IsNullOrEmpty(errorMessage) && providerInstance is not null)
                {
                    RenderProviderHeader(builder);
                }

                RenderCardBody(builder);
                RenderCardFooter(builder);
            }

            // Closes the card, the container and the content divs, in reverse order of opening.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Both modals are always in the tree, and their Show parameter decides whether they
            // are visible.
            builder.OpenComponent<ErrorModal>(200);
            builder.AddComponentParameter(201, "Message", modalErrorMessage);
            builder.AddComponentParameter(202, "CorrelationId", modalCorrelationId);
            builder.AddComponentParameter(203, "Show", showModalErrorMessage);
            // Resetting the flag lets a later error open the modal again, because Show changes
            // from false back to true.
            builder.AddComponentParameter(204, "OnClosed", EventCallback.Factory.Create(this, () => { showModalErrorMessage = false; }));
            builder.CloseComponent();

            builder.OpenComponent<SuccessModal>(210);
            builder.AddComponentParameter(211, "Message", modalSuccessMessage);
            builder.AddComponentParameter(212, "Show", showModalSuccessMessage);
            // After a successful submit, dismissing the confirmation leaves the page for the
            // customer details.
            builder.AddComponentParameter(213, "OnClosed", EventCallback.Factory.Create(this, () => { showModalSuccessMessage = false; NavigateToCustomerDetails(); }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders nothing while initializing because customer is not loaded yet, and the
        /// null-conditional CompanyName copes with a customer that never loaded.
        /// </summary>
        private void RenderBreadCrumb(RenderTreeBuilder builder)
        {
            if (isInitializing)
            {
                return;
            }

            builder.OpenElement(30, "ul");
            builder.AddAttribute(31, "class", "breadcrumb breadcrumb-custom text-muted fs-7 fw-bold");

            builder.OpenElement(32, "li");
            builder.AddAttribute(33, "class", "breadcrumb-item text-muted");
            builder.OpenElement(34, "a");
            builder.AddAttribute(35, "href", "/Customers");
            builder.AddAttribute(36, "class", "text-gray-600 text-hover-primary");
            builder.AddContent(37, localizer["Customers"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // Literal spaces between elements reproduce the whitespace the markup would otherwise
            // contain, which inline layout can depend on.
            builder.AddMarkupContent(38, " ");

            builder.OpenElement(39, "li");
            builder.AddAttribute(40, "class", "breadcrumb-item text-muted");
            builder.OpenElement(41, "a");
            builder.AddAttribute(42, "href", $"/Customers/{CustomerId}");
            builder.AddAttribute(43, "class", "text-gray-600 text-hover-primary");
            builder.AddContent(44, customer?.CompanyName);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(45, "li");
            builder.AddAttribute(46, "class", "breadcrumb-item text-dark");
            builder.AddContent(47, localizer["AddDirectRelationship"].Value);
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Assumes providerInstance and its Provider are non-null, which the caller's check on
        /// providerInstance guards only in part.
        /// </summary>
        private void RenderProviderHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "card-header border-0 pt-5 align-items-center");

            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "card-title m-0");

            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "symbol symbol-35px me-6");
            builder.OpenElement(56, "img");
            builder.AddAttribute(57, "src", providerInstance.Provider.ImageUrl);
            builder.AddAttribute(58, "alt", "image");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(59, " ");

            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "d-flex flex-column");
            builder.OpenElement(62, "h3");
            builder.AddAttribute(63, "class", "fs-4 fw-bolder card-label");
            builder.AddContent(64, providerInstance.Alias);
            builder.CloseElement();
            builder.AddMarkupContent(65, " ");
            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "fs-7 text-gray-400");
            builder.AddContent(68, providerInstance.Provider.Name);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderCardBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(80, "div");
            builder.AddAttribute(81, "class", "card-body p-9 pt-4");

            if (!string.IsNullOrEmpty(errorMessage))
            {
                builder.OpenElement(82, "div");
                builder.OpenComponent<Notice>(83);
                builder.AddComponentParameter(84, "Type", NoticeType.Danger);
                // The child fragment gets its own builder, so sequence 86 is numbered inside that
                // fragment and not in this method's range.
                builder.AddComponentParameter(85, "ChildContent", (RenderFragment)(content => content.AddContent(86, errorMessage)));
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(87, "div");
                builder.OpenComponent<RelationshipMargins>(88);
                builder.AddComponentParameter(89, "SupportedOfferTypes", providerInstanceOfferTypes);
                builder.AddComponentParameter(90, "ProviderCustomer", providerCustomer);
                // The captured instance is what Submit later calls IsFormValid on.
                builder.AddComponentReferenceCapture(91, component => relationshipMarginsComponent = (RelationshipMargins)component);
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        private void RenderCardFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "card-footer border-0 d-flex justify-content-end py-6 px-9");

            builder.OpenComponent<ButtonWithConfirmationDialog>(102);
            builder.AddComponentParameter(103, "ButtonCss", "btn btn-light me-2");
            builder.AddComponentParameter(104, "ConfirmationMessage", localizer["AreYouSureYouWantToCancel"].Value);
            // Cancel asks for confirmation first and only then navigates away, without sending
            // anything.
            builder.AddComponentParameter(105, "ConfirmationYesAction", EventCallback.Factory.Create(this, NavigateToCustomerDetails));
            builder.AddComponentParameter(106, "IconType", IconType.None);
            builder.AddComponentParameter(107, "ChildContent", (RenderFragment)(content => content.AddContent(108, localizer["Cancel"].Value)));
            builder.CloseComponent();

            builder.AddMarkupContent(109, " ");

            builder.OpenElement(110, "button");
            builder.AddAttribute(111, "type", "button");
            builder.AddAttribute(112, "class", "btn btn-primary fw-bolder py-4 px-9");
            // For example, with isSubmitting false and errorMessage empty, disabled is false and
            // the button is clickable; if either condition holds, it is disabled.
            builder.AddAttribute(113, "disabled", isSubmitting || !string.IsNullOrEmpty(errorMessage));
            builder.AddAttribute(114, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));

            builder.OpenElement(115, "span");
            // While submitting, the label gets d-none and the progress span below switches from
            // d-none to d-flex, so exactly one of the two is visible.
            builder.AddAttribute(116, "class", "indicator-label " + (isSubmitting ? "d-none" : string.Empty));
            builder.AddContent(117, localizer["Submit"].Value);
            builder.CloseElement();

            builder.AddMarkupContent(118, " ");

            builder.OpenElement(119, "span");
            builder.AddAttribute(120, "class", "indicator-progress " + (isSubmitting ? "d-flex" : "d-none"));
            builder.AddContent(121, localizer["Submitting"].Value);
            builder.AddMarkupContent(122, " ");
            builder.OpenComponent<SmallSpinner>(123);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Any exception from setup becomes the on-page error message, and the finally block clears
        /// isInitializing so the spinner is replaced even when loading fails.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                SetupGuids();
                await SetupModels();
            }
            catch (Exception exception)
            {
                errorMessage = exception.Message;
            }
            finally
            {
                isInitializing = false;
            }
        }

        /// <summary>
        /// Each id must parse as a Guid and differ from Guid.Empty, otherwise the page navigates to
        /// /PageNotFound; for example "abc" fails TryParse and triggers that navigation.
        /// </summary>
        private void SetupGuids()
        {
            if (!Guid.TryParse(CustomerId, out var customerIdGuid) || customerIdGuid.Equals(Guid.Empty))
            {
                NavigationManager.NavigateTo("/PageNotFound");
                return;
            }

            _customerIdGuid = customerIdGuid;

            if (!Guid.TryParse(ProviderInstanceId, out var providerInstanceIdGuid) || providerInstanceIdGuid.Equals(Guid.Empty))
            {
                NavigationManager.NavigateTo("/PageNotFound");
                return;
            }

            _providerInstanceIdGuid = providerInstanceIdGuid;
        }

        private async Task SetupModels()
        {
            // A null customer is treated as not found rather than as an error.
            customer = await CustomersService.GetCustomerById(_customerIdGuid, null, ComponentCancellationToken);

            if (customer is null)
            {
                NavigationManager.NavigateTo("/PageNotFound");
                return;
            }

            providerInstance = await ProvidersService.GetProviderInstanceById(_providerInstanceIdGuid, ComponentCancellationToken);

            if (providerInstance == null)
            {
                NavigationManager.NavigateTo("/PageNotFound");
                return;
            }

            // The new model starts from the provider instance's Id and InstanceProviderId only,
            // and the margins form fills in the rest.
            providerCustomer = new ProviderCustomerViewModel(providerInstance.Id, providerInstance.InstanceProviderId);

            // Sorting by Name fixes the display order in the form; for example, offer types named
            // "Z" and "A" are passed on as "A", "Z".
            providerInstanceOfferTypes = providerInstance.OfferTypes.OrderBy(x => x.Name).ToList();
        }

        private void NavigateToCustomerDetails()
        {
            NavigationManager.NavigateTo("/Customers/" + CustomerId);
        }

        /// <summary>
        /// Validation runs before any request is made, and isSubmitting is only raised once the
        /// form is valid.
        /// </summary>
        private async Task Submit()
        {
            var isValid = relationshipMarginsComponent.IsFormValid();

            if (!isValid)
            {
                showModalErrorMessage = true;
                // An invalid form opens the error modal with a localized message and leaves
                // isSubmitting untouched, so the button stays enabled.
                modalErrorMessage = localizer["InvalidFormMessage"];
                return;
            }

            // Set before the await so the render that happens during the request shows the
            // progress span and disables the button against repeated clicks.
            isSubmitting = true;

            try
            {
                var response = await CustomersService.AddDirectRelationship(providerCustomer, _customerIdGuid, ComponentCancellationToken);

                // The status branches below run only when the service returned a response and that
                // response has content.
                if (response is not null && response.Content is not null)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        showModalSuccessMessage = true;
                        modalSuccessMessage = localizer["DirectRelationshipSubmittedSuccessfully"];
                    }
                    else
                    {
                        // On a non-success status the body is read as an ErrorResponseViewModel,
                        // and its Description and CorrelationId feed the error modal; a null
                        // result leaves both modal fields null.
                        var errorResponse = await response.Content.ReadFromJsonAsync<ErrorResponseViewModel>();

                        showModalErrorMessage = true;
                        modalErrorMessage = errorResponse?.Description;
                        modalCorrelationId = errorResponse?.CorrelationId;
                    }
                }
            }
            catch (Exception exception)
            {
                // Exceptions from the call or from reading the JSON body land here, and their
                // message is shown in the same error modal.
                showModalErrorMessage = true;
                modalErrorMessage = exception.Message;
            }
            finally
            {
                // Runs on every path through the try, so the button is always re-enabled after the
                // attempt.
                isSubmitting = false;
            }
        }
    }
}
