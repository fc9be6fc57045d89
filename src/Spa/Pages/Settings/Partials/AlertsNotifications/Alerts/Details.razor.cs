/*
 * Loads the signed-in user's alert settings, lets them edit a notification severity threshold and
 * lists of alert triggers, and saves the result. OnInitializedAsync fetches the user's role and
 * the settings, then wraps the settings in an EditContext. BuildRenderTree shows a spinner until
 * that finishes, then an EditForm whose content RenderForm builds from helper methods. The add and
 * remove buttons change configuration.AlertTriggers and notify the EditContext, which feeds the
 * Save button's enabled state. Load and save outcomes appear through an error modal and a success
 * modal, whose close callbacks clear the flags that show them.
 */
using System.Linq.Expressions;
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Exceptions;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.ViewModels;
using BaseRazorClassLibrary.ViewModels.Alerts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Spa.Pages.Settings.Partials.AlertsNotifications.Alerts;

/// <summary>
/// A routed page that renders inside PrivateLayout and builds its markup by hand in BuildRenderTree
/// rather than from Razor markup.
/// </summary>
[Layout(typeof(PrivateLayout))]
public class Details : ComponentWithCancellationToken
{
    /// <summary>
    /// Stays null until the settings load. The form is rendered only when it is set, so a failed
    /// load leaves the card body empty apart from the error modal.
    /// </summary>
    private EditContext? editContext;
    [Inject]
    private NavigationManager? navigationManager { get; set; }
    [Inject]
    private IAlertsService? alertsService { get; set; }
    [Inject]
    private IClaimsTokenService? claimsTokenService { get; set; }
    [Inject]
    private ITelemetryService? TelemetryService { get; set; }
    [Inject]
    private IStringLocalizer<BaseRazorClassLibrary.Shared.ResourceFiles.Resources>? localizer { get; set; }
    /// <summary>
    /// Starts as true so the first render, which runs before OnInitializedAsync's awaits finish,
    /// shows the spinner rather than a form with no model.
    /// </summary>
    private bool isInitializing = true;
    private bool isSaving;
    private bool showSuccessMessage;
    /// <summary>
    /// When non-null, the error modal is shown. The modal's close callback sets it back to null.
    /// </summary>
    private ErrorResponseViewModel? error;
    /// <summary>
    /// Compared against UserRole.Customer.Name to hide the budget section and to pick the location
    /// text for the notice.
    /// </summary>
    private string? role;
    private AlertSettingsViewModel? configuration;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card card-flush mb-6 mb-xl-9");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "card-header align-items-center py-5 gap-2 gap-md-5");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "card-title flex-column mb-0");
        builder.OpenElement(6, "h3");
        builder.AddContent(7, localizer!["alerts"].Value);
        builder.CloseElement();
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "text-muted fs-7 fw-normal");
        builder.AddContent(10, localizer!["AlertsHint"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "card-body pt-0 pb-5");
        // If loading failed, editContext is still null, so neither branch renders and the body
        // stays empty.
        if (isInitializing)
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "d-flex justify-content-center pt-10 mb-10");
            builder.OpenComponent<LoadingSpinner>(15);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (editContext != null)
        {
            builder.OpenComponent<EditForm>(16);
            builder.AddComponentParameter(17, "EditContext", editContext);
            builder.AddComponentParameter(18, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, SaveChanges));
            // The EditContext argument is ignored. Each render of the form calls RenderForm, which
            // reads the component's own fields.
            builder.AddComponentParameter(19, "ChildContent", (RenderFragment<EditContext>)(_ => RenderForm));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<ErrorModal>(20);
        builder.AddComponentParameter(21, "Show", error != null);
        // Prefers the localized description and falls back to the plain one. Both are null when
        // there is no error, and the modal is hidden then.
        builder.AddComponentParameter(22, "Message", error?.LocalizedDescription ?? error?.Description);
        builder.AddComponentParameter(23, "CorrelationId", error?.CorrelationId);
        // Clearing the error inside an EventCallback re-renders the component, which hides the
        // modal.
        builder.AddComponentParameter(24, "OnClosed", EventCallback.Factory.Create(this, () => { error = null; }));
        builder.CloseComponent();

        builder.OpenComponent<SuccessModal>(25);
        builder.AddComponentParameter(26, "Show", showSuccessMessage);
        builder.AddComponentParameter(27, "Message", localizer!["SuccessEditingAlertSettings"].Value);
        builder.AddComponentParameter(28, "OnClosed", EventCallback.Factory.Create(this, () => { showSuccessMessage = false; }));
        builder.CloseComponent();
    }

    private void RenderForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataAnnotationsValidator>(0);
        builder.CloseComponent();
        builder.AddMarkupContent(1, "<div class=\"separator separator-dashed mb-6\"></div>");
        // Each helper opens a region at the given sequence, so its own numbering can restart at 0
        // without clashing with the numbers used here.
        RenderSectionHeader(builder, 2, "AlertNotifications", "AlertNotificationsDescription");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "mb-6 ms-4");
        builder.OpenComponent<Notice>(5);
        builder.AddComponentParameter(6, "Type", NoticeType.Info);
        // The localized text holds a "{usersLocation}" placeholder that is replaced with a
        // role-dependent location string from GetUserLocation.
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(content =>
            content.AddContent(0, localizer!["AlertsUserGroupDescription"].Value.Replace("{usersLocation}", GetUserLocation()))));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "col-md-3 ms-4");
        builder.OpenElement(10, "label");
        builder.AddAttribute(11, "class", "fs-6 fw-bold required");
        builder.AddAttribute(12, "for", "notification-severity-threshold");
        builder.AddContent(13, localizer!["NotificationSeverityThreshold"].Value);
        builder.CloseElement();
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "input-group mb-5 mt-2");
        // The setter writes straight into the settings object. The expression tells the
        // EditContext which field this input edits, so its modified and validation state is
        // tracked.
        RenderSeveritySelect(builder, 16, "notification-severity-threshold",
            configuration!.NotificationSeverityThreshold,
            value => configuration.NotificationSeverityThreshold = value,
            () => configuration.NotificationSeverityThreshold);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(17, "<div class=\"separator mb-6\"></div>");

        // role was assigned before editContext was created, so it is set whenever this form
        // renders. Customers do not see the budget threshold section.
        if (!role!.Equals(UserRole.Customer.Name))
        {
            RenderSectionHeader(builder, 18, "BudgetThresholdAlerts", "BudgetThresholdValueDescription");
            RenderAlertList(builder, 19, configuration.BudgetThresholdAlerts, "budgetalert", "BudgetThresholdValue", AlertPolicy.BudgetThreshold);
            builder.AddMarkupContent(20, "<div class=\"separator separator-dashed mb-6 mt-6\"></div>");
        }

        RenderSectionHeader(builder, 21, "UnexpectedConsumptionAlerts", "UnexpectedConsumptionValueDescription");
        RenderAlertList(builder, 22, configuration.UnexpectedConsumptionsAlerts, "unexpectedalert", "UnexpectedConsumptionValue", AlertPolicy.UnexpectedConsumption);
        builder.AddMarkupContent(23, "<div class=\"separator mb-6 mt-6\"></div>");

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "d-flex justify-content-end");
        builder.OpenElement(26, "button");
        builder.AddAttribute(27, "type", "submit");
        builder.AddAttribute(28, "class", "btn btn-primary");
        // Save stays disabled while a save runs, while any trigger value is 0 or less, and until
        // something changes. For example, a newly added trigger starts at 0, so Save is disabled
        // until a positive value is entered.
        builder.AddAttribute(29, "disabled", isSaving || !IsValid() || !editContext!.IsModified());
        if (isSaving)
        {
            builder.AddContent(30, localizer!["Saving"].Value + "...");
            builder.AddContent(31, "  ");
            builder.OpenComponent<SmallSpinner>(32);
            builder.CloseComponent();
        }
        else
        {
            builder.AddContent(33, localizer!["SaveChanges"].Value);
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Wrapping the output in a region lets the same sequence numbers be reused at every call site.
    /// </summary>
    private void RenderSectionHeader(RenderTreeBuilder builder, int sequence, string titleKey, string descriptionKey)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mb-4 ms-4");
        builder.OpenElement(2, "h4");
        builder.AddAttribute(3, "class", " fs-4 font-bold");
        builder.AddContent(4, localizer![titleKey].Value);
        builder.CloseElement();
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "text-muted fs-7");
        builder.AddContent(7, localizer![descriptionKey].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderAlertList(RenderTreeBuilder builder, int sequence, IEnumerable<AlertTriggerViewModel> alerts,
        string idPrefix, string valueLabelKey, AlertPolicy policy)
    {
        builder.OpenRegion(sequence);
        // Used to leave out the separator after the last entry and to decide the top margin of the
        // add button.
        var count = alerts.Count();
        // Pairs each trigger with its position. The position goes into the element ids so each
        // label matches its input, for example "budgetalert-0-value" and "budgetalert-0-severity".
        foreach (var (index, alert) in alerts.Select((value, i) => (i, value)))
        {
            var valueId = $"{idPrefix}-{index}-value";
            var severityId = $"{idPrefix}-{index}-severity";

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ms-8 mb-4 collapse show");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row mb-4");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "col-md-3");
            builder.OpenElement(6, "label");
            builder.AddAttribute(7, "class", "fs-6 fw-bold required");
            builder.AddAttribute(8, "for", valueId);
            builder.AddContent(9, localizer![valueLabelKey].Value);
            builder.CloseElement();
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "input-group mb-5 mt-2");
            builder.OpenComponent<InputNumber<decimal>>(12);
            builder.AddAttribute(13, "class", "form-control mw-100px");
            // "min" only sets the HTML attribute. The positive-value rule that disables Save comes
            // from IsValid.
            builder.AddAttribute(14, "min", "1");
            builder.AddAttribute(15, "id", valueId);
            builder.AddComponentParameter(16, "Value", alert.Value);
            // Edits go straight into the trigger object that the list yields, with no copy kept.
            builder.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => { alert.Value = value; }));
            // Gives the EditContext a field identifier for this trigger's Value, used for
            // modification tracking and by the ValidationMessage below.
            builder.AddComponentParameter(18, "ValueExpression", (Expression<Func<decimal>>)(() => alert.Value));
            builder.CloseComponent();
            builder.AddMarkupContent(19, "<span class=\"input-group-text\">%</span>");
            builder.CloseElement();
            builder.OpenElement(20, "p");
            builder.AddAttribute(21, "class", "text-danger fs-7 mb-1");
            builder.OpenComponent<ValidationMessage<decimal>>(22);
            builder.AddComponentParameter(23, "For", (Expression<Func<decimal>>)(() => alert.Value));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "col-md-3");
            builder.OpenElement(26, "label");
            builder.AddAttribute(27, "class", "fs-6 fw-bold required");
            builder.AddAttribute(28, "for", severityId);
            builder.AddContent(29, localizer!["AlertSeverity"].Value);
            builder.CloseElement();
            RenderSeveritySelect(builder, 30, severityId, alert.Severity,
                value => alert.Severity = value,
                () => alert.Severity);
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "fv-plugins-message-container");
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "fv-help-block");
            builder.OpenComponent<ValidationMessage<AlertSeverity>>(35);
            builder.AddComponentParameter(36, "For", (Expression<Func<AlertSeverity>>)(() => alert.Severity));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "mb-6");
            builder.OpenElement(39, "button");
            builder.AddAttribute(40, "type", "button");
            builder.AddAttribute(41, "class", "btn btn-sm btn-light-danger");
            // Each lambda captures the alert from its own iteration, so every button removes only
            // its own trigger.
            builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveAlertTrigger(alert)));
            builder.AddMarkupContent(43, "<i class=\"bi bi-x fs-4\"></i> ");
            builder.AddContent(44, localizer!["RemoveAlert"].Value);
            builder.CloseElement();
            builder.CloseElement();
            // Puts a separator only between entries. With three triggers, indexes 0 and 1 get one
            // and index 2 does not.
            if (index != count - 1)
            {
                builder.AddMarkupContent(45, "<div class=\"separator separator-dashed me-6\"></div>");
            }
            builder.CloseElement();
        }

        builder.OpenElement(46, "div");
        builder.AddAttribute(47, "class", "ms-4");
        builder.OpenElement(48, "button");
        builder.AddAttribute(49, "type", "button");
        // The extra top margin is added only when at least one trigger is listed above the button.
        builder.AddAttribute(50, "class", "btn btn-sm btn-light-primary " + (count > 0 ? "mt-2" : string.Empty));
        // The new trigger gets this section's policy, so it belongs to the section whose button
        // was clicked.
        builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddAlertTrigger(policy)));
        builder.AddMarkupContent(52, "<i class=\"bi bi-plus fs-1\"></i> ");
        builder.AddContent(53, localizer!["AddAlert"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderSeveritySelect(RenderTreeBuilder builder, int sequence, string id, AlertSeverity value,
        Action<AlertSeverity> setValue, Expression<Func<AlertSeverity>> valueExpression)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<InputSelect<AlertSeverity>>(0);
        builder.AddAttribute(1, "id", id);
        builder.AddAttribute(2, "class", "form-select mt-2");
        builder.AddComponentParameter(3, "Value", value);
        // Wrapping the setter in an EventCallback bound to this component re-renders the page
        // after the selection changes.
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<AlertSeverity>(this, setValue));
        builder.AddComponentParameter(5, "ValueExpression", valueExpression);
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)RenderSeverityOptions);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void RenderSeverityOptions(RenderTreeBuilder builder)
    {
        // Options follow the order that OrderedSeverities returns. Each label is looked up in the
        // localizer by the severity's Name.
        foreach (var severity in AlertSeverity.OrderedSeverities())
        {
            builder.OpenElement(0, "option");
            builder.AddAttribute(1, "value", severity);
            builder.AddContent(2, localizer![severity.Name].Value);
            builder.CloseElement();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // Set again so the spinner shows even if the flag was cleared earlier.
        isInitializing = true;
        try
        {
            role = await claimsTokenService!.GetUserRole();
            configuration = await alertsService!.GetAlertSettings(ComponentCancellationToken);
            // Created only after both fetches succeed. An exception skips this, so editContext
            // stays null and the form is never rendered.
            editContext = new(configuration);
        }
        catch (ApiErrorException ex)
        {
            // API failures carry the server's error response, including the correlation id shown
            // in the modal.
            error = ex.ErrorResponse;
        }
        catch (Exception)
        {
            // Any other failure gets a generic localized message and no correlation id.
            error = new ErrorResponseViewModel
            {
                Description = localizer!["ErrorEditingAlertSettings"]
            };
        }
        // Cleared on both success and failure, so the spinner always goes away once loading ends.
        isInitializing = false;
    }

    private bool IsValid()
    {
        // Every budget and unexpected-consumption trigger must be strictly positive. Empty lists
        // pass, because All returns true for no elements.
        return configuration!.BudgetThresholdAlerts.All(p => p.Value > 0) &&
               configuration!.UnexpectedConsumptionsAlerts.All(p => p.Value > 0);
    }
    private async Task SaveChanges()
    {
        // Disables the Save button and shows its spinner while the update request is pending.
        isSaving = true;
        try
        {
            await alertsService!.UpdateAlertSettings(configuration!, ComponentCancellationToken);
            // Shows the success modal. It stays until its close callback resets the flag.
            showSuccessMessage = true;
        }
        catch (ApiErrorException ex)
        {
            error = ex.ErrorResponse;
        }
        catch (Exception)
        {
            error = new ErrorResponseViewModel
            {
                Description = localizer!["ErrorEditingAlertSettings"]
            };
        }
        // Reset whether the save succeeded or failed, so the button can be used again.
        isSaving = false;
    }

    private void AddAlertTrigger(AlertPolicy policy)
    {
        // New triggers start with a value of 0, which keeps Save disabled until the user enters a
        // positive number.
        configuration!.AlertTriggers.Add(new(policy, 0, null));
        // Marking a field as changed makes IsModified return true. Adding or removing a trigger
        // therefore counts as an edit even when no input was touched.
        editContext!.NotifyFieldChanged(editContext.Field("AlertTriggers"));
    }

    private void RemoveAlertTrigger(AlertTriggerViewModel trigger)
    {
        configuration!.AlertTriggers.Remove(trigger);
        // Removing a trigger also marks the form modified. For example, deleting the only trigger
        // enables Save, because an empty list passes IsValid.
        editContext!.NotifyFieldChanged(editContext.Field("AlertTriggers"));
    }

    private string GetUserLocation()
    {
        // Customers and other roles are shown different location text in the user-group notice.
        return role!.Equals(UserRole.Customer.Name) ? 
            localizer!["AlertsCustomerUserGroupLocation"] :
            localizer!["AlertsUserGroupLocation"];
    }
}
