/*
 * Renders a reseller account page in Blazor by building its render tree by hand: a sidebar with
 * company details, the internal identifier and an add-provider button, beside one card per
 * provider instance the reseller is linked to. OnInitializedAsync runs first. It loads the user's
 * permissions and role, sends the user to /Forbidden when the access checks fail, wires an
 * EditContext for internal identifier validation, and fetches each linked provider instance;
 * nothing renders until it clears isLoading. Render helpers read shared flags and fields, while
 * event handlers flip those flags to open the internal identifier form, the account editing
 * overlay, the add-provider modal, and the success or error popups. Saving the internal identifier
 * goes through resellersService and reports back through those popups and ParentPage.RefreshState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels;
using BaseRazorClassLibrary.ViewModels.Resellers;
using Generic.RazorClassLibrary.Partials.Resellers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.RazorClassLibrary.Partials.Resellers;
using Spa.Helpers;
using Spa.Services;
using Spa.ViewModels.Providers;
using Providers = BaseRazorClassLibrary.Enums.Providers;

namespace Spa.Pages.Resellers.Partials
{
    /// <summary>
    /// The layout is used only when the component is rendered as a routed page.
    /// </summary>
    [Layout(typeof(PrivateLayout))]
    public class Account : ComponentWithCancellationToken
    {
        /// <summary>
        /// Read throughout rendering and must be set before OnInitializedAsync runs, since that
        /// method builds the EditContext over it and reads its Id and ProviderResellers.
        /// </summary>
        [Parameter]
        public ResellerViewModel Reseller { get; set; }

        /// <summary>
        /// Page hosting this component; its RefreshState is called after a successful internal
        /// identifier save so the parent re-renders too.
        /// </summary>
        [Parameter]
        public Base ParentPage { get; set; }

        /// <summary>
        /// True while OnInitializedAsync runs; BuildRenderTree emits nothing in that time, so the
        /// render helpers never see a half-filled providerInstances list.
        /// </summary>
        private bool isLoading = false;
        /// <summary>
        /// Set while ToggleAccountInfoEditing awaits country rules. It disables the Edit button,
        /// swaps its text for a spinner and hides the editing overlay.
        /// </summary>
        private bool isLoadingCountryRules = false;
        /// <summary>
        /// Switches the additional information card between the read-only value and the EditForm.
        /// </summary>
        private bool editInternalId = false;
        /// <summary>
        /// Opens the AccountEditing overlay. This and the other public fields are reachable through
        /// the instance passed to AccountEditing as ParentPage.
        /// </summary>
        public bool editAccountInfo = false;
        /// <summary>
        /// Built over Reseller in OnInitializedAsync and shared with the EditForm, so field changes
        /// in the form raise OnFormUpdate.
        /// </summary>
        private EditContext? EditContext;
        /// <summary>
        /// Holds the validation messages written by ValidationsHelper; cleared per field in
        /// OnFormUpdate.
        /// </summary>
        private ValidationMessageStore? messageStore;
        /// <summary>
        /// Shown in the error popup; only its LocalizedDescription is rendered.
        /// </summary>
        public ErrorResponseViewModel? errorResponse;
        /// <summary>
        /// True while EditInternalIdentifier awaits the save; disables both form buttons and shows
        /// a spinner on the submit button.
        /// </summary>
        public bool isEditing = false;
        /// <summary>
        /// Captured when editing starts so that cancel can restore it, because the InputText writes
        /// straight into Reseller.InternalIdentifier.
        /// </summary>
        private string initialInternalId = string.Empty;
        /// <summary>
        /// One entry per ProviderResellers item, fetched in that order during initialization and
        /// matched back to its link by Id when cards render.
        /// </summary>
        private List<ProviderInstanceViewModel> providerInstances = new();
        private string role = string.Empty;
        /// <summary>
        /// First instance whose provider is named exactly Microsoft, or null when there is none; it
        /// feeds the editing overlay and is required to fetch country rules.
        /// </summary>
        private ProviderInstanceViewModel firstMicrosoftInstance;
        /// <summary>
        /// Starts empty, and an empty DefaultCulture marks the rules as not yet fetched. Once a
        /// fetch returns a non-empty DefaultCulture, later openings reuse these rules.
        /// </summary>
        public CountryRules CountryValidationRules = new();
        public string successResponse = string.Empty;
        public bool showSuccessMessage = false;
        public bool showErrorMessage = false;
        /// <summary>
        /// Permission names from the claims token, checked by name, such as Reseller.View and
        /// Reseller.Manage.
        /// </summary>
        private HashSet<string> permissions = new();
        /// <summary>
        /// Passed to AddProviderInstanceModal as Show. The sidebar button sets it and the modal's
        /// OnClosed callback clears it.
        /// </summary>
        private bool showAddProviderInstanceModal = false;

        [Inject]
        private IClaimsTokenService claimsTokenService { get; set; }

        [Inject]
        private NavigationManager navigationManager { get; set; }

        [Inject]
        private IStringLocalizer<Resources> localizer { get; set; }

        [Inject]
        private IValidationsService validationService { get; set; }

        [Inject]
        private IResellersService resellersService { get; set; }

        [Inject]
        private IProvidersService providersService { get; set; }

        /// <summary>
        /// Sequence numbers are fixed per call site so Blazor's diff can match elements across
        /// renders; each helper opens its own region and numbers from zero inside it.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Returns an empty tree until initialization ends; after OnInitializedAsync completes,
            // Blazor renders again and the full page appears.
            if (isLoading)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex-column-fluid");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "id", "kt_app_content_container");
            builder.AddAttribute(4, "class", "app-container container-xxl");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "d-flex flex-column flex-xl-row");
            // Sidebar and provider cards sit side by side in the flex row; each takes one sequence
            // slot because it wraps its content in a region.
            RenderSidebar(builder, 7);
            RenderProviderCards(builder, 8);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The overlay exists in the tree only while editAccountInfo is true, so AccountEditing
            // is created each time it opens and removed when it closes.
            if (editAccountInfo)
            {
                builder.OpenElement(9, "div");
                // While country rules load the overlay stays in the tree but carries d-none, so
                // the editor appears only once the rules are in place.
                builder.AddAttribute(10, "class", "swal2-container swal2-center swal2-backdrop-show " + (!isLoadingCountryRules ? string.Empty : "d-none"));
                builder.OpenComponent<AccountEditing>(11);
                builder.AddComponentParameter(12, "Reseller", Reseller);
                // Passes this component itself, giving the editor access to the public fields and
                // RefreshState.
                builder.AddComponentParameter(13, "ParentPage", this);
                builder.AddComponentParameter(14, "MicrosoftInstance", firstMicrosoftInstance);
                builder.AddComponentParameter(15, "CountryValidationRules", CountryValidationRules);
                builder.CloseComponent();
                builder.CloseElement();
            }

            // Both popups are always rendered and are shown or hidden by CSS, unlike the editing
            // overlay.
            RenderErrorMessage(builder, 16);
            RenderSuccessMessage(builder, 17);

            // The modal is always present and Show controls its visibility; OnClosed resets the
            // flag so the sidebar button can open it again.
            builder.OpenComponent<AddProviderInstanceModal>(18);
            builder.AddComponentParameter(19, "Show", showAddProviderInstanceModal);
            builder.AddComponentParameter(20, "Reseller", Reseller);
            builder.AddComponentParameter(21, "OnClosed", EventCallback.Factory.Create(this, () => { showAddProviderInstanceModal = false; }));
            builder.CloseComponent();
        }

        // Sidebar with company info, additional information and the add provider action
        private void RenderSidebar(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex-column flex-lg-row-auto w-100 w-xl-300px");
            RenderCompanyInfo(builder, 2);
            RenderAdditionalInformation(builder, 3);

            // The add-provider button is left out of the markup unless the role is CSP and
            // Reseller.Manage is held. Other edit buttons are rendered and hidden by HideComponent
            // instead.
            if (role.Equals(UserRole.CSP.Name) && permissions.Contains("Reseller.Manage"))
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "d-flex mb-7");
                builder.OpenElement(6, "button");
                builder.AddAttribute(7, "class", "btn btn-primary w-xl-100 d-flex align-items-center justify-content-center");
                builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showAddProviderInstanceModal = true; }));
                builder.AddMarkupContent(9, "<i class=\"ki-duotone ki-plus fs-2\"></i> ");
                builder.AddContent(10, localizer["AddProvider"]);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderCompanyInfo(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card mb-7 mb-xl-10");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card-body");

            // Summary
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "d-flex flex-stack");
            // AddTextElement uses three sequence numbers, so the next call site starts at 9; the
            // same step of three runs through the details below.
            AddTextElement(builder, 6, "h5", "mb-0", localizer["CompanyInfo"]);
            builder.OpenElement(9, "button");
            // HideComponent appends d-none when Reseller.Manage is missing, hiding the button
            // without removing it.
            builder.AddAttribute(10, "class", "btn btn-sm btn-primary " + HideComponent("Reseller.Manage"));
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAccountInfoEditing));
            // Disabled while rules load, so a second click cannot toggle the overlay mid-fetch.
            builder.AddAttribute(12, "disabled", isLoadingCountryRules);
            if (isLoadingCountryRules)
            {
                builder.OpenComponent<SmallSpinner>(13);
                builder.CloseComponent();
            }
            else
            {
                builder.AddContent(14, localizer["Edit"]);
            }
            builder.CloseElement();
            builder.CloseElement();

            // Details
            AddTextElement(builder, 15, "div", "fw-bolder mt-3", localizer["CompanyName"]);
            AddTextElement(builder, 18, "div", "text-gray-600", Reseller.CompanyName);
            AddTextElement(builder, 21, "div", "fw-bolder mt-5", localizer["TaxId"]);
            AddTextElement(builder, 24, "div", "text-gray-600", Reseller.TaxId);
            AddTextElement(builder, 27, "div", "fw-bolder mt-5", localizer["Address"]);
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "text-gray-600");
            builder.AddContent(32, Reseller.AddressLine1);
            builder.AddMarkupContent(33, "<br>");
            builder.AddContent(34, Reseller.City);
            builder.AddContent(35, " ");
            builder.AddContent(36, Reseller.ZipCode);
            builder.AddMarkupContent(37, "<br>");
            // Reseller.Country holds a code, which CountryHelper turns into the displayed country.
            builder.AddContent(38, CountryHelper.GetCountryFromCode(Reseller.Country));
            builder.CloseElement();
            AddTextElement(builder, 39, "h5", "mt-5", localizer["PrimaryContact"]);
            AddTextElement(builder, 42, "div", "fw-bolder mt-5", localizer["Name"]);
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "text-gray-600");
            builder.AddContent(47, Reseller.FirstName);
            builder.AddContent(48, " ");
            builder.AddContent(49, Reseller.LastName);
            builder.CloseElement();
            AddTextElement(builder, 50, "div", "fw-bolder mt-5", localizer["Contact"]);
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "text-gray-600");
            builder.AddContent(55, Reseller.Email);
            builder.AddMarkupContent(56, "<br>");
            builder.AddContent(57, Reseller.Phone);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderAdditionalInformation(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card mb-7 mb-xl-10");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card-header border-0");
            AddTextElement(builder, 4, "h3", "card-title fw-bolder m-0", localizer["AdditionalInformation"]);
            builder.CloseElement();
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "card-body");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "align-items-center");

            // In edit mode the card hosts an EditForm over the shared EditContext. Because the
            // save is wired to OnValidSubmit, it runs only when validation passes.
            if (editInternalId)
            {
                builder.OpenComponent<EditForm>(11);
                builder.AddComponentParameter(12, "EditContext", EditContext);
                builder.AddComponentParameter(13, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, EditInternalIdentifier));
                // The child content ignores its EditContext argument and reuses
                // RenderInternalIdentifierForm, so the submit button inside it posts this form.
                builder.AddComponentParameter(14, "ChildContent", (RenderFragment<EditContext>)(context => RenderInternalIdentifierForm));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "d-flex flex-wrap");
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "col-9 col-sm-9");
                AddTextElement(builder, 19, "div", "fs-6 fw-bolder mb-1", localizer["InternalIdentifier"]);
                AddTextElement(builder, 22, "div", "fw-bold text-gray-600", Reseller.InternalIdentifier);
                builder.CloseElement();
                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "col-3 col-sm-3 ms-auto ps-0 " + HideComponent("Reseller.Manage"));
                builder.OpenElement(27, "button");
                // Stores the current value before entering edit mode, so the cancel button can
                // restore it.
                builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { editInternalId = true; initialInternalId = Reseller.InternalIdentifier; }));
                builder.AddAttribute(29, "class", "btn btn-primary btn-sm align-top");
                builder.AddContent(30, localizer["Edit"]);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders the input, the confirm and cancel buttons and the field's validation message. It
        /// runs as the EditForm's child content, so its sequence numbers start at zero.
        /// </summary>
        private void RenderInternalIdentifierForm(RenderTreeBuilder builder)
        {
            AddTextElement(builder, 0, "label", "form-label fw-bolder fs-6", localizer["InternalIdentifier"]);
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "input-group");
            builder.OpenComponent<InputText>(5);
            builder.AddAttribute(6, "type", "text");
            builder.AddAttribute(7, "class", "form-control");
            builder.AddComponentParameter(8, "Value", Reseller.InternalIdentifier);
            // Each edit is written straight into the model, and together with ValueExpression this
            // lets the EditContext raise OnFormUpdate for the InternalIdentifier field.
            builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { Reseller.InternalIdentifier = value; }));
            builder.AddComponentParameter(10, "ValueExpression", (Expression<Func<string>>)(() => Reseller.InternalIdentifier));
            builder.CloseComponent();

            builder.OpenElement(11, "button");
            builder.AddAttribute(12, "disabled", isEditing);
            // A submit button, so a click goes through the EditForm's validation before
            // EditInternalIdentifier runs.
            builder.AddAttribute(13, "type", "submit");
            builder.AddAttribute(14, "class", "ms-1 btn btn-icon btn-bg-light btn-active-color-success");
            if (isEditing)
            {
                builder.OpenComponent<SmallSpinner>(15);
                builder.CloseComponent();
            }
            else
            {
                builder.AddMarkupContent(16, "<span class=\"svg-icon svg-icon-3\"><i class=\"fas fa-check\"></i></span>");
            }
            builder.CloseElement();

            builder.OpenElement(17, "button");
            builder.AddAttribute(18, "type", "button");
            builder.AddAttribute(19, "disabled", isEditing);
            // Cancel restores the saved value and leaves edit mode without calling the service.
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { editInternalId = false; Reseller.InternalIdentifier = initialInternalId; }));
            builder.AddAttribute(21, "class", "ms-1 btn btn-icon btn-bg-light btn-active-color-danger");
            builder.AddMarkupContent(22, "<span class=\"svg-icon svg-icon-3\"><i class=\"fas fa-times\"></i></span>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "fv-plugins-message-container");
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "fv-help-block");
            builder.OpenComponent<ValidationMessage<string>>(27);
            // Shows the messages for the same field that OnFormUpdate validates into messageStore.
            builder.AddComponentParameter(28, "For", (Expression<Func<string>>)(() => Reseller.InternalIdentifier));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        // One card per provider, Microsoft first
        private void RenderProviderCards(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "column");

            if (Reseller.ProviderResellers != null)
            {
                // Pairs each ProviderResellers link with its fetched instance by matching Id to
                // ProviderInstanceId. It then orders Microsoft instances first, because false
                // sorts before true, and breaks ties by ProviderInstanceId. For example, links to
                // 3 Generic, 1 Microsoft and 2 Generic render as 1, 2, 3; two Microsoft instances
                // 5 and 4 come as 4, 5 before any other.
                foreach (var (providerReseller, providerInstance) in Reseller.ProviderResellers.Select(providerReseller =>
                    (providerReseller, providerInstances.Where(providerInstance => providerInstance.Id.Equals(providerReseller.ProviderInstanceId)).FirstOrDefault()))
                    .OrderBy(x => !x.Item2.Provider.Name.Equals("Microsoft")).ThenBy(x => x.Item1.ProviderInstanceId))
                {
                    // The same sequence numbers repeat on every pass, so Blazor matches cards by
                    // position in this sorted order.
                    builder.OpenElement(2, "div");
                    builder.AddAttribute(3, "class", "flex-lg-row-fluid ms-xl-15");
                    builder.OpenElement(4, "div");
                    builder.AddAttribute(5, "class", "card mb-5 mb-xl-10");

                    // Card header
                    builder.OpenElement(6, "div");
                    builder.AddAttribute(7, "class", "card-header border-0 pt-5");
                    builder.OpenElement(8, "div");
                    builder.AddAttribute(9, "class", "card-title m-0");
                    builder.OpenElement(10, "div");
                    builder.AddAttribute(11, "class", "symbol symbol-35px me-6");
                    builder.OpenElement(12, "img");
                    builder.AddAttribute(13, "src", providerInstance.Provider.ImageUrl);
                    builder.AddAttribute(14, "alt", "image");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(15, "div");
                    builder.AddAttribute(16, "class", "d-flex flex-column");
                    AddTextElement(builder, 17, "h3", "fs-4 fw-bolder card-label", providerInstance.Alias);
                    AddTextElement(builder, 20, "div", "fs-7 text-gray-400", providerInstance.Provider.Name);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    // Card body
                    builder.OpenElement(23, "div");
                    builder.AddAttribute(24, "class", "card-body pt-4");
                    // The provider name is compared with the enum names, ignoring case. Microsoft
                    // instances get the Microsoft account component, Generic ones the generic
                    // component, and any other name gets only the price margins.
                    if (providerInstance.Provider.Name.Equals(Providers.Microsoft.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        builder.OpenComponent<MicrosoftResellerAccount>(25);
                        builder.AddComponentParameter(26, "ResellerId", Reseller.Id);
                        builder.AddComponentParameter(27, "ProviderInstanceData", providerInstance.ProviderData);
                        builder.AddComponentParameter(28, "ProviderReseller", providerReseller);
                        builder.CloseComponent();
                    }
                    else if (providerInstance.Provider.Name.Equals(Providers.Generic.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        builder.OpenComponent<GenericResellerAccount>(29);
                        builder.AddComponentParameter(30, "ResellerId", Reseller.Id);
                        builder.AddComponentParameter(31, "ProviderReseller", providerReseller);
                        builder.CloseComponent();
                    }
                    // Every card, whatever the provider, ends with its price margins.
                    builder.OpenComponent<PriceMargins>(32);
                    builder.AddComponentParameter(33, "ResellerId", Reseller.Id);
                    builder.AddComponentParameter(34, "ProviderReseller", providerReseller);
                    builder.AddComponentParameter(35, "ProviderInstance", providerInstance);
                    builder.CloseComponent();
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderErrorMessage(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            // Hidden with d-none rather than removed, so the popup markup stays in place between
            // errors.
            builder.AddAttribute(1, "class", "swal2-container swal2-center swal2-backdrop-show " + (showErrorMessage ? string.Empty : "d-none"));
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "swal2-popup swal2-modal swal2-icon-error swal2-show d-grid");
            builder.AddMarkupContent(4, "<div class=\"swal2-icon swal2-error swal2-icon-show d-flex\"><span class=\"swal2-x-mark\"><span class=\"swal2-x-mark-line-left\"></span>\n"
                + "<span class=\"swal2-x-mark-line-right\"></span></span></div>");
            // Null-conditional, so the hidden popup rendered before any error holds empty text.
            AddTextElement(builder, 5, "div", "swal2-html-container text-center mt-10", errorResponse?.LocalizedDescription);
            // Dismissing only clears the flag; errorResponse keeps its last value until the next
            // failure replaces it.
            RenderConfirmButton(builder, 8, () => { showErrorMessage = false; });
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderSuccessMessage(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "swal2-container swal2-center swal2-backdrop-show " + (showSuccessMessage ? string.Empty : "d-none"));
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "swal2-popup swal2-modal swal2-icon-success swal2-show d-grid");
            builder.AddMarkupContent(4, "<div class=\"swal2-icon swal2-success swal2-icon-show d-flex\"><div class=\"swal2-success-circular-line-left\" style=\"background-color: rgb(255, 255, 255);\"></div>\n"
                + "<span class=\"swal2-success-line-tip\"></span> <span class=\"swal2-success-line-long\"></span>\n"
                + "<div class=\"swal2-success-ring\"></div> <div class=\"swal2-success-fix\" style=\"background-color: rgb(255, 255, 255);\"></div>\n"
                + "<div class=\"swal2-success-circular-line-right\" style=\"background-color: rgb(255, 255, 255);\"></div></div>");
            // Shows whatever successResponse last held; EditInternalIdentifier sets it before
            // raising showSuccessMessage.
            AddTextElement(builder, 5, "div", "swal2-html-container text-center mt-10", successResponse);
            RenderConfirmButton(builder, 8, () => { showSuccessMessage = false; });
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders the OK button shared by both popups, using seven consecutive sequence numbers
        /// from sequence. Callers pass 8 after a text element that used 5 to 7.
        /// </summary>
        private void RenderConfirmButton(RenderTreeBuilder builder, int sequence, Action onConfirm)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", "swal2-actions");
            builder.OpenElement(sequence + 2, "button");
            // The handler has this component as receiver, so a click hides the popup and
            // re-renders this component.
            builder.AddAttribute(sequence + 3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onConfirm));
            builder.AddAttribute(sequence + 4, "type", "button");
            builder.AddAttribute(sequence + 5, "class", "swal2-confirm btn btn-primary");
            builder.AddContent(sequence + 6, localizer["OkMessage"]);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Writes one element with a class and content, using sequence, sequence + 1 and sequence +
        /// 2. Callers therefore step their next number by three, as in 15, 18, 21.
        /// </summary>
        private static void AddTextElement(RenderTreeBuilder builder, int sequence, string elementName, string cssClass, object content)
        {
            builder.OpenElement(sequence, elementName);
            builder.AddAttribute(sequence + 1, "class", cssClass);
            builder.AddContent(sequence + 2, content);
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            // Set before the first await, so the render Blazor performs while awaiting produces
            // nothing.
            isLoading = true;

            // Permissions and role come first because both the access checks below and later
            // rendering read them.
            permissions = await claimsTokenService.GetPermissions();

            role = await claimsTokenService.GetUserRole();

            var contextId = await claimsTokenService.GetUserContextId();

            // Without Reseller.View the user is sent to /Forbidden.
            if (!permissions.Contains("Reseller.View"))
            {
                navigationManager.NavigateTo("/Forbidden", false, false);
            }

            // A Reseller user may view only its own account, so the context id from the token must
            // equal Reseller.Id.
            if (role.Equals(UserRole.Reseller.Name))
            {
                if (!contextId.Value.Equals(Reseller.Id))
                {
                    navigationManager.NavigateTo("/Forbidden", false, false);
                }
            }

            // Created before provider loading, so it exists by the time the internal identifier
            // form can open.
            EditContext = new EditContext(Reseller);
            // Routes every field change in the form to OnFormUpdate for validation.
            EditContext.OnFieldChanged += OnFormUpdate;
            messageStore = new ValidationMessageStore(EditContext);

            if (Reseller.ProviderResellers != null)
            {
                foreach (var providerReseller in Reseller.ProviderResellers)
                {
                    // Instances are fetched one at a time in link order, each with the component's
                    // cancellation token.
                    var providerInstance = await providersService.GetProviderInstanceById(providerReseller.ProviderInstanceId, ComponentCancellationToken);
                    providerInstances.Add(providerInstance);
                }
            }

            // Exact, case-sensitive match on the name Microsoft; null when no linked instance has
            // it.
            firstMicrosoftInstance = providerInstances.Where(instance => instance.Provider.Name.Equals("Microsoft")).FirstOrDefault();

            isLoading = false;
        }

        /// <summary>
        /// Saves the internal identifier through resellersService and reports the outcome in a
        /// popup. A null response, or one without content, opens neither popup. In every case
        /// isEditing is reset at the end.
        /// </summary>
        public async Task EditInternalIdentifier()
        {
            isEditing = true;
            var response = await resellersService.UpdateResellerInternalIdentifier(Reseller.Id, Reseller.InternalIdentifier, ComponentCancellationToken);

            if (response != null && response.Content != null)
            {
                // On success the form closes and the parent page is asked to refresh before the
                // success popup opens.
                if (response.IsSuccessStatusCode)
                {
                    editInternalId = false;
                    ParentPage.RefreshState();
                    successResponse = localizer["SuccessEditingInternalIdentifier"];
                    showSuccessMessage = true;
                }
                else
                {
                    // On failure the error body is read, and its description is replaced with the
                    // localized message shown in the popup.
                    errorResponse = await ErrorResponseViewModel.ReadFromAsync(response);
                    errorResponse.LocalizedDescription = localizer["ErrorEditingInternalIdentifier"];
                    showErrorMessage = true;
                }
            }

            isEditing = false;
        }

        private void OnFormUpdate(object? sender, FieldChangedEventArgs e)
        {
            // Clears old messages for the changed field first, so a corrected value does not keep
            // a stale error.
            messageStore?.Clear(e.FieldIdentifier);

            // Only InternalIdentifier is validated here; other fields just have their messages
            // cleared.
            if (e.FieldIdentifier.FieldName == "InternalIdentifier")
            {
                ValidationsHelper.ValidateResellerInternalIdentifier(Reseller, EditContext, messageStore);
            }
        }

        /// <summary>
        /// Opens or closes the account editing overlay, loading country rules when it opens and
        /// none are stored yet.
        /// </summary>
        private async Task ToggleAccountInfoEditing()
        {
            isLoadingCountryRules = true;

            editAccountInfo = !editAccountInfo;

            // Fetches only when opening, when no rules are stored yet (empty DefaultCulture) and a
            // Microsoft instance exists to supply InstanceProviderId; closing never fetches. For
            // example, the first opening fetches, and closing and reopening reuse the stored
            // rules.
            if (editAccountInfo && string.IsNullOrWhiteSpace(CountryValidationRules.DefaultCulture) && firstMicrosoftInstance != null)
            {
                CountryValidationRules = await validationService.GetCountryRules(firstMicrosoftInstance.InstanceProviderId, Reseller.Country, ComponentCancellationToken);
            }

            // Cleared after the await, so the overlay loses d-none and the Edit button returns.
            isLoadingCountryRules = false;
        }

        /// <summary>
        /// Public wrapper so code holding this instance can trigger a re-render, since
        /// StateHasChanged itself is protected.
        /// </summary>
        public void RefreshState()
        {
            StateHasChanged();
        }

        /// <summary>
        /// Returns d-none when the user lacks the given permission and an empty string otherwise.
        /// The result is appended to a class attribute to hide controls without removing them.
        /// </summary>
        string HideComponent(string permission)
        {
            if (claimsTokenService.IsAuthorized(permissions, new string[] { permission }))
            {
                return string.Empty;
            }

            return "d-none";
        }
    }
}
