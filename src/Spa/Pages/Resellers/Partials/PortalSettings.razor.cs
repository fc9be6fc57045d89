/*
 * Shows a reseller's portal settings card, where a custom domain can be entered, registered and
 * then validated. OnInitializedAsync checks access, copies the reseller's saved domain and status
 * into a local view model bound to an EditContext, and loads DNS records when the saved status is
 * AwaitingUserInput. BuildRenderTree then uses that status to choose the loading spinner, the DNS
 * table, whether the input is locked and which of the two submit buttons appear. Both buttons
 * submit the same form: each click handler sets isConfigure before the submit reaches
 * HandleSubmit. HandleSubmit either opens a confirmation overlay or calls RegisterCustomDomain,
 * which picks the service call from isConfigure and reports the result through the success or
 * error modal.
 */
using BaseRazorClassLibrary.Constants;
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels;
using BaseRazorClassLibrary.ViewModels.Resellers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using System.Linq.Expressions;
using System.Net.Http.Json;
using System.Text.RegularExpressions;

namespace Spa.Pages.Resellers.Partials
{
    [Layout(typeof(PrivateLayout))]
    public class PortalSettings : ComponentWithCancellationToken
    {
        [Inject]
        private IConfiguration _configuration { get; set; }

        [Inject]
        private IResellersService _resellerService { get; set; }

        [Inject]
        private IClaimsTokenService claimsTokenService { get; set; }

        [Inject]
        private NavigationManager navigationManager { get; set; }

        [Inject]
        private IStringLocalizer<Resources> localizer { get; set; }

        /// <summary>
        /// Supplies the reseller Id and the saved domain. It is dereferenced during initialization,
        /// so it must be set before the component initializes.
        /// </summary>
        [Parameter]
        public ResellerViewModel Reseller { get; set; }
        /// <summary>
        /// Editable copy of the domain and its status. It is the EditContext model, and its Status
        /// decides most of the layout below.
        /// </summary>
        public CustomDomainViewModel CustomDomain;

        /// <summary>
        /// Created once in OnInitializedAsync around CustomDomain. The form, its validator and the
        /// ValidationMessage all work against this instance.
        /// </summary>
        public EditContext editContext;
        private ErrorResponseViewModel errorResponse;
        /// <summary>
        /// Stays null unless GetRequiredDNSRecords fetched records. A null value hides the DNS
        /// table.
        /// </summary>
        private List<DNSRecord> dnsRecords;
        /// <summary>
        /// Null until the user edits the input. After that it holds the result of the dot check in
        /// ValidateCustomDomain.
        /// </summary>
        private bool? validDomain;
        private bool isSubmitting = false;
        private bool showSuccessMessage = false;
        private bool showErrorMessage = false;
        /// <summary>
        /// True after a Register click and false after a Validate click. It selects the service
        /// call, the success and error texts, and which button shows its spinner.
        /// </summary>
        private bool isConfigure;
        /// <summary>
        /// Starts true, so the first render shows a spinner instead of the form until
        /// OnInitializedAsync finishes.
        /// </summary>
        private bool isInitializing = true;
        private bool showConfirmMessage = false;
        private string successMessage;

