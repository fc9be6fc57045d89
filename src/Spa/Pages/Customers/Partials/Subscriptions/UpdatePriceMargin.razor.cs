/*
 * Renders a checkbox that turns a custom price margin on or off for one subscription, a form for
 * the margin rule and value, and two popups that report the outcome of saving. The component edits
 * the same PriceMargin object that Subscription.Margin holds, so every change made in the form is
 * visible to the parent right away. Turning the checkbox on builds a fresh EditContext with custom
 * validation, and turning it off clears the margin and saves at once. HandleSubmit calls the
 * subscriptions service and raises UpdateChangedEventCallback before and after the call. Valid
 * rule or value changes raise MarginChangedEventCallback.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Extensions;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels;
using BaseRazorClassLibrary.ViewModels.Subscriptions;
using Generic.RazorClassLibrary.Services.Contracts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;

namespace Spa.Pages.Customers.Partials.Subscriptions;
[Layout(typeof(PrivateLayout))]
public class UpdatePriceMargin : ComponentWithCancellationToken
{
    /// <summary>
    /// Set by the parent while it fetches a price. Together with isUpdating, it disables both
    /// inputs and swaps the submit button for a spinner.
    /// </summary>
    [Parameter] public bool IsFetchingPrice { get; set; }
    /// <summary>
    /// Its Margin property is read once on initialization and then rewritten by every change
    /// handler, so the parent sees edits as they happen.
    /// </summary>
    [Parameter] public SubscriptionViewModel Subscription { get; set; }
    /// <summary>
    /// Raised twice per save, once after isUpdating turns true and once before it turns false, so
    /// the parent can react to the start and end of the request.
    /// </summary>
    [Parameter] public EventCallback UpdateChangedEventCallback { get; set; }
    [Parameter] public EventCallback MarginChangedEventCallback { get; set; }
    [Inject] private ISubscriptionsService subscriptionService { get; set; }
    [Inject] private IStringLocalizer<Resources> localizer { get; set; }

    /// <summary>
    /// True while HandleSubmit runs. It disables the checkbox and the inputs and shows the spinner
    /// button.
    /// </summary>
    private bool isUpdating = false;
    private bool showSuccessMessage = false;
    private bool showErrorMessage = false;
    /// <summary>
    /// Drives the checkbox's checked state. It is set from the incoming margin and from the
    /// checkbox's own change event.
    /// </summary>
    private bool customPriceEnabled = false;

    /// <summary>
    /// Created only when a margin exists or the checkbox is turned on. Each creation also makes a
    /// new messageStore and validation handler bound to it.
    /// </summary>
    private EditContext editContext;
    /// <summary>
    /// Holds the same reference as Subscription.Margin while editing. Null means the form is not
    /// rendered.
    /// </summary>
    private PriceMargin editPriceMargin;
    private string successResponse = string.Empty;
    private ErrorResponseViewModel errorResponse;
    private ValidationMessageStore messageStore;

    /// <summary>
    /// Sequence numbers are fixed constants so Blazor can diff renders. The option loop reuses 47
    /// to 49 for every option, which Blazor allows for repeated content.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row mb-6");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "col-sm-12");
        builder.OpenElement(4, "label");
        builder.AddAttribute(5, "class", "form-check form-check-custom form-check-solid align-items-start col-sm-8");
        builder.OpenElement(6, "input");
        builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ToogleCustomPriceMargin));
        builder.AddAttribute(8, "class", "form-check-input me-2");
        builder.AddAttribute(9, "type", "checkbox");
        builder.AddAttribute(10, "disabled", isUpdating);
        builder.AddAttribute(11, "checked", customPriceEnabled);
        builder.CloseElement();
        builder.AddMarkupContent(12, " ");
        builder.OpenElement(13, "span");
        builder.AddAttribute(14, "class", "form-check-label d-flex flex-column");
        builder.OpenElement(15, "span");
        builder.AddAttribute(16, "class", "form-label mb-0");
        builder.AddContent(17, localizer["SetCustomPriceMargin"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(18, " ");
        builder.OpenElement(19, "span");
        builder.AddAttribute(20, "class", "form-text mt-0");
        builder.AddContent(21, localizer["CustomPriceMarginHint"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The form exists only while a margin object is being edited. With the checkbox off, only
        // the checkbox and the hidden popups render.
        if (editPriceMargin is not null)
        {
            builder.OpenComponent<EditForm>(22);
            builder.AddAttribute(23, "EditContext", editContext);
            builder.AddAttribute(24, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleSubmit));
            RenderFragment<EditContext> formContent = context => formBuilder =>
            {
                // The expressions give InputSelect, InputNumber and ValidationMessage the field
                // identity (editPriceMargin, "MarginRule" or "Value") that the EditContext uses to
                // track edits and messages.
                Expression<Func<MarginRule>> marginRuleExpression = () => editPriceMargin.MarginRule;
                Expression<Func<decimal?>> marginValueExpression = () => editPriceMargin.Value;

                // Validates data annotations across the whole object graph of the edit model,
                // alongside the messages that CustomValidations adds.
                formBuilder.OpenComponent<ObjectGraphDataAnnotationsValidator>(26);
                formBuilder.CloseComponent();
                formBuilder.AddMarkupContent(27, " ");
                formBuilder.OpenElement(28, "div");
                formBuilder.AddAttribute(29, "class", "row");

                formBuilder.OpenElement(30, "div");
                formBuilder.AddAttribute(31, "class", "col-lg-3 col-md-4 col-sm-6");
                formBuilder.OpenElement(32, "label");
                formBuilder.AddAttribute(33, "class", "form-label fw-bold fs-6 required");
                formBuilder.AddContent(34, localizer["MarginRule"].Value);
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(35, " ");
                formBuilder.OpenComponent<InputSelect<MarginRule>>(36);
                formBuilder.AddAttribute(37, "class", "form-select");
                formBuilder.AddAttribute(38, "disabled", IsFetchingPrice || isUpdating);
                formBuilder.AddAttribute(39, "Value", editPriceMargin.MarginRule);
                // Binding is one-way plus a handler, rather than direct two-way binding, so that
                // ChangeMarginRule can also update Subscription.Margin and notify the parent.
                formBuilder.AddAttribute(40, "ValueChanged", EventCallback.Factory.Create<MarginRule>(this, ChangeMarginRule));
                formBuilder.AddAttribute(41, "ValueExpression", marginRuleExpression);
                formBuilder.AddAttribute(42, "ChildContent", (RenderFragment)(optionsBuilder =>
                {
                    optionsBuilder.OpenElement(43, "option");
                    // An option with an empty value acts as the placeholder shown before a rule is
                    // chosen.
                    optionsBuilder.AddAttribute(44, "value");
                    optionsBuilder.AddAttribute(45, "class", "text-muted");
                    optionsBuilder.AddContent(46, localizer["SelectAnOption"].Value);
                    optionsBuilder.CloseElement();

                    // Each option's value is the MarginRule itself and its label is the localized
                    // rule name, looked up by rule.Name.
                    foreach (MarginRule rule in MarginRule.List())
                    {
                        optionsBuilder.OpenElement(47, "option");
                        optionsBuilder.AddAttribute(48, "value", rule);
                        optionsBuilder.AddContent(49, localizer[rule.Name].Value);
                        optionsBuilder.CloseElement();
                    }
                }));
                formBuilder.CloseComponent();
                formBuilder.AddMarkupContent(50, " ");
                formBuilder.OpenElement(51, "div");
                formBuilder.AddAttribute(52, "class", "fv-plugins-message-container");
                formBuilder.OpenElement(53, "div");
                formBuilder.AddAttribute(54, "class", "fv-help-block");
                formBuilder.OpenComponent<ValidationMessage<MarginRule>>(55);
                formBuilder.AddAttribute(56, "For", marginRuleExpression);
                formBuilder.CloseComponent();
                formBuilder.CloseElement();
                formBuilder.CloseElement();
                formBuilder.CloseElement();

                formBuilder.AddMarkupContent(57, " ");
                formBuilder.OpenElement(58, "div");
                formBuilder.AddAttribute(59, "class", "col-lg-3 col-md-4 col-sm-6");
                formBuilder.OpenElement(60, "label");
                formBuilder.AddAttribute(61, "class", "form-label fw-bold fs-6 required");
                formBuilder.AddContent(62, localizer["PriceMargin"].Value);
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(63, " ");
                formBuilder.OpenElement(64, "div");
                formBuilder.AddAttribute(65, "class", "input-group");
                formBuilder.OpenComponent<InputNumber<decimal?>>(66);
                formBuilder.AddAttribute(67, "disabled", IsFetchingPrice || isUpdating);
                formBuilder.AddAttribute(68, "Value", editPriceMargin.Value);
                // The min and max attributes below only guide the browser. The change handlers
                // apply their own range check before notifying the parent.
                formBuilder.AddAttribute(69, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, ChangeMarginValue));
                formBuilder.AddAttribute(70, "ValueExpression", marginValueExpression);
                formBuilder.AddAttribute(71, "class", "form-control");
                formBuilder.AddAttribute(72, "min", "0");
                formBuilder.AddAttribute(73, "max", "999");
                formBuilder.CloseComponent();
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(74, " ");
                formBuilder.OpenElement(75, "div");
                formBuilder.AddAttribute(76, "class", "fv-plugins-message-container");
                formBuilder.OpenElement(77, "div");
                formBuilder.AddAttribute(78, "class", "fv-help-block");
                formBuilder.OpenComponent<ValidationMessage<decimal?>>(79);
                formBuilder.AddAttribute(80, "For", marginValueExpression);
                formBuilder.CloseComponent();
                formBuilder.CloseElement();
                formBuilder.CloseElement();
                formBuilder.CloseElement();

                formBuilder.AddMarkupContent(81, " ");
                formBuilder.OpenElement(82, "div");
                formBuilder.AddAttribute(83, "class", "ms-auto col-sm-3 align-items-end d-flex justify-content-end");
                // While a save or price fetch is in progress, a disabled button with a spinner
                // replaces the submit button.
                if (isUpdating || IsFetchingPrice)
                {
                    formBuilder.OpenElement(84, "button");
                    formBuilder.AddAttribute(85, "disabled");
                    formBuilder.AddAttribute(86, "class", "btn btn-primary w-150px");
                    formBuilder.OpenComponent<SmallSpinner>(87);
                    formBuilder.CloseComponent();
                    formBuilder.CloseElement();
                }
                else
                {
                    formBuilder.OpenElement(88, "button");
                    formBuilder.AddAttribute(89, "type", "submit");
                    // Validate() raises OnValidationRequested, so CustomValidations runs on every
                    // render of the form. The button stays disabled while any annotation or
                    // margin-value error exists.
                    formBuilder.AddAttribute(90, "disabled", !editContext.Validate());
                    formBuilder.AddAttribute(91, "class", "btn btn-primary fw-bolder w-150px");
                    formBuilder.AddContent(92, localizer["SaveMargins"].Value);
                    formBuilder.CloseElement();
                }
                formBuilder.CloseElement();

                formBuilder.CloseElement();
            };
            builder.AddAttribute(25, "ChildContent", formContent);
            builder.CloseComponent();
        }

        builder.OpenElement(93, "div");
        // Both popups are always rendered and hidden with the d-none class. Their flags only
        // toggle that class.
        builder.AddAttribute(94, "class", "swal2-container swal2-center swal2-backdrop-show " + (showErrorMessage ? string.Empty : "d-none"));
        builder.OpenElement(95, "div");
        builder.AddAttribute(96, "class", "swal2-popup swal2-modal swal2-icon-error swal2-show d-grid");
        builder.AddMarkupContent(97, "<div class=\"swal2-icon swal2-error swal2-icon-show d-flex\"><span class=\"swal2-x-mark\"><span class=\"swal2-x-mark-line-left\"></span>\n                <span class=\"swal2-x-mark-line-right\"></span></span></div>\n        ");
        builder.OpenElement(98, "div");
        builder.AddAttribute(99, "class", "swal2-html-container text-center mt-10");
        // Shows the localized description that HandleSubmit assigns, falling back to the
        // description read from the response.
        builder.AddContent(100, errorResponse?.LocalizedDescription ?? errorResponse?.Description);
        builder.CloseElement();
        builder.AddMarkupContent(101, " ");
        builder.OpenElement(102, "div");
        builder.AddAttribute(103, "class", "swal2-actions");
        builder.OpenElement(104, "button");
        // Closing the popup only clears the flag. The render that follows the event handler then
        // hides it again.
        builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showErrorMessage = false; }));
        builder.AddAttribute(106, "type", "button");
        builder.AddAttribute(107, "class", "swal2-confirm btn btn-primary");
        builder.AddContent(108, localizer["OkMessage"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(109, " ");
        builder.OpenElement(110, "div");
        builder.AddAttribute(111, "class", "swal2-container swal2-center swal2-backdrop-show " + (showSuccessMessage ? string.Empty : "d-none"));
        builder.OpenElement(112, "div");
        builder.AddAttribute(113, "class", "swal2-popup swal2-modal swal2-icon-success swal2-show d-grid");
        builder.AddMarkupContent(114, "<div class=\"swal2-icon swal2-success swal2-icon-show d-flex\"><div class=\"swal2-success-circular-line-left\" style=\"background-color: rgb(255, 255, 255);\"></div>\n            <span class=\"swal2-success-line-tip\"></span> <span class=\"swal2-success-line-long\"></span>\n            <div class=\"swal2-success-ring\"></div> <div class=\"swal2-success-fix\" style=\"background-color: rgb(255, 255, 255);\"></div>\n            <div class=\"swal2-success-circular-line-right\" style=\"background-color: rgb(255, 255, 255);\"></div></div>\n        ");
        builder.OpenElement(115, "div");
        builder.AddAttribute(116, "class", "swal2-html-container text-center mt-10");
        builder.AddContent(117, successResponse);
        builder.CloseElement();
        builder.AddMarkupContent(118, " ");
        builder.OpenElement(119, "div");
        builder.AddAttribute(120, "class", "swal2-actions");
        builder.OpenElement(121, "button");
        builder.AddAttribute(122, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showSuccessMessage = false; }));
        builder.AddAttribute(123, "type", "button");
        builder.AddAttribute(124, "class", "swal2-confirm btn btn-primary");
        builder.AddContent(125, localizer["OkMessage"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // Both fields now refer to the same object, or both are null when the subscription has no
        // margin.
        editPriceMargin = Subscription.Margin;

        if (Subscription.Margin is not null)
        {
            customPriceEnabled = true;
            // The checkbox starts checked and the form is shown only for an existing margin.
            InitializeEditContext();
        }
    }

    /// <summary>
    /// Public and also called by ToogleCustomPriceMargin to save a cleared margin.
    /// </summary>
    public async Task HandleSubmit()
    {
        isUpdating = true;
        await UpdateChangedEventCallback.InvokeAsync();

        HttpResponseMessage? response = null;

        // When the margin has been switched off, an empty PriceMargin with both parts null is sent
        // instead of null.
        PriceMargin priceMargin = editPriceMargin ?? new PriceMargin(null, null);
        response = await subscriptionService.UpdateSubscriptionPriceMargin(Subscription.CustomerId, Subscription.Id, priceMargin, ComponentCancellationToken);

        // A null response shows no popup, but the callback and isUpdating reset below still run.
        if (response is not null)
        {
            if (response.IsSuccessStatusCode)
            {
                showSuccessMessage = true;
                successResponse = localizer["SuccessUpdatingPriceMargin"];
            }
            else
            {
                // The error body is parsed from the response, and its description shown in the
                // popup is replaced by a localized generic message.
                errorResponse = await ErrorResponseViewModel.ReadFromAsync(response);
                errorResponse!.LocalizedDescription = localizer["ErrorUpdatingPriceMargin"];
                showErrorMessage = true;
            }
        }

        await UpdateChangedEventCallback.InvokeAsync();
        isUpdating = false;
    }

    private async Task ChangeMarginRule(MarginRule customMarginRule)
    {
        // The parent is notified only for a complete margin whose value lies in the range 0
        // inclusive to 1000 exclusive. For example, 999.5 passes the range check, while 1000 and
        // -1 do not. The margin must also pass GetMarginValueError.
        const int MaxValue = 1000;
        editPriceMargin.MarginRule = customMarginRule;
        // The reference is reassigned so Subscription.Margin points to the object being edited,
        // even after a fresh object was created by the toggle.
        Subscription.Margin = editPriceMargin;

        if (editPriceMargin is not null &&
            editPriceMargin.MarginRule is not null &&
            editPriceMargin.Value is not null &&
            editPriceMargin.Value >= 0 &&
            editPriceMargin.Value < MaxValue)
            if (!IsInvalidMargin())
                await MarginChangedEventCallback.InvokeAsync();
    }

    /// <summary>
    /// Mirrors ChangeMarginRule for the numeric value. A cleared input arrives as null and updates
    /// the margin, but raises no notification.
    /// </summary>
    private async Task ChangeMarginValue(decimal? customMarginValue)
    {
        const int maxValue = 1000;
        editPriceMargin.Value = customMarginValue;
        Subscription.Margin = editPriceMargin;

        if (editPriceMargin is not null &&
            editPriceMargin.MarginRule is not null &&
            editPriceMargin.Value is not null &&
            editPriceMargin.Value >= 0 &&
            editPriceMargin.Value < maxValue)
            if (!IsInvalidMargin())
                await MarginChangedEventCallback.InvokeAsync();
    }

    /// <summary>
    /// Runs whenever the EditContext validates, including on each render through the submit
    /// button's Validate call. It clears earlier custom messages first so stale errors do not pile
    /// up.
    /// </summary>
    private void CustomValidations(object? sender, ValidationRequestedEventArgs args)
    {
        messageStore.Clear();

        // The rule-specific check runs only once both parts are present. Missing parts are left to
        // the data-annotation validator.
        if (editPriceMargin.MarginRule is not null && editPriceMargin.Value is not null)
        {
            var error = editPriceMargin!.GetMarginValueError(localizer["InvalidMarginValue"]);

            if (error is not null)
                messageStore.Add(editContext.Field("Value"), error);
        }
    }

    /// <summary>
    /// Uses the same check as CustomValidations, but only to decide whether the parent is notified.
    /// </summary>
    private bool IsInvalidMargin() => editPriceMargin!.GetMarginValueError(localizer["InvalidMarginValue"]) is not null;

    private async Task ToogleCustomPriceMargin(ChangeEventArgs e)
    {
        // The checkbox change event carries a bool in e.Value, which is cast directly.
        customPriceEnabled = (bool)e.Value!;

        if (customPriceEnabled)
        {
            // Turning the margin on always starts from an empty margin. Values from before the
            // checkbox was turned off are not restored.
            editPriceMargin = new PriceMargin(null, null);
            InitializeEditContext();
        }
        else
        {
            // Clears both references before saving, so HandleSubmit sends an empty PriceMargin and
            // the form disappears on the next render.
            editPriceMargin = null;
            Subscription.Margin = null;
            await HandleSubmit();
            // Notifies the parent only after the save has finished.
            await MarginChangedEventCallback.InvokeAsync();
        }
    }

    private void InitializeEditContext()
    {
        // The edit model is the current editPriceMargin object, so a new context is needed
        // whenever that object is replaced.
        editContext = new EditContext(editPriceMargin!);
        messageStore = new ValidationMessageStore(editContext);
        // The handler is attached to the new context, and CustomValidations writes to the
        // messageStore made just above for that same context.
        editContext.OnValidationRequested += CustomValidations;
    }
}
