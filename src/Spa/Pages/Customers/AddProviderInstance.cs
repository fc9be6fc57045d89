/*
 * Provides a hand-built Blazor page for linking a provider instance to a customer, reachable with
 * or without a reseller in the route. OnInitializedAsync parses the route ids, loads the customer,
 * provider instance and optional reseller, and prepares an empty ProviderCustomerViewModel. For
 * Microsoft instances it also fetches country validation rules. Rendering shows a spinner until
 * initialization ends, then picks a provider-specific child form by provider name and captures it
 * into componentRef. Submit asks that child to validate, sends providerCustomer through
 * customersService, and reports the outcome in a modal whose success close navigates back to the
 * customer.
 */
using BaseRazorClassLibrary.ViewModels.Customers;
using BaseRazorClassLibrary.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using BaseRazorClassLibrary.Models;
using Spa.Services;
using BaseRazorClassLibrary.ViewModels.Resellers;
using BaseRazorClassLibrary.Services;
using Spa.ViewModels.Providers;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Shared.Layouts;
using Generic.RazorClassLibrary.Partials.Customers;
using Microsoft.RazorClassLibrary.Partials.Customers;

namespace Spa.Pages.Customers
{
    /// <summary>
    /// Two routes map to this page; when the first one matches, ResellerId keeps its string.Empty
    /// default and the page works in plain customer context.
    /// </summary>
    [Layout(typeof(PrivateLayout))]
    [Route("/Customers/{CustomerId}/AddProviderInstance/{ProviderInstanceId}")]
    [Route("/Resellers/{ResellerId}/Customers/{CustomerId}/AddProviderInstance/{ProviderInstanceId}")]
    public class AddProviderInstance : ComponentWithCancellationToken
    {
        [Inject] private IStringLocalizer<Resources> localizer { get; set; } = default!;
        [Inject] private NavigationManager navigationManager { get; set; } = default!;
        [Inject] private IValidationsService validationsService { get; set; } = default!;
        [Inject] private IProvidersService providersService { get; set; } = default!;
        [Inject] private IResellersService resellersService { get; set; } = default!;
        [Inject] private ICustomersService customersService { get; set; } = default!;
        /// <summary>
        /// This is the instance OnInitializedAsync uses to fetch country rules.
        /// </summary>
        [Inject] private IValidationsService validationService { get; set; } = default!;

        /// <summary>
        /// A non-empty value switches the breadcrumb, the back-navigation target and reseller
        /// loading into reseller context.
        /// </summary>
        [Parameter] public string ResellerId { get; set; } = string.Empty;
        [Parameter] public string CustomerId { get; set; }
        [Parameter] public string ProviderInstanceId { get; set; }
        /// <summary>
        /// Set by SetupGuids from the string route parameters; the services receive these parsed
        /// values, not the raw strings.
        /// </summary>
        private Guid _customerIdGuid;
        /// <summary>
        /// Stays null when there is no reseller segment, and the customer lookup and
        /// AddProviderInstance call receive that null.
        /// </summary>
        private Guid? _resellerIdGuid;
        private Guid _providerInstanceIdGuid;

        private CustomerViewModel customer;
        private ResellerViewModel reseller;
        private ProviderInstanceViewModel providerInstance;
        /// <summary>
        /// The child form and Submit use the same instance, so edits made in the child form are
        /// what Submit sends.
        /// </summary>
        private ProviderCustomerViewModel providerCustomer;
        /// <summary>
        /// Starts empty and is replaced in SetupModels with the instance's offer types sorted by
        /// Name.
        /// </summary>
        private List<OfferType> providerInstanceOfferTypes = new List<OfferType>();

        /// <summary>
        /// Stays true until OnInitializedAsync finishes, whether it succeeds or throws; while true,
        /// no header or body is built, so nothing reads providerInstance before it is loaded.
        /// </summary>
        private bool isInitializing = true;
        private bool isSubmitting;

        /// <summary>
        /// Filled from the exception message when initialization throws; a non-empty value hides
        /// the header, replaces the form with a danger Notice and disables Submit.
        /// </summary>
        private string errorMessage = string.Empty;

        private string modalErrorMessage = string.Empty;
        private string modalCorrelationId = string.Empty;
        /// <summary>
        /// Cleared again by the error modal's OnClosed callback, so the next failure can reopen the
        /// modal.
        /// </summary>
        private bool showModalErrorMessage;

