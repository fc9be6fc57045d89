/*
 * Renders a modal form that edits a reseller's company, address and primary-contact details,
 * building the markup by hand with RenderTreeBuilder. The form is bound to ResellerToEdit, a copy
 * of the Reseller parameter, and Reseller takes the edited values only after the update call
 * succeeds. Field changes and full validations run phone and zip format checks from
 * ValidationsHelper into a dedicated message store. Results go back to ParentPage through its
 * editAccountInfo, success and error fields, followed by RefreshState.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.ViewModels.Resellers;
using BaseRazorClassLibrary.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using BaseRazorClassLibrary.Services;
using Spa.ViewModels.Providers;
using Spa.Services;
using Spa.Helpers;
using Microsoft.AspNetCore.Components.CompilerServices;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using Microsoft.AspNetCore.Components.Rendering;

namespace Spa.Pages.Resellers.Partials
{
    /// <summary>
    /// Inherits ComponentWithCancellationToken for the token passed to UpdateAccountInfo.
    /// </summary>
    [Layout(typeof(PrivateLayout))]
    public class AccountEditing : ComponentWithCancellationToken
    {

        [Inject]
		private NavigationManager navigationManager { get; set; }

        [Inject]
        private IClaimsTokenService claimsTokenService { get; set; }

        [Inject]
        private IStringLocalizer<Resources> localizer { get; set; }

        [Inject]
        private IValidationsService validationService { get; set; }

        [Inject]
        private IResellersService resellersService { get; set; }

        [Inject]
		private IProvidersService providersService { get; set; }

        /// <summary>
        /// Saved reseller values; UpdateResellerValues writes into it after a successful save, and
        /// the read-only country field reads it directly.
        /// </summary>
        [Parameter]
        public ResellerViewModel Reseller { get; set; }

        /// <summary>
        /// The hosting Account page, told of results through its editAccountInfo, successResponse,
        /// errorResponse and show flags and RefreshState.
        /// </summary>
        [Parameter]
        public Account ParentPage { get; set; }

        /// <summary>
        /// Per-country rules for the phone and zip checks and the state list.
        /// </summary>
        [Parameter]
		public CountryRules CountryValidationRules { get; set; }

        [Parameter]
        public ProviderInstanceViewModel MicrosoftInstance { get; set; }

        /// <summary>
        /// Context for ResellerToEdit; replaced by ResetEditContext and validated during each
        /// render to enable or disable Save.
        /// </summary>
        private EditContext editContext;

        /// <summary>
        /// Holds the phone and zip messages, apart from the data-annotation validator's own
        /// messages.
        /// </summary>
        private ValidationMessageStore messageStore;

        public ResellerViewModel ResellerToEdit { get; set; }

        /// <summary>
        /// Shows the InvalidAddress message when true; cleared when ZipCode, AddressLine1, City or
        /// State changes.
        /// </summary>
        private bool invalidAddress = false;

        /// <summary>
        /// True while EditAccountInfo awaits the API; disables Discard and puts a spinner in Save.
        /// </summary>
        private bool isEditing = false;

        /// <summary>
        /// Runs before OnInitializedAsync, so the copy and editContext exist before the first
        /// render.
        /// </summary>
        protected override void OnInitialized()
        {
            SetResellerToEditToOriginalValues();
            ResetEditContext();
        }

        /// <summary>
        /// Users without Reseller.Manage are sent to /Forbidden; forceLoad false keeps navigation
        /// inside the app and replace false adds a history entry.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Check if the user has "Reseller.Manage permission.
            var userPermissions = await claimsTokenService.GetPermissions();

            if (!userPermissions.Contains("Reseller.Manage"))
            {
                // Redirect to forbidden page
                navigationManager.NavigateTo("/Forbidden", forceLoad: false, replace: false);
                return;
            }

        }

        /// <summary>
        /// Submit handler; only a valid form is sent. A success closes the dialog, copies the edits
        /// into Reseller and binds a new context to ResellerToEdit, which now matches Reseller. An
        /// API error reverts the edits, closes the dialog and shows the error. A null response or
        /// one without content leaves the dialog open with the edits.
        /// </summary>
        public async Task EditAccountInfo()
        {
            isEditing = true;

            if (editContext.Validate())
            {
                var editAccountResult = await resellersService.UpdateAccountInfo(ResellerToEdit, ComponentCancellationToken);

                if (editAccountResult != null && editAccountResult.Content != null)
                {
                    if (editAccountResult.IsSuccessStatusCode)
                    {
                        ParentPage.editAccountInfo = false;

                        UpdateResellerValues();

                        // ResellerToEdit is kept rather than rebuilt; the new context only drops
                        // its messages and modified-field state.
                        ResetEditContext();
                        
                        ParentPage.successResponse = localizer["SuccessEditingResellerAccountInfo"];
                        ParentPage.showSuccessMessage = true;
                    }
                    else
                    {
                        // DiscardChanges rebuilds the copy from Reseller and refreshes the parent
                        // before the error fields are set; the refresh below shows them.
                        DiscardChanges();

                        // Reads the API error or a status-reason fallback, then replaces only its
                        // localized text.
                        ParentPage.errorResponse = await ErrorResponseViewModel.ReadFromAsync(editAccountResult);
                        ParentPage.errorResponse.LocalizedDescription = localizer["ErrorEditingAccountInfo"];
                        ParentPage.showErrorMessage = true;
                    }
                }
            }

            // Reached on every path, including an invalid form, so the spinner always clears and
            // the parent re-renders.
            isEditing = false;

            ParentPage.RefreshState();
        }

        /// <summary>
        /// Drops all unsaved edits and messages by rebuilding the copy and its context from
        /// Reseller, then closes the dialog.
        /// </summary>
        public void DiscardChanges()
        {
            SetResellerToEditToOriginalValues();
            ResetEditContext();

            ParentPage.editAccountInfo = false;
            ParentPage.RefreshState();
        }

        /// <summary>
        /// Per change: clears only the changed field's messages in this store and re-runs that
        /// field's check. The zip field is named ZipCode here; for example, a ZipCode change
        /// re-runs the zip format check and clears invalidAddress, while an AddressLine2 or Country
        /// change does neither.
        /// </summary>
        private void OnFormUpdate(object sender, FieldChangedEventArgs e)
        {
            messageStore.Clear(e.FieldIdentifier);

            //Country phone format validation
            if (e.FieldIdentifier.FieldName.Equals("Phone"))
            {
                ValidationsHelper.ValidateCompanyPhoneFormat(CountryValidationRules, ResellerToEdit, editContext, messageStore);
            }

            //Country zip format validation
            if (e.FieldIdentifier.FieldName.Equals("ZipCode"))
            {
                ValidationsHelper.ValidateCompanyZipFormat(CountryValidationRules, ResellerToEdit, editContext, messageStore);
            }

            //Reset valid address flag
            if (e.FieldIdentifier.FieldName.Equals("ZipCode") ||
                e.FieldIdentifier.FieldName.Equals("AddressLine1") ||
                e.FieldIdentifier.FieldName.Equals("City") ||
                e.FieldIdentifier.FieldName.Equals("State"))
            {
                invalidAddress = false;
            }
        }

        /// <summary>
        /// Runs on each full Validate, including the one in every render: clears the whole store,
        /// then re-runs both format checks.
        /// </summary>
        private void CustomValidations(object sender, ValidationRequestedEventArgs args)
        {
            messageStore.Clear();

            ValidationsHelper.ValidateCompanyPhoneFormat(CountryValidationRules, ResellerToEdit, editContext, messageStore);
            ValidationsHelper.ValidateCompanyZipFormat(CountryValidationRules, ResellerToEdit, editContext, messageStore);
        }

        /// <summary>
        /// New ResellerViewModel with Id and the edited fields, each string built anew from
        /// Reseller, so typing does not reach Reseller; other properties keep their defaults.
        /// </summary>
        public void SetResellerToEditToOriginalValues()
        {
            ResellerToEdit = new ResellerViewModel()
            {
                Id = Reseller.Id,
                CompanyName = new string(Reseller.CompanyName),
                AddressLine1 = new string(Reseller.AddressLine1),
                AddressLine2 = new string(Reseller.AddressLine2),
                City = new string(Reseller.City),
                State = new string(Reseller.State),
                ZipCode = new string(Reseller.ZipCode),
                Country = new string(Reseller.Country),
                TaxId = new string(Reseller.TaxId),
                FirstName = new string(Reseller.FirstName),
                LastName = new string(Reseller.LastName),
                Email = new string(Reseller.Email),
                Phone = new string(Reseller.Phone),
            };
        }

        /// <summary>
        /// Must follow any change of ResellerToEdit: a context tracks one model, so the handlers
        /// and message store are re-created on the new context.
        /// </summary>
        public void ResetEditContext()
        {
            editContext = new EditContext(ResellerToEdit);
            editContext.OnFieldChanged += OnFormUpdate;
            editContext.OnValidationRequested += CustomValidations;
            messageStore = new ValidationMessageStore(editContext);
        }

        /// <summary>
        /// Writes the edited fields back into Reseller after a successful update; Id is untouched.
        /// </summary>
        public void UpdateResellerValues()
        {
            Reseller.CompanyName = new string(ResellerToEdit.CompanyName);
            Reseller.AddressLine1 = new string(ResellerToEdit.AddressLine1);
            Reseller.AddressLine2 = new string(ResellerToEdit.AddressLine2);
            Reseller.City = new string(ResellerToEdit.City);
            Reseller.State = new string(ResellerToEdit.State);
            Reseller.ZipCode = new string(ResellerToEdit.ZipCode);
            Reseller.Country = new string(ResellerToEdit.Country);
            Reseller.TaxId = new string(ResellerToEdit.TaxId);
            Reseller.FirstName = new string(ResellerToEdit.FirstName);
            Reseller.LastName = new string(ResellerToEdit.LastName);
            Reseller.Email = new string(ResellerToEdit.Email);
            Reseller.Phone = new string(ResellerToEdit.Phone);
        }

        /// <summary>
        /// Modal wrapper around an EditForm bound to editContext; there is no loading or prompt
        /// view, so the form renders at once.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal d-block");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "modal-dialog grid-center modal-dialog-centered mw-750px");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "modal-content mb-7 mb-xl-10");

            builder.OpenComponent<EditForm>(6);
            builder.AddAttribute(7, "EditContext", editContext);
            // OnSubmit skips EditForm's own validation; EditAccountInfo validates by itself.
            builder.AddAttribute(8, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, EditAccountInfo));
            // The context argument is unused; BuildFormContent reads the fields directly.
            builder.AddAttribute(9, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Each helper gets its own sequence number and opens a region, so the numbers inside the
        /// helpers restart at zero across repeated calls.
        /// </summary>
        private void BuildFormContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ObjectGraphDataAnnotationsValidator>(0);
            builder.CloseComponent();

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "modal-body p-9");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "scroll-y me-n7 pe-7 mh-500px");
            builder.AddAttribute(5, "data-kt-scroll", "true");
            builder.AddAttribute(6, "data-kt-scroll-activate", "{default: false, lg: true}");
            builder.AddAttribute(7, "data-kt-scroll-max-height", "auto");

            RenderHeading(builder, 8, "Company");

            // Company name, country and tax id
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "row mb-6");
            RenderTextField(builder, 11, "col-lg-6 col-md-6 col-sm-6", "CompanyName", true,
                ResellerToEdit.CompanyName, value => ResellerToEdit.CompanyName = value, () => ResellerToEdit.CompanyName);
            RenderCountryField(builder, 12);
            // TaxId's label always carries the required mark here, whatever the country rules say.
            RenderTextField(builder, 13, "col-lg-3 col-md-6 col-sm-6", "TaxId", true,
                ResellerToEdit.TaxId, value => ResellerToEdit.TaxId = value, () => ResellerToEdit.TaxId);
            builder.CloseElement();

            // Address lines
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "row mb-6");
            builder.OpenElement(16, "div");
            // Hidden by d-none unless invalidAddress is set.
            builder.AddAttribute(17, "class", "fv-plugins-message-container " + (invalidAddress ? string.Empty : "d-none"));
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "fv-help-block");
            builder.AddContent(20, localizer["InvalidAddress"].Value);
            builder.CloseElement();
            builder.CloseElement();
            RenderTextField(builder, 21, "col-lg-6 col-md-6 col-sm-6", "AddressLine1", true,
                ResellerToEdit.AddressLine1, value => ResellerToEdit.AddressLine1 = value, () => ResellerToEdit.AddressLine1);
            RenderTextField(builder, 22, "col-lg-6 col-md-6 col-sm-6", "AddressLine2", false,
                ResellerToEdit.AddressLine2, value => ResellerToEdit.AddressLine2 = value, () => ResellerToEdit.AddressLine2);
            builder.CloseElement();

            // City, state and postal code
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "row mb-6");
            RenderTextField(builder, 25, "col-lg-6 col-md-4 col-sm-6", "City", true,
                ResellerToEdit.City, value => ResellerToEdit.City = value, () => ResellerToEdit.City);
            RenderStateField(builder, 26);
            RenderTextField(builder, 27, "col-lg-3 col-md-4 col-sm-6", "ZIP/PostalCode", true,
                ResellerToEdit.ZipCode, value => ResellerToEdit.ZipCode = value, () => ResellerToEdit.ZipCode);
            builder.CloseElement();

            RenderHeading(builder, 28, "PrimaryContact");

            // Contact name
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "row mb-6");
            RenderTextField(builder, 31, "col-lg-6 col-md-6 col-sm-6", "FirstName", true,
                ResellerToEdit.FirstName, value => ResellerToEdit.FirstName = value, () => ResellerToEdit.FirstName);
            RenderTextField(builder, 32, "col-lg-6 col-md-6 col-sm-6", "LastName", true,
                ResellerToEdit.LastName, value => ResellerToEdit.LastName = value, () => ResellerToEdit.LastName);
            builder.CloseElement();

            // Contact email and phone
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "row mb-6");
            RenderTextField(builder, 35, "col-lg-6 col-md-6 col-sm-6", "Email", true,
                ResellerToEdit.Email, value => ResellerToEdit.Email = value, () => ResellerToEdit.Email);
            RenderTextField(builder, 36, "col-lg-6 col-md-6 col-sm-6", "Phone", true,
                ResellerToEdit.Phone, value => ResellerToEdit.Phone = value, () => ResellerToEdit.Phone);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // Footer with discard and save buttons
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "modal-footer card-footer border-0 d-flex justify-content-end py-6 px-9");

            builder.OpenComponent<ButtonWithConfirmationDialog>(39);
            builder.AddAttribute(40, "ButtonCss", "btn btn-light me-2");
            builder.AddAttribute(41, "ButtonDisabled", isEditing);
            builder.AddAttribute(42, "ConfirmationMessage", localizer["AreYouSureYouWantToDiscard"].Value);
            builder.AddAttribute(43, "ConfirmationYesAction", EventCallback.Factory.Create(this, DiscardChanges));
            builder.AddAttribute(44, "IconType", IconType.Warning);
            builder.AddAttribute(45, "ChildContent", (RenderFragment)(content => content.AddContent(0, localizer["Discard"].Value)));
            builder.CloseComponent();

            builder.OpenElement(46, "button");
            builder.AddAttribute(47, "type", "submit");
            // Validate during render runs both validators each time, so Save is enabled only while
            // the whole form passes.
            builder.AddAttribute(48, "disabled", isEditing || !editContext.Validate());
            builder.AddAttribute(49, "class", "btn btn-primary fw-bolder px-9");
            if (isEditing)
            {
                builder.OpenComponent<SmallSpinner>(50);
                builder.CloseComponent();
            }
            else
            {
                builder.AddContent(51, localizer["Save"].Value);
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// titleKey is a resource key; the heading shows its localized value.
        /// </summary>
        private void RenderHeading(RenderTreeBuilder builder, int sequence, string titleKey)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "h3");
            builder.AddAttribute(1, "class", "mb-6");
            builder.AddContent(2, localizer[titleKey].Value);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Required labels carry the required class with plain text; optional ones put the text in
        /// a span. The branches use distinct sequence numbers so the diff tells the two shapes
        /// apart.
        /// </summary>
        private void RenderLabel(RenderTreeBuilder builder, int sequence, string labelKey, bool required)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "label");
            if (required)
            {
                builder.AddAttribute(1, "class", "form-label fw-bold fs-6 required");
                builder.AddContent(2, localizer[labelKey].Value);
            }
            else
            {
                builder.AddAttribute(3, "class", "form-label fw-bold fs-6");
                builder.OpenElement(4, "span");
                builder.AddContent(5, localizer[labelKey].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderInputText(RenderTreeBuilder builder, int sequence, string value, Action<string> valueChanged, Expression<Func<string>> valueExpression)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<InputText>(0);
            builder.AddAttribute(1, "class", "form-control");
            builder.AddAttribute(2, "Value", value);
            builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<string>(this, valueChanged));
            builder.AddAttribute(4, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Shows every message stored for the field named by the expression.
        /// </summary>
        private static void RenderValidationMessage(RenderTreeBuilder builder, int sequence, Expression<Func<string>> field)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "fv-plugins-message-container");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "fv-help-block");
            builder.OpenComponent<ValidationMessage<string>>(4);
            builder.AddAttribute(5, "For", field);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Label, input and message for one property; value, setter and expression must all name
        /// the same property.
        /// </summary>
        private void RenderTextField(RenderTreeBuilder builder, int sequence, string columnCss, string labelKey, bool required,
            string value, Action<string> valueChanged, Expression<Func<string>> valueExpression)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", columnCss);
            RenderLabel(builder, 2, labelKey, required);
            RenderInputText(builder, 3, value, valueChanged, valueExpression);
            RenderValidationMessage(builder, 4, valueExpression);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Read-only country: a disabled select bound to Reseller.Country with one option, the code
        /// labelled with its name from CountryHelper.
        /// </summary>
        private void RenderCountryField(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-lg-3 col-md-6 col-sm-6");
            RenderLabel(builder, 2, "Country", true);

            // The country can not be changed, it is only shown
            builder.OpenComponent<InputSelect<string>>(3);
            builder.AddAttribute(4, "class", "form-control");
            builder.AddAttribute(5, "disabled", "true");
            builder.AddAttribute(6, "Value", Reseller.Country);
            builder.AddAttribute(7, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Reseller.Country = value));
            builder.AddAttribute(8, "ValueExpression", (Expression<Func<string>>)(() => Reseller.Country));
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(options =>
            {
                options.OpenElement(0, "option");
                options.AddAttribute(1, "value", Reseller.Country);
                options.AddContent(2, CountryHelper.GetCountryFromCode(Reseller.Country));
                options.CloseElement();
            }));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// With a states list, a dropdown of the rules' states led by an empty-value prompt option;
        /// otherwise a text input. Both write ResellerToEdit.State and share the message below.
        /// </summary>
        private void RenderStateField(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-lg-3 col-md-4 col-sm-6");
            RenderLabel(builder, 2, "State/Region", true);

            if (ValidationsHelper.HasStatesList(CountryValidationRules))
            {
                builder.OpenComponent<InputSelect<string>>(3);
                builder.AddAttribute(4, "class", "form-select fw-bold");
                builder.AddAttribute(5, "Value", ResellerToEdit.State);
                builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ResellerToEdit.State = value));
                builder.AddAttribute(7, "ValueExpression", (Expression<Func<string>>)(() => ResellerToEdit.State));
                builder.AddAttribute(8, "ChildContent", (RenderFragment)(options =>
                {
                    options.OpenElement(0, "option");
                    options.AddAttribute(1, "value");
                    options.AddAttribute(2, "class", "text-muted");
                    options.AddContent(3, localizer["SelectAnOption"].Value);
                    options.CloseElement();

                    foreach (string state in CountryValidationRules.SupportedStatesList)
                    {
                        options.OpenElement(4, "option");
                        options.AddAttribute(5, "value", state);
                        options.AddContent(6, state);
                        options.CloseElement();
                    }
                }));
                builder.CloseComponent();
            }
            else
            {
                RenderInputText(builder, 9, ResellerToEdit.State, value => ResellerToEdit.State = value, () => ResellerToEdit.State);
            }

            RenderValidationMessage(builder, 10, () => ResellerToEdit.State);

            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