        /// <summary>
        /// Sequence numbers are fixed per source position so the renderer can diff between renders.
        /// Any element added here needs its own unused number. Numbers 50 to 58 repeat for each DNS
        /// row, which is allowed inside a loop.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card card-flush mb-6 mb-xl-9");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card-header align-items-center py-5 gap-2 gap-md-5");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "card-title flex-column mb-0");
            builder.OpenElement(6, "h3");
            builder.AddContent(7, localizer["PortalSettings"]);
            builder.CloseElement();
            builder.AddMarkupContent(8, "\n            ");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "text-muted fs-7 fw-normal");
            // The localized text has a placeholder replaced and is then emitted as raw markup, so
            // any HTML in the resource string renders without escaping.
            builder.AddContent(11, new MarkupString(localizer["PortalSettingsDescription"].Value.Replace("{articleLink}", "https://support.example/portal/en/kb/articles/create-reseller-portal")));
            builder.CloseElement();
            builder.CloseElement();
            // The badge appears only once a status exists. Its CSS class comes from a status-keyed
            // mapper, and its text is the localized status Name.
            if (CustomDomain?.Status != null)
            {
                builder.OpenElement(12, "span");
                builder.AddAttribute(13, "class", "badge fs-4 " + MappersToCss.CustomDomainStatusMapper[CustomDomain.Status]);
                builder.AddContent(14, localizer[CustomDomain.Status.Name]);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.AddMarkupContent(15, "\n    ");
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "card-body pt-0 pb-5");
            builder.AddMarkupContent(18, "<div class=\"separator separator-dashed mb-7\"></div>");
            if (isInitializing)
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "d-flex justify-content-center");
                builder.OpenComponent<LoadingSpinner>(21);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                // The table needs both fetched records and a status of AwaitingUserInput or
                // Failed. Records are only fetched when the saved status is AwaitingUserInput, so
                // after a fresh load in the Failed state dnsRecords is still null and the table
                // stays hidden.
                if (dnsRecords != null && CustomDomain?.Status != null
                    && (CustomDomain.Status.Equals(CustomDomainStatus.AwaitingUserInput) || CustomDomain.Status.Equals(CustomDomainStatus.Failed)))
                {
                    builder.OpenElement(22, "div");
                    builder.AddAttribute(23, "class", "fv-row row mb-8");
                    builder.OpenComponent<Notice>(24);
                    builder.AddComponentParameter(25, "Type", NoticeType.Info);
                    builder.AddAttribute(26, "ChildContent", (RenderFragment)(noticeBuilder =>
                    {
                        noticeBuilder.AddContent(27, localizer["CustomDomainDescription"]);
                    }));
                    builder.CloseComponent();
                    builder.AddMarkupContent(28, "\n                    ");
                    builder.OpenElement(29, "div");
                    builder.AddAttribute(30, "class", "table-responsive");
                    builder.OpenElement(31, "table");
                    builder.AddAttribute(32, "class", "table align-middle table-row-dashed fs-6 gy-5 ");
                    builder.OpenElement(33, "thead");
                    builder.OpenElement(34, "tr");
                    builder.AddAttribute(35, "class", "text-start text-gray-400 fw-bolder fs-7 text-uppercase gs-0");
                    builder.OpenElement(36, "th");
                    builder.AddAttribute(37, "class", "min-w-100px");
                    builder.AddContent(38, localizer["Type"]);
                    builder.CloseElement();
                    builder.AddMarkupContent(39, "\n                                    ");
                    builder.OpenElement(40, "th");
                    builder.AddAttribute(41, "class", "min-w-200px");
                    builder.AddContent(42, localizer["Hostname"]);
                    builder.CloseElement();
                    builder.AddMarkupContent(43, "\n                                    ");
                    builder.OpenElement(44, "th");
                    builder.AddAttribute(45, "class", "min-w-200px");
                    builder.AddContent(46, localizer["Value"]);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(47, "\n                            ");
                    builder.OpenElement(48, "tbody");
                    builder.AddAttribute(49, "class", "fw-bold text-gray-600");
                    // One row per record, in the order the service returned them, with its Type,
                    // Name and Value.
                    foreach (var record in dnsRecords)
                    {
                        builder.OpenElement(50, "tr");
                        builder.OpenElement(51, "td");
                        builder.AddContent(52, record.Type);
                        builder.CloseElement();
                        builder.AddMarkupContent(53, "\n                                        ");
                        builder.OpenElement(54, "td");
                        builder.AddContent(55, record.Name);
                        builder.CloseElement();
                        builder.AddMarkupContent(56, "\n                                        ");
                        builder.OpenElement(57, "td");
                        builder.AddContent(58, record.Value);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // OnSubmit is used rather than OnValidSubmit, so HandleSubmit runs on every submit
                // whether or not the annotations pass.
                builder.OpenComponent<EditForm>(59);
                builder.AddComponentParameter(60, "EditContext", editContext);
                builder.AddComponentParameter(61, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, HandleSubmit));
                builder.AddAttribute(62, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
                {
                    // Validates data annotations on the model, including those on nested objects.
                    formBuilder.OpenComponent<ObjectGraphDataAnnotationsValidator>(63);
                    formBuilder.CloseComponent();
                    formBuilder.AddMarkupContent(64, "\n                ");
                    formBuilder.OpenElement(65, "div");
                    formBuilder.AddAttribute(66, "class", "fv-row row mb-8");
                    formBuilder.OpenElement(67, "div");
                    formBuilder.AddAttribute(68, "class", "col-md-3");
                    formBuilder.OpenElement(69, "label");
                    formBuilder.AddAttribute(70, "class", "fs-6 fw-bold mt-2 required");
                    formBuilder.AddContent(71, localizer["CustomDomain"]);
                    formBuilder.CloseElement();
                    formBuilder.CloseElement();
                    formBuilder.AddMarkupContent(72, "\n                    ");
                    formBuilder.OpenElement(73, "div");
                    formBuilder.AddAttribute(74, "class", "col-md-6");
                    formBuilder.OpenElement(75, "div");
                    formBuilder.AddAttribute(76, "class", "rounded-input-group");
                    formBuilder.OpenComponent<InputText>(77);
                    // Value, ValueExpression and ValueChanged are wired by hand, so each edit goes
                    // through ValidateCustomDomain. That method lowercases the text and sets
                    // validDomain instead of assigning the value directly.
                    formBuilder.AddComponentParameter(78, "Value", CustomDomain.CustomDomain);
                    formBuilder.AddComponentParameter(79, "ValueExpression", (Expression<Func<string>>)(() => CustomDomain.CustomDomain));
                    formBuilder.AddComponentParameter(80, "ValueChanged", EventCallback.Factory.Create<string>(this, ValidateCustomDomain));
                    // The input is locked while the domain is AwaitingUserInput or Processing, so
                    // the domain being verified cannot change under the DNS records shown.
                    formBuilder.AddComponentParameter(81, "disabled", CustomDomain.Status != null
                        && (CustomDomain.Status.Equals(CustomDomainStatus.AwaitingUserInput) || CustomDomain.Status.Equals(CustomDomainStatus.Processing)));
                    formBuilder.AddComponentParameter(82, "class", "min-w-150px form-control required");
                    formBuilder.CloseComponent();
                    formBuilder.CloseElement();
                    formBuilder.CloseElement();
                    formBuilder.AddMarkupContent(83, "\n                    ");
                    formBuilder.OpenElement(84, "div");
                    formBuilder.AddAttribute(85, "class", "fv-plugins-message-container");
                    // Once the user has typed, the success or failure hint replaces the
                    // ValidationMessage. The exception is the Processing status, where the
                    // annotation message is shown instead.
                    var showDomainHint = validDomain.HasValue
                        && (CustomDomain.Status == null || !CustomDomain.Status.Equals(CustomDomainStatus.Processing));
                    if (showDomainHint)
                    {
                        formBuilder.OpenElement(86, "div");
                        formBuilder.AddAttribute(87, "class", "fv-help-block " + (validDomain.Value ? "text-success" : string.Empty));
                        formBuilder.AddContent(88, validDomain.Value ? localizer["ValidCustomDomainMessage"] : localizer["InvalidCustomDomainMessage"]);
                        formBuilder.CloseElement();
                    }
                    else
                    {
                        formBuilder.OpenElement(89, "div");
                        formBuilder.AddAttribute(90, "class", "fv-help-block");
                        formBuilder.OpenComponent<ValidationMessage<string>>(91);
                        formBuilder.AddComponentParameter(92, "For", (Expression<Func<string>>)(() => CustomDomain.CustomDomain));
                        formBuilder.CloseComponent();
                        formBuilder.CloseElement();
                    }
                    formBuilder.CloseElement();
                    formBuilder.CloseElement();
                    formBuilder.AddMarkupContent(93, "\n                <div class=\"separator mb-6\"></div>\n                ");
                    formBuilder.OpenElement(94, "div");
                    formBuilder.AddAttribute(95, "class", "d-flex justify-content-end");
                    // Register appears when there is no status yet, or the status is anything
                    // other than AwaitingUserInput or Processing. In the Failed state both buttons
                    // appear.
                    if (CustomDomain?.Status == null
                        || !CustomDomain.Status.Equals(CustomDomainStatus.AwaitingUserInput) && !CustomDomain.Status.Equals(CustomDomainStatus.Processing))
                    {
                        formBuilder.OpenElement(96, "button");
                        formBuilder.AddAttribute(97, "type", "submit");
                        // The click fires before the form's submit event, so HandleSubmit and
                        // RegisterCustomDomain already see isConfigure set to true.
                        formBuilder.AddAttribute(98, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { isConfigure = true; }));
                        formBuilder.AddAttribute(99, "class", "btn btn-primary me-3");
                        formBuilder.AddAttribute(100, "disabled", isSubmitting);
                        formBuilder.OpenElement(101, "span");
                        // The label hides and the progress text shows only while submitting from
                        // this button. This stops the Validate button from also showing a spinner.
                        formBuilder.AddAttribute(102, "class", "indicator-label " + (isSubmitting && isConfigure ? "d-none" : string.Empty));
                        formBuilder.AddContent(103, localizer["Register"]);
                        formBuilder.CloseElement();
                        formBuilder.AddMarkupContent(104, "\n                            ");
                        formBuilder.OpenElement(105, "span");
                        formBuilder.AddAttribute(106, "class", "indicator-progress " + (isSubmitting && isConfigure ? "d-flex" : "d-none"));
                        formBuilder.AddContent(107, localizer["Registering"]);
                        formBuilder.AddMarkupContent(108, "\n                                ");
                        formBuilder.OpenComponent<SmallSpinner>(109);
                        formBuilder.CloseComponent();
                        formBuilder.CloseElement();
                        formBuilder.CloseElement();
                    }
                    // Validate appears for AwaitingUserInput or Failed, the states in which a
                    // saved domain still needs checking.
                    if (CustomDomain?.Status != null
                        && (CustomDomain.Status.Equals(CustomDomainStatus.AwaitingUserInput) || CustomDomain.Status.Equals(CustomDomainStatus.Failed)))
                    {
                        formBuilder.OpenElement(110, "button");
                        formBuilder.AddAttribute(111, "type", "submit");
                        formBuilder.AddAttribute(112, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { isConfigure = false; }));
                        formBuilder.AddAttribute(113, "class", "btn btn-primary me-3");
                        // Also disabled when the typed text differs from the saved domain, so only
                        // the saved domain can be validated. For example, saved "a.example.com"
                        // and typed "b.example.com" disables it. The comparison is case-sensitive
                        // against the saved value.
                        formBuilder.AddAttribute(114, "disabled", isSubmitting || !CustomDomain.CustomDomain.Equals(Reseller.CustomDomain.CustomDomain));
                        formBuilder.OpenElement(115, "span");
                        formBuilder.AddAttribute(116, "class", "indicator-label " + (isSubmitting && !isConfigure ? "d-none" : string.Empty));
                        formBuilder.AddContent(117, localizer["Validate"]);
                        formBuilder.CloseElement();
                        formBuilder.AddMarkupContent(118, "\n                            ");
                        formBuilder.OpenElement(119, "span");
                        formBuilder.AddAttribute(120, "class", "indicator-progress " + (isSubmitting && !isConfigure ? "d-flex" : "d-none"));
                        formBuilder.AddContent(121, localizer["Validating"]);
                        formBuilder.AddMarkupContent(122, "\n                                ");
                        formBuilder.OpenComponent<SmallSpinner>(123);
                        formBuilder.CloseComponent();
                        formBuilder.CloseElement();
                        formBuilder.CloseElement();
                    }
                    formBuilder.CloseElement();
                }));
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();

            // HandleSubmit opens this overlay. Submit calls RegisterCustomDomain directly, and
            // isConfigure is still true from the Register click. Cancel only hides the overlay.
            if (showConfirmMessage)
            {
                builder.OpenElement(124, "div");
                builder.AddAttribute(125, "class", "swal2-container swal2-center swal2-backdrop-show");
                builder.OpenElement(126, "div");
                builder.AddAttribute(127, "class", "swal2-popup swal2-modal swal2-icon-warning swal2-show d-grid");
                builder.AddMarkupContent(128, "<div class=\"swal2-icon swal2-question swal2-icon-show d-flex\"><div class=\"swal2-icon-content\">?</div></div>\n            ");
                builder.OpenElement(129, "div");
                builder.AddAttribute(130, "class", "swal2-html-container text-center mt-10 d-block");
                builder.AddContent(131, localizer["AreYouSureYouWantToConfigure"]);
                builder.CloseElement();
                builder.AddMarkupContent(132, "\n            ");
                builder.OpenElement(133, "div");
                builder.AddAttribute(134, "class", "swal2-actions");
                builder.OpenElement(135, "button");
                builder.AddAttribute(136, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RegisterCustomDomain));
                builder.AddAttribute(137, "type", "button");
                builder.AddAttribute(138, "class", "swal2-confirm btn btn-primary d-inline-block");
                builder.OpenElement(139, "span");
                builder.AddAttribute(140, "class", "indicator-label " + (isSubmitting ? "d-none" : string.Empty));
                builder.AddContent(141, localizer["Submit"]);
                builder.CloseElement();
                builder.AddMarkupContent(142, "\n                    ");
                builder.OpenElement(143, "span");
                builder.AddAttribute(144, "class", "indicator-progress " + (isSubmitting ? "d-flex" : "d-none"));
                builder.AddContent(145, localizer["Submitting"]);
                builder.AddMarkupContent(146, "\n                        ");
                builder.OpenComponent<SmallSpinner>(147);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(148, "\n                ");
                builder.OpenElement(149, "button");
                builder.AddAttribute(150, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showConfirmMessage = false; }));
                builder.AddAttribute(151, "type", "button");
                builder.AddAttribute(152, "class", "swal2-cancel btn btn-light d-inline-block");
                builder.AddContent(153, localizer["Cancel"]);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Both modals are always rendered and their Show flags control visibility. OnClosed
            // clears the flag so the next result can show the modal again.
            builder.OpenComponent<SuccessModal>(154);
            builder.AddComponentParameter(155, "Show", showSuccessMessage);
            builder.AddComponentParameter(156, "Message", successMessage);
            builder.AddComponentParameter(157, "OnClosed", EventCallback.Factory.Create(this, () => { showSuccessMessage = false; }));
            builder.CloseComponent();
            builder.AddMarkupContent(158, "\n");
            builder.OpenComponent<ErrorModal>(159);
            builder.AddComponentParameter(160, "Show", showErrorMessage);
            // Both values are null until the first failure creates errorResponse.
            builder.AddComponentParameter(161, "Message", errorResponse?.LocalizedDescription);
            builder.AddComponentParameter(162, "OnClosed", EventCallback.Factory.Create(this, () => { showErrorMessage = false; }));
            builder.AddComponentParameter(163, "CorrelationId", errorResponse?.CorrelationId);
            builder.CloseComponent();
        }

        /// <summary>
        /// The model and EditContext are created before the first await. Any render that happens
        /// while the claims calls are pending therefore already has them.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            CustomDomain = new CustomDomainViewModel();
            editContext = new EditContext(CustomDomain);

            // Managing resellers requires the "Reseller.Manage" permission and the CSP role name.
            // Failing either check navigates to the Forbidden page.
            var permissions = await claimsTokenService.GetPermissions();
            if (!permissions.Contains("Reseller.Manage"))
                navigationManager.NavigateTo("/Forbidden", false, false);

            var userRole = await claimsTokenService.GetUserRole();
            if (!userRole.Equals(UserRole.CSP.Name))
                navigationManager.NavigateTo("/Forbidden", false, false);

            // A saved domain is copied only when it is non-empty, and it is lowercased:
            // "Portal.Example.com" becomes "portal.example.com". The DNS lookup then uses that
            // lowercased value.
            if (!string.IsNullOrEmpty(Reseller.CustomDomain?.CustomDomain))
            {
                CustomDomain.CustomDomain = Reseller.CustomDomain.CustomDomain.ToLower();
                CustomDomain.Status = Reseller.CustomDomain.Status;
                await GetRequiredDNSRecords(CustomDomain.CustomDomain);
            }

            // Cleared last, so the form's first render already contains the loaded domain, status
            // and DNS records.
            isInitializing = false;
        }

        /// <summary>
        /// A Register click asks for confirmation only when the reseller already has a saved domain
        /// that differs ignoring case. For example, saved "old.example.com" and typed
        /// "new.example.com" opens the overlay. A first registration with no saved domain, and
        /// every Validate click, go straight to RegisterCustomDomain.
        /// </summary>
        public async Task HandleSubmit()
        {
            if (isConfigure && Reseller.CustomDomain != null && !string.Equals(Reseller.CustomDomain.CustomDomain, CustomDomain.CustomDomain, StringComparison.OrdinalIgnoreCase))
            {
                showConfirmMessage = true;
                return;
            }

            await RegisterCustomDomain();
        }

        /// <summary>
        /// The check uses the reseller's saved status, which at initialization matches the copied
        /// one. A null result marks the local status Processing, which locks the input and hides
        /// both buttons.
        /// </summary>
        private async Task GetRequiredDNSRecords(string customDomain)
        {
            if (Reseller.CustomDomain?.Status != null && Reseller.CustomDomain.Status.Equals(CustomDomainStatus.AwaitingUserInput))
            {
                dnsRecords = await _resellerService.GetDNSRecordsForDomain(Reseller.Id, customDomain, ComponentCancellationToken);

                if (dnsRecords == null)
                    CustomDomain.Status = CustomDomainStatus.Processing;
            }
        }

        /// <summary>
        /// The stored value is lowercased, but the pattern tests the text as typed. The pattern
        /// needs at least one character, a dot, then at least one character: "example.com" passes,
        /// while "example", ".com" and "a." fail.
        /// </summary>
        private void ValidateCustomDomain(string domain)
        {
            CustomDomain.CustomDomain = domain.ToLower();
            validDomain = Regex.IsMatch(domain, @"^.+\..+$");
        }

        /// <summary>
        /// Closes the overlay and marks the form busy. The submit buttons disable and the spinner
        /// of the button chosen by isConfigure shows until the finally block runs.
        /// </summary>
        private async Task RegisterCustomDomain()
        {
            showConfirmMessage = false;
            isSubmitting = true;

            try
            {
                // True calls AddCustomDomain to register the domain. False calls the second
                // reseller-service method with the same arguments to validate it.
                var response = isConfigure ? await _resellerService.AddCustomDomain(Reseller.Id, CustomDomain, ComponentCancellationToken) : await _resellerService.AddAzureCustomDomain(Reseller.Id, CustomDomain, ComponentCancellationToken);
                if (response.IsSuccessStatusCode)
                {
                    successMessage = isConfigure ? localizer["SuccessRegisteringCustomDomain"] : localizer["SuccessValidatingCustomDomain"];
                    // The local status becomes Processing on success. The next render hides both
                    // buttons, locks the input and switches the badge.
                    CustomDomain.Status = CustomDomainStatus.Processing;
                    showSuccessMessage = true;
                }
                else
                {
                    // The server's error body supplies the CorrelationId shown in the modal. A
                    // null body falls back to an empty model, and the description is always
                    // replaced with localized text. A body that is not valid JSON throws into the
                    // catch below instead.
                    errorResponse = await response.Content.ReadFromJsonAsync<ErrorResponseViewModel>();
                    errorResponse ??= new ErrorResponseViewModel();
                    errorResponse.LocalizedDescription = isConfigure ? localizer["ErrorRegisteringCustomDomain"] : localizer["ErrorValidatingCustomDomain"];
                    showErrorMessage = true;
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                errorResponse = new ErrorResponseViewModel();
                errorResponse.LocalizedDescription = isConfigure ? localizer["ErrorRegisteringCustomDomain"] : localizer["ErrorValidatingCustomDomain"];
                showErrorMessage = true;
            }
            finally
            {
                // Runs on success, failure and cancellation alike, so the buttons are re-enabled.
                isSubmitting = false;
            }
        }
    }
}
