/*
 * Shows and edits the GDAP security group and default roles for users who hold the manage
 * permission, with a spinner while loading and popups after saving. On initialization it loads the
 * settings once, keeps them as a baseline, and clones them into an editable model that the form
 * binds to. Save and Discard are enabled only while the editable model differs from the baseline.
 * Saving sends the editable model to the administration service and, on success, makes it the new
 * baseline. Roles are chosen in a child modal, whose result replaces the editable role ids.
 */
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Spa.Services;
using System.Linq.Expressions;
using System.Net.Http.Json;

namespace Spa.Pages.Settings.Partials.Gdap
{
    /// <summary>
    /// The render tree is built by hand, so every markup change must keep the open and close calls
    /// balanced and the sequence numbers fixed.
    /// </summary>
    [Layout(typeof(Pages.Settings.Settings))]
    [Route("/Settings/Gdap")]
    public class Details : ComponentWithCancellationToken
    {
        [Inject]
        private NavigationManager navigationManager { get; set; } = null!;

        [Inject]
        private IResellersService resellerService { get; set; } = null!;

        [Inject]
        private IProvidersService providersService { get; set; } = null!;

        [Inject]
        private IPortalAdministrationService portalAdministrationService { get; set; } = null!;

        [Inject]
        private IClaimsTokenService claimsTokenService { get; set; } = null!;

        [Inject]
        private IStringLocalizer<Resources> localizer { get; set; } = default!;

        /// <summary>
        /// Filled only after a failed save; null or a blank description makes the error popup show
        /// the localized fallback text.
        /// </summary>
        private ErrorResponseViewModel? errorResponse = null!;
        private EditContext editContext = null!;
        /// <summary>
        /// Starts true so the first render shows the spinner and never touches editContext before
        /// OnInitializedAsync assigns it.
        /// </summary>
        private bool isInitializing = true;
        private bool isSubmitting = false;
        private bool showSuccessMessage = false;
        private bool showErrorMessage = false;
        private bool canEditGdapSettings = false;

        /// <summary>
        /// The working copy the form binds to; it is replaced, not mutated, by Discard and by
        /// initialization.
        /// </summary>
        public GdapSettingsViewModel gdapSettings = new();
        /// <summary>
        /// Baseline for change detection and for Discard; it holds the loaded values and then the
        /// last values saved.
        /// </summary>
        private GdapSettingsViewModel initialGdapSettings = new();

        private GdapRolesModal rolesModal = null!;
        /// <summary>
        /// Recommended roles first, then by name; passed to the modal as its list.
        /// </summary>
        private List<GdapRole> availableRolesOrdered = [];
        /// <summary>
        /// Lookup used to turn the selected role ids into display names in the form.
        /// </summary>
        private Dictionary<string, GdapRole> availableRolesById = [];

        /// <summary>
        /// Sequence numbers are constants per source position so the diff can match elements
        /// between renders; the form content takes 21 to 114, between the EditForm's 20 and the
        /// popups' 115, so no number repeats.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card card-flush mb-6 mb-xl-9");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "card-header align-items-center py-5 gap-2 gap-md-5");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "card-title flex-column mb-0");
            builder.OpenElement(8, "h3");
            builder.AddContent(9, localizer["GDAP"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(10, "\n                ");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "text-muted fs-7 fw-normal");
            builder.AddContent(13, localizer["GdapSettingsDescription"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Users without the permission see only the card header once loading ends, with no
            // form and no message.
            if (isInitializing)
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "d-flex justify-content-center pt-10 mb-10");
                builder.OpenComponent<LoadingSpinner>(16);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (canEditGdapSettings)
            {
                builder.OpenComponent<EditForm>(17);
                builder.AddComponentParameter(18, "EditContext", editContext);
                // OnSubmit runs SaveGdapSettings on every submit, with no validation step first.
                builder.AddComponentParameter(19, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, SaveGdapSettings));
                // The EditContext argument is ignored; BuildFormContent reads the component's
                // fields directly.
                builder.AddAttribute(20, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder => BuildFormContent(formBuilder)));
                builder.CloseComponent();
            }

