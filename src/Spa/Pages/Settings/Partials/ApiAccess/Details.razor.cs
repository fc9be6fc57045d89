/*
 * Renders a settings card that shows an API access record and lets the user enable it, disable it,
 * edit its groups and issue a new client secret, all through IApiAccessesService calls keyed by
 * the optional ResellerId and CustomerId. OnInitializedAsync loads the permissions, the role and
 * the current record, and BuildRenderTree then draws purely from private fields. Buttons only set
 * a flag such as enablingApiAccess, which makes the next render show a dialog; the dialog's
 * confirm button or submit callback then runs one of the four action methods. Each action sets
 * isSubmitting, clears the flags and messages through SetDefaultValues, and awaits the service. It
 * then stores either a success text with the updated apiAccess or an ErrorResponseViewModel, and
 * re-renders.
 */
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels;
using BaseRazorClassLibrary.ViewModels.Users;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Spa.Services;
using System;
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Spa.Pages.Settings.Partials.ApiAccess;

[Layout(typeof(Pages.Settings.Settings))]
[Route("/Settings/api")]
public class Details : ComponentWithCancellationToken
{
    /// <summary>
    /// Inline SVG inserted raw through AddMarkupContent inside the dismiss buttons of both the
    /// error alert and the success alert, each time wrapped in a coloured span.
    /// </summary>
    private const string CloseIconSvg =
        "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"none\">" +
        "<path opacity=\"0.25\" fill-rule=\"evenodd\" clip-rule=\"evenodd\" d=\"M2.36899 6.54184C2.65912 4.34504 4.34504 2.65912 6.54184 2.36899C8.05208 2.16953 9.94127 2 12 2C14.0587 2 15.9479 2.16953 17.4582 2.36899C19.655 2.65912 21.3409 4.34504 21.631 6.54184C21.8305 8.05208 22 9.94127 22 12C22 14.0587 21.8305 15.9479 21.631 17.4582C21.3409 19.655 19.655 21.3409 17.4582 21.631C15.9479 21.8305 14.0587 22 12 22C9.94127 22 8.05208 21.8305 6.54184 21.631C4.34504 21.3409 2.65912 19.655 2.36899 17.4582C2.16953 15.9479 2 14.0587 2 12C2 9.94127 2.16953 8.05208 2.36899 6.54184Z\" fill=\"#12131A\"></path>\n" +
        "<path fill-rule=\"evenodd\" clip-rule=\"evenodd\" d=\"M8.29289 8.29289C8.68342 7.90237 9.31658 7.90237 9.70711 8.29289L12 10.5858L14.2929 8.29289C14.6834 7.90237 15.3166 7.90237 15.7071 8.29289C16.0976 8.68342 16.0976 9.31658 15.7071 9.70711L13.4142 12L15.7071 14.2929C16.0976 14.6834 16.0976 15.3166 15.7071 15.7071C15.3166 16.0976 14.6834 16.0976 14.2929 15.7071L12 13.4142L9.70711 15.7071C9.31658 16.0976 8.68342 16.0976 8.29289 15.7071C7.90237 15.3166 7.90237 14.6834 8.29289 14.2929L10.5858 12L8.29289 9.70711C7.90237 9.31658 7.90237 8.68342 8.29289 8.29289Z\" fill=\"#12131A\"></path></svg>";

    /// <summary>
    /// Already carries its own wrapping span, so it is added as is to the client id copy button and
    /// interpolated unchanged into the markup of the secret copy button.
    /// </summary>
    private const string CopyIconSvg =
        "<span class=\"svg-icon svg-icon-muted svg-icon-2x\"><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"none\">" +
        "<path opacity=\"0.5\" d=\"M18 2H9C7.34315 2 6 3.34315 6 5H8C8 4.44772 8.44772 4 9 4H18C18.5523 4 19 4.44772 19 5V16C19 16.5523 18.5523 17 18 17V19C19.6569 19 21 17.6569 21 16V5C21 3.34315 19.6569 2 18 2Z\" fill=\"currentColor\"></path>\n" +
        "<path fill-rule=\"evenodd\" clip-rule=\"evenodd\" d=\"M14.7857 7.125H6.21429C5.62255 7.125 5.14286 7.6007 5.14286 8.1875V18.8125C5.14286 19.3993 5.62255 19.875 6.21429 19.875H14.7857C15.3774 19.875 15.8571 19.3993 15.8571 18.8125V8.1875C15.8571 7.6007 15.3774 7.125 14.7857 7.125ZM6.21429 5C4.43908 5 3 6.42709 3 8.1875V18.8125C3 20.5729 4.43909 22 6.21429 22H14.7857C16.5609 22 18 20.5729 18 18.8125V8.1875C18 6.42709 16.5609 5 14.7857 5H6.21429Z\" fill=\"currentColor\"></path></svg></span>";

    /// <summary>
    /// Header close control shared by both confirmation dialogs; it has a data-bs-dismiss attribute
    /// but no onclick, so it changes none of this component's flags.
    /// </summary>
    private const string ModalCloseMarkup =
        "<div class=\"btn btn-icon btn-sm btn-active-light-primary ms-2\" data-bs-dismiss=\"modal\" aria-label=\"Close\"><span class=\"svg-icon svg-icon-2x\"></span></div>";

