/*
 * Renders a settings form for a support widget's script text and two access checkboxes, building
 * the whole tree in C# with RenderTreeBuilder. OnInitializedAsync sends users without the
 * "PortalBranding.Manage" permission to /Forbidden, loads the current settings, keeps a
 * field-by-field copy as the discard baseline, and binds an EditContext to the loaded model; until
 * then the form shows a spinner. The Discard and Save buttons are enabled only while the
 * EditContext reports a modified field. Saving sends the model to the service and opens a success
 * or error modal, and closing the success modal reloads the page.
 */
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using BaseRazorClassLibrary.Models;
using Microsoft.Extensions.Localization;
using BaseRazorClassLibrary.Enums;
using System.Linq.Expressions;

namespace Spa.Pages.Settings.Partials.PortalSettings;
[Layout(typeof(PrivateLayout))]
public class SupportWidget: ComponentWithCancellationToken
{
    [Inject] private NavigationManager navigationManager { get; set; }
    [Inject] private IPortalAdministrationService portalAdministrationService { get; set; }
    [Inject] private IClaimsTokenService claimsTokenService { get; set; }
    [Inject] private ITelemetryService TelemetryService { get; set; }
    [Inject] private IStringLocalizer<Resources> localizer { get; set; }

    /// <summary>
    /// The live model that the inputs edit. OnInitializedAsync swaps it for the instance returned
    /// by the service, and editContext is then built on that same object.
    /// </summary>
    public SupportWidgetSettingsViewModel supportWidget = new SupportWidgetSettingsViewModel();
    /// <summary>
    /// Baseline that DiscardSettings copies back into supportWidget. If the service returns null,
    /// it and supportWidget both stay as default instances, so a discard restores the default
    /// values.
    /// </summary>
    public SupportWidgetSettingsViewModel initialSupportWidget = new SupportWidgetSettingsViewModel();

