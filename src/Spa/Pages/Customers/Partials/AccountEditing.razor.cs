/*
 * Renders a modal dialog that edits a customer's company, address and primary-contact details,
 * building the markup by hand with RenderTreeBuilder. The form is bound to CustomerToEdit, a copy
 * of the Customer parameter, so Customer changes only after the update call succeeds.
 * SetCustomerToEditToOriginalValues and ResetEditContext must run in that order whenever the copy
 * is replaced. Submitting first checks for provider customers that failed on company info and may
 * ask whether to retry them. Saving validates locally, checks the address with the API, sends the
 * update and reports the result through fields on ParentPage.
 */
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels.Customers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Extensions.Localization;
using Spa.Helpers;
using Spa.Services;
using Spa.ViewModels.Providers;
using System.Linq;
using BaseRazorClassLibrary.ViewModels;

namespace Spa.Pages.Customers.Partials
{
    /// <summary>
    /// Inherits ComponentWithCancellationToken for ComponentCancellationToken, which is passed to
    /// the update and address-check calls below.
    /// </summary>
    [Layout(typeof(PrivateLayout))]
    public class AccountEditing : ComponentWithCancellationToken
    {
        [Inject] private NavigationManager navigationManager { get; set; }
        [Inject] private IClaimsTokenService claimsTokenService { get; set; }
        [Inject] private IStringLocalizer<Resources> localizer { get; set; }
        [Inject] private IValidationsService validationService { get; set; }

        [Inject] private ICustomersService customersService { get; set; }
        [Inject] private IProvidersService providersService { get; set; }


        /// <summary>
        /// Saved customer values; the form never binds to this object, and UpdateCustomerValues
        /// writes into it only after a successful update.
        /// </summary>
        [Parameter] public CustomerViewModel Customer { get; set; }
        /// <summary>
        /// The hosting Account page. Results reach it through its editAccountInfo, success and
        /// error fields and RefreshState, and its Customer.ProviderCustomers decides whether the
        /// retry prompt appears.
        /// </summary>
        [Parameter] public Account ParentPage { get; set; }
        /// <summary>
        /// Per-country rules for the tax id, phone, zip and state list; while null or without a
        /// DefaultCulture the dialog shows a spinner instead of the form.
        /// </summary>
        [Parameter] public CountryRules CountryValidationRules { get; set; }
        /// <summary>
        /// Supplies the InstanceProviderId that the address check sends to the API.
        /// </summary>
        [Parameter] public ProviderInstanceViewModel MicrosoftInstance { get; set; }


        /// <summary>
        /// Context for CustomerToEdit; replaced by ResetEditContext whenever CustomerToEdit is, and
        /// also validated during each render to enable or disable Save.
        /// </summary>
        private EditContext editContext;
        public CustomerViewModel CustomerToEdit { get; set; }
        /// <summary>
        /// Set when the API rejects the address, which unhides the InvalidAddress message; cleared
        /// as soon as Zip, AddressLine1, City or State changes.
        /// </summary>
        private bool invalidAddress = false;
        /// <summary>
        /// True while EditAccountInfo runs; the dialog then shows a spinner in place of the form.
        /// </summary>
        private bool isEditing = false;
        /// <summary>
        /// When true the whole render is the retry prompt; set by RetryProviderCustomerCreation and
        /// cleared at the start of EditAccountInfo.
        /// </summary>
        private bool showRetryModal = false;
        /// <summary>
        /// Holds the messages from the phone, zip and tax id checks; Clear on it removes only
        /// these, leaving the data-annotation validator's messages alone. It belongs to the current
        /// editContext.
        /// </summary>
        private ValidationMessageStore messageStore;