    /// <summary>
    /// Source of every read and write of the API access record; each call receives ResellerId,
    /// CustomerId and the component's cancellation token.
    /// </summary>
    [Inject] private IApiAccessesService apiAccessesService { get; set; }
    /// <summary>
    /// Supplies the permission set and the role name that decide both whether anything renders and
    /// which header button appears.
    /// </summary>
    [Inject] private IClaimsTokenService claimsTokenService { get; set; }
    [Inject] private NavigationManager navigationManager { get; set; }
    /// <summary>
    /// Every visible label is looked up here by key; the action methods also assign its
    /// LocalizedString results to string fields through implicit conversion.
    /// </summary>
    [Inject] private IStringLocalizer<Resources> localizer { get; set; }

    /// <summary>
    /// Both may be null and are passed unchanged to each service call; the class reads them nowhere
    /// else.
    /// </summary>
    [Parameter] public Guid? ResellerId { get; set; }
    [Parameter] public Guid? CustomerId { get; set; }

    /// <summary>
    /// Permission names checked with Contains for ApiAccess.View, ApiAccess.Create and
    /// ApiAccess.Manage; it stays null until OnInitializedAsync assigns it, so it is only read once
    /// isInitializing is false or canViewApiAccess is true.
    /// </summary>
    private HashSet<string> permissions;
    private string role;
    /// <summary>
    /// Null means no access is enabled: the body then shows the not-enabled heading and the header
    /// may offer Enable. It is replaced on enable and cleared on disable. A new secret or a group
    /// update changes it in place.
    /// </summary>
    private ApiAccessViewModel apiAccess;
    /// <summary>
    /// Starts true so that branches reading permissions and apiAccess are skipped until
    /// OnInitializedAsync has set them; while true, the body shows only a spinner.
    /// </summary>
    private bool isInitializing = true;
    /// <summary>
    /// Each of these four flags opens one overlay. BuildRenderTree tests them in the order enable,
    /// update, disable, new secret and draws only the first one that is true. Buttons set them,
    /// cancel controls clear one, and SetDefaultValues clears all four before any request.
    /// </summary>
    private bool enablingApiAccess;
    private bool disablingApiAccess;
    private bool generatingNewSecret;
    private bool updatingApiAccess;
    /// <summary>
    /// True while a service call is pending: it disables the action buttons, dims the card body
    /// with pointer-events-none and places a spinner over the content.
    /// </summary>
    private bool isSubmitting;
    /// <summary>
    /// If both alert flags were true the error alert would win, because BuildRenderTree tests
    /// showErrorMessage first.
    /// </summary>
    private bool showSuccessMessage;
    private bool showErrorMessage;
    /// <summary>
    /// Set true after a successful enable or new secret and assigned false nowhere in this class.
    /// From then on the secret field gets a copy button and the client secret information alert
    /// stays visible.
    /// </summary>
    private bool generatedNewSecret;
    /// <summary>
    /// Defaults to false, so any render before OnInitializedAsync assigns it produces no markup at
    /// all.
    /// </summary>
    private bool canViewApiAccess;

    /// <summary>
    /// Read only while showErrorMessage is true; each action assigns it in the same step as raising
    /// the flag, and an empty CorrelationId hides the correlation row.
    /// </summary>
    private ErrorResponseViewModel errorResponse;
    private string successResponse;

