/*
 * Loads, edits and saves the settings of the upcoming-subscriptions-expiring email digest for an
 * optional reseller, drawing the whole form in code through a render tree. OnInitializedAsync
 * fetches the saved digest and builds an editable copy, then hands it to an EditContext; until
 * that finishes, BuildRenderTree shows only a spinner. Two copies live side by side: the current
 * digest is the last loaded or successfully saved state, and the new digest is what the inputs
 * change. SaveDigest validates and posts the new copy, then either refreshes the saved copy or
 * shows an error dialog, while DiscardChanges copies the saved values back into the edit model.
 */
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Linq.Expressions;
using System.Net.Http.Json;
using Microsoft.Extensions.Localization;
using BaseRazorClassLibrary.ViewModels.EmailDigests;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using Spa.Services;
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Shared.Layouts;

namespace Spa.Pages.Settings.Partials.AlertsNotifications.EmailDigests;

[Layout(typeof(PrivateLayout))]
public class UpcomingSubscriptionRenewalsDigest : ComponentWithCancellationToken
{
    /// <summary>
    /// The editable model bound to every input and wrapped by editContext. It is created only in
    /// InitializeDigestToEdit; DiscardChanges overwrites its fields but keeps the same instance.
    /// </summary>
    public EmailDigestViewModel NewUpcomingSubscriptionRenewalDigest;

    /// <summary>
    /// Snapshot of the digest as the server last returned or accepted it. It is null when the
    /// service returned none, and it is the source for discarding edits and for resetting fields
    /// when the digest is switched off.
    /// </summary>
    private EmailDigestViewModel currentUpcomingSubscriptionRenewalDigest;
    /// <summary>
    /// Parsed body of the last failed save. It stays null when that body could not be read as JSON,
    /// and RenderErrorDialog then falls back to a localized message.
    /// </summary>
    private ErrorResponseViewModel errorResponse;
    /// <summary>
    /// Null until OnInitializedAsync has built the edit model, which is why the EditForm is only
    /// rendered once isInitializing is false.
    /// </summary>
    private EditContext editContext;
    /// <summary>
    /// Checkbox state kept apart from the model's IsActive. It is copied into IsActive only when
    /// saving, and while false it disables every other input.
    /// </summary>
    private bool isEnabled;
    /// <summary>
    /// True for the length of SaveDigest. It disables inputs and buttons and switches the save
    /// button from its label to its progress text.
    /// </summary>
    private bool isSubmitting;
    /// <summary>
    /// When both dialog flags are set, BuildRenderTree shows only the success dialog.
    /// </summary>
    private bool showSuccessMessage;
    private bool showErrorMessage;

    [Inject]
    private IEmailDigestService emailDigestService { get; set; }

    [Inject]
    private IStringLocalizer<Resources> localizer { get; set; }

    /// <summary>
    /// Starts true so the first render, which runs before the fetch completes, shows the spinner
    /// instead of a form with no EditContext.
    /// </summary>
    private bool isInitializing = true;

    /// <summary>
    /// Passed to the service when loading and stored on the edit model when saving. Null is
    /// allowed.
    /// </summary>
    [Parameter]
    public Guid? ResellerId { get; set; }