        private string modalSuccessMessage = string.Empty;
        private bool showModalSuccessMessage;

        /// <summary>
        /// Assigned only when the body renders the Generic or Microsoft form; Submit calls
        /// IsFormValid through it.
        /// </summary>
        private IProviderCustomer componentRef = default!;

        // Microsoft
        public CountryRules CountryValidationRules = new();

        /// <summary>
        /// Sequence numbers are hard-coded and unique across this method and its helpers, 48 to
        /// 130. The breadcrumb fragment uses 3 to 47 in its own fragment, so Blazor's diffing can
        /// match each element to its source position between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Subheader>(0);
            builder.AddComponentParameter(1, "Title", localizer["AddProvider"].Value);
            builder.AddAttribute(2, "BreadCrumb", (RenderFragment)BuildBreadCrumb);
            builder.CloseComponent();
            builder.AddMarkupContent(48, "\n\n");

            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "id", "kt_app_content");
            builder.AddAttribute(51, "class", "app-content flex-column-fluid");
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "id", "kt_app_content_container");
            builder.AddAttribute(54, "class", "app-container container-xxl");
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "card");

            // Only the spinner appears inside the card until initialization ends.
            if (isInitializing)
            {
                builder.OpenElement(57, "div");
                builder.AddAttribute(58, "class", "d-flex justify-content-center p-10");
                builder.OpenComponent<LoadingSpinner>(59);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                // The header reads providerInstance.Provider, which may not be loaded when
                // initialization failed, so it is skipped whenever an error is shown.
                if (string.IsNullOrEmpty(errorMessage))
                {
                    BuildCardHeader(builder);
                }

                BuildCardBody(builder);
                // The footer is still built on error, so Cancel stays usable while Submit is
                // disabled.
                BuildCardFooter(builder);
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(120, "\n\n\n");

            // Modals sit outside the card, so they render in every state, including while loading.
            BuildModals(builder);
        }

        /// <summary>
        /// Passed to Subheader as a RenderFragment. It emits nothing while initializing, because
        /// the reseller and customer names used in the links are not loaded yet.
        /// </summary>
        private void BuildBreadCrumb(RenderTreeBuilder builder)
        {
            if (isInitializing)
            {
                return;
            }

            builder.OpenElement(3, "ul");
            builder.AddAttribute(4, "class", "breadcrumb breadcrumb-custom text-muted fs-7 fw-bold");

            // In reseller context the trail has four links: resellers, this reseller, its
            // customers and this customer. Otherwise it has two: customers and this customer.
            if (!string.IsNullOrWhiteSpace(ResellerId))
            {
                builder.OpenElement(5, "li");
                builder.AddAttribute(6, "class", "breadcrumb-item text-muted");
                builder.OpenElement(7, "a");
                builder.AddAttribute(8, "href", "/Resellers");
                builder.AddAttribute(9, "class", "text-muted text-hover-primary");
                builder.AddContent(10, localizer["Resellers"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(11, "\n                        ");

                builder.OpenElement(12, "li");
                builder.AddAttribute(13, "class", "breadcrumb-item text-muted");
                builder.OpenElement(14, "a");
                builder.AddAttribute(15, "href", $"/Resellers/{ResellerId}");
                builder.AddAttribute(16, "class", "text-muted text-hover-primary");
                // The null-conditional keeps the link rendering with empty text if the reseller
                // was never loaded.
                builder.AddContent(17, reseller?.CompanyName);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(18, "\n                        ");

                builder.OpenElement(19, "li");
                builder.AddAttribute(20, "class", "breadcrumb-item text-muted");
                builder.OpenElement(21, "a");
                builder.AddAttribute(22, "href", $"/Resellers/{ResellerId}/Customers");
                builder.AddAttribute(23, "class", "text-muted text-hover-primary");
                builder.AddContent(24, localizer["Customers"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(25, "\n                        ");

                builder.OpenElement(26, "li");
                builder.AddAttribute(27, "class", "breadcrumb-item text-muted");
                builder.OpenElement(28, "a");
                builder.AddAttribute(29, "href", $"/Resellers/{ResellerId}/Customers/{CustomerId}");
                builder.AddAttribute(30, "class", "text-muted text-hover-primary");
                builder.AddContent(31, customer?.CompanyName);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(32, "li");
                builder.AddAttribute(33, "class", "breadcrumb-item text-muted");
                builder.OpenElement(34, "a");
                builder.AddAttribute(35, "href", "/Customers");
                builder.AddAttribute(36, "class", "text-gray-600 text-hover-primary");
                builder.AddContent(37, localizer["Customers"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(38, "\n                        ");

                builder.OpenElement(39, "li");
                builder.AddAttribute(40, "class", "breadcrumb-item text-muted");
                builder.OpenElement(41, "a");
                builder.AddAttribute(42, "href", $"/Customers/{CustomerId}");
                builder.AddAttribute(43, "class", "text-gray-600 text-hover-primary");
                builder.AddContent(44, customer?.CompanyName);
                builder.CloseElement();
                builder.CloseElement();
            }

            // The last item names the current page and is plain text, not a link.
            builder.OpenElement(45, "li");
            builder.AddAttribute(46, "class", "breadcrumb-item text-dark");
            builder.AddContent(47, localizer["AddProvider"].Value);
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Dereferences providerInstance and its Provider without null checks; BuildRenderTree
        /// calls it only after initialization ends with no error message.
        /// </summary>
        private void BuildCardHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "card-header border-0 pt-5 align-items-center");
            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "class", "card-title m-0");

            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "symbol symbol-35px me-6");
            builder.OpenElement(66, "img");
            builder.AddAttribute(67, "src", providerInstance.Provider.ImageUrl);
            builder.AddAttribute(68, "alt", "image");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(69, "\n                            ");

            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "d-flex flex-column");
            builder.OpenElement(72, "h3");
            builder.AddAttribute(73, "class", "fs-4 fw-bolder card-label");
            builder.AddContent(74, providerInstance.Alias);
            builder.CloseElement();
            builder.AddMarkupContent(75, "\n                                ");
            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", "fs-7 text-gray-400");
            builder.AddContent(78, providerInstance.Provider.Name);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildCardBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(79, "div");
            builder.AddAttribute(80, "class", "card-body p-9 pt-4");

            // On failure the body shows only the error text inside a Notice, and no form.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                builder.OpenElement(81, "div");
                builder.OpenComponent<Notice>(82);
                builder.AddComponentParameter(83, "Type", NoticeType.Danger);
                builder.AddAttribute(84, "ChildContent", (RenderFragment)(childBuilder => childBuilder.AddContent(85, errorMessage)));
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(86, "div");
                // The provider name decides which form component is built. Both forms get the
                // shared providerCustomer and the offer types, and the Microsoft form also
                // receives CountryValidationRules. Any other name renders an empty div and leaves
                // componentRef unassigned.
                if (providerInstance.GetProviderName().Equals("Generic"))
                {
                    builder.OpenComponent<GenericCreateCustomer>(87);
                    builder.AddComponentParameter(88, "SupportedOfferTypes", providerInstanceOfferTypes);
                    builder.AddComponentParameter(89, "ProviderCustomer", providerCustomer);
                    // The reference capture gives Submit access to the child's IsFormValid after
                    // the child is rendered.
                    builder.AddComponentReferenceCapture(90, value => componentRef = (GenericCreateCustomer)value);
                    builder.CloseComponent();
                }
                else if (providerInstance.GetProviderName().Equals("Microsoft"))
                {
                    builder.OpenComponent<MicrosoftCreateCustomer>(91);
                    builder.AddComponentParameter(92, "ProviderCustomer", providerCustomer);
                    // OrderBy builds a new sorted list on every render of this branch.
                    builder.AddComponentParameter(93, "SupportedOfferTypes", providerInstanceOfferTypes.OrderBy(x => x.Name).ToList());
                    builder.AddComponentParameter(94, "CountryValidationRules", CountryValidationRules);
                    builder.AddComponentReferenceCapture(95, value => componentRef = (MicrosoftCreateCustomer)value);
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        private void BuildCardFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(96, "div");
            builder.AddAttribute(97, "class", "card-footer border-0 d-flex justify-content-end py-6 px-9");

            builder.OpenComponent<ButtonWithConfirmationDialog>(98);
            builder.AddComponentParameter(99, "ButtonCss", "btn btn-light me-2");
            builder.AddComponentParameter(100, "ConfirmationMessage", localizer["AreYouSureYouWantToCancel"].Value);
            // Cancel opens a confirmation dialog first; only the Yes action navigates back to the
            // customer details.
            builder.AddComponentParameter(101, "ConfirmationYesAction", EventCallback.Factory.Create(this, NavigateToCustomerDetails));
            builder.AddComponentParameter(102, "IconType", IconType.None);
            builder.AddAttribute(103, "ChildContent", (RenderFragment)(childBuilder => childBuilder.AddContent(104, localizer["Cancel"].Value)));
            builder.CloseComponent();
            builder.AddMarkupContent(105, "\n\n                    ");

            builder.OpenElement(106, "button");
            builder.AddAttribute(107, "type", "button");
            builder.AddAttribute(108, "class", "btn btn-primary fw-bolder py-4 px-9");
            // Disabled while a request is in flight, which blocks double submission, and
            // permanently after an initialization error.
            builder.AddAttribute(109, "disabled", isSubmitting || !string.IsNullOrEmpty(errorMessage));
            builder.AddAttribute(110, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));

            builder.OpenElement(111, "span");
            // The label and the progress span toggle d-none and d-flex in opposite directions, so
            // only one is visible at a time.
            builder.AddAttribute(112, "class", "indicator-label " + (isSubmitting ? "d-none" : string.Empty));
            builder.AddContent(113, localizer["Submit"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(114, "\n                        ");

            builder.OpenElement(115, "span");
            builder.AddAttribute(116, "class", "indicator-progress " + (isSubmitting ? "d-flex" : "d-none"));
            builder.AddContent(117, localizer["Submitting"].Value);
            builder.AddMarkupContent(118, "\n                            ");
            builder.OpenComponent<SmallSpinner>(119);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildModals(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ErrorModal>(121);
            builder.AddComponentParameter(122, "Message", modalErrorMessage);
            builder.AddComponentParameter(123, "CorrelationId", modalCorrelationId);
            builder.AddComponentParameter(124, "Show", showModalErrorMessage);
            // Resetting Show here matters because the parent re-sends Show on every render;
            // without it the modal would reopen.
            builder.AddComponentParameter(125, "OnClosed", EventCallback.Factory.Create(this, () => { showModalErrorMessage = false; }));
            builder.CloseComponent();
            builder.AddMarkupContent(126, "\n");

            builder.OpenComponent<SuccessModal>(127);
            builder.AddComponentParameter(128, "Message", modalSuccessMessage);
            builder.AddComponentParameter(129, "Show", showModalSuccessMessage);
            // Closing the success modal also returns the user to the customer details page.
            builder.AddComponentParameter(130, "OnClosed", EventCallback.Factory.Create(this, () =>
            {
                showModalSuccessMessage = false;
                NavigateToCustomerDetails();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The order matters: SetupGuids fills the GUID fields SetupModels queries with, and the
        /// country rules need the loaded provider instance and customer country. Any exception,
        /// including the reseller partnership error thrown in SetupModels, ends up in errorMessage
        /// instead of propagating.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                SetupGuids();
                await SetupModels();

                // Only Microsoft instances need country rules. They are keyed by the instance's
                // InstanceProviderId and the customer's Country.
                if (providerInstance!.GetProviderName().Equals("Microsoft"))
                {
                    CountryValidationRules = await validationService.GetCountryRules(providerInstance.InstanceProviderId, customer.Country, ComponentCancellationToken);
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }
            finally
            {
                // Clearing the flag in finally ends the spinner on failure too, letting the error
                // notice render.
                isInitializing = false;
            }
        }

        /// <summary>
        /// Checks the customer id first, then the provider instance id, then the optional reseller
        /// id. The first id that does not parse or is empty triggers navigation to /PageNotFound
        /// and skips the remaining checks. For example, a non-GUID CustomerId never reaches the
        /// provider instance check.
        /// </summary>
        private void SetupGuids()
        {
            // Setup CustomerId guid
            if (!Guid.TryParse(CustomerId, out var customerIdGuid) || customerIdGuid.Equals(Guid.Empty))
            {
                navigationManager.NavigateTo("/PageNotFound");
                return;
            }
            _customerIdGuid = customerIdGuid;

            // Setup ProviderInstanceId guid
            if (!Guid.TryParse(ProviderInstanceId, out var providerInstanceIdGuid) || providerInstanceIdGuid.Equals(Guid.Empty))
            {
                navigationManager.NavigateTo("/PageNotFound");
                return;
            }
            _providerInstanceIdGuid = providerInstanceIdGuid;

            // Setup resellerIdGuid id there is one
            if (!string.IsNullOrEmpty(ResellerId))
            {
                // Setup ResellerId guid
                if (!Guid.TryParse(ResellerId, out var resellerIdGuid) || resellerIdGuid.Equals(Guid.Empty))
                {
                    navigationManager.NavigateTo("/PageNotFound");
                    return;
                }
                _resellerIdGuid = resellerIdGuid;
            }
        }

        /// <summary>
        /// Loads the customer scoped by the optional reseller, then the provider instance, then the
        /// reseller. A missing record navigates to /PageNotFound and returns early, so later fields
        /// stay unset.
        /// </summary>
        private async Task SetupModels()
        {
            // Setup Customer
            customer = await customersService.GetCustomerById(_customerIdGuid, _resellerIdGuid, ComponentCancellationToken);
            // Checked before the provider instance is fetched, so a missing customer stops any
            // further service calls.
            if (customer is null)
            {
                navigationManager.NavigateTo("/PageNotFound");
                return;
            }

            // Setup ProviderInstance
            providerInstance = await providersService.GetProviderInstanceById(_providerInstanceIdGuid, ComponentCancellationToken);
            if (providerInstance is null)
            {
                navigationManager.NavigateTo("/PageNotFound");
                return;
            }


            // Setup Reseller
            if (_resellerIdGuid.HasValue)
            {
                // Fetched only in reseller context; the plain customer route never loads a
                // reseller.
                reseller = await resellersService.GetResellerById(_resellerIdGuid.Value, ComponentCancellationToken);
                if (reseller is null)
                {
                    navigationManager.NavigateTo("/PageNotFound");
                    return;
                }

                // In reseller context the reseller must already have a provider relationship for
                // this instance. Otherwise a localized exception is thrown, which
                // OnInitializedAsync shows as the page error.
                if (!reseller.HasProviderResellerByProviderInstanceId(providerInstance.Id))
                {
                    throw new Exception(localizer["ResellerDoesNotHavePartnership"]);
                }
            }

            // Setup ProviderCustomer
            providerCustomer = new ProviderCustomerViewModel(providerInstance.Id, providerInstance.InstanceProviderId);
            // Sorted by Name so the Generic form receives a stable order; the Microsoft branch
            // sorts again when rendering.
            providerInstanceOfferTypes = providerInstance.OfferTypes.OrderBy(x => x.Name).ToList();
        }

        /// <summary>
        /// Mirrors the route used to reach the page: the reseller-scoped customer URL when
        /// ResellerId is present, otherwise the plain customer URL.
        /// </summary>
        private void NavigateToCustomerDetails()
        {
            if (!string.IsNullOrEmpty(ResellerId))
            {
                navigationManager.NavigateTo($"/Resellers/{ResellerId}/Customers/{CustomerId}");
                return;
            }

            navigationManager.NavigateTo($"/Customers/{CustomerId}");
        }

        /// <summary>
        /// First validates through the captured child form. Then it flags submission, which
        /// disables the button, and calls customersService. It picks a modal from the HTTP result
        /// and finally clears the flag. If the response or its content is null, neither modal opens
        /// and only the button is re-enabled.
        /// </summary>
        private async Task Submit()
        {
            // Sets all the validation rules in each property that has a form group
            if (!componentRef.IsFormValid())
            {
                // An invalid form never reaches the service; the user sees the localized
                // invalid-form message in the error modal.
                modalErrorMessage = localizer["InvalidFormMessage"];
                showModalErrorMessage = true;
                return;
            }

            // Disable submit button
            isSubmitting = true;

            var response = await customersService.AddProviderInstance(providerCustomer, _customerIdGuid, _resellerIdGuid, ComponentCancellationToken);
            if (response is not null && response.Content is not null)
            {
                // A success status shows the success modal, whose close navigates back to the
                // customer.
                if (response.IsSuccessStatusCode)
                {
                    modalSuccessMessage = localizer["ProviderAdditionSubmittedSuccessfully"];
                    showModalSuccessMessage = true;
                }
                else
                {
                    // A failure status is read as an error body; its Description becomes the modal
                    // text and its CorrelationId is shown alongside it.
                    var errorResponse = await ErrorResponseViewModel.ReadFromAsync(response);
                    modalErrorMessage = errorResponse!.Description;
                    modalCorrelationId = errorResponse?.CorrelationId;
                    showModalErrorMessage = true;
                }
            }

            // Enable submit button
            isSubmitting = false;
        }
    }
}