        /// <summary>
        /// Chooses among three views: the retry prompt alone, a spinner while saving or while
        /// country rules are missing, or the edit form; the modal wrappers are emitted only for the
        /// last two.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (showRetryModal)
            {
                BuildRetryModal(builder);
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal d-block");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "modal-dialog grid-center modal-dialog-centered mw-750px");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "modal-content mb-7 mb-xl-10");

            if (isEditing || CheckCountryRulesLoading())
            {
                builder.AddMarkupContent(6, "<div class=\"d-flex flex-column-fluid\"><div class=\"container\"><div class=\"card\"><div class=\"card-body\"><div class=\"d-flex justify-content-center\"><div class=\"spinner-border text-primary min-h-75px min-w-75px\"></div></div></div></div></div></div>");
            }
            else
            {
                builder.OpenComponent<EditForm>(7);
                builder.AddAttribute(8, "EditContext", editContext);
                // OnSubmit rather than OnValidSubmit, so every submit reaches
                // RetryProviderCustomerCreation and validation happens inside EditAccountInfo.
                builder.AddAttribute(9, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, new Func<Task>(RetryProviderCustomerCreation)));
                // The context argument is ignored; BuildFormContent reads editContext and
                // CustomerToEdit directly.
                builder.AddAttribute(10, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
                builder.CloseComponent();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Each helper call gets its own sequence number and opens a region, so the numbers inside
        /// the helpers start at zero without clashing when the same helper runs several times.
        /// </summary>
        private void BuildFormContent(RenderTreeBuilder builder)
        {
            // Runs data-annotation validation over the model graph alongside the custom checks
            // hooked into editContext.
            builder.OpenComponent<ObjectGraphDataAnnotationsValidator>(0);
            builder.CloseComponent();

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "modal-body p-9");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "scroll-y me-n7 pe-7 mh-500px");
            builder.AddAttribute(5, "data-kt-scroll", "true");
            builder.AddAttribute(6, "data-kt-scroll-activate", "{default: false, lg: true}");
            builder.AddAttribute(7, "data-kt-scroll-max-height", "auto");

            // Company
            builder.OpenElement(8, "h3");
            builder.AddAttribute(9, "class", "mb-6");
            builder.AddContent(10, localizer["Company"].Value);
            builder.CloseElement();

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "row mb-6");
            BuildTextField(builder, 13, "col-lg-6 col-md-6 col-sm-6", "form-label fw-bold fs-6 required", "CompanyName",
                CustomerToEdit.CompanyName, value => CustomerToEdit.CompanyName = value, () => CustomerToEdit.CompanyName);

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "col-lg-6 col-md-6 col-sm-6");
            BuildLabel(builder, 16, "form-label fw-bold fs-6 required", "Country");
            builder.OpenComponent<InputSelect<string>>(17);
            builder.AddAttribute(18, "class", "form-control");
            // The country is shown but cannot be changed; the select holds a single option, the
            // current code labelled with its name from CountryHelper.
            builder.AddAttribute(19, "disabled", "true");
            builder.AddAttribute(20, "Value", CustomerToEdit.Country);
            builder.AddAttribute(21, "ValueChanged", EventCallback.Factory.Create<string>(this, value => CustomerToEdit.Country = value));
            builder.AddAttribute(22, "ValueExpression", (Expression<Func<string>>)(() => CustomerToEdit.Country));
            builder.AddAttribute(23, "ChildContent", (RenderFragment)(optionBuilder =>
            {
                optionBuilder.OpenElement(0, "option");
                optionBuilder.AddAttribute(1, "value", CustomerToEdit.Country);
                optionBuilder.AddContent(2, CountryHelper.GetCountryFromCode(CustomerToEdit.Country));
                optionBuilder.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "row mb-6");
            // TaxId is marked required only when the country rules demand a registration number,
            // the same condition ValidateTaxId enforces.
            BuildTextField(builder, 26, "col-lg-6 col-md-6 col-sm-6",
                "form-label fw-bold fs-6 " + (CountryValidationRules.CustomerOrganizationRegistrationNumberRequired ? "required" : string.Empty), "TaxId",
                CustomerToEdit.TaxId, value => CustomerToEdit.TaxId = value, () => CustomerToEdit.TaxId);
            builder.CloseElement();

            // Address
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "row mb-6");
            builder.OpenElement(29, "div");
            // Hidden with d-none unless the last API address check failed.
            builder.AddAttribute(30, "class", "fv-plugins-message-container " + (invalidAddress ? string.Empty : "d-none"));
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "fv-help-block");
            builder.AddContent(33, localizer["InvalidAddress"].Value);
            builder.CloseElement();
            builder.CloseElement();

