/*
 * Shows a modal form that requests a price-list report file for one provider instance, offer
 * category and market, and then reports the outcome in an error or success modal.
 * OnInitializedAsync checks permissions, reads the user's role and context id, and loads candidate
 * provider instances. A reseller (by role or by parameter) gets the instances behind its
 * successful provider links, and other users get all instances. The list is then narrowed to the
 * customer's instances when a customer is involved. InitReportFileGeneration trims the list and
 * picks defaults, a parent calls OpenModal to show the form, and HandleSubmit posts the model to
 * the offers service.
 */
using System.Linq.Expressions;
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.ViewModels.Offers;
using BaseRazorClassLibrary.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using BaseRazorClassLibrary.Services;
using Newtonsoft.Json;
using Spa.Services;
using Spa.ViewModels.Providers;
using BaseRazorClassLibrary.ViewModels.Resellers;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.ResourceFiles;

namespace Spa.Pages.Offers
{
    [Layout(typeof(BaseRazorClassLibrary.Shared.Layouts.PrivateLayout))]
    public class PriceListReportModal : ComponentWithCancellationToken, IDisposable
    {
        /// <summary>
        /// Injected services. claimsTokenService supplies the permissions, the role name, the
        /// context id and the context reseller id that drive which provider instances are loaded.
        /// </summary>
        [Inject] private ICustomersService customersService { get; set; }
        [Inject] private IClaimsTokenService claimsTokenService { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private IResellersService resellersService { get; set; }
        [Inject] private IProvidersService providersService { get; set; }
        [Inject] private IOffersService offersService { get; set; }
        [Inject] private IStringLocalizer<Resources> localizer { get; set; }

        /// <summary>
        /// These two parameters are copied into the model only during OnInitializedAsync. OpenModal
        /// later overwrites both with its own arguments, so the values passed there win when the
        /// form is shown.
        /// </summary>
        [Parameter] public Guid? ResellerId { get; set; }
        [Parameter] public Guid? CustomerId { get; set; }

        /// <summary>
        /// Stays null until OpenModal creates it for the current model. The form branch renders
        /// only after OpenModal has set the visibility flag, so EditForm never receives a null
        /// context.
        /// </summary>
        private EditContext editContext;
        /// <summary>
        /// Model bound to the three selects. HandleSubmit replaces it with a fresh instance after
        /// any response with content, which clears the provider, category, market and both ids
        /// until OpenModal fills them again.
        /// </summary>
        private PriceListReportFileViewModel generateReportFile = new();
        
        /// <summary>
        /// Candidate provider instances. InitReportFileGeneration removes entries in place, so
        /// repeated calls can only shrink the list, never restore it.
        /// </summary>
        private List<ProviderInstanceViewModel> providerInstances = new();
        /// <summary>
        /// Fixed offer types, set during initialization. They serve both as the category options
        /// and as the filter that decides which provider instances are kept.
        /// </summary>
        private List<OfferType> offerTypes = new();
        /// <summary>
        /// Sorted supported countries of the selected instance. The list is empty until
        /// GetProviderInstanceMarkets runs.
        /// </summary>
        private List<string> availableMarkets = new();
        /// <summary>
        /// True while the create request is pending. It disables the close, discard and submit
        /// buttons and swaps the submit label for the progress text.
        /// </summary>
        private bool isSubmitting;

        private bool showSuccessMessage;
        private bool showErrorMessage;
        /// <summary>
        /// Controls only the form. The error and success modals are always in the render tree and
        /// use their own Show flags.
        /// </summary>
        private bool showGeneratePriceListReportModal;

        /// <summary>
        /// While true, a spinner is drawn in place of the form.
        /// </summary>
        private bool isInitializing;
        private ErrorResponseViewModel? errorResponse;
        private string? successResponse;
        private UserRole? userRole;

        /// <summary>
        /// Draws the spinner or the form only while the form flag is set, then always appends the
        /// error and success modals. Their OnClosed callbacks clear the matching flag, and the
        /// callback's automatic re-render hides them.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (showGeneratePriceListReportModal)
            {
                if (isInitializing)
                {
                    __builder.OpenElement(0, "div");
                    __builder.AddAttribute(1, "class", "d-flex justify-content-center pt-10 mb-10");
                    __builder.OpenComponent<PageSpinner>(2);
                    __builder.CloseComponent();
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(3, "div");
                    __builder.AddAttribute(4, "class", "swal2-container swal2-center swal2-backdrop-show");
                    __builder.OpenElement(5, "div");
                    __builder.AddAttribute(6, "class", "modal d-block");
                    __builder.OpenElement(7, "div");
                    __builder.AddAttribute(8, "class", "modal-dialog modal-dialog-centered grid-center w-500px");
                    __builder.OpenElement(9, "div");
                    __builder.AddAttribute(10, "class", "modal-content mb-7 mb-xl-10");
                    __builder.OpenComponent<EditForm>(11);
                    __builder.AddAttribute(12, "EditContext", editContext);
                    // EditForm calls HandleSubmit only after validation of the edit context
                    // succeeds.
                    __builder.AddAttribute(13, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleSubmit));
                    // The EditContext argument is ignored. BuildReportForm reads the component's
                    // own fields, which refer to the same model.
                    __builder.AddAttribute(14, "ChildContent", (RenderFragment<EditContext>)(context => BuildReportForm));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }

            __builder.OpenComponent<ErrorModal>(15);
            __builder.AddAttribute(16, "Message", errorResponse?.LocalizedDescription);
            __builder.AddAttribute(17, "CorrelationId", errorResponse?.CorrelationId);
            __builder.AddAttribute(18, "Show", showErrorMessage);
            __builder.AddAttribute(19, "OnClosed", EventCallback.Factory.Create(this, () => { showErrorMessage = false; }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(20, "\n");
            __builder.OpenComponent<SuccessModal>(21);
            __builder.AddAttribute(22, "Message", successResponse);
            __builder.AddAttribute(23, "Show", showSuccessMessage);
            __builder.AddAttribute(24, "OnClosed", EventCallback.Factory.Create(this, () => { showSuccessMessage = false; }));
            __builder.CloseComponent();
        }

        /// <summary>
        /// Builds the header, three labelled selects each followed by its validation message, and
        /// the footer buttons. ObjectGraphDataAnnotationsValidator applies the model's data
        /// annotations, nested objects included.
        /// </summary>
        private void BuildReportForm(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ObjectGraphDataAnnotationsValidator>(0);
            builder.CloseComponent();
            builder.AddMarkupContent(1, "\n");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "modal-header");
            builder.OpenElement(4, "h3");
            builder.AddAttribute(5, "class", "modal-title");
            builder.AddContent(6, localizer["GeneratePriceListReport"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(7, "\n");
            // Header close icon. Like the footer Discard button, it asks for confirmation and then
            // calls DiscardChanges, which hides the form without resetting the model.
            builder.OpenComponent<ButtonWithConfirmationDialog>(8);
            builder.AddAttribute(9, "ButtonCss", "btn btn-icon btn-sm btn-active-light-primary ms-2");
            builder.AddAttribute(10, "ButtonDisabled", isSubmitting);
            builder.AddAttribute(11, "ConfirmationMessage", localizer["AreYouSureYouWantToDiscard"].Value);
            builder.AddAttribute(12, "ConfirmationYesAction", EventCallback.Factory.Create(this, DiscardChanges));
            builder.AddAttribute(13, "IconType", IconType.Default);
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(closeBuilder =>
            {
                closeBuilder.OpenComponent<CloseButton>(0);
                closeBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(15, "\n");

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "modal-body p-9");

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "row mb-4");
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "fv-row fv-plugins-icon-container");
            builder.OpenElement(22, "label");
            builder.AddAttribute(23, "class", "form-label required fw-bold fs-6");
            builder.AddContent(24, localizer["ProviderInstance"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(25, "\n");
            builder.OpenComponent<InputSelect<Guid>>(26);
            builder.AddAttribute(27, "Value", generateReportFile.ProviderInstanceId);
            // A custom change handler is used instead of a plain assignment. Picking an instance
            // must also reload the market list and may preset the market.
            builder.AddAttribute(28, "ValueChanged", EventCallback.Factory.Create<Guid>(this, ChangeProviderInstanceId));
            // The expression tells the EditContext which model field this input is, so its
            // validation state and message attach to ProviderInstanceId.
            builder.AddAttribute(29, "ValueExpression", (Expression<Func<Guid>>)(() => generateReportFile.ProviderInstanceId));
            builder.AddAttribute(30, "class", "form-select mb-1");
            builder.AddAttribute(31, "ChildContent", (RenderFragment)BuildProviderInstanceOptions);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(32, "\n");
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "fv-plugins-message-container");
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "fv-help-block");
            // AddValidationMessage takes sequences 37 and 38, so the next literal sequence is 39.
            // The same gap is left after 59 and after 81.
            AddValidationMessage(builder, 37, () => generateReportFile.ProviderInstanceId);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(39, "\n");

            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "row mb-4");
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "fv-row fv-plugins-icon-container");
            builder.OpenElement(44, "label");
            builder.AddAttribute(45, "class", "form-label required fw-bold fs-6");
            builder.AddContent(46, localizer["Category"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(47, "\n");
            builder.OpenComponent<InputSelect<string>>(48);
            builder.AddAttribute(49, "class", "form-select mb-1");
            builder.AddAttribute(50, "Value", generateReportFile.OfferType);
            // Stores the option's value, which BuildOfferTypeOptions sets to the OfferType name.
            builder.AddAttribute(51, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { generateReportFile.OfferType = value; }));
            builder.AddAttribute(52, "ValueExpression", (Expression<Func<string>>)(() => generateReportFile.OfferType));
            builder.AddAttribute(53, "ChildContent", (RenderFragment)BuildOfferTypeOptions);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(54, "\n");
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "fv-plugins-message-container");
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "fv-help-block");
            AddValidationMessage(builder, 59, () => generateReportFile.OfferType);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(61, "\n");

            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "class", "row");
            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "fv-row fv-plugins-icon-container");
            builder.OpenElement(66, "label");
            builder.AddAttribute(67, "class", "form-label required fw-bold fs-6");
            builder.AddContent(68, localizer["Market"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(69, "\n");
            builder.OpenComponent<InputSelect<string>>(70);
            builder.AddAttribute(71, "class", "form-select mb-1");
            builder.AddAttribute(72, "Value", generateReportFile.Market);
            builder.AddAttribute(73, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { generateReportFile.Market = value; }));
            builder.AddAttribute(74, "ValueExpression", (Expression<Func<string>>)(() => generateReportFile.Market));
            builder.AddAttribute(75, "ChildContent", (RenderFragment)BuildMarketOptions);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(76, "\n");
            builder.OpenElement(77, "div");
            builder.AddAttribute(78, "class", "fv-plugins-message-container");
            builder.OpenElement(79, "div");
            builder.AddAttribute(80, "class", "fv-help-block");
            AddValidationMessage(builder, 81, () => generateReportFile.Market);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Closes the modal-body element that wraps the three rows.
            builder.CloseElement();
            builder.AddMarkupContent(83, "\n");

            builder.OpenElement(84, "div");
            builder.AddAttribute(85, "class", "model-footer card-footer d-flex justify-content-center py-6 px-9");
            builder.OpenComponent<ButtonWithConfirmationDialog>(86);
            builder.AddAttribute(87, "ButtonCss", "btn btn-light me-2");
            builder.AddAttribute(88, "ButtonDisabled", isSubmitting);
            builder.AddAttribute(89, "ConfirmationMessage", localizer["AreYouSureYouWantToDiscard"].Value);
            builder.AddAttribute(90, "ConfirmationYesAction", EventCallback.Factory.Create(this, DiscardChanges));
            builder.AddAttribute(91, "IconType", IconType.Default);
            builder.AddAttribute(92, "ChildContent", (RenderFragment)(discardBuilder =>
            {
                discardBuilder.AddContent(0, localizer["Discard"].Value);
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(93, "\n");
            builder.OpenElement(94, "button");
            builder.AddAttribute(95, "type", "submit");
            builder.AddAttribute(96, "class", "btn btn-primary fw-bolder py-4 px-9");
            // IsValid only checks OfferType and Market for null. The button stays disabled until
            // both hold a value, and also while a request is pending.
            builder.AddAttribute(97, "disabled", !IsValid() || isSubmitting);
            builder.OpenElement(98, "span");
            // Exactly one of the two spans is visible. The label hides while submitting, and the
            // progress span switches from d-none to d-flex.
            builder.AddAttribute(99, "class", "indicator-label " + (isSubmitting ? "d-none" : string.Empty));
            builder.AddContent(100, localizer["Submit"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(101, "\n");
            builder.OpenElement(102, "span");
            builder.AddAttribute(103, "class", "indicator-progress " + (isSubmitting ? "d-flex" : "d-none"));
            builder.AddAttribute(104, "disabled", isSubmitting);
            builder.AddContent(105, localizer["Submitting"].Value);
            builder.AddMarkupContent(106, "\n");
            builder.OpenComponent<SmallSpinner>(107);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// One option per candidate instance, keyed by its Id to match the Guid select. The text is
        /// alias plus provider name, which needs Provider to be non-null.
        /// </summary>
        private void BuildProviderInstanceOptions(RenderTreeBuilder builder)
        {
            foreach (var instance in providerInstances)
            {
                builder.OpenElement(0, "option");
                builder.AddAttribute(1, "value", instance.Id);
                builder.AddContent(2, $"{instance.Alias} ({instance.Provider.Name})");
                builder.CloseElement();
            }
        }

        /// <summary>
        /// The option value is the OfferType name, matching the string stored in the model. The
        /// same name is the localization key for the visible text.
        /// </summary>
        private void BuildOfferTypeOptions(RenderTreeBuilder builder)
        {
            foreach (var offerType in offerTypes)
            {
                builder.OpenElement(0, "option");
                builder.AddAttribute(1, "value", offerType.Name);
                builder.AddContent(2, localizer[offerType.Name].Value);
                builder.CloseElement();
            }
        }

        /// <summary>
        /// A placeholder option with an empty value comes first. It is followed by each supported
        /// country, used as both value and text.
        /// </summary>
        private void BuildMarketOptions(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "option");
            builder.AddAttribute(1, "value", string.Empty);
            builder.AddAttribute(2, "class", "text-muted");
            builder.AddContent(3, localizer["SelectAnOption"].Value);
            builder.CloseElement();

            foreach (var market in availableMarkets)
            {
                builder.OpenElement(4, "option");
                builder.AddAttribute(5, "value", market);
                builder.AddContent(6, market);
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Uses two sequence numbers, sequence and sequence + 1, so callers must leave the next
        /// number free.
        /// </summary>
        private static void AddValidationMessage<TValue>(RenderTreeBuilder builder, int sequence, Expression<Func<TValue>> field)
        {
            builder.OpenComponent<ValidationMessage<TValue>>(sequence);
            builder.AddAttribute(sequence + 1, "For", field);
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the candidate list and defaults before OpenModal can run. The steps are:
        /// permissions, then role and context, then offer types, then loading instances, then
        /// customer narrowing, then defaults. Each later step depends on the list the earlier ones
        /// produced.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            isInitializing = true;
            generateReportFile.ResellerId = ResellerId;
            generateReportFile.CustomerId = CustomerId;

            var permissions = await claimsTokenService.GetPermissions();
            // Both permissions are required. Requesting the Forbidden page does not return from
            // this method, so loading still continues afterwards.
            if (!permissions.Contains("Offer.View") || !permissions.Contains("Reporting.View"))
            {
                NavigationManager.NavigateTo("/Forbidden", false, false);
            }

            var roleName = await claimsTokenService.GetUserRole();
            userRole = UserRole.FromName(roleName);
            // For a Reseller user this id is used as the reseller id. For customer narrowing it is
            // the fallback customer id.
            var contextId = await claimsTokenService.GetUserContextId();
            
            offerTypes = new List<OfferType>
            {
                OfferType.License,
                OfferType.SoftwareSubscription,
                OfferType.PerpetualSoftware,
                OfferType.AzureReservation
            };

            // Taken when the user is a Reseller or a ResellerId was passed in. A Reseller user
            // always uses its own context id, even if a ResellerId parameter is set.
            if (userRole.Equals(UserRole.Reseller) || (generateReportFile != null && generateReportFile.ResellerId.HasValue))
            {
                var resellerId = userRole.Equals(UserRole.Reseller) ? contextId!.Value : generateReportFile.ResellerId!.Value;
                var reseller = await resellersService.GetResellerById(resellerId, ComponentCancellationToken);
                // Only provider links with Success status contribute. Each instance is then
                // fetched one request at a time, in link order.
                var successfulProviderResellers = reseller.ProviderResellers
                    .Where(x => x.Status.Equals(EntityStatus.Success));

                foreach (var providerReseller in successfulProviderResellers)
                {
                    var providerInstance = await providersService.GetProviderInstanceById(providerReseller.ProviderInstanceId, ComponentCancellationToken);
                    providerInstances.Add(providerInstance);
                }
            }
            else if (!userRole.Equals(UserRole.Reseller))
            {
                providerInstances = (await providersService.GetAllProviderInstances(ComponentCancellationToken))?.ToList();
            }

            // Narrowing applies when a CustomerId was passed in or the user is a Customer. For
            // example, a Customer user with no CustomerId is narrowed by its own context id.
            if ((generateReportFile != null && generateReportFile.CustomerId.HasValue) || (userRole != null && userRole.Equals(UserRole.Customer)))
            {
                providerInstances = await FilterCustomerProviderInstancesAsync(providerInstances, generateReportFile.CustomerId ?? contextId);
            }
            
            // Defaults are chosen only when instances remain. Otherwise OpenModal later shows the
            // no-provider-instances error instead of the form.
            if (providerInstances != null && providerInstances.Count > 0)
            {
                InitReportFileGeneration();
            }

            isInitializing = false;
        }

        /// <summary>
        /// Entry point for the parent component. When no instances remain, it shows the error modal
        /// and keeps the form hidden. Otherwise it re-applies defaults, sets the ids, creates a
        /// fresh EditContext so earlier validation messages are dropped, and re-renders.
        /// </summary>
        public void OpenModal(Guid? resellerId, Guid? customerId)
        {
            if (providerInstances == null || providerInstances.Count == 0)
            {
                errorResponse = new ErrorResponseViewModel { LocalizedDescription = localizer["PriceListReportNoProviderInstancesFound"] };
                showErrorMessage = true;
                DiscardChanges();

                // Needed because this public method runs outside the component's own event
                // handlers, so no automatic re-render follows it.
                RefreshComponent();
                return;
            }

            isInitializing = true;
            showGeneratePriceListReportModal = true;

            // Resets the provider to the first candidate and the category to License, and reloads
            // the markets. The market is reset only when the instance's own country is supported;
            // otherwise Market keeps its previous value, which is null on a fresh model.
            InitReportFileGeneration();

            generateReportFile.ResellerId = resellerId;
            generateReportFile.CustomerId = customerId;

            editContext = new EditContext(generateReportFile);

            isInitializing = false;
            RefreshComponent();
        }

        /// <summary>
        /// The form closes only when a response with content arrives. A null response or missing
        /// content shows a generic error while the form stays open with its values, so the user can
        /// submit again.
        /// </summary>
        public async Task HandleSubmit()
        {
            isSubmitting = true;

            var response = await offersService.CreatePriceListReportFile(generateReportFile, ComponentCancellationToken);

            if (response is not null && response.Content is not null)
            {
                showGeneratePriceListReportModal = false;
                if (response.IsSuccessStatusCode)
                {
                    // This must run before the model is replaced below, because the message choice
                    // reads the model's ResellerId and CustomerId.
                    successResponse = GetSuccessMessageForSubmitModal();
                    showSuccessMessage = true;
                }
                else
                {
                    showErrorMessage = true;
                    // The error details, including the correlation id, come from the response
                    // body. The description is then replaced with a localized message.
                    errorResponse = await ErrorResponseViewModel.ReadFromAsync(response);
                    errorResponse!.LocalizedDescription = localizer["ErrorGeneratingPriceListReportFile"];
                }

                generateReportFile = new PriceListReportFileViewModel();
            }
            else
            {
                showErrorMessage = true;
                // No response body exists here, so the correlation id is set to an empty string.
                errorResponse = new ErrorResponseViewModel { LocalizedDescription = localizer["ErrorGeneratingPriceListReportFile"], CorrelationId = string.Empty };
            }

            isSubmitting = false;

            return;
        }

        /// <summary>
        /// Picks the context variant when the model has a CustomerId, the user is a Customer, or a
        /// CSP user has a ResellerId set. For example, a CSP with ResellerId set gets the context
        /// text, and a CSP with neither id gets the generic text.
        /// </summary>
        private string GetSuccessMessageForSubmitModal()
        {
            var successMessage = localizer["GeneratePriceListReportSuccess"];
        
            var userIsCsp = (userRole != null) && userRole.Equals(UserRole.CSP);
            if ((generateReportFile?.CustomerId.HasValue == true || (userRole != null && userRole.Equals(UserRole.Customer))) ||
                (userIsCsp && generateReportFile?.ResellerId.HasValue == true))
            {
                successMessage = localizer["GeneratePriceListReportSuccessThroughCustomerOrResellerContext"];
            }

            return successMessage;
        }

        private void ChangeProviderInstanceId(Guid providerInstanceId)
        {
            generateReportFile.ProviderInstanceId = providerInstanceId;
            // Storing the id first keeps the select's bound value in step before the markets are
            // rebuilt.
            GetProviderInstanceMarkets(providerInstanceId);
        }

        /// <summary>
        /// The id must belong to providerInstances; otherwise the lookup yields null and the
        /// property access throws. For a provider named Microsoft, ProviderData is read as JSON,
        /// and its Country presets Market when that country is supported. The market list is always
        /// rebuilt from SupportedCountries, sorted ascending.
        /// </summary>
        private void GetProviderInstanceMarkets(Guid providerInstanceId)
        {
            var providerInstance = providerInstances.Where(x => x.Id.Equals(providerInstanceId)).FirstOrDefault();
            if (providerInstance.Provider.Name.Equals("Microsoft"))
            {
                var microsoftProviderInstanceData = JsonConvert.DeserializeObject<Microsoft.RazorClassLibrary.ViewModels.ProviderInstanceViewModel>(providerInstance.ProviderData);
                if (providerInstance.SupportedCountries.Contains(microsoftProviderInstanceData.Country))
                {
                    generateReportFile.Market = microsoftProviderInstanceData.Country;
                }
            }

            availableMarkets = providerInstance.SupportedCountries
                .OrderBy(country => country)
                .ToList();
        }

        /// <summary>
        /// A null check only, used to enable the submit button. Field rules are enforced by the
        /// data annotations validator.
        /// </summary>
        private bool IsValid()
        {
            return generateReportFile.OfferType != null && generateReportFile.Market != null;
        }

        /// <summary>
        /// Only hides the form. The model keeps its values, and the next OpenModal resets the
        /// defaults.
        /// </summary>
        private void DiscardChanges()
        {
            showGeneratePriceListReportModal = false;
        }

        private void RefreshComponent()
        {
            StateHasChanged();
        }

        private void InitReportFileGeneration()
        {
            // Keeps instances whose provider is named Microsoft and which share at least one offer
            // type with offerTypes. For example, from a Microsoft instance offering License,
            // another provider offering License, and a Microsoft instance offering none of the
            // four types, only the first remains.
            providerInstances.RemoveAll(x => !x.OfferTypes.Intersect(offerTypes).Any() || !x.Provider.Name.Equals("Microsoft"));
            if (providerInstances.Count == 0) return;
            // first element as default option
            generateReportFile.ProviderInstanceId = providerInstances.FirstOrDefault().Id;
            
            GetProviderInstanceMarkets(generateReportFile.ProviderInstanceId);
            
            // The category always resets to License, whatever was chosen before.
            generateReportFile.OfferType = OfferType.License.Name;
        }

        /// <summary>
        /// Returns the input unchanged when the list or customerId is null. A missing customer, or
        /// one with no provider customers, yields an empty list. Otherwise only non-null instances
        /// the customer has a provider customer for are kept, in their original order.
        /// </summary>
        private async Task<List<ProviderInstanceViewModel>> FilterCustomerProviderInstancesAsync(List<ProviderInstanceViewModel> providersInstances, Guid? customerId)
        {
            // The reseller id from the user's claims goes along with the customer lookup.
            var resellerId = await claimsTokenService.GetUserContextResellerId();

            var filteredProviderInstances = providersInstances;
            if (providersInstances != null && customerId != null)
            {
                var customer = await customersService.GetCustomerById(customerId.Value, resellerId, ComponentCancellationToken);
                if (customer == null || customer.ProviderCustomers == null)
                {
                    return new List<ProviderInstanceViewModel>();
                }

                filteredProviderInstances = new();
                foreach (var item in providersInstances)
                {
                    if (item != null && customer.HasProviderCustomerByProviderInstanceId(item.Id))
                    {
                        filteredProviderInstances.Add(item);
                    }
                }
            }
            return filteredProviderInstances;
        }
    }
}