            builder.CloseElement();
            builder.CloseElement();

            // If both flags were set the success popup wins; each popup's OK button clears only
            // its own flag.
            if (showSuccessMessage)
            {
                builder.OpenElement(115, "div");
                builder.AddAttribute(116, "class", "swal2-container swal2-center swal2-backdrop-show");
                builder.OpenElement(117, "div");
                builder.AddAttribute(118, "class", "swal2-popup swal2-modal swal2-icon-success swal2-show d-grid");
                builder.AddMarkupContent(119, "<div class=\"swal2-icon swal2-success swal2-icon-show d-flex\"><div class=\"swal2-success-circular-line-left\" style=\"background-color: rgb(255, 255, 255);\"></div>\n                <span class=\"swal2-success-line-tip\"></span> <span class=\"swal2-success-line-long\"></span>\n                <div class=\"swal2-success-ring\"></div> <div class=\"swal2-success-fix\" style=\"background-color: rgb(255, 255, 255);\"></div>\n                <div class=\"swal2-success-circular-line-right\" style=\"background-color: rgb(255, 255, 255);\"></div></div>\n            ");
                builder.OpenElement(120, "div");
                builder.AddAttribute(121, "class", "swal2-html-container text-center mt-10");
                builder.AddContent(122, localizer["SuccessEditingGdapSettings"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(123, "\n            ");
                builder.OpenElement(124, "div");
                builder.AddAttribute(125, "class", "swal2-actions");
                builder.OpenElement(126, "button");
                builder.AddAttribute(127, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showSuccessMessage = false; }));
                builder.AddAttribute(128, "type", "button");
                builder.AddAttribute(129, "class", "swal2-confirm btn btn-primary");
                builder.AddContent(130, localizer["OkMessage"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (showErrorMessage)
            {
                builder.OpenElement(131, "div");
                builder.AddAttribute(132, "class", "swal2-container swal2-center swal2-backdrop-show");
                builder.OpenElement(133, "div");
                builder.AddAttribute(134, "class", "swal2-popup swal2-modal swal2-icon-error swal2-show d-grid");
                builder.AddMarkupContent(135, "<div class=\"swal2-icon swal2-error swal2-icon-show d-flex\"><span class=\"swal2-x-mark\"><span class=\"swal2-x-mark-line-left\"></span>\n                    <span class=\"swal2-x-mark-line-right\"></span></span></div>\n            ");
                builder.OpenElement(136, "div");
                builder.AddAttribute(137, "class", "swal2-html-container text-center mt-10");
                // The server's description is preferred when it has any non-whitespace text, else
                // the localized generic error.
                builder.AddContent(138, !string.IsNullOrWhiteSpace(errorResponse?.Description) ? errorResponse!.Description : localizer["ErrorUpdatingGdapSettingsMessage"].Value);
                builder.CloseElement();
                // The correlation id row appears only when the error body parsed and held a
                // non-empty id.
                if (!string.IsNullOrEmpty(errorResponse?.CorrelationId))
                {
                    builder.OpenElement(139, "div");
                    builder.AddAttribute(140, "class", "mt-6 fs-7");
                    builder.AddMarkupContent(141, "<b>CorrelationId:</b>\n                    ");
                    builder.OpenElement(142, "span");
                    builder.AddContent(143, errorResponse!.CorrelationId);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.OpenElement(144, "div");
                builder.AddAttribute(145, "class", "swal2-actions");
                builder.OpenElement(146, "button");
                builder.AddAttribute(147, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showErrorMessage = false; }));
                builder.AddAttribute(148, "type", "button");
                builder.AddAttribute(149, "class", "swal2-confirm btn btn-primary");
                builder.AddContent(150, localizer["OkMessage"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // The modal is rendered on every pass, even while loading, so the reference capture
            // below has already set rolesModal before the role button exists.
            builder.OpenComponent<GdapRolesModal>(151);
            builder.AddComponentParameter(152, "AvailableRoles", availableRolesOrdered);
            builder.AddComponentParameter(153, "OnClosed", EventCallback.Factory.Create<List<GdapRole>>(this, UpdateRoles));
            // OpenRolesModal depends on this captured reference.
            builder.AddComponentReferenceCapture(154, value => rolesModal = (GdapRolesModal)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders the fields, the role summary and the action buttons inside the EditForm; its
        /// state comes from gdapSettings, availableRolesById and isSubmitting.
        /// </summary>
        private void BuildFormContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "card-body pt-0 pb-5");
            builder.AddMarkupContent(23, "<div class=\"separator separator-dashed mb-7\"></div>\n                    ");

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "fv-row row mb-8");
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "col-md-3");
            builder.OpenElement(28, "label");
            builder.AddAttribute(29, "for", "security-group");
            builder.AddAttribute(30, "class", "fs-6 fw-bold mt-2");
            builder.AddContent(31, localizer["SecurityGroup"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(32, "\n                            ");
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "text-muted fs-7");
            builder.AddContent(35, localizer["SecurityGroupDescription"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(36, "\n                        ");
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "col-md-4");
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "input-group");
            // Value, ValueChanged and ValueExpression together form a two-way binding;
            // ValueExpression lets the input find its field in the cascaded EditContext.
            builder.OpenComponent<InputText>(41);
            builder.AddComponentParameter(42, "id", "security-group");
            builder.AddComponentParameter(43, "class", "form-control valid");
            builder.AddComponentParameter(44, "placeholder", "");
            builder.AddComponentParameter(45, "Value", gdapSettings.SecurityGroup);
            builder.AddComponentParameter(46, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { gdapSettings.SecurityGroup = value; }));
            builder.AddComponentParameter(47, "ValueExpression", (Expression<Func<string>>)(() => gdapSettings.SecurityGroup));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(48, "\n                    ");
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "fv-row row mb-8");
            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "col-md-3");
            builder.OpenElement(53, "label");
            builder.AddAttribute(54, "class", "fs-6 fw-bold mt-2");
            builder.AddContent(55, localizer["GdapDefaultRoles"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(56, "\n                            ");
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "text-muted fs-7");
            builder.AddContent(59, localizer["GdapDefaultRolesDescription"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(60, "\n                        ");
            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "col-md-9");
            builder.OpenElement(63, "button");
            builder.AddAttribute(64, "type", "button");
            builder.AddAttribute(65, "class", "btn btn-light-primary");
            builder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenRolesModal));
            builder.AddContent(67, localizer["SelectGdapRoles"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(68, "\n                            ");
            builder.OpenElement(69, "div");
            builder.AddAttribute(70, "class", "accordion accordion-icon-toggle");
            builder.AddAttribute(71, "id", "kt_accordion_gdap_roles");
            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "class", "mb-2");
            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "accordion-header py-3 d-flex");
            builder.AddAttribute(76, "data-bs-toggle", "collapse");
            builder.AddAttribute(77, "data-bs-target", "#kt_accordion_gdap_roles_item");
            builder.AddMarkupContent(78, "<span class=\"accordion-icon\"><i class=\"fas fa-angle-right me-1\"></i></span>\n                                        ");
            builder.OpenElement(79, "span");
            builder.AddAttribute(80, "class", "mb-0 ms-4 text-primary");
            builder.AddContent(81, localizer["SelectedRoles"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(82, "\n                                    ");
            builder.OpenElement(83, "div");
            builder.AddAttribute(84, "id", "kt_accordion_gdap_roles_item");
            builder.AddAttribute(85, "class", "fs-6 collapse");
            builder.AddAttribute(86, "data-bs-parent", "#kt_accordion_gdap_roles");
            builder.OpenElement(87, "ul");
            // The same sequence numbers are reused for each item; each iteration emits one list
            // item.
            foreach (var roleId in gdapSettings.DefaultRolesIds)
            {
                // Needs every selected id to be a key of availableRolesById, or the indexer throws
                // while rendering.
                var role = availableRolesById[roleId];
                builder.OpenElement(88, "li");
                builder.AddContent(89, role.Name);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(90, "\n                    <div class=\"separator mb-6\"></div>\n                    ");
            builder.OpenElement(91, "div");
            builder.AddAttribute(92, "class", "d-flex justify-content-end");
            builder.OpenComponent<ButtonWithConfirmationDialog>(93);
            builder.AddComponentParameter(94, "ButtonCss", "btn btn-light btn-active-light-primary me-3");
            // Both buttons are disabled while a save is in progress and when nothing differs from
            // the baseline, for example right after a save or a discard.
            builder.AddComponentParameter(95, "ButtonDisabled", isSubmitting || !HaveSettingsChanged());
            builder.AddComponentParameter(96, "ConfirmationMessage", localizer["AreYouSureYouWantToDiscard"].Value);
            // DiscardChanges runs only after the user confirms in the dialog.
            builder.AddComponentParameter(97, "ConfirmationYesAction", EventCallback.Factory.Create(this, DiscardChanges));
            builder.AddComponentParameter(98, "IconType", IconType.None);
            builder.AddAttribute(99, "ChildContent", (RenderFragment)(contentBuilder => contentBuilder.AddContent(100, localizer["Discard"].Value)));
            builder.CloseComponent();
            builder.AddMarkupContent(101, "\n                        ");
            builder.OpenElement(102, "button");
            builder.AddAttribute(103, "type", "submit");
            builder.AddAttribute(104, "class", "btn btn-primary");
            // The two spans below switch between the label and the "saving" text with a spinner,
            // driven by isSubmitting.
            builder.AddAttribute(105, "disabled", isSubmitting || !HaveSettingsChanged());
            builder.OpenElement(106, "span");
            builder.AddAttribute(107, "class", "indicator-label " + (isSubmitting ? "d-none" : string.Empty));
            builder.AddContent(108, localizer["SaveChanges"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(109, "\n                            ");
            builder.OpenElement(110, "span");
            builder.AddAttribute(111, "class", "indicator-progress " + (isSubmitting ? "d-flex" : "d-none"));
            builder.AddContent(112, localizer["Saving"].Value);
            builder.AddMarkupContent(113, "\n                                ");
            builder.OpenComponent<SmallSpinner>(114);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Runs once; the steps are ordered so that the settings, the role lookups and the working
        /// copy all exist before editContext is built and isInitializing drops to false.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            var permissions = await claimsTokenService.GetPermissions();
            await claimsTokenService.GetUserRole();

            // Permission match is an exact string Contains on the returned collection.
            canEditGdapSettings = permissions.Contains("GdapSettings.Manage");

            initialGdapSettings = await portalAdministrationService.GetGdapSettings(ComponentCancellationToken);

            // OrderByDescending on a bool puts true before false, so with roles {Beta rec, Alpha,
            // Gamma rec} the order is Beta, Gamma, Alpha.
            availableRolesOrdered = [.. initialGdapSettings.AvailableRoles.AvailableRoles.OrderByDescending(x => x.IsRecommended).ThenBy(x => x.Name)];
            // ToDictionary throws on a duplicate id, so the loaded role ids must be unique.
            availableRolesById = initialGdapSettings.AvailableRoles.AvailableRoles.ToDictionary(x => x.Id);

            // Must run before the EditContext is created, because the EditContext is bound to the
            // gdapSettings instance set here.
            InitializeSettingsToEdit();
            editContext = new EditContext(gdapSettings);
            isInitializing = false;
        }

        /// <summary>
        /// Sends the working copy and sets exactly one popup flag according to the response;
        /// isSubmitting disables the buttons while the call is awaited.
        /// </summary>
        private async Task SaveGdapSettings()
        {
            isSubmitting = true;
            var response = await portalAdministrationService.UpdateGdapSettings(gdapSettings, ComponentCancellationToken);
            // A null response shows no popup and leaves the baseline as it was.
            if (response != null)
            {
                if (response.IsSuccessStatusCode)
                {
                    // Updating the baseline first makes HaveSettingsChanged false, so the buttons
                    // disable again behind the success popup.
                    UpdateCurrentSettingsOnSuccess();
                    showSuccessMessage = true;
                }
                else
                {
                    // A failed status is shown through the parsed error body when one can be read.
                    errorResponse = await ProcessErrorResponseOnSave(response);
                    showErrorMessage = true;
                }
            }
            // Reset on both branches and on a null response.
            isSubmitting = false;
        }

        private void DiscardChanges()
        {
            InitializeSettingsToEdit();
        }

        /// <summary>
        /// Builds a fresh working model from the baseline's values; Discard uses this to undo every
        /// unsaved edit at once.
        /// </summary>
        private void InitializeSettingsToEdit()
        {
            gdapSettings = new GdapSettingsViewModel
            {
                SecurityGroup = initialGdapSettings.SecurityGroup,
                DefaultRolesIds = initialGdapSettings.DefaultRolesIds,
                AvailableRoles = initialGdapSettings.AvailableRoles
            };
        }

        /// <summary>
        /// Copies the saved working values into a new baseline; AvailableRoles is kept from the old
        /// baseline because the form never edits it.
        /// </summary>
        private void UpdateCurrentSettingsOnSuccess()
        {
            initialGdapSettings = new GdapSettingsViewModel
            {
                SecurityGroup = gdapSettings.SecurityGroup,
                DefaultRolesIds = gdapSettings.DefaultRolesIds,
                AvailableRoles = initialGdapSettings.AvailableRoles
            };
        }

        /// <summary>
        /// An edit that is put back to its original value counts as unchanged, so the buttons
        /// disable again.
        /// </summary>
        private bool HaveSettingsChanged()
        {
            var securityGroupHasChanged = !string.Equals(gdapSettings.SecurityGroup, initialGdapSettings.SecurityGroup);
            // SequenceEqual is order-sensitive: baseline [A, B] against working [B, A] counts as
            // changed even though the same roles are selected.
            var defaultRolesHasChanged = !gdapSettings.DefaultRolesIds.SequenceEqual(initialGdapSettings.DefaultRolesIds);

            return securityGroupHasChanged || defaultRolesHasChanged;
        }

        /// <summary>
        /// Reads the failed response body as an ErrorResponseViewModel; returns null when the body
        /// cannot be read as that type.
        /// </summary>
        private async Task<ErrorResponseViewModel?> ProcessErrorResponseOnSave(HttpResponseMessage response)
        {
            ErrorResponseViewModel? result = null;
            try
            {
                result = await response.Content.ReadFromJsonAsync<ErrorResponseViewModel>();
            }
            catch { } // Cannot deserialize it

            // The renderer treats a null result like an empty description and shows the fallback
            // message.
            return result;
        }

        /// <summary>
        /// ToHashSet drops repeated ids before the modal gets them, so [a, a, b] arrives as the two
        /// ids a and b.
        /// </summary>
        private void OpenRolesModal()
        {
            rolesModal.OpenModal([.. gdapSettings.DefaultRolesIds.ToHashSet()]);
        }

        /// <summary>
        /// Callback from the modal's OnClosed event with the roles it returns.
        /// </summary>
        private void UpdateRoles(List<GdapRole>? roles)
        {
            // A null list leaves the current selection untouched.
            if (roles == null)
            {
                return;
            }

            // Assigns a new collection instead of editing the old one, so the baseline's ids stay
            // as they were and HaveSettingsChanged can see the difference.
            gdapSettings.DefaultRolesIds = [.. roles.Select(x => x.Id)];
        }
    }
}