            BuildTextField(builder, 34, "col-lg-6 col-md-6 col-sm-6", "form-label fw-bold fs-6 required", "AddressLine1",
                CustomerToEdit.AddressLine1, value => CustomerToEdit.AddressLine1 = value, () => CustomerToEdit.AddressLine1);

            // AddressLine2 is optional: its label has no required class and wraps the text in a
            // span, so it is built inline instead of through BuildTextField.
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "col-lg-6 col-md-6 col-sm-6");
            builder.OpenElement(37, "label");
            builder.AddAttribute(38, "class", "form-label fw-bold fs-6");
            builder.OpenElement(39, "span");
            builder.AddContent(40, localizer["AddressLine2"].Value);
            builder.CloseElement();
            builder.CloseElement();
            BuildTextInput(builder, 41, CustomerToEdit.AddressLine2, value => CustomerToEdit.AddressLine2 = value, () => CustomerToEdit.AddressLine2);
            BuildValidationMessage(builder, 42, () => CustomerToEdit.AddressLine2);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "row mb-6");
            BuildTextField(builder, 45, "col-lg-6 col-md-4 col-sm-6", "form-label fw-bold fs-6 required", "City",
                CustomerToEdit.City, value => CustomerToEdit.City = value, () => CustomerToEdit.City);

            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "col-lg-3 col-md-4 col-sm-6");
            BuildLabel(builder, 48, "form-label fw-bold fs-6 required", "State/Region");
            // Countries with a states list get a dropdown whose first option has an empty value as
            // a prompt; others get a free-text input. Both bind CustomerToEdit.State and share the
            // message below.
            if (ValidationsHelper.HasStatesList(CountryValidationRules))
            {
                builder.OpenComponent<InputSelect<string>>(49);
                builder.AddAttribute(50, "class", "form-select fw-bold");
                builder.AddAttribute(51, "Value", CustomerToEdit.State);
                builder.AddAttribute(52, "ValueChanged", EventCallback.Factory.Create<string>(this, value => CustomerToEdit.State = value));
                builder.AddAttribute(53, "ValueExpression", (Expression<Func<string>>)(() => CustomerToEdit.State));
                builder.AddAttribute(54, "ChildContent", (RenderFragment)(optionBuilder =>
                {
                    optionBuilder.OpenElement(0, "option");
                    optionBuilder.AddAttribute(1, "value");
                    optionBuilder.AddAttribute(2, "class", "text-muted");
                    optionBuilder.AddContent(3, localizer["SelectAnOption"].Value);
                    optionBuilder.CloseElement();

                    foreach (string state in CountryValidationRules.SupportedStatesList)
                    {
                        optionBuilder.OpenElement(4, "option");
                        optionBuilder.AddAttribute(5, "value", state);
                        optionBuilder.AddContent(6, state);
                        optionBuilder.CloseElement();
                    }
                }));
                builder.CloseComponent();
            }
            else
            {
                BuildTextInput(builder, 55, CustomerToEdit.State, value => CustomerToEdit.State = value, () => CustomerToEdit.State);
            }
            BuildValidationMessage(builder, 56, () => CustomerToEdit.State);
            builder.CloseElement();

            BuildTextField(builder, 57, "col-lg-3 col-md-4 col-sm-6", "form-label fw-bold fs-6 required", "ZIP/PostalCode",
                CustomerToEdit.Zip, value => CustomerToEdit.Zip = value, () => CustomerToEdit.Zip);
            builder.CloseElement();

            // Primary contact
            builder.OpenElement(58, "h3");
            builder.AddAttribute(59, "class", "mb-6");
            builder.AddContent(60, localizer["PrimaryContact"].Value);
            builder.CloseElement();

            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "row mb-6");
            BuildTextField(builder, 63, "col-lg-4 col-md-4 col-sm-6", "form-label fw-bold fs-6 required", "FirstName",
                CustomerToEdit.FirstName, value => CustomerToEdit.FirstName = value, () => CustomerToEdit.FirstName);
            BuildTextField(builder, 64, "col-lg-4 col-md-4 col-sm-6", "form-label fw-bold fs-6", "MiddleName",
                CustomerToEdit.MiddleName, value => CustomerToEdit.MiddleName = value, () => CustomerToEdit.MiddleName);
            BuildTextField(builder, 65, "col-lg-4 col-md-4 col-sm-6", "form-label fw-bold fs-6 required", "LastName",
                CustomerToEdit.LastName, value => CustomerToEdit.LastName = value, () => CustomerToEdit.LastName);
            builder.CloseElement();

            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "row mb-6");
            BuildTextField(builder, 68, "col-lg-6 col-md-6 col-sm-6", "form-label fw-bold fs-6 required", "Email",
                CustomerToEdit.Email, value => CustomerToEdit.Email = value, () => CustomerToEdit.Email);
            BuildTextField(builder, 69, "col-lg-6 col-md-6 col-sm-6", "form-label fw-bold fs-6 required", "Phone",
                CustomerToEdit.Phone, value => CustomerToEdit.Phone = value, () => CustomerToEdit.Phone);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // Footer
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "model-footer card-footer border-0 d-flex justify-content-end py-6 px-9");
            builder.OpenComponent<ButtonWithConfirmationDialog>(72);
            builder.AddAttribute(73, "ButtonCss", "btn btn-light me-2");
            // Discard asks for confirmation first; DiscardChanges runs only on Yes.
            builder.AddAttribute(74, "ButtonDisabled", isEditing);
            builder.AddAttribute(75, "ConfirmationMessage", localizer["AreYouSureYouWantToDiscard"].Value);
            builder.AddAttribute(76, "ConfirmationYesAction", EventCallback.Factory.Create(this, DiscardChanges));
            builder.AddAttribute(77, "IconType", IconType.Warning);
            builder.AddAttribute(78, "ChildContent", (RenderFragment)(contentBuilder => contentBuilder.AddContent(0, localizer["Discard"].Value)));
            builder.CloseComponent();

            builder.OpenElement(79, "button");
            builder.AddAttribute(80, "type", "submit");
            // Validate here runs every validator on each render, CustomValidations included, so
            // Save stays disabled until every check passes.
            builder.AddAttribute(81, "disabled", isEditing || !editContext.Validate());
            builder.AddAttribute(82, "class", "btn btn-primary fw-bolder py-4 px-9");
            if (isEditing)
            {
                builder.OpenComponent<SmallSpinner>(83);
                builder.CloseComponent();
            }
            else
            {
                builder.AddContent(84, localizer["Save"].Value);
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Both answers save the edits; Yes passes true as the retry flag to EditAccountInfo and No
        /// passes false.
        /// </summary>
        private void BuildRetryModal(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "swal2-popup swal2-modal swal2-icon-warning swal2-show d-grid");
            builder.AddMarkupContent(2, "<div class=\"swal2-icon swal2-question swal2-icon-show d-flex\"><div class=\"swal2-icon-content\">?</div></div>");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "swal2-html-container text-center mt-10 d-block");
            builder.AddContent(5, localizer["DoYouWantToRetryCustomerCreation"].Value);
            builder.CloseElement();

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "swal2-actions");

            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditAccountInfo(true)));
            builder.AddAttribute(10, "type", "button");
            builder.AddAttribute(11, "class", "swal2-confirm btn btn-primary d-inline-block");
            builder.AddContent(12, localizer["Yes"].Value);
            builder.CloseElement();

            builder.OpenElement(13, "button");
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditAccountInfo(false)));
            builder.AddAttribute(15, "type", "button");
            builder.AddAttribute(16, "class", "swal2-cancel btn btn-active-light d-inline-block");
            builder.AddContent(17, localizer["No"].Value);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Column with label, text input and validation message for one string property; value,
        /// setter and expression must all name the same property, since the expression identifies
        /// the field for validation while the setter performs the write.
        /// </summary>
        private void BuildTextField(RenderTreeBuilder builder, int sequence, string columnCss, string labelCss, string labelKey,
            string value, Action<string> setValue, Expression<Func<string>> valueExpression)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", columnCss);
            BuildLabel(builder, 2, labelCss, labelKey);
            BuildTextInput(builder, 3, value, setValue, valueExpression);
            BuildValidationMessage(builder, 4, valueExpression);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// labelKey is a resource key; the label shows its localized value.
        /// </summary>
        private void BuildLabel(RenderTreeBuilder builder, int sequence, string labelCss, string labelKey)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "label");
            builder.AddAttribute(1, "class", labelCss);
            builder.AddContent(2, localizer[labelKey].Value);
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void BuildTextInput(RenderTreeBuilder builder, int sequence, string value, Action<string> setValue, Expression<Func<string>> valueExpression)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<InputText>(0);
            builder.AddAttribute(1, "class", "form-control");
            builder.AddAttribute(2, "Value", value);
            builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddAttribute(4, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Shows the messages any validator stored for the field named by valueExpression.
        /// </summary>
        private static void BuildValidationMessage(RenderTreeBuilder builder, int sequence, Expression<Func<string>> valueExpression)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "fv-plugins-message-container");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "fv-help-block");
            builder.OpenComponent<ValidationMessage<string>>(4);
            builder.AddAttribute(5, "For", valueExpression);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Runs after OnInitialized, so the form already exists; users without Customer.Manage are
        /// sent to /Forbidden.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            IEnumerable<string> claims = await this.claimsTokenService.GetPermissions();

            if (!claims.Contains("Customer.Manage"))
            {
                navigationManager.NavigateTo("/Forbidden");
            }
        }

        /// <summary>
        /// Builds the edit copy and its context before the first render, which reads editContext.
        /// </summary>
        protected override void OnInitialized()
        {
            SetCustomerToEditToOriginalValues();

            ResetEditContext();
        }

        /// <summary>
        /// Saves the edits: hide the prompt and show the spinner, run local validation, run the API
        /// address check only if that passed, then send the update. A failed check leaves the
        /// dialog open with its messages. A success copies the edits into Customer and rebuilds the
        /// copy and context; an API error reverts the edits and shows the error on the parent. The
        /// flag is passed to the service and picks the success message key.
        /// </summary>
        public async Task EditAccountInfo(bool retryFailedProviderCustomersFromCompanyInfo)
        {
            showRetryModal = false;
            isEditing = true;

            // Validate raises OnValidationRequested, so CustomValidations re-runs the phone, zip
            // and tax id checks together with the data annotations.
            bool isValid = editContext.Validate();

            if (isValid)
            {
                // The address check costs an API call, so it runs only after local checks pass; it
                // also sets invalidAddress.
                isValid = await ValidateAddress();
            }

            if (isValid)
            {
                // Edit account info
                HttpResponseMessage response = await customersService.UpdateAccountInfo(CustomerToEdit, retryFailedProviderCustomersFromCompanyInfo, ComponentCancellationToken);

                // A null response or one without content changes nothing: the dialog stays open
                // with the edits, and only the isEditing reset and refresh below run.
                if (response != null && response.Content != null)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        // Order matters: Customer takes the edited values first, then a fresh copy
                        // is built from Customer, then a new context is bound to that copy.
                        UpdateCustomerValues();

                        SetCustomerToEditToOriginalValues();

                        ResetEditContext();

                        if (retryFailedProviderCustomersFromCompanyInfo)
                        {
                            SetParentSuccessMessage("SuccessEditingAccountInfoAndRetryingCustomers");
                        }
                        else
                        {
                            SetParentSuccessMessage();
                        }
                    }
                    else
                    {
                        // Reverting closes the dialog and refreshes the parent before the error
                        // fields are filled; the refresh at the end shows them.
                        DiscardChanges();

                        await SetParentErrorMessage(response);
                    }

                    ParentPage.editAccountInfo = false;
                }
            }


            // Reached on every path, so the spinner clears even when validation or the address
            // check fails.
            isEditing = false;

            ParentPage.RefreshState();
        }

        /// <summary>
        /// Rebuilds the copy from Customer, dropping every unsaved edit and message, then closes
        /// the dialog through the parent.
        /// </summary>
        public void DiscardChanges()
        {
            SetCustomerToEditToOriginalValues();

            ResetEditContext();

            ParentPage.editAccountInfo = false;
            ParentPage.RefreshState();
        }

        /// <summary>
        /// Runs on each field change: clears only that field's messages in this store, then re-runs
        /// the check that belongs to the field. Names match exactly; for example, a Zip change
        /// re-runs the zip format check and clears invalidAddress, while an AddressLine2 change
        /// does neither.
        /// </summary>
        private void OnFormUpdate(object sender, FieldChangedEventArgs e)
        {
            messageStore.Clear(e.FieldIdentifier);

            if (e.FieldIdentifier.FieldName.Equals("Phone"))
            {
                ValidationsHelper.ValidateCompanyPhoneFormat(CountryValidationRules, CustomerToEdit, editContext, messageStore);
            }

            if (e.FieldIdentifier.FieldName.Equals("Zip"))
            {
                ValidationsHelper.ValidateCompanyZipFormat(CountryValidationRules, CustomerToEdit, editContext, messageStore);
            }

            if (
                e.FieldIdentifier.FieldName.Equals("Zip") ||
                e.FieldIdentifier.FieldName.Equals("AddressLine1") ||
                e.FieldIdentifier.FieldName.Equals("City") ||
                e.FieldIdentifier.FieldName.Equals("State")
            )
            {
                invalidAddress = false;
            }

            if (e.FieldIdentifier.FieldName == "TaxId")
            {
                ValidateTaxId();
            }
        }

        /// <summary>
        /// Runs on each full Validate, including the one during every render: clears the whole
        /// store, then re-runs all three custom checks so no stale message survives.
        /// </summary>
        private void CustomValidations(object sender, ValidationRequestedEventArgs args)
        {
            messageStore.Clear();

            ValidationsHelper.ValidateCompanyPhoneFormat(CountryValidationRules, CustomerToEdit, editContext, messageStore);
            ValidationsHelper.ValidateCompanyZipFormat(CountryValidationRules, CustomerToEdit, editContext, messageStore);
            ValidateTaxId();
        }

        /// <summary>
        /// Sends the edited address and provider instance id to the API; the result both decides
        /// the save and shows or hides the InvalidAddress message.
        /// </summary>
        private async Task<bool> ValidateAddress()
        {
            bool isValid = true;

            isValid = await customersService.ValidateAddress(
                MicrosoftInstance.InstanceProviderId,
                CustomerToEdit.AddressLine1, CustomerToEdit.AddressLine2,
                CustomerToEdit.City, CustomerToEdit.State,
                CustomerToEdit.Zip, CustomerToEdit.Country,
                ComponentCancellationToken
            );

            invalidAddress = !isValid;

            return isValid;
        }

        /// <summary>
        /// Builds a new CustomerViewModel holding only Id and the fields this form edits, each
        /// string built anew from Customer, so typing into the form does not change Customer. Every
        /// other property of the copy keeps its default.
        /// </summary>
        public void SetCustomerToEditToOriginalValues()
        {
            // Only set the properties we edit here
            CustomerToEdit = new CustomerViewModel
            {
                Id = Customer.Id,
                // Company
                CompanyName = new string(Customer.CompanyName),
                AddressLine1 = new string(Customer.AddressLine1),
                AddressLine2 = new string(Customer.AddressLine2),
                City = new string(Customer.City),
                State = new string(Customer.State),
                Country = new string(Customer.Country),
                Zip = new string(Customer.Zip),
                TaxId = new string(Customer.TaxId),
                // Primary contact
                FirstName = new string(Customer.FirstName),
                MiddleName = new string(Customer.MiddleName),
                LastName = new string(Customer.LastName),
                Email = new string(Customer.Email),
                Phone = new string(Customer.Phone)
            };
        }

        /// <summary>
        /// Writes the edited fields back into Customer; Id is left as it is.
        /// </summary>
        public void UpdateCustomerValues()
        {
            Customer.CompanyName = new string(CustomerToEdit.CompanyName);
            Customer.AddressLine1 = new string(CustomerToEdit.AddressLine1);
            Customer.AddressLine2 = new string(CustomerToEdit.AddressLine2);
            Customer.City = new string(CustomerToEdit.City);
            Customer.State = new string(CustomerToEdit.State);
            Customer.Country = new string(CustomerToEdit.Country);
            Customer.Zip = new string(CustomerToEdit.Zip);
            Customer.TaxId = new string(CustomerToEdit.TaxId);
            Customer.FirstName = new string(CustomerToEdit.FirstName);
            Customer.MiddleName = new string(CustomerToEdit.MiddleName);
            Customer.LastName = new string(CustomerToEdit.LastName);
            Customer.Email = new string(CustomerToEdit.Email);
            Customer.Phone = new string(CustomerToEdit.Phone);
        }

        /// <summary>
        /// A new EditContext is needed whenever CustomerToEdit is replaced, since a context tracks
        /// a single model; both handlers and a new message store are attached to the new context,
        /// and the old one is dropped.
        /// </summary>
        public void ResetEditContext()
        {
            editContext = new EditContext(CustomerToEdit);
            editContext.OnFieldChanged += OnFormUpdate;
            editContext.OnValidationRequested += CustomValidations;

            // Create a ValidationMessageStore instance
            messageStore = new ValidationMessageStore(editContext);
        }

        /// <summary>
        /// Reads the error body, or a status-reason fallback when the body holds none, then
        /// overwrites its localized text with a generic message while keeping the other details.
        /// </summary>
        private async Task SetParentErrorMessage(HttpResponseMessage response)
        {
            ParentPage.errorResponse = await ErrorResponseViewModel.ReadFromAsync(response);

            ParentPage.errorResponse.LocalizedDescription = localizer["ErrorEditingAccountInfo"];
            ParentPage.showErrorMessage = true;
        }

        /// <summary>
        /// message is a resource key; the default is used for a plain save, the other key after a
        /// save with retry.
        /// </summary>
        private void SetParentSuccessMessage(string message = "SuccessEditingAccountInfo")
        {
            ParentPage.successResponse = localizer[message];
            ParentPage.showSuccessMessage = true;
        }

        /// <summary>
        /// Treats missing rules, or rules without a DefaultCulture, as still loading.
        /// </summary>
        private bool CheckCountryRulesLoading()
        {
            return CountryValidationRules == null || string.IsNullOrWhiteSpace(CountryValidationRules.DefaultCulture);
        }

        /// <summary>
        /// Submit handler. If any provider customer is Failed with InvalidCompanyInfo, it shows the
        /// retry prompt and waits for the user; otherwise it saves at once without retry. Example:
        /// one Failed with InvalidCompanyInfo among two gives the prompt; one Failed with another
        /// error gives a direct save.
        /// </summary>
        public async Task RetryProviderCustomerCreation()
        {
            if (ParentPage.Customer.ProviderCustomers.Values.Any(x =>
                x.Status.Equals(EntityStatus.Failed) &&
                x.CustomerCreationError.Equals(CustomerCreationError.InvalidCompanyInfo)
            ))
            {
                showRetryModal = true;
            } 
            else
            {
                await EditAccountInfo(false);
            }
        }

        /// <summary>
        /// A blank or whitespace TaxId is an error only when the rules require it; a non-blank one
        /// is checked against the rules' regex when one is set. Regex.Match succeeds on a match
        /// anywhere, so a pattern [0-9]+ accepts AB12 unless anchored with ^ and $.
        /// </summary>
        private void ValidateTaxId()
        {
            if (!string.IsNullOrWhiteSpace(CustomerToEdit.TaxId))
            {
                if (!string.IsNullOrWhiteSpace(CountryValidationRules.CustomerOrganizationRegistrationNumberRegex))
                {
                    // Perform validation against the regular expression
                    if (!Regex.Match(CustomerToEdit.TaxId, CountryValidationRules.CustomerOrganizationRegistrationNumberRegex).Success)
                    {
                        messageStore.Add(editContext.Field("TaxId"), localizer["TaxIdNotValid"]);
                    }
                }
            }
            else
            {
                if (CountryValidationRules.CustomerOrganizationRegistrationNumberRequired)
                {
                    messageStore.Add(editContext.Field("TaxId"), localizer["TaxIdRequired"]);
                }
            }
        }
    }
}
