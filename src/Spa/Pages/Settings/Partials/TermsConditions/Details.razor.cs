/*
 * Page component where a user holding the TermsConditions.Manage permission replaces the
 * terms-and-conditions PDF. It builds its markup by hand in BuildRenderTree, which hands off to
 * one helper per section. On initialization it loads permissions and the active terms, then clears
 * the loading flag so the spinner gives way to the settings body. A PDF picked or dropped through
 * AddFile is kept in termsConditionsFile, and SaveSettings sends it to the terms service. The
 * result shows as an in-page success or error dialog. The dialogs and the upload area are driven
 * by shared fields (the pending file, the removal flag, the dialog flags and the drag CSS class)
 * that the event handlers change between renders.
 */
using System.Net.Http.Json;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.ViewModels;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using BaseRazorClassLibrary.Constants;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Spa.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels.TermsConditions;
using BaseRazorClassLibrary.Enumerations;

namespace Spa.Pages.Settings.Partials.TermsConditions
{
    /// <summary>
    /// Serves the /Settings/TermsAndConditions route inside the Settings layout; the base class
    /// supplies ComponentCancellationToken, which is passed to every service call here.
    /// </summary>
    [Layout(typeof(Settings))]
    [Route("/Settings/TermsAndConditions")]
    public class Details : ComponentWithCancellationToken
    {
        /// <summary>
        /// Static SVG of a PDF document icon, written out as raw markup beside the chosen or active
        /// file; it is not escaped, so only literal markup belongs here.
        /// </summary>
        private const string PdfIconMarkup =
            "<div class=\"symbol symbol-35px\"><svg width=\"35\" height=\"35\" viewBox=\"0 0 62 62\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\">" +
            "<path d=\"M15.5 0C13.3687 0 11.625 1.74375 11.625 3.875V58.125C11.625 60.2562 13.3687 62 15.5 62H54.25C56.3812 62 58.125 60.2562 58.125 58.125V15.5L42.625 0H15.5Z\" fill=\"#E2E5E7\"></path>\n" +
            "<path d=\"M46.5 15.5H58.125L42.625 0V11.625C42.625 13.7563 44.3687 15.5 46.5 15.5Z\" fill=\"#B0B7BD\"></path>\n" +
            "<path d=\"M58.125 27.125L46.5 15.5H58.125V27.125Z\" fill=\"#CAD1D8\"></path>\n" +
            "<path d=\"M50.375 50.375C50.375 51.4406 49.5031 52.3125 48.4375 52.3125H5.8125C4.74687 52.3125 3.875 51.4406 3.875 50.375V31C3.875 29.9344 4.74687 29.0625 5.8125 29.0625H48.4375C49.5031 29.0625 50.375 29.9344 50.375 31V50.375Z\" fill=\"#F15642\"></path>\n" +
            "<path d=\"M12.3203 36.7099C12.3203 36.1984 12.7233 35.6404 13.3724 35.6404H16.9509C18.9659 35.6404 20.7794 36.9889 20.7794 39.5735C20.7794 42.0225 18.9659 43.3865 16.9509 43.3865H14.3644V45.4325C14.3644 46.1145 13.9304 46.5001 13.3724 46.5001C12.8609 46.5001 12.3203 46.1145 12.3203 45.4325V36.7099ZM14.3644 37.5914V41.4509H16.9509C17.9894 41.4509 18.8109 40.5345 18.8109 39.5735C18.8109 38.4904 17.9894 37.5914 16.9509 37.5914H14.3644Z\" fill=\"white\"></path>\n" +
            "<path d=\"M23.8136 46.5C23.3021 46.5 22.7441 46.221 22.7441 45.5409V36.7408C22.7441 36.1847 23.3021 35.7798 23.8136 35.7798H27.3612C34.4408 35.7798 34.2858 46.5 27.5007 46.5H23.8136ZM24.7901 37.6708V44.6109H27.3612C31.5443 44.6109 31.7303 37.6708 27.3612 37.6708H24.7901Z\" fill=\"white\"></path>\n" +
            "<path d=\"M36.7966 37.7948V40.2573H40.7472C41.3052 40.2573 41.8632 40.8153 41.8632 41.3559C41.8632 41.8674 41.3052 42.2859 40.7472 42.2859H36.7966V45.539C36.7966 46.0815 36.4111 46.498 35.8686 46.498C35.1866 46.498 34.77 46.0815 34.77 45.539V36.7388C34.77 36.1828 35.1885 35.7778 35.8686 35.7778H41.3071C41.9891 35.7778 42.3921 36.1828 42.3921 36.7388C42.3921 37.2348 41.9891 37.7928 41.3071 37.7928H36.7966V37.7948Z\" fill=\"white\"></path>\n" +
            "<path d=\"M48.4375 52.3125H11.625V54.25H48.4375C49.5031 54.25 50.375 53.3781 50.375 52.3125V50.375C50.375 51.4406 49.5031 52.3125 48.4375 52.3125Z\" fill=\"#CAD1D8\"></path></svg></div>\n";