    /// <summary>
    /// Builds the whole UI by hand. The sequence numbers are fixed per source position, not per
    /// emitted element, which is what Blazor's diffing relies on. When editing, keep each number
    /// unique and increasing in source order and never compute one at runtime. The output is a card
    /// header with a title and at most one action button, a body with alerts and field rows, and
    /// then at most one overlay outside the card.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Users lacking the ApiAccess.View permission or the CSP or Reseller role get an empty
        // component rather than an error message.
        if (!canViewApiAccess)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card card-flush mb-6 mb-xl-9");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "card-header align-items-center py-5 gap-2 gap-md-5");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "card-title flex-column mb-0");
        builder.OpenElement(6, "h3");
        builder.AddContent(7, localizer["ApiAccess"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(8, "\n");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "text-muted fs-7 fw-normal");
        builder.AddContent(11, localizer["ApiAccessHint"].Value);
        builder.CloseElement();
        builder.CloseElement();

        // Header button choice: no record plus ApiAccess.Create shows Enable, an existing record
        // plus ApiAccess.Manage shows Disable, and every other combination shows no button.
        if (!isInitializing)
        {
            if (apiAccess == null && permissions.Contains("ApiAccess.Create"))
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "d-flex justify-content-end");
                builder.OpenElement(14, "button");
                // Blazor omits a boolean attribute whose value is false and renders it when true,
                // so the button toggles with isSubmitting.
                builder.AddAttribute(15, "disabled", isSubmitting);
                builder.AddAttribute(16, "type", "button");
                // Only raises the flag; because the callback targets this component, Blazor
                // re-renders after it runs and the Add dialog appears.
                builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => enablingApiAccess = true));
                builder.AddAttribute(18, "class", "btn btn-primary");
                builder.AddContent(19, localizer["Enable"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (apiAccess != null && permissions.Contains("ApiAccess.Manage"))
            {
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "d-flex justify-content-end");
                builder.OpenElement(22, "button");
                builder.AddAttribute(23, "disabled", isSubmitting);
                builder.AddAttribute(24, "type", "button");
                // Opens the confirmation dialog; nothing is sent to the service until its confirm
                // button is pressed.
                builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => disablingApiAccess = true));
                builder.AddAttribute(26, "class", "btn btn-light-danger");
                builder.AddContent(27, localizer["Disable"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        // Closes the card header; the card body follows as a sibling inside the outer card div.
        builder.CloseElement();

        builder.AddMarkupContent(28, "\n");
        builder.OpenElement(29, "div");
        // While submitting, the body is dimmed and stops taking pointer input, in addition to the
        // disabled buttons.
        builder.AddAttribute(30, "class", "card-body pt-0 pb-5 " + (isSubmitting ? "opacity-50 pointer-events-none" : string.Empty));
        builder.AddMarkupContent(31, "<div class=\"separator separator-dashed mb-7\"></div>");

        if (!isInitializing)
        {
            // The spinner is positioned absolutely over the current content instead of replacing
            // it, so the fields stay visible beneath it while a request runs.
            if (isSubmitting)
            {
                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "d-flex position-absolute justify-content-center pe-9 w-100 top-50 z-index-1");
                builder.OpenComponent<LoadingSpinner>(34);
                builder.CloseComponent();
                builder.CloseElement();
            }

            // Dereferences errorResponse; this holds because every path that sets showErrorMessage
            // assigns errorResponse in the same method.
            if (showErrorMessage)
            {
                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "alert bg-light-danger d-flex flex-column flex-sm-row w-100 p-5 align-items-center");
                builder.AddMarkupContent(37,
                    "<span class=\"svg-icon svg-icon-danger svg-icon-2hx me-4 mb-5 mb-sm-0\"><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"none\">" +
                    "<rect opacity=\"0.3\" x=\"2\" y=\"2\" width=\"20\" height=\"20\" rx=\"10\" fill=\"currentColor\"></rect>\n" +
                    "<rect x=\"7\" y=\"15.3137\" width=\"12\" height=\"2\" rx=\"1\" transform=\"rotate(-45 7 15.3137)\" fill=\"currentColor\"></rect>\n" +
                    "<rect x=\"8.41422\" y=\"7\" width=\"12\" height=\"2\" rx=\"1\" transform=\"rotate(45 8.41422 7)\" fill=\"currentColor\"></rect></svg></span>\n");
                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "d-flex flex-column pe-0 pe-sm-10");
                builder.OpenElement(40, "div");
                // The user sees the localized description written by the action method, not a
                // description taken from the response body.
                builder.AddContent(41, errorResponse.LocalizedDescription);
                builder.CloseElement();
                // Locally built errors always use an empty correlation id, which suppresses this
                // row.
                if (!string.IsNullOrEmpty(errorResponse.CorrelationId))
                {
                    builder.OpenElement(42, "div");
                    builder.AddMarkupContent(43, "<span>CorrelationId:</span>\n");
                    builder.OpenElement(44, "span");
                    builder.AddContent(45, errorResponse.CorrelationId);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(46, "\n");
                builder.OpenElement(47, "button");
                builder.AddAttribute(48, "type", "button");
                // Dismissing only hides the alert; errorResponse keeps its value until the next
                // SetDefaultValues.
                builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showErrorMessage = false));
                builder.AddAttribute(50, "class", "position-relative m-2 m-sm-0 top-0 end-0 btn btn-icon ms-sm-auto");
                builder.AddMarkupContent(51, $"<span class=\"svg-icon svg-icon-1 svg-icon-danger\">{CloseIconSvg}</span>");
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (showSuccessMessage)
            {
                builder.OpenElement(52, "div");
                builder.AddAttribute(53, "class", "alert bg-light-success d-flex flex-column flex-sm-row w-100 p-5 align-items-center");
                builder.AddMarkupContent(54,
                    "<span class=\"svg-icon svg-icon-success svg-icon-2hx me-4 mb-5 mb-sm-0\"><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"none\">" +
                    "<rect opacity=\"0.3\" x=\"2\" y=\"2\" width=\"20\" height=\"20\" rx=\"10\" fill=\"currentColor\"></rect>\n" +
                    "<path d=\"M10.4343 12.4343L8.75 10.75C8.33579 10.3358 7.66421 10.3358 7.25 10.75C6.83579 11.1642 6.83579 11.8358 7.25 12.25L10.2929 15.2929C10.6834 15.6834 11.3166 15.6834 11.7071 15.2929L17.25 9.75C17.6642 9.33579 17.6642 8.66421 17.25 8.25C16.8358 7.83579 16.1642 7.83579 15.75 8.25L11.5657 12.4343C11.2533 12.7467 10.7467 12.7467 10.4343 12.4343Z\" fill=\"currentColor\"></path></svg></span>\n");
                builder.OpenElement(55, "div");
                builder.AddAttribute(56, "class", "d-flex flex-column pe-0 pe-sm-10");
                builder.OpenElement(57, "div");
                // Holds the localized text chosen by whichever action succeeded last.
                builder.AddContent(58, successResponse);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(59, "\n");
                builder.OpenElement(60, "button");
                builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showSuccessMessage = false));
                builder.AddAttribute(62, "type", "button");
                builder.AddAttribute(63, "class", "position-relative m-2 m-sm-0 top-0 end-0 btn btn-icon ms-sm-auto");
                builder.AddMarkupContent(64, $"<span class=\"svg-icon svg-icon-1 svg-icon-success\">{CloseIconSvg}</span>");
                builder.CloseElement();
                builder.CloseElement();
            }

            // Loading is finished here; with no record, one heading takes the place of all four
            // field rows.
            if (apiAccess == null)
            {
                builder.OpenElement(65, "h2");
                builder.AddAttribute(66, "class", "d-flex justify-content-center pt-5 pb-5");
                builder.AddContent(67, localizer["ApiAccessNotEnabled"].Value);
                builder.CloseElement();
            }
            else
            {
                // Client id
                builder.OpenElement(68, "div");
                builder.AddAttribute(69, "class", "fv-row row mb-8");
                builder.OpenElement(70, "div");
                builder.AddAttribute(71, "class", "col-md-3");
                builder.OpenElement(72, "label");
                builder.AddAttribute(73, "class", "fs-6 fw-bold mt-2");
                builder.AddContent(74, localizer["ClientId"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(75, "\n");
                builder.OpenElement(76, "div");
                builder.AddAttribute(77, "class", "text-muted fs-7");
                builder.AddContent(78, localizer["ApiAccessClientIdHint"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(79, "\n");
                builder.OpenElement(80, "div");
                builder.AddAttribute(81, "class", "col-md-4");
                builder.OpenElement(82, "div");
                builder.AddAttribute(83, "class", "input-group");
                builder.OpenElement(84, "input");
                builder.AddAttribute(85, "id", "kt_clipboard_icon");
                builder.AddAttribute(86, "type", "text");
                builder.AddAttribute(87, "class", "form-control form-control-solid");
                // The cast routes ClientId through the object overload of AddAttribute.
                builder.AddAttribute(88, "value", (object)apiAccess.ClientId);
                // The overload that takes only a name adds readonly as a boolean attribute without
                // a value.
                builder.AddAttribute(89, "readonly");
                builder.CloseElement();
                builder.AddMarkupContent(90, "\n");
                builder.OpenElement(91, "button");
                builder.AddAttribute(92, "class", "btn btn-icon btn-light input-group-text border-0");
                // Points the copy button at the input through its id selector, so the id here and
                // the target must stay identical.
                builder.AddAttribute(93, "data-clipboard-target", "#kt_clipboard_icon");
                builder.AddAttribute(94, "title", localizer["CopyToClipboard"].Value);
                builder.AddMarkupContent(95, CopyIconSvg);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // Client secret
                builder.AddMarkupContent(96, "\n");
                builder.OpenElement(97, "div");
                builder.AddAttribute(98, "class", "fv-row row mb-8");
                builder.OpenElement(99, "div");
                builder.AddAttribute(100, "class", "col-md-3");
                builder.OpenElement(101, "label");
                builder.AddAttribute(102, "class", "fs-6 fw-bold mt-2");
                builder.AddContent(103, localizer["ClientSecret"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(104, "\n");
                builder.OpenElement(105, "div");
                builder.AddAttribute(106, "class", "text-muted fs-7");
                builder.AddContent(107, localizer["ApiAccessClientSecretHint"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(108, "\n");
                builder.OpenElement(109, "div");
                builder.AddAttribute(110, "class", "col-md-4");
                // Right after enabling or regenerating, the secret gets the same input-group
                // layout with a copy button; otherwise it is a plain read-only input.
                if (generatedNewSecret)
                {
                    builder.OpenElement(111, "div");
                    builder.AddAttribute(112, "class", "input-group");
                    builder.OpenElement(113, "input");
                    builder.AddAttribute(114, "id", "kt_clipboard_secret");
                    builder.AddAttribute(115, "type", "text");
                    builder.AddAttribute(116, "class", "form-control form-control-solid");
                    // Shows whatever ClientSecret holds; after GenerateNewSecret this is the
                    // response body read as a string.
                    builder.AddAttribute(117, "value", apiAccess.ClientSecret);
                    builder.AddAttribute(118, "readonly");
                    builder.CloseElement();
                    builder.AddMarkupContent(119, "\n");
                    // Unlike the client id button, this copy button is raw markup, so it has no
                    // localized title.
                    builder.AddMarkupContent(120,
                        $"<button class=\"btn btn-icon btn-light input-group-text border-0\" data-clipboard-target=\"#kt_clipboard_secret\">{CopyIconSvg}</button>");
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(121, "input");
                    builder.AddAttribute(122, "type", "text");
                    builder.AddAttribute(123, "class", "form-control form-control-solid");
                    builder.AddAttribute(124, "value", apiAccess.ClientSecret);
                    builder.AddAttribute(125, "readonly");
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(126, "\n");
                builder.OpenElement(127, "div");
                builder.AddAttribute(128, "class", "col-md-3");
                builder.OpenElement(129, "button");
                builder.AddAttribute(130, "disabled", isSubmitting);
                builder.AddAttribute(131, "type", "button");
                // Opens the regeneration dialog; GenerateNewSecret runs only from that dialog's
                // confirm button.
                builder.AddAttribute(132, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => generatingNewSecret = true));
                builder.AddAttribute(133, "class", "btn btn-light-primary");
                builder.AddContent(134, localizer["GenerateNewSecret"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // Expiration date
                builder.AddMarkupContent(135, "\n");
                builder.OpenElement(136, "div");
                builder.AddAttribute(137, "class", "fv-row row mb-8");
                builder.OpenElement(138, "div");
                builder.AddAttribute(139, "class", "col-md-3");
                builder.OpenElement(140, "label");
                builder.AddAttribute(141, "class", "fs-6 fw-bold mt-2");
                builder.AddContent(142, localizer["ApiAccessExpirationDateLabel"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(143, "\n");
                builder.OpenElement(144, "div");
                builder.AddAttribute(145, "class", "text-muted fs-7");
                builder.AddContent(146, localizer["ApiAccessExpirationDateDescription"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(147, "\n");
                builder.OpenElement(148, "div");
                builder.AddAttribute(149, "class", "col-md-4");
                builder.OpenElement(150, "div");
                builder.AddAttribute(151, "class", "text");
                builder.OpenElement(152, "input");
                builder.AddAttribute(153, "type", "text");
                builder.AddAttribute(154, "class", "form-control form-control-solid");
                // A missing end date shows the localized ApiAccessNullEndDateTime text. Otherwise
                // the format prints the day without padding, the abbreviated month and the
                // four-digit year in the current culture.
                builder.AddAttribute(155, "value", apiAccess.EndDateTime.HasValue
                    ? apiAccess.EndDateTime.Value.ToString("d MMM yyyy")
                    : localizer["ApiAccessNullEndDateTime"].Value);
                builder.AddAttribute(156, "readonly");
                builder.CloseElement();
                builder.CloseElement();
                // Null when there is no end date or when 30 or more whole days remain, so the hint
                // div is emitted only when there is a warning or an overdue notice.
                var expirationMessage = GenerateMessageForApiAccessDate(apiAccess.EndDateTime);
                if (expirationMessage.HasValue)
                {
                    builder.OpenElement(157, "div");
                    builder.AddContent(158, expirationMessage.Value);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                // The information alert sits under the expiration row while generatedNewSecret is
                // true.
                if (generatedNewSecret)
                {
                    builder.OpenElement(159, "div");
                    builder.AddAttribute(160, "class", "alert bg-light-primary d-flex flex-column flex-sm-row w-100 p-5 align-items-center");
                    builder.AddMarkupContent(161,
                        "<span class=\"svg-icon svg-icon-primary svg-icon-2hx me-4 mb-5 mb-sm-0\"><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"none\">" +
                        "<rect opacity=\"0.3\" x=\"2\" y=\"2\" width=\"20\" height=\"20\" rx=\"10\" fill=\"currentColor\"></rect>\n" +
                        "<rect x=\"11\" y=\"17\" width=\"7\" height=\"2\" rx=\"1\" transform=\"rotate(-90 11 17)\" fill=\"currentColor\"></rect>\n" +
                        "<rect x=\"11\" y=\"9\" width=\"2\" height=\"2\" rx=\"1\" transform=\"rotate(-90 11 9)\" fill=\"currentColor\"></rect></svg></span>\n");
                    builder.OpenElement(162, "div");
                    builder.AddAttribute(163, "class", "d-flex flex-column pe-0 pe-sm-10");
                    builder.OpenElement(164, "span");
                    builder.AddContent(165, localizer["ClientSecretInformation"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // Groups
                builder.OpenElement(166, "div");
                builder.AddAttribute(167, "class", "fv-row row mb-8");
                builder.OpenElement(168, "div");
                builder.AddAttribute(169, "class", "col-md-3");
                builder.OpenElement(170, "label");
                builder.AddAttribute(171, "class", "fs-6 fw-bold mt-2");
                builder.AddContent(172, localizer["Groups"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(173, "\n");
                builder.OpenElement(174, "div");
                builder.AddAttribute(175, "class", "text-muted fs-7");
                builder.AddContent(176, localizer["ApiAccessGroupsHint"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(177, "\n");
                builder.OpenElement(178, "div");
                builder.AddAttribute(179, "class", "col-md-4 d-flex align-items-center");
                // Each badge reuses the same sequence numbers inside the loop, as Blazor expects
                // for repeated content. No key is set, so badges are matched by position between
                // renders.
                foreach (var group in apiAccess.Groups)
                {
                    builder.OpenElement(180, "span");
                    builder.AddAttribute(181, "class", "badge badge-light fw-bolder m-1");
                    builder.AddContent(182, group.Name);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(183, "\n");
                builder.OpenElement(184, "div");
                builder.AddAttribute(185, "class", "col-md-3");
                builder.OpenElement(186, "button");
                builder.AddAttribute(187, "disabled", isSubmitting);
                builder.AddAttribute(188, "type", "button");
                // Opens the Add dialog preloaded with the current groups; the change is sent only
                // when that dialog submits.
                builder.AddAttribute(189, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => updatingApiAccess = true));
                builder.AddAttribute(190, "class", "btn btn-light-primary");
                builder.AddContent(191, localizer["EditGroups"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        else
        {
            builder.OpenElement(192, "div");
            builder.AddAttribute(193, "class", "d-flex justify-content-center");
            builder.OpenComponent<LoadingSpinner>(194);
            builder.CloseComponent();
            builder.CloseElement();
        }

        // These two closes finish the card body and the outer card; the overlays below render
        // outside the card.
        builder.CloseElement();
        builder.CloseElement();

        // Only one overlay is drawn even if several flags are true; the order of these branches
        // sets the priority.
        if (enablingApiAccess)
        {
            builder.OpenElement(195, "div");
            builder.AddAttribute(196, "class", "swal2-container swal2-center swal2-backdrop-show");
            // Add without a Groups parameter serves as the enable form; its submit hands the
            // chosen groups to EnableApiAccess.
            builder.OpenComponent<Add>(197);
            builder.AddComponentParameter(198, "SubmitEventCallback", EventCallback.Factory.Create<IList<GroupViewModel>>(this, EnableApiAccess));
            // Discard clears only this flag, so the dialog closes without any request.
            builder.AddComponentParameter(199, "DiscardEventCallback", EventCallback.Factory.Create(this, () => enablingApiAccess = false));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (updatingApiAccess)
        {
            builder.OpenElement(200, "div");
            builder.AddAttribute(201, "class", "swal2-container swal2-center swal2-backdrop-show");
            builder.OpenComponent<Add>(202);
            // Passes the current Groups list; UpdateApiAccess replaces it only on success.
            builder.AddComponentParameter(203, "Groups", apiAccess.Groups);
            builder.AddComponentParameter(204, "SubmitEventCallback", EventCallback.Factory.Create<IList<GroupViewModel>>(this, UpdateApiAccess));
            builder.AddComponentParameter(205, "DiscardEventCallback", EventCallback.Factory.Create(this, () => updatingApiAccess = false));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (disablingApiAccess)
        {
            builder.OpenElement(206, "div");
            builder.AddAttribute(207, "class", "swal2-container swal2-center swal2-backdrop-show");
            builder.OpenElement(208, "div");
            builder.AddAttribute(209, "class", "modal d-block");
            builder.OpenElement(210, "div");
            builder.AddAttribute(211, "class", "modal-dialog grid-center modal-dialog-centered mw-650px");
            builder.OpenElement(212, "div");
            builder.AddAttribute(213, "class", "modal-content");
            builder.OpenElement(214, "div");
            builder.AddAttribute(215, "class", "modal-header border-0 pb-0");
            builder.OpenElement(216, "h4");
            builder.AddAttribute(217, "class", "modal-title");
            builder.AddContent(218, localizer["DisableApiAccess"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(219, "\n");
            builder.AddMarkupContent(220, ModalCloseMarkup);
            builder.CloseElement();
            builder.AddMarkupContent(221, "\n\n");
            builder.OpenElement(222, "div");
            builder.AddAttribute(223, "class", "modal-body");
            builder.OpenElement(224, "h3");
            builder.AddContent(225, localizer["ConfirmDisableApiAccess"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(226, "\n");
            builder.OpenElement(227, "p");
            builder.AddContent(228, localizer["ConfirmDisableApiAccessMessage"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(229, "\n");
            builder.OpenElement(230, "div");
            builder.AddAttribute(231, "class", "text-center pt-5");
            builder.OpenElement(232, "button");
            // Cancel clears just this flag and leaves the messages and data untouched.
            builder.AddAttribute(233, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => disablingApiAccess = false));
            builder.AddAttribute(234, "class", "btn btn-light me-3");
            builder.AddAttribute(235, "data-kt-users-modal-action", "cancel");
            builder.AddContent(236, localizer["DontDisable"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(237, "\n");
            builder.OpenElement(238, "button");
            // Confirm runs DisableApiAccess, whose SetDefaultValues call clears disablingApiAccess
            // and so closes this dialog before the request completes.
            builder.AddAttribute(239, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DisableApiAccess));
            builder.AddAttribute(240, "class", "btn btn-danger");
            builder.AddAttribute(241, "data-kt-users-modal-action", "submit");
            builder.AddContent(242, localizer["YesDisable"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (generatingNewSecret)
        {
            builder.OpenElement(243, "div");
            builder.AddAttribute(244, "class", "swal2-container swal2-center swal2-backdrop-show");
            builder.OpenElement(245, "div");
            builder.AddAttribute(246, "class", "modal d-block");
            builder.OpenElement(247, "div");
            builder.AddAttribute(248, "class", "modal-dialog grid-center modal-dialog-centered mw-650px");
            builder.OpenElement(249, "div");
            builder.AddAttribute(250, "class", "modal-content");
            builder.OpenElement(251, "div");
            builder.AddAttribute(252, "class", "modal-header border-0 pb-0");
            builder.OpenElement(253, "h4");
            builder.AddAttribute(254, "class", "modal-title");
            builder.AddContent(255, localizer["GenerateNewSecret"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(256, "\n");
            builder.AddMarkupContent(257, ModalCloseMarkup);
            builder.CloseElement();
            builder.AddMarkupContent(258, "\n\n");
            builder.OpenElement(259, "div");
            builder.AddAttribute(260, "class", "modal-body");
            builder.OpenElement(261, "h3");
            builder.AddContent(262, localizer["ConfirmGenerateNewSecret"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(263, "\n");
            builder.OpenElement(264, "p");
            builder.AddContent(265, localizer["ConfirmGenerateNewSecretMessage"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(266, "\n");
            builder.OpenElement(267, "div");
            builder.AddAttribute(268, "class", "text-center pt-5");
            builder.OpenElement(269, "button");
            // Cancel clears only generatingNewSecret; the displayed secret is unchanged.
            builder.AddAttribute(270, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => generatingNewSecret = false));
            builder.AddAttribute(271, "class", "btn btn-light me-3");
            builder.AddAttribute(272, "data-kt-users-modal-action", "cancel");
            builder.AddContent(273, localizer["DontGenerate"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(274, "\n");
            builder.OpenElement(275, "button");
            // Confirm runs GenerateNewSecret, which closes the dialog through SetDefaultValues
            // before awaiting the service.
            builder.AddAttribute(276, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GenerateNewSecret));
            builder.AddAttribute(277, "class", "btn btn-primary");
            builder.AddAttribute(278, "data-kt-users-modal-action", "submit");
            builder.AddContent(279, localizer["YesGenerate"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Fetches the permissions and the role first, then the record. The record is fetched whatever
    /// canViewApiAccess turns out to be. isInitializing becomes false only after all three awaits.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        permissions = await claimsTokenService.GetPermissions();
        role = await claimsTokenService.GetUserRole();

        // Both conditions must hold: the ApiAccess.View permission, and a role equal to the CSP or
        // Reseller name under string.Equals, which compares ordinally and is therefore
        // case-sensitive.
        canViewApiAccess = permissions.Contains("ApiAccess.View")
                           && (role.Equals(UserRole.CSP.Name) || role.Equals(UserRole.Reseller.Name));

        // A null result leaves the component in the not-enabled state.
        apiAccess = await apiAccessesService.GetApiAccess(ResellerId, CustomerId, ComponentCancellationToken);

        isInitializing = false;
    }

    /// <summary>
    /// Submit handler of the enable dialog. Its body is wrapped in try/catch, so an exception from
    /// the service or from reading JSON writes its message to the console. It then ends in the
    /// generic enable error alert with an empty correlation id.
    /// </summary>
    public async Task EnableApiAccess(IList<GroupViewModel> groups)
    {
        try
        {
            // isSubmitting is set before SetDefaultValues because that method re-renders; the
            // first render after the dialog closes therefore already shows the spinner and the
            // disabled buttons.
            isSubmitting = true;
            SetDefaultValues();

            var request = await apiAccessesService.EnableApiAccess(groups, ResellerId, CustomerId, ComponentCancellationToken);

            // Three outcomes: a success status replaces apiAccess from the JSON body, any other
            // status reads an error body, and a missing response or missing content yields a
            // locally built error.
            if (request != null && request.Content != null)
            {
                if (request.IsSuccessStatusCode)
                {
                    showSuccessMessage = true;
                    // Marks the secret as freshly issued, so it gets a copy button and the
                    // information alert.
                    generatedNewSecret = true;
                    successResponse = localizer["SuccessEnablingApiAccess"];
                    apiAccess = await request.Content.ReadFromJsonAsync<ApiAccessViewModel>();
                }
                else
                {
                    showErrorMessage = true;
                    errorResponse = await request.Content.ReadFromJsonAsync<ErrorResponseViewModel>();
                    // The description from the body is overwritten with the localized text; the
                    // other fields, such as CorrelationId, keep the values read from the body.
                    errorResponse.LocalizedDescription = localizer["ErrorEnablingApiAccess"];
                }
            }
            else
            {
                showErrorMessage = true;
                errorResponse = new ErrorResponseViewModel();
                errorResponse.LocalizedDescription = localizer["ErrorEnablingApiAccess"];
                errorResponse.CorrelationId = string.Empty;
            }

            // Cleared before the re-render so the buttons come back enabled in the same render
            // that shows the result.
            isSubmitting = false;
            RefreshPage();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            showErrorMessage = true;
            errorResponse = new ErrorResponseViewModel();
            errorResponse.LocalizedDescription = localizer["ErrorEnablingApiAccess"];
            errorResponse.CorrelationId = string.Empty;
            isSubmitting = false;
            RefreshPage();
        }
    }

    /// <summary>
    /// Same flow as EnableApiAccess but without try/catch, and error bodies are parsed through
    /// ErrorResponseViewModel.ReadFromAsync instead of ReadFromJsonAsync.
    /// </summary>
    public async Task DisableApiAccess()
    {
        isSubmitting = true;
        SetDefaultValues();

        var request = await apiAccessesService.DisableApiAccess(ResellerId, CustomerId, ComponentCancellationToken);

        if (request != null && request.Content != null)
        {
            if (request.IsSuccessStatusCode)
            {
                showSuccessMessage = true;
                successResponse = localizer["SuccessDisablingApiAccess"];
                // Clearing the record switches the body to the not-enabled heading and, for users
                // with ApiAccess.Create, brings back the Enable button.
                apiAccess = null;
            }
            else
            {
                showErrorMessage = true;
                errorResponse = await ErrorResponseViewModel.ReadFromAsync(request);
                errorResponse.LocalizedDescription = localizer["ErrorDisablingApiAccess"];
            }
        }
        else
        {
            showErrorMessage = true;
            errorResponse = new ErrorResponseViewModel();
            errorResponse.LocalizedDescription = localizer["ErrorDisablingApiAccess"];
            errorResponse.CorrelationId = string.Empty;
        }

        isSubmitting = false;
        RefreshPage();
    }

    /// <summary>
    /// Writes to apiAccess on success; the record exists at that point because the button that
    /// opens this dialog is rendered only inside the branch where apiAccess is not null.
    /// </summary>
    public async Task GenerateNewSecret()
    {
        isSubmitting = true;
        SetDefaultValues();

        var request = await apiAccessesService.GenerateNewClientSecret(ResellerId, CustomerId, ComponentCancellationToken);

        if (request != null && request.Content != null)
        {
            if (request.IsSuccessStatusCode)
            {
                showSuccessMessage = true;
                generatedNewSecret = true;
                successResponse = localizer["SuccessGeneratingNewSecret"];
                // The success body is taken as the raw secret string, not as JSON, and replaces
                // only ClientSecret; the client id, end date and groups stay as they were.
                apiAccess.ClientSecret = await request.Content.ReadAsStringAsync();
            }
            else
            {
                showErrorMessage = true;
                errorResponse = await ErrorResponseViewModel.ReadFromAsync(request);
                errorResponse.LocalizedDescription = localizer["ErrorGeneratingNewSecret"];
            }
        }
        else
        {
            showErrorMessage = true;
            errorResponse = new ErrorResponseViewModel();
            errorResponse.LocalizedDescription = localizer["ErrorGeneratingNewSecret"];
            errorResponse.CorrelationId = string.Empty;
        }

        isSubmitting = false;
        RefreshPage();
    }

    /// <summary>
    /// Submit handler of the group edit dialog; it follows the same order of steps as the other
    /// actions.
    /// </summary>
    public async Task UpdateApiAccess(IList<GroupViewModel> groups)
    {
        isSubmitting = true;
        SetDefaultValues();

        var request = await apiAccessesService.UpdateApiAccess(groups, ResellerId, CustomerId, ComponentCancellationToken);

        if (request != null && request.Content != null)
        {
            if (request.IsSuccessStatusCode)
            {
                showSuccessMessage = true;
                successResponse = localizer["SuccessUpdatingApiAccess"];
                // The submitted list is stored locally without refetching, so the badges show
                // exactly what was sent.
                apiAccess.Groups = groups;
            }
            else
            {
                showErrorMessage = true;
                errorResponse = await ErrorResponseViewModel.ReadFromAsync(request);
                errorResponse.LocalizedDescription = localizer["ErrorUpdatingApiAccess"];
            }
        }
        else
        {
            showErrorMessage = true;
            errorResponse = new ErrorResponseViewModel();
            errorResponse.LocalizedDescription = localizer["ErrorUpdatingApiAccess"];
            errorResponse.CorrelationId = string.Empty;
        }

        isSubmitting = false;
        RefreshPage();
    }

    /// <summary>
    /// Queues a re-render through StateHasChanged; SetDefaultValues and every action method call
    /// it.
    /// </summary>
    public void RefreshPage()
    {
        StateHasChanged();
    }

    /// <summary>
    /// Returns a warning or an overdue note for the expiry row. Expiring in 10 days 5 hours gives
    /// diff.Days 10 and the remaining-days warning. Expiring in 45 days gives null. Expiring 6
    /// hours from now gives a warning with 0 days. An expiry 3 days 2 hours ago gives days 3 and
    /// the danger text.
    /// </summary>
    private MarkupString? GenerateMessageForApiAccessDate(DateTimeOffset? expireDate)
    {
        if (expireDate == null) 
        {
            return null;
        }

        // An expiry equal to the current moment still counts as not yet passed.
        if (expireDate >= DateTimeOffset.Now)
        {
            var diff = expireDate.Value.Subtract(DateTimeOffset.Now);
            // Days is the whole-day part of the TimeSpan and is truncated, so anything under 30
            // full days triggers the warning.
            if (diff.Days < 30)
            {
                // The localized format string receives the day count as its first argument, and
                // the result is inserted as raw markup.
                return new MarkupString(
                        $@"<small class=""text-warning fw-bold"">{string.Format(localizer["ApiAccessExpirationDateDaysRemaining"], diff.Days)}</small>");
            }

            return null;
        }

        // Elapsed whole days since expiry, truncated; it is 0 when the date passed less than a day
        // ago.
        var days = DateTimeOffset.Now.Subtract((DateTimeOffset)expireDate).Days;
        return new MarkupString(
            $@"<small class=""text-danger fw-bold"">{string.Format(localizer["ApiAccessExpirationDatePassed"], days)}</small>");
    }

    /// <summary>
    /// Clears every dialog flag and both alerts and then re-renders, so an open dialog closes and
    /// old messages vanish as soon as an action starts. generatedNewSecret and isSubmitting are
    /// left unchanged.
    /// </summary>
    private void SetDefaultValues()
    {
        enablingApiAccess = false;
        disablingApiAccess = false;
        generatingNewSecret = false;
        updatingApiAccess = false;
        showSuccessMessage = false;
        showErrorMessage = false;
        errorResponse = null;
        successResponse = string.Empty;
        RefreshPage();
    }
}