    /// <summary>
    /// Sequence numbers are fixed literals so the renderer can match frames between renders. The
    /// dialogs are emitted after the form or spinner, so they are drawn on top of it.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (isInitializing)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex justify-content-center pt-10 mb-10");
            builder.OpenComponent<LoadingSpinner>(2);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            // Uses OnSubmit rather than OnValidSubmit, so SaveDigest runs validation itself.
            builder.OpenComponent<EditForm>(3);
            builder.AddComponentParameter(4, "EditContext", editContext);
            builder.AddComponentParameter(5, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, SaveDigest));
            // The EditContext argument is ignored; the RenderForm method group is used as the
            // fragment and reads the fields directly.
            builder.AddComponentParameter(6, "ChildContent", (RenderFragment<EditContext>)(context => RenderForm));
            builder.CloseComponent();
        }

        if (showSuccessMessage)
        {
            // A region restarts sequence numbering, so the dialog helpers can use their own
            // numbers starting at 0.
            builder.OpenRegion(7);
            RenderSuccessDialog(builder);
            builder.CloseRegion();
        }
        else if (showErrorMessage)
        {
            builder.OpenRegion(8);
            RenderErrorDialog(builder);
            builder.CloseRegion();
        }
    }

    /// <summary>
    /// Draws the checkbox, the collapsible settings panel with subject, recipients and two selects,
    /// and the discard and save buttons. The validator is what editContext.Validate in SaveDigest
    /// runs against.
    /// </summary>
    private void RenderForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ObjectGraphDataAnnotationsValidator>(0);
        builder.CloseComponent();

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "card-body pt-0 pb-5");
        builder.AddMarkupContent(3, "<div class=\"separator separator-dashed mb-7\"></div>");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "col-sm-12");

        builder.OpenElement(6, "label");
        builder.AddAttribute(7, "class", "form-check form-check-custom form-check-solid align-items-start");
        builder.OpenComponent<InputCheckbox>(8);
        builder.AddComponentParameter(9, "class", "form-check-input me-2");
        // The checkbox is locked only while saving; the other inputs are also locked while the
        // digest is off.
        builder.AddComponentParameter(10, "disabled", isSubmitting);
        builder.AddComponentParameter(11, "Value", isEnabled);
        // Changing the checkbox updates only isEnabled. The component then re-renders and unlocks
        // or locks the settings, but the model is untouched until the form is saved.
        builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => isEnabled = value));
        builder.AddComponentParameter(13, "ValueExpression", (Expression<Func<bool>>)(() => isEnabled));
        builder.CloseComponent();
        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", "form-check-label d-flex flex-column align-items-start");
        builder.OpenElement(16, "span");
        builder.AddAttribute(17, "class", "form-label mb-0");
        builder.AddContent(18, localizer["UpcomingSubscriptionRenewalsDigest"].Value);
        builder.CloseElement();
        builder.OpenElement(19, "span");
        builder.AddAttribute(20, "class", "form-text mt-0");
        builder.AddContent(21, localizer["UpcomingSubscriptionRenewalsDigestDescription"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "accordion accordion-icon-toggle");
        builder.AddAttribute(24, "id", "kt_accordion");
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "mb-2");

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "ms-11 accordion-header py-3 d-flex");
        builder.AddAttribute(29, "data-bs-toggle", "collapse");
        builder.AddAttribute(30, "data-bs-target", "#kt_accordion_item_1");
        builder.AddMarkupContent(31, "<span class=\"accordion-icon\"><i class=\"fas fa-angle-right me-1\"></i></span>");
        builder.OpenElement(32, "span");
        builder.AddAttribute(33, "class", "mb-0 ms-4 text-primary");
        builder.AddContent(34, localizer["ManageSettings"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "id", "kt_accordion_item_1");
        builder.AddAttribute(37, "class", "fs-6 collapse ps-10 collapse show");
        builder.AddAttribute(38, "data-bs-parent", "#kt_accordion");

        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "row g-8 ms-1 mb-5");

        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "col-md-5");
        AddRequiredLabel(builder, 43, localizer["Subject"].Value);
        builder.OpenComponent<InputText>(44);
        // Editable only while the digest is enabled and no save is running.
        builder.AddComponentParameter(45, "disabled", isSubmitting || !isEnabled);
        builder.AddComponentParameter(46, "class", "form-control");
        builder.AddComponentParameter(47, "Value", NewUpcomingSubscriptionRenewalDigest.Subject);
        builder.AddComponentParameter(48, "ValueChanged", EventCallback.Factory.Create<string>(this, value => NewUpcomingSubscriptionRenewalDigest.Subject = value));
        builder.AddComponentParameter(49, "ValueExpression", (Expression<Func<string>>)(() => NewUpcomingSubscriptionRenewalDigest.Subject));
        builder.CloseComponent();
        AddValidationMessage(builder, 50, () => NewUpcomingSubscriptionRenewalDigest.Subject);
        builder.CloseElement();

        builder.OpenElement(51, "div");
        builder.AddAttribute(52, "class", "col-md-6");
        AddRequiredLabel(builder, 53, localizer["Recipients"].Value);
        builder.OpenElement(54, "div");
        // Of the two recipient wrappers, exactly one is visible, because their class conditions
        // are negations of each other. This one is a read-only copy shown while editing is locked.
        builder.AddAttribute(55, "class", isSubmitting || !isEnabled ? string.Empty : "d-none");
        builder.OpenElement(56, "input");
        builder.AddAttribute(57, "id", "kt_tagify_readonly");
        builder.AddAttribute(58, "value", NewUpcomingSubscriptionRenewalDigest.Recipients);
        builder.AddAttribute(59, "readonly");
        builder.AddAttribute(60, "class", "form-control tagify-form-readonly");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(61, "div");
        // The editable recipients input, shown when the digest is on and no save is running.
        builder.AddAttribute(62, "class", !isSubmitting && isEnabled ? string.Empty : "d-none");
        builder.OpenElement(63, "input");
        builder.AddAttribute(64, "id", "kt_tagify_email");
        builder.AddAttribute(65, "class", "form-control tagify");
        builder.AddAttribute(66, "value", BindConverter.FormatValue(NewUpcomingSubscriptionRenewalDigest.Recipients));
        // Updates Recipients on the change event, which fires when the input loses focus rather
        // than on each keystroke. The last argument is the current value that the binder compares
        // against.
        builder.AddAttribute(67, "onchange", EventCallback.Factory.CreateBinder(this, value => NewUpcomingSubscriptionRenewalDigest.Recipients = value, NewUpcomingSubscriptionRenewalDigest.Recipients));
        // Tells the renderer that the value attribute is updated by this binding, keeping the DOM
        // value and the model in step as @bind would.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        // One validation message serves both recipient inputs, since they show the same property.
        AddValidationMessage(builder, 68, () => NewUpcomingSubscriptionRenewalDigest.Recipients);
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(69, "div");
        builder.AddAttribute(70, "class", "row g-8 ms-1 mb-6");

        builder.OpenElement(71, "div");
        builder.AddAttribute(72, "class", "col-md-3 col-xs-2");
        AddRequiredLabel(builder, 73, localizer["DigestRecurrency"].Value);
        // Each option's value is the DigestRecurrency item itself, which becomes text when
        // rendered; the visible text is the localized item Name.
        AddSelect(builder, 74,
            NewUpcomingSubscriptionRenewalDigest.Recurrency,
            value => NewUpcomingSubscriptionRenewalDigest.Recurrency = value,
            () => NewUpcomingSubscriptionRenewalDigest.Recurrency,
            optionsBuilder =>
            {
                foreach (DigestRecurrency recurrency in DigestRecurrency.List())
                {
                    optionsBuilder.OpenElement(0, "option");
                    optionsBuilder.AddAttribute(1, "value", (object)recurrency);
                    optionsBuilder.AddContent(2, localizer[recurrency.Name].Value);
                    optionsBuilder.CloseElement();
                }
            });
        AddValidationMessage(builder, 75, () => NewUpcomingSubscriptionRenewalDigest.Recurrency);
        builder.CloseElement();

        builder.OpenElement(76, "div");
        builder.AddAttribute(77, "class", "col-md-3 col-xs-2");
        // The tooltip icon sits between the label and the select and uses Bootstrap data
        // attributes.
        AddRequiredLabel(builder, 78, localizer["SubscriptionEndDateDaysRange"].Value);
        builder.OpenElement(79, "i");
        builder.AddAttribute(80, "class", "fas fa-exclamation-circle text-gray-400 ms-1");
        builder.AddAttribute(81, "data-bs-toggle", "tooltip");
        builder.AddAttribute(82, "title", localizer["SubscriptionEndDateDaysRangeTooltip"].Value);
        builder.CloseElement();
        AddSelect(builder, 83,
            NewUpcomingSubscriptionRenewalDigest.SpecificSettings.SubscriptionEndDateRange,
            value => NewUpcomingSubscriptionRenewalDigest.SpecificSettings.SubscriptionEndDateRange = value,
            () => NewUpcomingSubscriptionRenewalDigest.SpecificSettings.SubscriptionEndDateRange,
            optionsBuilder =>
            {
                foreach (DayRange range in DayRange.List())
                {
                    optionsBuilder.OpenElement(0, "option");
                    optionsBuilder.AddAttribute(1, "value", (object)range);
                    // The localized Days text is used as a format string, with the range's
                    // GetDayRange result filled into its placeholder.
                    optionsBuilder.AddContent(2, string.Format(localizer["Days"].Value, range.GetDayRange()));
                    optionsBuilder.CloseElement();
                }
            });
        AddValidationMessage(builder, 84, () => NewUpcomingSubscriptionRenewalDigest.SpecificSettings.SubscriptionEndDateRange);
        builder.CloseElement();

        builder.CloseElement();

        builder.AddMarkupContent(85, "<div class=\"separator mb-6\"></div>");

        builder.OpenElement(86, "div");
        builder.AddAttribute(87, "class", "d-flex justify-content-end");
        // The discard button asks for confirmation first; only confirming calls DiscardChanges.
        builder.OpenComponent<ButtonWithConfirmationDialog>(88);
        builder.AddComponentParameter(89, "ButtonCss", "btn btn-light btn-active-light-primary me-3");
        builder.AddComponentParameter(90, "ButtonDisabled", isSubmitting);
        builder.AddComponentParameter(91, "ConfirmationMessage", localizer["AreYouSureYouWantToDiscard"].Value);
        builder.AddComponentParameter(92, "ConfirmationYesAction", EventCallback.Factory.Create(this, DiscardChanges));
        builder.AddComponentParameter(93, "IconType", default(IconType));
        builder.AddComponentParameter(94, "ChildContent", (RenderFragment)(contentBuilder => contentBuilder.AddContent(0, localizer["Discard"].Value)));
        builder.CloseComponent();

        // A submit button, so clicking it raises the EditForm's OnSubmit and thus SaveDigest.
        builder.OpenElement(95, "button");
        builder.AddAttribute(96, "type", "submit");
        builder.AddAttribute(97, "class", "btn btn-primary");
        builder.AddAttribute(98, "disabled", isSubmitting);
        builder.OpenElement(99, "span");
        builder.AddAttribute(100, "class", "indicator-label " + (isSubmitting ? "d-none" : string.Empty));
        builder.AddContent(101, localizer["SaveChanges"].Value);
        builder.CloseElement();
        builder.OpenElement(102, "span");
        builder.AddAttribute(103, "class", "indicator-progress " + (isSubmitting ? "d-flex" : "d-none"));
        builder.AddContent(104, localizer["Saving"].Value);
        builder.OpenComponent<SmallSpinner>(105);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Closes the collapsible item, its wrapper, the accordion, the column and the card body,
        // in reverse order of opening.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Static success popup styled with sweetalert2 class names. Its OK button only clears
    /// showSuccessMessage, and the re-render that follows removes the popup.
    /// </summary>
    private void RenderSuccessDialog(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "swal2-container swal2-center swal2-backdrop-show");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "swal2-popup swal2-modal swal2-icon-success swal2-show d-grid");
        builder.AddMarkupContent(4,
            "<div class=\"swal2-icon swal2-success swal2-icon-show d-flex\">" +
            "<div class=\"swal2-success-circular-line-left\" style=\"background-color: rgb(255, 255, 255);\"></div> " +
            "<span class=\"swal2-success-line-tip\"></span> <span class=\"swal2-success-line-long\"></span> " +
            "<div class=\"swal2-success-ring\"></div> <div class=\"swal2-success-fix\" style=\"background-color: rgb(255, 255, 255);\"></div> " +
            "<div class=\"swal2-success-circular-line-right\" style=\"background-color: rgb(255, 255, 255);\"></div></div>");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "swal2-html-container text-center mt-10");
        builder.AddContent(7, localizer["SuccessConfiguringUpcomingSubscriptionsRenewalsDigestSettings"].Value);
        builder.CloseElement();
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "swal2-actions");
        builder.OpenElement(10, "button");
        // An EventCallback created on this component makes the component re-render after the
        // lambda runs, which is what hides the dialog.
        builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showSuccessMessage = false));
        builder.AddAttribute(12, "type", "button");
        builder.AddAttribute(13, "class", "swal2-confirm btn btn-primary");
        builder.AddContent(14, localizer["OkMessage"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Error popup. It shows the server's description when present and the correlation id when one
    /// came back, so a failure can be traced.
    /// </summary>
    private void RenderErrorDialog(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "swal2-container swal2-center swal2-backdrop-show");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "swal2-popup swal2-modal swal2-icon-error swal2-show d-grid");
        builder.AddMarkupContent(4,
            "<div class=\"swal2-icon swal2-error swal2-icon-show d-flex\"><span class=\"swal2-x-mark\">" +
            "<span class=\"swal2-x-mark-line-left\"></span> <span class=\"swal2-x-mark-line-right\"></span></span></div>");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "swal2-html-container text-center mt-10");
        // A blank or whitespace description, or no parsed response at all, falls back to the
        // localized generic error text.
        builder.AddContent(7, !string.IsNullOrWhiteSpace(errorResponse?.Description)
            ? errorResponse.Description
            : localizer["ErrorConfiguringUpcomingSubscriptionsRenewalsDigestSettings"].Value);
        builder.CloseElement();

        if (!string.IsNullOrEmpty(errorResponse?.CorrelationId))
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "mt-6 fs-7");
            builder.AddMarkupContent(10, "<b>CorrelationId:</b> ");
            builder.OpenElement(11, "span");
            builder.AddContent(12, errorResponse.CorrelationId);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "swal2-actions");
        builder.OpenElement(15, "button");
        builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showErrorMessage = false));
        builder.AddAttribute(17, "type", "button");
        builder.AddAttribute(18, "class", "swal2-confirm btn btn-primary");
        builder.AddContent(19, localizer["OkMessage"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Wrapping the label in a region lets the same inner numbers 0 to 2 be reused at every call
    /// site, with each call set apart by its outer sequence.
    /// </summary>
    private static void AddRequiredLabel(RenderTreeBuilder builder, int sequence, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "form-label required fw-bold fs-6");
        builder.AddContent(2, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Generic select input bound to any model property. It follows the same locking rule as the
    /// subject field, and the caller supplies the option markup as a fragment.
    /// </summary>
    private void AddSelect<TValue>(RenderTreeBuilder builder, int sequence, TValue value, Action<TValue> setValue, Expression<Func<TValue>> valueExpression, RenderFragment options)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<InputSelect<TValue>>(0);
        builder.AddComponentParameter(1, "disabled", isSubmitting || !isEnabled);
        builder.AddComponentParameter(2, "class", "form-select");
        builder.AddComponentParameter(3, "Value", value);
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<TValue>(this, setValue));
        builder.AddComponentParameter(5, "ValueExpression", valueExpression);
        builder.AddComponentParameter(6, "ChildContent", options);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Wraps a ValidationMessage for the field named by the expression. Messages appear once
    /// validation has run for that field.
    /// </summary>
    private static void AddValidationMessage<TValue>(RenderTreeBuilder builder, int sequence, Expression<Func<TValue>> field)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fv-plugins-message-container");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "fv-help-block");
        builder.OpenComponent<ValidationMessage<TValue>>(4);
        builder.AddComponentParameter(5, "For", field);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The order matters here. isEnabled must be set before InitializeDigestToEdit, which copies it
    /// into IsActive, and editContext must be created after the edit model exists because it wraps
    /// that instance.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // A null result is allowed: the digest then counts as disabled and the edit model gets
        // default values.
        currentUpcomingSubscriptionRenewalDigest = await emailDigestService.GetEmailDigest(ResellerId, EmailDigestType.UpcomingSubscriptionsExpiring, ComponentCancellationToken);
        isEnabled = currentUpcomingSubscriptionRenewalDigest?.IsActive ?? false;

        InitializeDigestToEdit();

        editContext = new(NewUpcomingSubscriptionRenewalDigest);

        isInitializing = false;
    }

    /// <summary>
    /// Marks the save as running, and it stays marked through the awaited call so the render shows
    /// locked inputs. When validation fails, nothing is sent and the flag is simply cleared.
    /// </summary>
    private async Task SaveDigest()
    {
        isSubmitting = true;

        if (editContext.Validate())
        {
            NewUpcomingSubscriptionRenewalDigest.IsActive = isEnabled;

            // When the digest is being switched off, unsaved edits are replaced by the saved
            // snapshot, or by defaults when there is none, so turning it off does not also send
            // other changes.
            if (!NewUpcomingSubscriptionRenewalDigest.IsActive)
            {
                CloneCurrentUpcomingSubscriptionRenewalDigest();
            }

            var response = await emailDigestService.ConfigureEmailDigest(NewUpcomingSubscriptionRenewalDigest, ComponentCancellationToken);

            // A null response shows neither dialog and leaves the saved snapshot as it was.
            if (response is not null)
            {
                if (response.IsSuccessStatusCode)
                {
                    // The snapshot moves forward only after the server accepts the save, so
                    // Discard later reverts to accepted values.
                    UpdateCurrentSettingsOnSuccess();
                    showSuccessMessage = true;
                }
                else
                {
                    errorResponse = await ProcessErrorResponseOnSave(response);
                    showErrorMessage = true;
                }
            }
        }

        isSubmitting = false;
    }

    /// <summary>
    /// Builds a separate object, including a new SpecificSettings, so later edits to the edit model
    /// cannot change the snapshot. Only the four fields that the clone step reads, plus IsActive,
    /// are copied.
    /// </summary>
    private void UpdateCurrentSettingsOnSuccess()
    {
        currentUpcomingSubscriptionRenewalDigest = new()
        {
            IsActive = NewUpcomingSubscriptionRenewalDigest.IsActive,
            Subject = NewUpcomingSubscriptionRenewalDigest.Subject,
            Recipients = NewUpcomingSubscriptionRenewalDigest.Recipients,
            Recurrency = NewUpcomingSubscriptionRenewalDigest.Recurrency,
            SpecificSettings = new() { SubscriptionEndDateRange = NewUpcomingSubscriptionRenewalDigest.SpecificSettings.SubscriptionEndDateRange }
        };
    }

    /// <summary>
    /// Any exception while reading or parsing the body is swallowed and null is returned, which
    /// makes the error dialog use its generic message. The local variable hides the field of the
    /// same name.
    /// </summary>
    private async Task<ErrorResponseViewModel> ProcessErrorResponseOnSave(HttpResponseMessage response)
    {
        ErrorResponseViewModel errorResponse = default;

        try
        {
            errorResponse = await response.Content.ReadFromJsonAsync<ErrorResponseViewModel>();
        }
        catch { }

        return errorResponse;
    }

    /// <summary>
    /// SpecificSettings must be created here, because the clone step writes
    /// SubscriptionEndDateRange into it.
    /// </summary>
    private void InitializeDigestToEdit()
    {
        NewUpcomingSubscriptionRenewalDigest = new()
        {
            ResellerId = ResellerId,
            DigestType = EmailDigestType.UpcomingSubscriptionsExpiring,
            IsActive = isEnabled,
            SpecificSettings = new()
        };

        CloneCurrentUpcomingSubscriptionRenewalDigest();
    }

    /// <summary>
    /// Restores the checkbox and fields from the snapshot. A new EditContext drops the validation
    /// messages and modified state tied to the old one.
    /// </summary>
    private void DiscardChanges()
    {
        isEnabled = currentUpcomingSubscriptionRenewalDigest?.IsActive ?? false;

        CloneCurrentUpcomingSubscriptionRenewalDigest();

        // The new EditContext takes effect on the next render, when the EditForm receives it as a
        // parameter.
        editContext = new(NewUpcomingSubscriptionRenewalDigest);
    }

    /// <summary>
    /// Copies subject, recipients, recurrency and day range from the snapshot into the edit model.
    /// Without a snapshot it sets defaults instead.
    /// </summary>
    private void CloneCurrentUpcomingSubscriptionRenewalDigest()
    {
        if (currentUpcomingSubscriptionRenewalDigest is not null)
        {
            NewUpcomingSubscriptionRenewalDigest.Subject = currentUpcomingSubscriptionRenewalDigest.Subject;
            NewUpcomingSubscriptionRenewalDigest.Recipients = currentUpcomingSubscriptionRenewalDigest.Recipients;
            NewUpcomingSubscriptionRenewalDigest.Recurrency = currentUpcomingSubscriptionRenewalDigest.Recurrency;
            // Requires the snapshot to carry SpecificSettings, because its range is read without a
            // null check.
            NewUpcomingSubscriptionRenewalDigest.SpecificSettings.SubscriptionEndDateRange = currentUpcomingSubscriptionRenewalDigest.SpecificSettings.SubscriptionEndDateRange;

            return;
        }

        // In this default branch Recipients is not assigned, so it keeps whatever the edit model
        // already holds, which on first load is its initial value. The LocalizedString is
        // converted to its text implicitly.
        NewUpcomingSubscriptionRenewalDigest.Subject = localizer["UpcomingSubscriptionRenewals"];
        NewUpcomingSubscriptionRenewalDigest.Recurrency = DigestRecurrency.Weekly;
        NewUpcomingSubscriptionRenewalDigest.SpecificSettings.SubscriptionEndDateRange = DayRange.Sixty;
    }
}