        /// <summary>
        /// Markup for the success icon, using swal2-prefixed CSS classes so the in-page dialog
        /// matches the site's popup styling.
        /// </summary>
        private const string SuccessIconMarkup =
            "<div class=\"swal2-icon swal2-success swal2-icon-show d-flex\"><div class=\"swal2-success-circular-line-left\" style=\"background-color: rgb(255, 255, 255);\"></div>\n" +
            "<span class=\"swal2-success-line-tip\"></span> <span class=\"swal2-success-line-long\"></span>\n" +
            "<div class=\"swal2-success-ring\"></div> <div class=\"swal2-success-fix\" style=\"background-color: rgb(255, 255, 255);\"></div>\n" +
            "<div class=\"swal2-success-circular-line-right\" style=\"background-color: rgb(255, 255, 255);\"></div></div>\n";

        /// <summary>
        /// Error counterpart of the success icon, shown at the top of the error dialog.
        /// </summary>
        private const string ErrorIconMarkup =
            "<div class=\"swal2-icon swal2-error swal2-icon-show d-flex\"><span class=\"swal2-x-mark\"><span class=\"swal2-x-mark-line-left\"></span>\n" +
            "<span class=\"swal2-x-mark-line-right\"></span></span></div>\n";

        /// <summary>
        /// Details shown by the error dialog; filled from a failed save response or from a local
        /// validation message in AddFile, and may stay null so the dialog uses its generic text.
        /// </summary>
        private ErrorResponseViewModel? errorResponse;
        private EditContext? editContext;
        /// <summary>
        /// Starts true so the first render shows the spinner until OnInitializedAsync has finished
        /// loading.
        /// </summary>
        private bool isInitializing = true;
        private bool isSubmitting;
        private bool showSuccessMessage = false;
        private bool showErrorMessage = false;
        private bool canEditTCSettings;
        /// <summary>
        /// Terms currently in force, fetched once at initialization; only a File-type entry is
        /// shown as a downloadable link.
        /// </summary>
        private TermsConditionsViewModel? activeTermsConditions;
        /// <summary>
        /// Extra CSS class on the drop zone, set to the hover class while a drag is over it and
        /// cleared on leave or after a file is handled.
        /// </summary>
        private string dropClass = string.Empty;
        /// <summary>
        /// File picked in the browser but not yet saved; its presence hides the drop zone and
        /// enables the save button.
        /// </summary>
        private IBrowserFile? termsConditionsFile;
        /// <summary>
        /// The upload area is rendered only while this equals "uploadTC", which is its initial
        /// value.
        /// </summary>
        private string updateType = "uploadTC";
        /// <summary>
        /// Set by the Remove button to hide the active file and bring the drop zone back without
        /// contacting the server.
        /// </summary>
        private bool hasRemovedActiveTerms;
        
        [Inject]
        private NavigationManager navigationManager { get; set; } = null!;

        [Inject]
        private IResellersService resellerService { get; set; } = null!;

        [Inject]
        private IProvidersService providersService { get; set; } = null!;

        [Inject]
        private ITermsConditionsService termsConditionsService { get; set; } = null!;

        [Inject]
        private IClaimsTokenService claimsTokenService { get; set; } = null!;
        
        [Inject]
        private IStringLocalizer<Resources> localizer { get; set; } = null!;

        /// <summary>
        /// Every sequence number is a fixed literal, unique per call site across all the Build
        /// helpers (header 4–13, spinner 14–16, body 17–26 and 83–99, upload 27–82, dialogs
        /// 100–135), so Blazor's diff can match frames between renders; reusing or computing these
        /// numbers would break that matching.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card card-flush mb-6 mb-xl-9");

