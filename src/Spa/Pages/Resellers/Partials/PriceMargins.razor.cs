/*
 * Shows a reseller's price margins as a read-only summary or as an editable form, and builds its
 * render tree by hand rather than from Razor markup. The framework runs OnInitialized first, which
 * creates the EditContext over ProviderReseller. OnInitializedAsync then loads permissions and
 * lifts the isInitializing gate. Entering edit mode snapshots the current margins. Discard
 * restores that snapshot, and submit validates the form and sends the edited ProviderReseller to
 * resellersService.UpdateMargins, then shows a success or error dialog. Every field change goes
 * through OnFormUpdate, which refreshes a custom margin-value error in messageStore. editContext
 * and messageStore are always replaced together and the change handler is re-attached each time.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Extensions;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Spa.Helpers;
using Spa.ViewModels.Providers;

namespace Spa.Pages.Resellers.Partials;

[Layout(typeof(PrivateLayout))]
[SuppressMessage("", "BL0007")]
public class PriceMargins : ComponentWithCancellationToken
{
    /// <summary>
    /// The form inputs, offer-type toggles and discard all change this object or its members in
    /// place, so the parent that passed it in sees the edits through the same reference.
    /// </summary>
    [Parameter] public ProviderReseller ProviderReseller { get; set; } = null!;
    [Parameter] public ProviderInstanceViewModel ProviderInstance { get; set; } = null!;
    [Parameter] public Guid ResellerId { get; set; }
    [Inject] private IClaimsTokenService claimsTokenService { get; set; } = null!;
    [Inject] private NavigationManager navigationManager { get; set; } = null!;
    [Inject] private IResellersService resellersService { get; set; } = null!;
    [Inject] private IStringLocalizer<Resources> localizer { get; set; } = null!;

    /// <summary>
    /// Stays true until OnInitializedAsync has checked permissions, and BuildRenderTree renders
    /// nothing while it is set.
    /// </summary>
    private bool isInitializing = true;
    private string successResponse = string.Empty;
    private bool isEditingMargins;
    private bool isSubmitting;
    private bool showErrorMessage;
    private bool showSuccessMessage;
    /// <summary>
    /// Taken when edit mode is entered. DiscardMarginChanges reads it to restore the reseller-level
    /// margin.
    /// </summary>
    private PriceMargin? originalPriceMargin;
    /// <summary>
    /// Holds copies of the per-offer-type margins as they were when editing began. Discard uses it,
    /// and ToggleOfferTypeMargin uses it to restore an override that was switched off and then on
    /// again.
    /// </summary>
    private Dictionary<string, PriceMargin?>? originalOfferTypeMargins;
    private EditContext editContext = null!;
    private ErrorResponseViewModel? errorResponse;
    /// <summary>
    /// Holds the custom margin-value errors added by OnFormUpdate. It must belong to the current
    /// editContext, so every place that replaces editContext also replaces this store.
    /// </summary>
    private ValidationMessageStore messageStore = null!;
    /// <summary>
    /// Filled in OnInitializedAsync. HideComponent reads it, so it must be set before the overview
    /// renders, which the isInitializing gate ensures.
    /// </summary>
    private HashSet<string> permissions = null!;

    /// <summary>
    /// Sequence numbers are hard-coded. The overview branch uses 8–100, the form uses 101–280, and
    /// the dialogs use 281–312. These ranges keep each call site's sequence numbers distinct and
    /// stable so the framework's diffing can match elements between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (isInitializing) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mb-7");
        builder.OpenElement(2, "h3");
        builder.AddAttribute(3, "class", "fs-4 mb-5");
        builder.AddContent(4, localizer["PriceMargins"].Value);
        builder.CloseElement();
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "card card-dashed");
        // The card shows either the read-only overview or the EditForm, and ToggleMarginEditing,
        // HandleSubmit and DiscardMarginChanges switch between them through isEditingMargins.
        if (!isEditingMargins)
        {
            RenderMarginsOverview(builder);
        }
        else
        {
            builder.OpenComponent<EditForm>(101);
            builder.AddAttribute(102, "EditContext", editContext);
            builder.AddAttribute(103, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, HandleSubmit));
            builder.AddAttribute(104, "FormName", "ResellerMargins");
            // The EditContext argument is ignored, because RenderMarginsForm reads the editContext
            // field and the reseller directly.
            builder.AddAttribute(105, "ChildContent", (RenderFragment<EditContext>)(_ => RenderMarginsForm));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Both dialogs are always in the tree. They are shown or hidden only through a d-none
        // class driven by showErrorMessage and showSuccessMessage.
        RenderErrorDialog(builder);
        RenderSuccessDialog(builder);
    }

    private void RenderMarginsOverview(RenderTreeBuilder builder)
    {
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "card-body");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "row mb-7");
        // Assumes the reseller-level margin always has a MarginRule in overview mode. Its Name is
        // used both as a localization key and as the displayed text.
        RenderSummaryColumn(builder, 12, "MarginRule", localizer[ProviderReseller.PriceMargin.MarginRule!.Name].Value);
        // Base 22 follows the column at base 12, which uses offsets up to +8 (12–20), so the two
        // ranges do not overlap.
        RenderSummaryColumn(builder, 22, "PriceMargin",
            PriceMarginHelper.GetPriceMarginValue(ProviderReseller.PriceMargin.Value));
        builder.CloseElement();

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class",
            "notice d-flex bg-light-primary rounded border-primary border border-dashed mb-9 p-6");
        builder.AddMarkupContent(34,
            "<span class=\"svg-icon svg-icon-primary svg-icon-2hx me-4\"><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"24px\" height=\"24px\" viewBox=\"0 0 24 24\" version=\"1.1\"><circle fill=\"currentColor\" opacity=\"0.3\" cx=\"12\" cy=\"12\" r=\"10\"></circle><rect fill=\"currentColor\" x=\"11\" y=\"10\" width=\"2\" height=\"7\" rx=\"1\"></rect><rect fill=\"currentColor\" x=\"11\" y=\"7\" width=\"2\" height=\"2\" rx=\"1\"></rect></svg></span>");
        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "d-flex flex-stack flex-grow-1");
        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "fw-bold");
        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "fs-7 text-gray-700");
        // The MarkupString cast makes the localized text render as HTML instead of being encoded
        // as plain text.
        builder.AddContent(41, (MarkupString)localizer["MarginRuleOverrideExplanation"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The header takes sequences 43 through 43+18=61, which is why the per-row content below
        // starts at 62.
        RenderOfferCategoriesHeader(builder, 43);

        // Sorted by the offer type's Name key, not by its localized text. Each iteration reuses
        // sequences 62–94, which the framework allows inside a loop.
        foreach (var offerType in ProviderInstance.OfferTypes.OrderBy(x => x.Name).ToList())
        {
            // An offer type has an override only when its name is present in OfferTypeMargins.
            // Without one, the row shows "-" for both rule and value.
            var hasOfferTypeMargin =
                PriceMarginHelper.OfferMarginsContainsOfferType(ProviderReseller.OfferTypeMargins, offerType);
            var offerTypeMargin =
                PriceMarginHelper.GetPriceMarginFromOfferType(ProviderReseller.OfferTypeMargins, offerType);

            builder.AddMarkupContent(62, "<div class=\"separator separator-dashed my-4\"></div>");
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "row fs-6 fw-bold");
            RenderOfferTypeCell(builder, 65, "col-sm-4", "Category", localizer[offerType.Name].Value);
            RenderOfferTypeCell(builder, 75, "col-sm-3", "MarginRule",
                hasOfferTypeMargin ? localizer[offerTypeMargin!.MarginRule!.Name].Value : "-");
            RenderOfferTypeCell(builder, 85, "col-sm-3", "PriceMargin",
                hasOfferTypeMargin ? PriceMarginHelper.GetPriceMarginValue(offerTypeMargin!.Value) : "-");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(95, "div");
        builder.AddAttribute(96, "class", "card-footer d-flex justify-content-end py-5 border-0");
        builder.OpenElement(97, "button");
        // Users without the Reseller.Manage permission still get the button in the markup, but the
        // d-none class hides it.
        builder.AddAttribute(98, "class", "btn btn-primary " + HideComponent("Reseller.Manage"));
        builder.AddAttribute(99, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleMarginEditing));
        builder.AddContent(100, localizer["EditMargins"].Value);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Uses sequence through sequence+8, so callers must space their base values at least 9 apart.
    /// </summary>
    private void RenderSummaryColumn(RenderTreeBuilder builder, int sequence, string labelKey, string value)
    {
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", "col-sm-3");
        builder.OpenElement(sequence + 2, "div");
        builder.AddAttribute(sequence + 3, "class", "fs-6 fw-bold text-gray-400 mb-1");
        builder.AddContent(sequence + 4, localizer[labelKey].Value);
        builder.CloseElement();
        builder.OpenElement(sequence + 6, "div");
        builder.AddAttribute(sequence + 7, "class", "fs-5 fw-bold text-gray-800");
        builder.AddContent(sequence + 8, value);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The label inside each cell only shows below the sm breakpoint (d-block d-sm-none), while the
    /// header labels only show from sm up (d-none d-sm-flex). This way each value has exactly one
    /// visible caption at any width.
    /// </summary>
    private void RenderOfferTypeCell(RenderTreeBuilder builder, int sequence, string columnCss, string labelKey,
        string value)
    {
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", columnCss);
        builder.OpenElement(sequence + 2, "div");
        builder.AddAttribute(sequence + 3, "class", "fs-5 fw-bold text-gray-400 d-block d-sm-none");
        builder.AddContent(sequence + 4, localizer[labelKey].Value);
        builder.CloseElement();
        builder.OpenElement(sequence + 6, "div");
        builder.AddAttribute(sequence + 7, "class", "fs-6");
        builder.AddContent(sequence + 8, value);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Uses sequence through sequence+18. Both the overview (base 43) and the form (base 177) call
    /// it with ranges that do not collide with their neighbours.
    /// </summary>
    private void RenderOfferCategoriesHeader(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", "row");
        builder.OpenElement(sequence + 2, "div");
        builder.AddAttribute(sequence + 3, "class", "col-sm-4");
        builder.OpenElement(sequence + 4, "div");
        builder.AddAttribute(sequence + 5, "class", "fs-4 fw-bolder");
        builder.AddContent(sequence + 6, localizer["OfferCategories"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(sequence + 8, "div");
        builder.AddAttribute(sequence + 9, "class", "col-sm-3");
        builder.OpenElement(sequence + 10, "div");
        builder.AddAttribute(sequence + 11, "class", "fs-5 fw-bold text-gray-400 d-none d-sm-flex");
        builder.AddContent(sequence + 12, localizer["MarginRule"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(sequence + 14, "div");
        builder.AddAttribute(sequence + 15, "class", "col-sm-3");
        builder.OpenElement(sequence + 16, "div");
        builder.AddAttribute(sequence + 17, "class", "fs-5 fw-bold text-gray-400 d-none d-sm-flex");
        builder.AddContent(sequence + 18, localizer["PriceMargin"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderMarginsForm(RenderTreeBuilder builder)
    {
        // Validates data annotations across the model's object graph, so the nested PriceMargin
        // objects are checked, not just ProviderReseller's own properties.
        builder.OpenComponent<ObjectGraphDataAnnotationsValidator>(106);
        builder.CloseComponent();

        builder.OpenElement(108, "div");
        builder.AddAttribute(109, "class", "card-body");
        builder.OpenElement(110, "div");
        builder.AddAttribute(111, "class", "row mb-6");

        builder.OpenElement(112, "div");
        builder.AddAttribute(113, "class", "col-lg-3 col-md-4 col-sm-6");
        builder.OpenElement(114, "label");
        builder.AddAttribute(115, "class", "form-label fw-bold fs-6 text-gray-400 mb-1 required");
        builder.AddContent(116, localizer["MarginRule"].Value);
        builder.CloseElement();
        // Value, ValueChanged and ValueExpression are set by hand, as @bind-Value would set them.
        // ValueExpression gives the FieldIdentifier (the PriceMargin object plus "MarginRule")
        // that OnFormUpdate and ValidationMessage depend on.
        builder.OpenComponent<InputSelect<MarginRule>>(118);
        builder.AddAttribute(119, "id", "margin-rule");
        builder.AddAttribute(120, "class", "form-select");
        builder.AddAttribute(121, "Value", ProviderReseller.PriceMargin.MarginRule);
        builder.AddAttribute(122, "ValueChanged",
            EventCallback.Factory.Create<MarginRule>(this,
                value => ProviderReseller.PriceMargin.MarginRule = value));
        builder.AddAttribute(123, "ValueExpression",
            (Expression<Func<MarginRule>>)(() => ProviderReseller.PriceMargin.MarginRule!));
        builder.AddAttribute(124, "ChildContent", (RenderFragment)RenderMarginRuleOptions);
        builder.CloseComponent();
        RenderValidationMessage(builder, 133, () => ProviderReseller.PriceMargin.MarginRule!);
        builder.CloseElement();

        builder.OpenElement(140, "div");
        builder.AddAttribute(141, "class", "col-lg-3 col-md-4 col-sm-6");
        builder.OpenElement(142, "label");
        builder.AddAttribute(143, "class", "form-label fw-bold fs-6 text-gray-400 mb-1 required");
        builder.AddContent(144, localizer["PriceMargin"].Value);
        builder.CloseElement();
        builder.OpenElement(146, "div");
        builder.AddAttribute(147, "class", "input-group");
        builder.OpenComponent<InputNumber<decimal?>>(148);
        builder.AddAttribute(149, "id", "margin-value");
        builder.AddAttribute(150, "class", "form-control");
        // The 0–999 limits are passed only as plain HTML attributes on the rendered input. Any
        // check beyond that comes from the validator and ValidateCustomerPriceMargin.
        builder.AddAttribute(151, "min", "0");
        builder.AddAttribute(152, "max", "999");
        builder.AddAttribute(153, "Value", ProviderReseller.PriceMargin.Value);
        builder.AddAttribute(154, "ValueChanged",
            EventCallback.Factory.Create<decimal?>(this, value => ProviderReseller.PriceMargin.Value = value));
        builder.AddAttribute(155, "ValueExpression",
            (Expression<Func<decimal?>>)(() => ProviderReseller.PriceMargin.Value));
        builder.CloseComponent();
        builder.AddMarkupContent(157, "<div class=\"input-group-text text-muted\">%</div>");
        builder.CloseElement();
        RenderValidationMessage(builder, 159, () => ProviderReseller.PriceMargin.Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(166, "div");
        builder.AddAttribute(167, "class",
            "notice d-flex bg-light-primary rounded border-primary border border-dashed min-w-lg-600px flex-shrink-0 p-6 mb-7");
        builder.AddMarkupContent(168,
            "<span class=\"svg-icon svg-icon-2tx svg-icon-primary me-4\"><svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><circle fill=\"currentColor\" opacity=\"0.3\" cx=\"12\" cy=\"12\" r=\"10\"></circle><rect fill=\"currentColor\" x=\"11\" y=\"7\" width=\"2\" height=\"8\" rx=\"1\"></rect><rect fill=\"currentColor\" x=\"11\" y=\"16\" width=\"2\" height=\"2\" rx=\"1\"></rect></svg></span>");
        builder.OpenElement(169, "div");
        builder.AddAttribute(170, "class", "d-flex flex-stack flex-grow-1 flex-wrap flex-md-nowrap");
        builder.OpenElement(171, "div");
        builder.AddAttribute(172, "class", "mb-3 mb-md-0 fw-bold");
        builder.OpenElement(173, "div");
        builder.AddAttribute(174, "class", "fs-6 text-gray-700 pe-7");
        builder.AddContent(175, (MarkupString)localizer["MarginRuleOverrideExplanation"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        RenderOfferCategoriesHeader(builder, 177);

        // Each row is drawn by RenderOfferTypeMarginRow with sequences 196–262, and those repeat
        // for every offer type.
        foreach (var offerType in ProviderInstance.OfferTypes.OrderBy(x => x.Name).ToList())
            RenderOfferTypeMarginRow(builder, offerType);

        builder.CloseElement();

        builder.OpenElement(264, "div");
        builder.AddAttribute(265, "class", "card-footer border-0 d-flex justify-content-end py-6 px-9");
        builder.OpenComponent<ButtonWithConfirmationDialog>(266);
        builder.AddAttribute(267, "ButtonCss", "btn btn-light me-2");
        builder.AddAttribute(268, "ButtonDisabled", isSubmitting);
        builder.AddAttribute(269, "ConfirmationMessage", localizer["AreYouSureYouWantToDiscard"].Value);
        // Discard only runs after the user confirms in the dialog. The button is also disabled
        // while a save is in flight.
        builder.AddAttribute(270, "ConfirmationYesAction", EventCallback.Factory.Create(this, DiscardMarginChanges));
        builder.AddAttribute(271, "IconType", IconType.Warning);
        builder.AddAttribute(272, "ChildContent",
            (RenderFragment)(content => content.AddContent(273, localizer["Discard"].Value)));
        builder.CloseComponent();
        builder.OpenElement(275, "button");
        builder.AddAttribute(276, "type", "submit");
        // Validate() runs the validators on every render, and it returns false while any message
        // exists, including the custom ones in messageStore. Save therefore stays disabled until
        // every error is resolved, and validation messages appear as soon as the form renders.
        builder.AddAttribute(277, "disabled", isSubmitting || !editContext.Validate());
        builder.AddAttribute(278, "class", "btn btn-primary fw-bolder py-4 px-9");
        // While HandleSubmit awaits the service, the button shows a spinner instead of its label.
        if (isSubmitting)
        {
            builder.OpenComponent<SmallSpinner>(279);
            builder.CloseComponent();
        }
        else
        {
            builder.AddContent(280, localizer["SaveMargins"].Value);
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Draws one offer type's row: a switch that turns its override on or off, then either bound
    /// inputs for the override or two disabled placeholders.
    /// </summary>
    private void RenderOfferTypeMarginRow(RenderTreeBuilder builder, OfferType offerType)
    {
        builder.AddMarkupContent(196, "<div class=\"separator separator-dashed my-4\"></div>");
        builder.OpenElement(197, "div");
        builder.AddAttribute(198, "class", "row fs-6 fw-bold");
        builder.OpenElement(199, "div");
        builder.AddAttribute(200, "class", "col-sm-4 d-flex mb-3 mb-sm-0 h-lg-50px");
        builder.OpenElement(201, "div");
        builder.AddAttribute(202, "class", "form-check form-switch form-check-custom form-check-solid me-10");
        // The two branches differ only in the checked attribute and their sequence numbers.
        // Whether the switch starts checked follows whether an override exists.
        if (PriceMarginHelper.OfferMarginsContainsOfferType(ProviderReseller.OfferTypeMargins, offerType))
        {
            builder.OpenElement(203, "input");
            builder.AddAttribute(204, "id", offerType.Name);
            // The lambda captures this iteration's offerType, so each switch toggles its own
            // entry.
            builder.AddAttribute(205, "onchange",
                EventCallback.Factory.Create<ChangeEventArgs>(this, e => ToggleOfferTypeMargin(e, offerType)));
            builder.AddAttribute(206, "class", "form-check-input h-20px w-30px");
            builder.AddAttribute(207, "type", "checkbox");
            builder.AddAttribute(208, "checked", "checked");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(209, "input");
            builder.AddAttribute(210, "id", offerType.Name);
            builder.AddAttribute(211, "onchange",
                EventCallback.Factory.Create<ChangeEventArgs>(this, e => ToggleOfferTypeMargin(e, offerType)));
            builder.AddAttribute(212, "class", "form-check-input h-20px w-30px");
            builder.AddAttribute(213, "type", "checkbox");
            builder.CloseElement();
        }
        builder.OpenElement(214, "label");
        builder.AddAttribute(215, "class", "form-check-label");
        builder.AddAttribute(216, "for", offerType.Name);
        builder.AddContent(217, localizer[offerType.Name].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The same membership test as the switch. When it holds, the dictionary is known to be
        // non-null and to contain this key, which the null-forgiving operators below rely on.
        if (PriceMarginHelper.OfferMarginsContainsOfferType(ProviderReseller.OfferTypeMargins, offerType))
        {
            builder.OpenElement(218, "div");
            builder.AddAttribute(219, "class", "col-sm-3 mb-3 mb-sm-0");
            // is-invalid is added while the rule is empty. For example, a freshly enabled override
            // created as new PriceMargin(null) has no MarginRule, so the name is null,
            // IsInputModified returns false, and the select is marked red.
            var marginRuleCss = "form-select " +
                                (IsInputModified(ProviderReseller.OfferTypeMargins![offerType.Name]?.MarginRule?.Name)
                                    ? string.Empty
                                    : "is-invalid");
            builder.OpenComponent<InputSelect<MarginRule>>(220);
            builder.AddAttribute(221, "id", offerType.Name + "-margin-rule");
            builder.AddAttribute(222, "class", marginRuleCss);
            builder.AddAttribute(223, "Value", ProviderReseller.OfferTypeMargins[offerType.Name]!.MarginRule);
            builder.AddAttribute(224, "ValueChanged",
                EventCallback.Factory.Create<MarginRule>(this,
                    value => ProviderReseller.OfferTypeMargins![offerType.Name]!.MarginRule = value));
            // The expression points at the dictionary entry's own PriceMargin. That makes the
            // field's model that PriceMargin instance, which OnFormUpdate casts and validates.
            builder.AddAttribute(225, "ValueExpression",
                (Expression<Func<MarginRule>>)(() => ProviderReseller.OfferTypeMargins![offerType.Name]!.MarginRule!));
            builder.AddAttribute(226, "ChildContent", (RenderFragment)RenderMarginRuleOptions);
            builder.CloseComponent();
            RenderValidationMessage(builder, 234,
                () => ProviderReseller.OfferTypeMargins![offerType.Name]!.MarginRule!);
            builder.CloseElement();

            builder.OpenElement(241, "div");
            builder.AddAttribute(242, "class", "col-sm-3");
            builder.OpenElement(243, "div");
            builder.AddAttribute(244, "class", "input-group");
            // A null Value gives a null string and marks the input invalid. A value of 0 becomes
            // "0", which is not blank, so it is not flagged here.
            var marginValueCss = "form-control " +
                                 (IsInputModified(ProviderReseller.OfferTypeMargins[offerType.Name]?.Value?.ToString())
                                     ? string.Empty
                                     : "is-invalid");
            builder.OpenComponent<InputNumber<decimal?>>(245);
            builder.AddAttribute(246, "id", offerType.Name + "-margin-value");
            builder.AddAttribute(247, "class", marginValueCss);
            builder.AddAttribute(248, "min", "0");
            builder.AddAttribute(249, "max", "999");
            builder.AddAttribute(250, "Value", ProviderReseller.OfferTypeMargins[offerType.Name]!.Value);
            builder.AddAttribute(251, "ValueChanged",
                EventCallback.Factory.Create<decimal?>(this,
                    value => ProviderReseller.OfferTypeMargins![offerType.Name]!.Value = value));
            builder.AddAttribute(252, "ValueExpression",
                (Expression<Func<decimal?>>)(() => ProviderReseller.OfferTypeMargins![offerType.Name]!.Value));
            builder.CloseComponent();
            builder.AddMarkupContent(253, "<div class=\"input-group-text text-muted\">%</div>");
            builder.CloseElement();
            RenderValidationMessage(builder, 255, () => ProviderReseller.OfferTypeMargins![offerType.Name]!.Value);
            builder.CloseElement();
        }
        else
        {
            // The disabled placeholders keep the columns aligned with the rows that do have an
            // override.
            builder.AddMarkupContent(261,
                "<div class=\"col-sm-3 mb-3 mb-sm-0\"><input class=\"form-control\" disabled></div>");
            builder.AddMarkupContent(262,
                "<div class=\"col-sm-3\"><div class=\"input-group\"><input class=\"form-control\" disabled><div class=\"input-group-text text-muted\">%</div></div></div>");
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Runs as its own fragment, so its sequences start again at 0. The first option has an empty
    /// value and serves as the "select an option" prompt. Each entry from MarginRule.List()
    /// follows, labelled by its localized Name, with sequences 4–6 reused for every entry.
    /// </summary>
    private void RenderMarginRuleOptions(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "option");
        builder.AddAttribute(1, "value");
        builder.AddAttribute(2, "class", "text-muted");
        builder.AddContent(3, localizer["SelectAnOption"].Value);
        builder.CloseElement();
        foreach (var marginRule in MarginRule.List())
        {
            builder.OpenElement(4, "option");
            builder.AddAttribute(5, "value", marginRule);
            builder.AddContent(6, localizer[marginRule.Name].Value);
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Static and generic so one helper can serve both MarginRule and decimal? fields. The For
    /// expression must match the input's ValueExpression for the messages to line up.
    /// </summary>
    private static void RenderValidationMessage<TValue>(RenderTreeBuilder builder, int sequence,
        Expression<Func<TValue>> field)
    {
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", "fv-plugins-message-container");
        builder.OpenElement(sequence + 2, "div");
        builder.AddAttribute(sequence + 3, "class", "fv-help-block");
        builder.OpenComponent<ValidationMessage<TValue>>(sequence + 4);
        builder.AddAttribute(sequence + 5, "For", field);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Shown after a failed update. It uses the server's error description when one is present and
    /// not blank, and otherwise a generic invalid-form message.
    /// </summary>
    private void RenderErrorDialog(RenderTreeBuilder builder)
    {
        builder.OpenElement(281, "div");
        builder.AddAttribute(282, "class",
            "swal2-container swal2-center swal2-backdrop-show " + (showErrorMessage ? string.Empty : "d-none"));
        builder.OpenElement(283, "div");
        builder.AddAttribute(284, "class", "swal2-popup swal2-modal swal2-icon-error swal2-show d-grid");
        builder.AddMarkupContent(285,
            "<div class=\"swal2-icon swal2-error swal2-icon-show d-flex\"><span class=\"swal2-x-mark\"><span class=\"swal2-x-mark-line-left\"></span><span class=\"swal2-x-mark-line-right\"></span></span></div>");
        builder.OpenElement(286, "div");
        builder.AddAttribute(287, "class", "swal2-html-container text-center mt-10");
        builder.AddContent(288,
            !string.IsNullOrWhiteSpace(errorResponse?.Description)
                ? errorResponse!.Description
                : localizer["InvalidFormMessage"].Value);
        builder.CloseElement();
        builder.OpenElement(290, "div");
        builder.AddAttribute(291, "class", "swal2-actions");
        builder.OpenElement(292, "button");
        // Only clears the flag, and the re-render after the event callback adds d-none again.
        builder.AddAttribute(293, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => showErrorMessage = false));
        builder.AddAttribute(294, "type", "button");
        builder.AddAttribute(295, "class", "swal2-confirm btn btn-primary");
        builder.AddContent(296, localizer["OkMessage"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Shown after a successful update with the text set in HandleSubmit. Its OK button hides it
    /// the same way the error dialog's button does.
    /// </summary>
    private void RenderSuccessDialog(RenderTreeBuilder builder)
    {
        builder.OpenElement(297, "div");
        builder.AddAttribute(298, "class",
            "swal2-container swal2-center swal2-backdrop-show " + (showSuccessMessage ? string.Empty : "d-none"));
        builder.OpenElement(299, "div");
        builder.AddAttribute(300, "class", "swal2-popup swal2-modal swal2-icon-success swal2-show d-grid");
        builder.AddMarkupContent(301,
            "<div class=\"swal2-icon swal2-success swal2-icon-show d-flex\"><div class=\"swal2-success-circular-line-left\" style=\"background-color: rgb(255, 255, 255);\"></div><span class=\"swal2-success-line-tip\"></span> <span class=\"swal2-success-line-long\"></span><div class=\"swal2-success-ring\"></div> <div class=\"swal2-success-fix\" style=\"background-color: rgb(255, 255, 255);\"></div><div class=\"swal2-success-circular-line-right\" style=\"background-color: rgb(255, 255, 255);\"></div></div>");
        builder.OpenElement(302, "div");
        builder.AddAttribute(303, "class", "swal2-html-container text-center mt-10");
        builder.AddContent(304, successResponse);
        builder.CloseElement();
        builder.OpenElement(306, "div");
        builder.AddAttribute(307, "class", "swal2-actions");
        builder.OpenElement(308, "button");
        builder.AddAttribute(309, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => showSuccessMessage = false));
        builder.AddAttribute(310, "type", "button");
        builder.AddAttribute(311, "class", "swal2-confirm btn btn-primary");
        builder.AddContent(312, localizer["OkMessage"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Redirects to /Forbidden without a forced reload when the user lacks Reseller.View.
    /// isInitializing is cleared in either case.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        permissions = await claimsTokenService.GetPermissions();

        if (!permissions.Contains("Reseller.View"))
            navigationManager.NavigateTo("/Forbidden", false, false);

        isInitializing = false;
    }

    /// <summary>
    /// Runs before OnInitializedAsync, so editContext and messageStore exist before the first full
    /// render needs them.
    /// </summary>
    protected override void OnInitialized()
    {
        editContext = new EditContext(ProviderReseller);
        messageStore = new ValidationMessageStore(editContext);
        editContext.OnFieldChanged += OnFormUpdate;
    }

    /// <summary>
    /// Entering edit mode copies each PriceMargin into a new object so that later edits to the live
    /// objects leave the snapshot unchanged. Leaving through this method keeps the edits. The
    /// snapshot dictionary starts empty, so a reseller with no overrides gets an empty, non-null
    /// snapshot.
    /// </summary>
    private void ToggleMarginEditing()
    {
        isEditingMargins = !isEditingMargins;
        if (isEditingMargins)
        {
            originalPriceMargin = new PriceMargin(ProviderReseller.PriceMargin.MarginRule,
                ProviderReseller.PriceMargin.Value);
            originalOfferTypeMargins = new Dictionary<string, PriceMargin?>();
            if (ProviderReseller.OfferTypeMargins is not null)
                foreach (var offerTypeMargin in ProviderReseller.OfferTypeMargins)
                    originalOfferTypeMargins.Add(offerTypeMargin.Key,
                        new PriceMargin(offerTypeMargin.Value.MarginRule, offerTypeMargin.Value.Value));
        }
    }

    /// <summary>
    /// isSubmitting disables both buttons once the first await yields a render. If validation
    /// fails, or the response or its content is null, nothing is shown and the flag is simply reset
    /// at the end.
    /// </summary>
    public async Task HandleSubmit()
    {
        isSubmitting = true;

        if (editContext.Validate())
        {
            var response = await resellersService.UpdateMargins(ResellerId, ProviderReseller,
                ComponentCancellationToken);
            if (response is not null && response.Content is not null)
            {
                if (response.IsSuccessStatusCode)
                {
                    // After a successful save, a new EditContext and message store are created so
                    // no old messages or modified-state carry into the next edit session, and the
                    // change handler is attached again.
                    isEditingMargins = false;
                    editContext = new EditContext(ProviderReseller);
                    messageStore = new ValidationMessageStore(editContext);
                    editContext.OnFieldChanged += OnFormUpdate;
                    successResponse = localizer["SuccessEditingMargins"];
                    showSuccessMessage = true;
                }
                else
                {
                    // The error body is read from the failed response and its description feeds
                    // the error dialog.
                    errorResponse = await ErrorResponseViewModel.ReadFromAsync(response);
                    showErrorMessage = true;
                }
            }
        }

        isSubmitting = false;
    }

    /// <summary>
    /// The checkbox's change event carries a bool. Checking adds an entry: a new copy of the
    /// snapshot value when the override existed at edit start, and otherwise a blank PriceMargin
    /// with no rule. Unchecking removes the entry.
    /// </summary>
    private void ToggleOfferTypeMargin(ChangeEventArgs e, OfferType offerType)
    {
        if ((bool)e.Value!)
        {
            // The dictionary is created on demand because a reseller may have none until the first
            // override is turned on.
            ProviderReseller.OfferTypeMargins ??= new Dictionary<string, PriceMargin?>();
            // Skips adding an entry when the key is already present, so a repeated change event
            // cannot duplicate it.
            if (!ProviderReseller.OfferTypeMargins.ContainsKey(offerType.Name))
            {
                if (originalOfferTypeMargins is not null && originalOfferTypeMargins.ContainsKey(offerType.Name))
                    ProviderReseller.OfferTypeMargins.Add(offerType.Name,
                        new PriceMargin(originalOfferTypeMargins[offerType.Name]!.MarginRule,
                            originalOfferTypeMargins[offerType.Name]!.Value));
                else
                    ProviderReseller.OfferTypeMargins.Add(offerType.Name, new PriceMargin(null));
            }
        }
        else
        {
            // Unchecking is only possible on a switch that rendered checked, which requires the
            // dictionary to exist and hold the key.
            if (ProviderReseller.OfferTypeMargins!.ContainsKey(offerType.Name))
            {
                var priceMargin = ProviderReseller.OfferTypeMargins.First(x => x.Key == offerType.Name).Value!;
                var fieldIdentifier =
                    new FieldIdentifier(priceMargin, nameof(BaseRazorClassLibrary.Models.PriceMargin.Value));
                // The custom error was stored against this PriceMargin's Value field. It is
                // cleared before the entry is removed so no message is left for an input that is
                // no longer rendered.
                messageStore.Clear(fieldIdentifier);
                ProviderReseller.OfferTypeMargins.Remove(offerType.Name);
            }
        }
    }

    /// <summary>
    /// A field counts as filled when its text is not null, empty or whitespace. Only the is-invalid
    /// styling uses this.
    /// </summary>
    private bool IsInputModified(string? fieldValue)
    {
        return !string.IsNullOrWhiteSpace(fieldValue);
    }

    /// <summary>
    /// Puts the snapshot objects themselves back, not copies. That is enough because the next edit
    /// session takes a fresh snapshot. A reseller that had no OfferTypeMargins ends up with an
    /// empty dictionary instead.
    /// </summary>
    private void DiscardMarginChanges()
    {
        ProviderReseller.PriceMargin = originalPriceMargin!;
        ProviderReseller.OfferTypeMargins = originalOfferTypeMargins!;
        // The model's nested objects were swapped out, so the old context's messages refer to
        // objects that are gone. A new context and store are built and the handler is re-attached.
        editContext = new EditContext(ProviderReseller);
        messageStore = new ValidationMessageStore(editContext);
        editContext.OnFieldChanged += OnFormUpdate;
        isEditingMargins = false;
    }

    /// <summary>
    /// Returns an empty class when the user holds the permission, and "d-none" otherwise, so the
    /// element stays in the markup but is hidden.
    /// </summary>
    private string HideComponent(string permission)
    {
        return claimsTokenService.IsAuthorized(permissions, new[] { permission }) ? string.Empty : "d-none";
    }

    /// <summary>
    /// Reacts to any change of a field named MarginRule or Value. The error is always attached to
    /// the Value field, because whether the value is valid depends on both the rule and the value.
    /// </summary>
    private void OnFormUpdate(object? sender, FieldChangedEventArgs e)
    {
        if (e.FieldIdentifier.FieldName is nameof(BaseRazorClassLibrary.Models.PriceMargin.MarginRule)
            or nameof(BaseRazorClassLibrary.Models.PriceMargin.Value))
        {
            var priceMargin = (BaseRazorClassLibrary.Models.PriceMargin)e.FieldIdentifier.Model;
            var fieldIdentifier =
                new FieldIdentifier(priceMargin, nameof(BaseRazorClassLibrary.Models.PriceMargin.Value));
            // The old error is cleared first so a corrected value does not keep a stale message.
            // Validation then adds a new one only if it still fails.
            messageStore.Clear(fieldIdentifier);
            ValidateCustomerPriceMargin(priceMargin, fieldIdentifier);
        }
    }

    /// <summary>
    /// Checks only when both a rule and a value are present, because an empty field is left to the
    /// required checks. GetMarginValueError returns null when the value fits the rule, and
    /// otherwise a message that goes into messageStore.
    /// </summary>
    private void ValidateCustomerPriceMargin(BaseRazorClassLibrary.Models.PriceMargin priceMargin,
        FieldIdentifier fieldIdentifier)
    {
        if (priceMargin.MarginRule is not null)
        {
            if (priceMargin.Value.HasValue)
            {
                var marginValueError = priceMargin.GetMarginValueError(localizer["InvalidMarginValue"]!);
                if (marginValueError is not null) messageStore.Add(fieldIdentifier, marginValueError);
            }
        }
    }
}