    /// <summary>
    /// Placeholder context on a throwaway model, so that EditForm has a context before loading
    /// finishes. OnInitializedAsync replaces it once the real model is available.
    /// </summary>
    private EditContext editContext = new EditContext(new SupportWidgetSettingsViewModel());
    /// <summary>
    /// Starts true so that the first render, which happens before the settings arrive, shows the
    /// spinner instead of the inputs.
    /// </summary>
    private bool isInitializing = true;
    private bool isSaving = false;
    private bool showSuccessMessage = false;
    private bool showErrorMessage = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EditForm>(0);
        builder.AddComponentParameter(1, "EditContext", editContext);
        builder.AddComponentParameter(2, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, SaveChanges));
        // The EditContext argument is ignored. RenderForm reads component fields directly,
        // including the same editContext passed to EditForm above.
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment<EditContext>)(context => RenderForm));
        builder.CloseComponent();

        builder.OpenComponent<ErrorModal>(4);
        builder.AddComponentParameter(5, "Show", showErrorMessage);
        // Closing the error modal only clears the flag. Because the callback targets this
        // component, the component re-renders and the modal hides.
        builder.AddComponentParameter(6, "OnClosed", EventCallback.Factory.Create(this, () => { showErrorMessage = false; }));
        builder.AddComponentParameter(7, "Message", localizer["ErrorEditingSupportWidget"].Value);
        builder.CloseComponent();

        builder.OpenComponent<SuccessModal>(8);
        builder.AddComponentParameter(9, "Show", showSuccessMessage);
        builder.AddComponentParameter(10, "OnClosed", EventCallback.Factory.Create(this, SuccessModalClosed));
        builder.AddComponentParameter(11, "Message", localizer["SuccessEditingSupportWidget"].Value);
        builder.CloseComponent();
    }

    private void RenderForm(RenderTreeBuilder builder)
    {
        // Registers data-annotation validation on the cascaded EditContext so that
        // ValidationMessage can show errors. Because the form uses OnSubmit rather than
        // OnValidSubmit, EditForm calls SaveChanges without validating first.
        builder.OpenComponent<DataAnnotationsValidator>(0);
        builder.CloseComponent();

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "card card-flush mb-6 mb-xl-9");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "card-header align-items-center py-5 gap-2 gap-md-5");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "card-title flex-column mb-0");
        builder.OpenElement(7, "h3");
        builder.AddContent(8, localizer["SupportWidget"].Value);
        builder.CloseElement();
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "text-muted fs-7 fw-normal");
        builder.AddContent(11, localizer["SupportWidgetHint"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Only the header renders during loading; the card body with the inputs and buttons
        // appears once isInitializing is cleared.
        if (isInitializing)
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "d-flex justify-content-center pt-10 mb-10");
            builder.OpenComponent<LoadingSpinner>(14);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "card-body pt-0 pb-5");
            builder.AddMarkupContent(17, "<div class=\"separator separator-dashed mb-7\"></div>");

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "row mb-6");
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "col-md-3");
            builder.OpenElement(22, "label");
            builder.AddAttribute(23, "class", "fs-6 fw-bold mt-2");
            builder.AddAttribute(24, "for", "SupportWidgetScriptContent");
            builder.AddContent(25, localizer["ScriptContent"].Value);
            builder.CloseElement();
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "text-muted fs-7");
            builder.AddContent(28, localizer["ScriptContentDescription"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "col-lg-6");
            builder.OpenComponent<InputTextArea>(31);
            builder.AddComponentParameter(32, "id", "SupportWidgetScriptContent");
            builder.AddComponentParameter(33, "class", "form-control");
            builder.AddComponentParameter(34, "Value", supportWidget.ScriptContent);
            builder.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<string>(this, value => supportWidget.ScriptContent = value));
            // ValueExpression tells InputTextArea which field it edits:
            // supportWidget.ScriptContent. The EditContext uses that field identifier for modified
            // tracking, which drives AnySettingChanged, and for ValidationMessage.
            builder.AddComponentParameter(36, "ValueExpression", (Expression<Func<string>>)(() => supportWidget.ScriptContent));
            builder.CloseComponent();
            builder.OpenComponent<ValidationMessage<string>>(37);
            builder.AddComponentParameter(38, "For", (Expression<Func<string>>)(() => supportWidget.ScriptContent));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // Each checkbox row is wrapped in its own region at sequence 39 or 40. Sequence
            // numbers inside a region are scoped to it, so both calls can reuse 0–20 without
            // colliding.
            RenderCheckboxRow(builder, 39, "SupportWidgetResellerAccess", "SupportWidgetResellerAccessDescription",
                supportWidget.ResellerAccess, value => supportWidget.ResellerAccess = value, () => supportWidget.ResellerAccess);

            RenderCheckboxRow(builder, 40, "SupportWidgetCustomerAccess", "SupportWidgetCustomerAccessDescription",
                supportWidget.CustomerAccess, value => supportWidget.CustomerAccess = value, () => supportWidget.CustomerAccess);

            builder.AddMarkupContent(41, "<div class=\"separator mb-6\"></div>");

            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "d-flex justify-content-end");
            builder.OpenComponent<ButtonWithConfirmationDialog>(44);
            builder.AddComponentParameter(45, "ButtonCss", "btn btn-light btn-active-light-primary me-3");
            // Disabled while a save is running or while no field is marked modified. A field
            // changed and then changed back still counts as modified until MarkAsUnmodified runs.
            builder.AddComponentParameter(46, "ButtonDisabled", isSaving || !AnySettingChanged());
            builder.AddComponentParameter(47, "ConfirmationMessage", localizer["AreYouSureYouWantToDiscard"].Value);
            builder.AddComponentParameter(48, "ConfirmationYesAction", EventCallback.Factory.Create(this, DiscardSettings));
            builder.AddComponentParameter(49, "IconType", default(IconType));
            builder.AddComponentParameter(50, "ChildContent", (RenderFragment)(content => content.AddContent(0, localizer["Discard"].Value)));
            builder.CloseComponent();

            builder.OpenElement(51, "button");
            builder.AddAttribute(52, "type", "submit");
            builder.AddAttribute(53, "class", "btn btn-primary");
            builder.AddAttribute(54, "disabled", isSaving || !AnySettingChanged());
            if (isSaving)
            {
                // The save is in progress: the button text becomes the localized "Saving" label
                // followed by "..." and a small spinner.
                builder.AddContent(55, localizer["Saving"].Value + "...");
                builder.AddContent(56, "  ");
                builder.OpenComponent<SmallSpinner>(57);
                builder.CloseComponent();
            }
            else
            {
                builder.AddContent(58, localizer["SaveChanges"].Value);
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Renders one labelled checkbox row. The id value is used three ways: as the checkbox's HTML
    /// id, as the label's for target, and as the localizer key for the label text.
    /// </summary>
    private void RenderCheckboxRow(RenderTreeBuilder builder, int sequence, string id, string descriptionKey,
        bool value, Action<bool> valueChanged, Expression<Func<bool>> valueExpression)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row mb-6");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "col-md-3");
        builder.OpenElement(4, "label");
        builder.AddAttribute(5, "class", "fs-6 fw-bold mt-2");
        builder.AddAttribute(6, "for", id);
        builder.AddContent(7, localizer[id].Value);
        builder.CloseElement();
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "text-muted fs-7");
        builder.AddContent(10, localizer[descriptionKey].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "col-lg-6");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "form-check form-check-custom form-check-solid");
        builder.OpenComponent<InputCheckbox>(15);
        builder.AddComponentParameter(16, "id", id);
        builder.AddComponentParameter(17, "class", "form-check-input");
        builder.AddComponentParameter(18, "Value", value);
        // The plain Action is wrapped in an EventCallback tied to this component, so each toggle
        // also re-renders it and refreshes the button states.
        builder.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<bool>(this, valueChanged));
        builder.AddComponentParameter(20, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    protected override async Task OnInitializedAsync()
    {
        HashSet<string> permissions = await claimsTokenService.GetPermissions();
        // The redirect is a client-side navigation without a full page reload.
        if (!permissions.Contains("PortalBranding.Manage"))
            navigationManager.NavigateTo("/Forbidden", forceLoad: false);

        var getSupportWidget = await portalAdministrationService.GetSupportWidgetSettings(ComponentCancellationToken);

        // A null result keeps both default models, so the form opens with default values rather
        // than failing.
        if (getSupportWidget != null)
        {
            supportWidget = getSupportWidget;
            // Copied field by field instead of aliasing getSupportWidget, so later edits to
            // supportWidget do not change the baseline used for discarding.
            initialSupportWidget = new SupportWidgetSettingsViewModel
            {
                ScriptContent = getSupportWidget.ScriptContent,
                ResellerAccess = getSupportWidget.ResellerAccess,
                CustomerAccess = getSupportWidget.CustomerAccess
            };
        }

        // Rebuilt only after supportWidget has its final value, so the context tracks and
        // validates the object the inputs write to.
        editContext = new EditContext(supportWidget);

        // After OnInitializedAsync completes, Blazor renders again and the inputs replace the
        // spinner.
        isInitializing = false;
    }

    private async Task SaveChanges()
    {
        // Blazor renders when the service call first yields. That render shows the "Saving..."
        // state and disables both buttons until isSaving is reset.
        isSaving = true;
        var response = await portalAdministrationService.UpdateSupportWidgetSettings(supportWidget, ComponentCancellationToken);

        // If the response or its Content is null, neither modal opens; the method just clears
        // isSaving.
        if (response != null && response.Content != null)
        {
            if (response.IsSuccessStatusCode)
            {
                showSuccessMessage= true;
                // Clearing the modified state disables the buttons again. initialSupportWidget is
                // not updated here; the reload triggered when the success modal closes fetches a
                // fresh baseline.
                editContext.MarkAsUnmodified();
            }
            else
            {
                showErrorMessage = true;
            }
        }

        isSaving = false;
    }

    private void SuccessModalClosed()
    {
        showSuccessMessage = false;
        // forceLoad reloads the current URI from the server. This reinitializes the component and
        // its baseline from the saved settings.
        navigationManager.NavigateTo(navigationManager.Uri, forceLoad: true);
    }

    private void DiscardSettings()
    {
        // The baseline values are copied onto the existing model instead of replacing it, because
        // editContext and the input expressions still refer to that object.
        supportWidget.ScriptContent = initialSupportWidget.ScriptContent;
        supportWidget.ResellerAccess = initialSupportWidget.ResellerAccess;
        supportWidget.CustomerAccess = initialSupportWidget.CustomerAccess;
        editContext.MarkAsUnmodified();
    }

    /// <summary>
    /// True once any bound field has raised a change notification since the context was created or
    /// last marked unmodified.
    /// </summary>
    private bool AnySettingChanged() => editContext.IsModified();
}