            BuildHeader(builder);

            // Without the manage permission, once loading ends only the header card is shown and
            // the body is skipped.
            if (isInitializing)
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "d-flex justify-content-center pt-10 mb-10");
                builder.OpenComponent<LoadingSpinner>(16);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (canEditTCSettings)
            {
                BuildSettingsBody(builder);
            }

            builder.CloseElement();
            builder.CloseElement();

            // The success dialog takes precedence; if both flags were set, the error dialog would
            // stay hidden until success is dismissed.
            if (showSuccessMessage)
            {
                BuildSuccessDialog(builder);
            }
            else if (showErrorMessage)
            {
                BuildErrorDialog(builder);
            }
        }

        /// <summary>
        /// Card header with the localized title and description, rendered in every state.
        /// </summary>
        private void BuildHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "card-header align-items-center py-5 gap-2 gap-md-5");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "card-title flex-column mb-0");
            builder.OpenElement(8, "h3");
            builder.AddContent(9, localizer["TermsAndConditions"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(10, "\n");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "text-muted fs-7 fw-normal");
            builder.AddContent(13, localizer["TermsAndConditionsSettingsDescription"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Settings body: an informational notice, the upload area, and the save button whose label
        /// switches to a spinner while a save is running.
        /// </summary>
        private void BuildSettingsBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "card-body pt-0 pb-5");
            builder.AddMarkupContent(19, "<div class=\"separator separator-dashed mb-7\"></div>\n");

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "mb-8");
            builder.OpenComponent<Notice>(22);
            builder.AddComponentParameter(23, "Type", default(NoticeType));
            builder.AddComponentParameter(24, "AdditionalClasses", "mb-4");
            // The notice's content is passed as a RenderFragment so the localized info text
            // renders inside the Notice component.
            builder.AddAttribute(25, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(26, localizer["TermsAndConditionsSettingsInfo"].Value);
            }));
            builder.CloseComponent();
            builder.CloseElement();

            if (updateType.Equals("uploadTC"))
            {
                BuildUploadArea(builder);
            }

            builder.AddMarkupContent(83, "<div class=\"separator mb-6\"></div>\n");
            builder.OpenElement(84, "div");
            builder.AddAttribute(85, "class", "d-flex justify-content-end");
            builder.OpenElement(86, "button");
            builder.AddAttribute(87, "type", "submit");
            builder.AddAttribute(88, "class", "btn btn-primary");
            builder.AddAttribute(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveSettings));
            // Blazor leaves out a false boolean attribute, so the button is enabled only when no
            // save is running and a new file has been chosen; removing the active terms alone
            // leaves it disabled.
            builder.AddAttribute(90, "disabled", isSubmitting || termsConditionsFile == null);
            builder.OpenElement(91, "span");
            // The label and the progress span swap visibility through d-none/d-flex on
            // isSubmitting instead of being added and removed.
            builder.AddAttribute(92, "class", "indicator-label " + (isSubmitting ? "d-none" : string.Empty));
            builder.AddContent(93, localizer["SaveChanges"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(94, "\n");
            builder.OpenElement(95, "span");
            builder.AddAttribute(96, "class", "indicator-progress " + (isSubmitting ? "d-flex" : "d-none"));
            builder.AddContent(97, localizer["Saving"].Value);
            builder.AddMarkupContent(98, "\n");
            builder.OpenComponent<SmallSpinner>(99);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Either the drop zone or the file row is visible: the drop zone is hidden whenever a
        /// pending file exists or the active file is displayed, and the file row appears under
        /// exactly that condition.
        /// </summary>
        private void BuildUploadArea(RenderTreeBuilder builder)
        {
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "mb-6 ps-8");

            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "col-lg-6 fv-row dropArea");
            builder.AddAttribute(31, "hidden", termsConditionsFile != null || DisplayActiveTermsFile());
            builder.OpenComponent<InputFile>(32);
            builder.AddComponentParameter(33, "id", "termFileInput");
            // The accept filter only narrows the browser's picker; AddFile checks the extension
            // again because a user can still choose another file type.
            builder.AddComponentParameter(34, "accept", ".pdf");
            builder.AddComponentParameter(35, "class", "fowardPosition");
            builder.AddComponentParameter(36, "single", true);
            // A selected file goes to AddFile; drag enter and leave only toggle the drop zone's
            // hover class.
            builder.AddComponentParameter(37, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, AddFile));
            builder.AddComponentParameter(38, "ondragenter", EventCallback.Factory.Create<DragEventArgs>(this, HandleDragEnter));
            builder.AddComponentParameter(39, "ondragleave", EventCallback.Factory.Create<DragEventArgs>(this, HandleDragLeave));
            builder.CloseComponent();
            builder.AddMarkupContent(40, "\n");
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "dropzone " + dropClass);
            builder.AddAttribute(43, "id", "kt_dropzone_terms_conditions");
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "dz-message needsclick");
            builder.AddMarkupContent(46, "<i class=\"bi bi-file-earmark-arrow-up text-primary fs-3x\"></i>\n");
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "ms-4");
            builder.OpenElement(49, "h3");
            builder.AddAttribute(50, "class", "fs-5 fw-bolder text-gray-900 mb-1");
            builder.AddContent(51, localizer["TCDragAndDropMessage"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(52, "\n");
            builder.OpenElement(53, "span");
            builder.AddAttribute(54, "class", "fs-7 fw-bold text-gray-400");
            builder.AddContent(55, localizer["TCUploadHint"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            if (termsConditionsFile != null || DisplayActiveTermsFile())
            {
                builder.OpenElement(56, "div");
                builder.AddAttribute(57, "class", "d-flex align-items-center gap-12 py-4");
                builder.OpenElement(58, "div");
                builder.AddAttribute(59, "class", "d-flex align-items-center");
                builder.AddMarkupContent(60, PdfIconMarkup);
                builder.OpenElement(61, "div");
                builder.AddAttribute(62, "class", "ms-6");

                // The active file wins over a pending one here, but the two never appear together,
                // because a pending file is only accepted after the drop zone shows again, and
                // that needs the active file to have been removed.
                if (DisplayActiveTermsFile())
                {
                    builder.OpenElement(63, "a");
                    // DisplayActiveTermsFile has already ensured activeTermsConditions is
                    // non-null, and its Value is used as the download link.
                    builder.AddAttribute(64, "href", activeTermsConditions!.Value);
                    builder.AddAttribute(65, "target", "_blank");
                    builder.AddAttribute(66, "download");
                    builder.AddAttribute(67, "class", "fs-5 fw-bold text-gray-900 text-hover-primary mb-2");
                    builder.AddContent(68, localizer["CurrentTermsAndConditions"].Value);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(69, "span");
                    builder.AddAttribute(70, "class", "fs-5 fw-bold text-gray-900 mb-2");
                    // This branch runs only when the outer condition held and the active file is
                    // not displayed, so termsConditionsFile is non-null.
                    builder.AddContent(71, termsConditionsFile!.Name);
                    builder.CloseElement();
                    builder.AddMarkupContent(72, "\n");
                    builder.OpenElement(73, "div");
                    builder.AddAttribute(74, "class", "fw-semibold text-muted");
                    // The size is shown in readable form, e.g. 2,621,440 bytes shows as "2.5 MB".
                    builder.AddContent(75, FormatFileSize(termsConditionsFile.Size));
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(76, "\n");
                builder.OpenElement(77, "div");
                builder.AddAttribute(78, "class");
                builder.OpenElement(79, "button");
                // Remove clears the pending file and hides the active one, so the drop zone
                // returns on the next render.
                builder.AddAttribute(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveCurrentFile));
                builder.AddAttribute(81, "class", "btn btn-light");
                builder.AddContent(82, "Remove");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Modal overlay confirming a successful save; its OK button clears showSuccessMessage, and
        /// the EventCallback rerenders the component, which closes it.
        /// </summary>
        private void BuildSuccessDialog(RenderTreeBuilder builder)
        {
            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "swal2-container swal2-center swal2-backdrop-show");
            builder.OpenElement(102, "div");
            builder.AddAttribute(103, "class", "swal2-popup swal2-modal swal2-icon-success swal2-show d-grid");
            builder.AddMarkupContent(104, SuccessIconMarkup);
            builder.OpenElement(105, "div");
            builder.AddAttribute(106, "class", "swal2-html-container text-center mt-10");
            builder.AddContent(107, localizer["SuccessEditingTermsAndConditionsSettings"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(108, "\n");
            builder.OpenElement(109, "div");
            builder.AddAttribute(110, "class", "swal2-actions");
            builder.OpenElement(111, "button");
            builder.AddAttribute(112, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showSuccessMessage = false));
            builder.AddAttribute(113, "type", "button");
            builder.AddAttribute(114, "class", "swal2-confirm btn btn-primary");
            builder.AddContent(115, localizer["OkMessage"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Modal overlay for a failed save or a rejected file, showing the server or validation
        /// description when it has text and a localized fallback otherwise.
        /// </summary>
        private void BuildErrorDialog(RenderTreeBuilder builder)
        {
            builder.OpenElement(116, "div");
            builder.AddAttribute(117, "class", "swal2-container swal2-center swal2-backdrop-show");
            builder.OpenElement(118, "div");
            builder.AddAttribute(119, "class", "swal2-popup swal2-modal swal2-icon-error swal2-show d-grid");
            builder.AddMarkupContent(120, ErrorIconMarkup);
            builder.OpenElement(121, "div");
            builder.AddAttribute(122, "class", "swal2-html-container text-center mt-10");
            builder.AddContent(123, !string.IsNullOrWhiteSpace(errorResponse?.Description)
                ? errorResponse!.Description
                : localizer["ErrorUpdatingTermsAndConditionsSettingsMessage"].Value);
            builder.CloseElement();

            // The correlation id row appears only when the parsed error carries one, so locally
            // created validation errors never show it.
            if (!string.IsNullOrEmpty(errorResponse?.CorrelationId))
            {
                builder.OpenElement(124, "div");
                builder.AddAttribute(125, "class", "mt-6 fs-7");
                builder.AddMarkupContent(126, "<b>CorrelationId:</b>\n");
                builder.OpenElement(127, "span");
                builder.AddContent(128, errorResponse!.CorrelationId);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(129, "div");
            builder.AddAttribute(130, "class", "swal2-actions");
            builder.OpenElement(131, "button");
            builder.AddAttribute(132, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showErrorMessage = false));
            builder.AddAttribute(133, "type", "button");
            builder.AddAttribute(134, "class", "swal2-confirm btn btn-primary");
            builder.AddContent(135, localizer["OkMessage"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Order matters: the permission check and the active terms must both be in place before
        /// isInitializing is cleared, because the next render reads them to decide between the
        /// settings body and an empty card.
        /// </summary>
        protected override async Task OnInitializedAsync() 
        {
            var permissions = await claimsTokenService.GetPermissions();
            await claimsTokenService.GetUserRole();
            
            // Exact, case-sensitive match against the permission list returned for the current
            // user.
            canEditTCSettings = permissions.Contains($"TermsConditions.Manage");

            // A null result or a non-File type means no current file link is shown, and the drop
            // zone appears straight away.
            activeTermsConditions = await termsConditionsService.GetActiveTermsConditions(ComponentCancellationToken);
            
            InitializeSettingsToEdit();
            isInitializing = false;
        }
        
        /// <summary>
        /// True only while the user has not pressed Remove and the active terms exist as a File;
        /// this drives the drop zone's hidden state, the file row, and the link-versus-name choice.
        /// </summary>
        private bool DisplayActiveTermsFile()
        {
            return !hasRemovedActiveTerms && activeTermsConditions != null &&
                   activeTermsConditions.Type.Equals(TermConditionType.File);
        }
        
        /// <summary>
        /// Only local state changes; nothing is sent until a new file is saved.
        /// </summary>
        private void RemoveCurrentFile()
        {
            termsConditionsFile = null;
            hasRemovedActiveTerms = true;
        }
        
        /// <summary>
        /// isSubmitting is set first so the rerender at the await disables the button and shows the
        /// spinner, which blocks a second submit while the request is running.
        /// </summary>
        private async Task SaveSettings()
        {
            isSubmitting = true;
            
            var response = await termsConditionsService.UpdateTermsAndConditionsFile(termsConditionsFile,ComponentCancellationToken);

            // A null response opens neither dialog; the method just clears the submitting flag.
            if (response != null)
            {
                if (response.IsSuccessStatusCode)
                {
                    UpdateCurrentSettingsOnSuccess();
                    showSuccessMessage = true;
                }
                else
                {
                    // The parsed body supplies the description and correlation id shown by the
                    // error dialog; it may be null if the body could not be read.
                    errorResponse = await ProcessErrorResponseOnSave(response);
                    showErrorMessage = true;
                }
            }
            
            isSubmitting = false;
        }

        /// <summary>
        /// Resets the pending selection and the removal flag, which restores the view of the active
        /// file if there is one.
        /// </summary>
        private void DiscardChanges()
        {
            InitializeSettingsToEdit();
        }

        /// <summary>
        /// Clears both pieces of pending state, so DisplayActiveTermsFile again depends only on the
        /// loaded active terms.
        /// </summary>
        private async Task InitializeSettingsToEdit()
        {
            termsConditionsFile = null;
            hasRemovedActiveTerms = false;
        }

        private void UpdateCurrentSettingsOnSuccess()
        {
        }

        /// <summary>
        /// Reports a pending change when a new file is chosen or the active file has been removed.
        /// </summary>
        private bool HaveSettingsChanged()
        {
            return termsConditionsFile != null || hasRemovedActiveTerms;
        }
        
        /// <summary>
        /// Any failure while reading or deserializing the body (wrong content type, invalid JSON)
        /// is swallowed and null is returned, so the error dialog falls back to its generic
        /// message.
        /// </summary>
        private async Task<ErrorResponseViewModel?> ProcessErrorResponseOnSave(HttpResponseMessage response)
        {
            ErrorResponseViewModel? errorResponse = null;
            try
            {
                errorResponse = await response.Content.ReadFromJsonAsync<ErrorResponseViewModel>();
            }
            catch
            {
                // ignored
            }

            return errorResponse;
        }
        
        private async Task AddFile(InputFileChangeEventArgs inputEvent)
        {
            var file = inputEvent.File;

            // The extension is the text after the last dot: "Terms.final.PDF" gives "PDF", which
            // passes the case-insensitive check, while a name with no dot such as "terms" yields
            // the whole name and is rejected.
            var extension = file.Name.Split('.').LastOrDefault();

            // 1024 * 1024 * 10 = 10,485,760 bytes; the check below uses a strict greater-than, so
            // a file of exactly that size is accepted.
            var size = 1024 * 1024 * 10; // Max 10mb (Measured in bytes)

            if (!string.Equals(extension, "pdf", StringComparison.InvariantCultureIgnoreCase))
            {
                errorResponse = new ErrorResponseViewModel
                {
                    Description = localizer["FileMustBePdf"].ToString()
                };
                showErrorMessage = true;
            }
            else if (file.Size > size)
            {
                errorResponse = new ErrorResponseViewModel
                {
                    Description = localizer["FileMustBeUnderSizeLimit"].ToString().Replace("{limit}", "10 MB")
                };
                showErrorMessage = true;
            }
            
            else if (termsConditionsFile == null)
            {
                termsConditionsFile = file;
            }

            // The hover class is cleared on every path, including rejections, because a drop ends
            // the drag without a dragleave reaching the handler.
            dropClass = string.Empty;
        }

        /// <summary>
        /// The drop zone is highlighted only when no file is pending, matching when the drop zone
        /// is visible.
        /// </summary>
        private void HandleDragEnter()
        {
            if (termsConditionsFile == null)
            {
                dropClass = "dz-drag-hover";
            }
        }

        private void HandleDragLeave()
        {
            dropClass = string.Empty;
        }
        
        /// <summary>
        /// Divides by 1024 until the value is under 1024 or the unit reaches MB, so larger files
        /// stay in MB (e.g. 5 GB shows as "5120.0 MB").
        /// </summary>
        private string FormatFileSize(long bytes)
        {
            var suf = new string[] { "B", "KB", "MB" };
            double size = bytes;
            int i = 0;
            for (; size >= 1024 && i < suf.Length - 1; i++)
            {
                size /= 1024;
            }

            // Uses the current culture's decimal separator; bytes and KB get no decimal, e.g. 500
            // gives "500 B" and 20,480 gives "20 KB", while MB keeps one decimal place.
            var s = size.ToString("F1");

            if (i <= 1)
            {
                s = size.ToString("F0");
            }

            return $"{s} {suf[i]}";
        }
    }
}
