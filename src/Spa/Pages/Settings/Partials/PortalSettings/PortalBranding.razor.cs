/*
 * Renders and drives a portal branding settings form: page title, company logo, favicon, login
 * page footer image and theme colour. On initialisation it checks the user's permissions, loads
 * the stored branding and keeps it in portalBranding. Each edit goes into a separate pending
 * field, and the image edits also set changed or removed flags. AnySettingChanged compares those
 * pending values with the stored ones to enable or disable the Discard and Save buttons.
 * SaveChanges sends every pending value to the administration service in one call and shows a
 * success or error dialog. Confirming the success dialog invokes the cascading
 * RefreshPortalBrandingEvent callback.
 */
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Localization;
using System.Linq.Expressions;
using System.Net.Http.Headers;


namespace Spa.Pages.Settings.Partials.PortalSettings
{
    [Layout(typeof(PrivateLayout))]
    public class PortalBranding : ComponentWithCancellationToken
    {
        [Inject]
        private NavigationManager navigationManager { get; set; }
        [Inject]
        private IPortalAdministrationService portalAdministrationService { get; set; }
        [Inject]
        private IClaimsTokenService claimsTokenService { get; set; }
        [Inject]
        private ITelemetryService TelemetryService { get; set; }
        [Inject] 
        private IStringLocalizer<Resources> localizer { get; set; }
        /// <summary>
        /// Supplied by an ancestor component; it is invoked only when the user confirms the success
        /// dialog after a save, through OnSettingsChanged.
        /// </summary>
        [CascadingParameter] 
        protected EventCallback RefreshPortalBrandingEvent {  get; set; }

        /// <summary>
        /// Shared by the change, cancel and remove buttons that sit on each image preview, so all
        /// three look the same.
        /// </summary>
        const string ImageButtonCss = "btn btn-icon btn-circle btn-active-color-primary w-25px h-25px bg-body shadow";
        /// <summary>
        /// Passed as the accept attribute of each file input; it filters the browser's file picker
        /// and does not check the content of the chosen file.
        /// </summary>
        const string AcceptedImageTypes = ".png, .jpg, .jpeg, .ico, .webp";
        /// <summary>
        /// Inline SVG data URI used as the footer image preview whenever there is no stored, newly
        /// picked or kept footer image to show.
        /// </summary>
        const string EmptyImagePlaceholder = "data:image/svg+xml;base64,PHN2ZyB3aWR0aD0iOTAwIiBoZWlnaHQ9IjkwMCIgdmlld0JveD0iMCAwIDkwMCA5MDAiIGZpbGw9Im5vbmUiIHhtbG5zPSJodHRwOi8vd3d3LnczLm9yZy8yMDAwL3N2ZyI+CjxyZWN0IHdpZHRoPSI5MDAiIGhlaWdodD0iOTAwIiBmaWxsPSJ3aGl0ZSIvPgo8ZyBjbGlwLXBhdGg9InVybCgjY2xpcDBfNjE2XzYpIj4KPHBhdGggZD0iTTMyOC4wNjMgNTg5LjU1OUMyOTMuOTc3IDU4OS41NTkgMjYzLjY1NiA1NjcuNzM0IDI1Mi42NDYgNTM1LjI0MkwyNTEuOTAyIDUzMi43OTRDMjQ5LjMwNSA1MjQuMTkgMjQ4LjIxNyA1MTYuOTU0IDI0OC4yMTcgNTA5LjcxNFYzNjQuNTQxTDE5Ni41NjMgNTM2Ljk2NkMxODkuOTIgNTYyLjMyNyAyMDUuMDU5IDU4OC42MiAyMzAuNDU5IDU5NS42MjZMNTU5LjcwMSA2ODMuNzk5QzU2My44MTEgNjg0Ljg2MyA1NjcuOTIgNjg1LjM3NCA1NzEuOTY3IDY4NS4zNzRDNTkzLjE3MiA2ODUuMzc0IDYxMi41NDggNjcxLjMgNjE3Ljk3OSA2NTAuNTU5TDYzNy4xNjEgNTg5LjU1OUgzMjguMDYzWiIgZmlsbD0iI0RDRTVGMSIvPgo8cGF0aCBkPSJNMzg2LjYxOCAzNjUuOTkxQzQxMC4xMDQgMzY1Ljk5MSA0MjkuMiAzNDYuODkyIDQyOS4yIDMyMy40MDZDNDI5LjIgMjk5LjkyIDQxMC4xMDQgMjgwLjgyIDM4Ni42MTggMjgwLjgyQzM2My4xMzIgMjgwLjgyIDM0NC4wMzIgMjk5LjkyIDM0NC4wMzIgMzIzLjQwNkMzNDQuMDMyIDM0Ni44OTIgMzYzLjEzMiAzNjUuOTkxIDM4Ni42MTggMzY1Ljk5MVoiIGZpbGw9IiNEQ0U1RjEiLz4KPHBhdGggZD0iTTY1Mi43NjggMjE2Ljk0NEgzMzMuMzg1QzMwNC4wNDcgMjE2Ljk0NCAyODAuMTU2IDI0MC44MzUgMjgwLjE1NiAyNzAuMTc3VjUwNC4zODhDMjgwLjE1NiA1MzMuNzMgMzA0LjA0NyA1NTcuNjIxIDMzMy4zODUgNTU3LjYyMUg2NTIuNzY4QzY4Mi4xMSA1NTcuNjIxIDcwNi4wMDEgNTMzLjczIDcwNi4wMDEgNTA0LjM4OFYyNzAuMTc3QzcwNi4wMDEgMjQwLjgzNSA2ODIuMTEgMjE2Ljk0NCA2NTIuNzY4IDIxNi45NDRWMjE2Ljk0NFpNMzMzLjM4NSAyNTkuNTI5SDY1Mi43NjhDNjU4LjY0NyAyNTkuNTI5IDY2My40MTUgMjY0LjI5NyA2NjMuNDE1IDI3MC4xNzdWNDIxLjMzTDU5Ni4xNTUgMzQyLjg0NUM1ODkuMDIgMzM0LjQ3OCA1NzguNjkyIDMzMC4wMDYgNTY3LjYgMzI5Ljc1M0M1NTYuNTcxIDMyOS44MTUgNTQ2LjIyNCAzMzQuNzEyIDUzOS4xNTUgMzQzLjE4OEw0NjAuMDc0IDQzOC4xMDZMNDM0LjMxMSA0MTIuNDA2QzQxOS43NDkgMzk3Ljg0NCAzOTYuMDQ5IDM5Ny44NDQgMzgxLjUwNyA0MTIuNDA2TDMyMi43NDEgNDcxLjE1MlYyNzAuMTc3QzMyMi43NDEgMjY0LjI5NyAzMjcuNTEgMjU5LjUyOSAzMzMuMzg1IDI1OS41MjlWMjU5LjUyOVoiIGZpbGw9IiNEQ0U1RjEiLz4KPC9nPgo8ZGVmcz4KPGNsaXBQYXRoIGlkPSJjbGlwMF82MTZfNiI+CjxyZWN0IHdpZHRoPSI1MTEiIGhlaWdodD0iNTExIiBmaWxsPSJ3aGl0ZSIgdHJhbnNmb3JtPSJ0cmFuc2xhdGUoMTk1IDE5NSkiLz4KPC9jbGlwUGF0aD4KPC9kZWZzPgo8L3N2Zz4K";
        /// <summary>
        /// Static icon markup injected into the error dialog; BuildMessageDialog inserts it as raw
        /// markup, so it is not encoded.
        /// </summary>
        const string ErrorIconMarkup = "<div class=\"swal2-icon swal2-error swal2-icon-show d-flex\"><span class=\"swal2-x-mark\"><span class=\"swal2-x-mark-line-left\"></span>\n<span class=\"swal2-x-mark-line-right\"></span></span></div>";
        const string SuccessIconMarkup = "<div class=\"swal2-icon swal2-success swal2-icon-show d-flex\"><div class=\"swal2-success-circular-line-left\" style=\"background-color: rgb(255, 255, 255);\"></div>\n<span class=\"swal2-success-line-tip\"></span> <span class=\"swal2-success-line-long\"></span>\n<div class=\"swal2-success-ring\"></div> <div class=\"swal2-success-fix\" style=\"background-color: rgb(255, 255, 255);\"></div>\n<div class=\"swal2-success-circular-line-right\" style=\"background-color: rgb(255, 255, 255);\"></div></div>";

        /// <summary>
        /// Stored branding as returned by the service; the pending fields below are compared
        /// against it, and it is only replaced by GetPortalBranding.
        /// </summary>
        public PortalBrandingViewModel portalBranding = new();
        /// <summary>
        /// Holds a throwaway model until OnInitializedAsync replaces it with one bound to the
        /// loaded portalBranding, so the form can render while loading is still running.
        /// </summary>
        EditContext editContext = new(new PortalBrandingViewModel());
        /// <summary>
        /// Pending new title; null or empty means "keep the stored title", which is why the input
        /// shows the stored title only as a placeholder.
        /// </summary>
        string pageTitle;
        ImageFile companyLogoFile = new();
        ImageFile faviconFile = new();
        ImageFile loginPageFooterImageFile = new();
        /// <summary>
        /// Working colour, seeded from the stored value and reset to it on discard; any ordinal
        /// difference from the stored value counts as a change.
        /// </summary>
        string themePrimaryColor;
        bool companyLogoChanged;
        bool faviconChanged;
        bool loginPageFooterImageChanged;
        /// <summary>
        /// Describes the stored state, not a pending edit: true when the loaded footer image URL is
        /// exactly the empty string.
        /// </summary>
        bool noLoginPageFooterImage;
        /// <summary>
        /// Pending request to delete the footer image; it is passed to the service on save and
        /// cleared again when a new footer file is picked.
        /// </summary>
        bool loginPageFooterImageRemoved;
        /// <summary>
        /// True while a save is in progress; it disables the buttons and switches the submit label
        /// to a spinner.
        /// </summary>
        bool isEditing;
        bool showSuccessMessage;
        bool showErrorMessage;

        /// <summary>
        /// Builds the markup by hand: an EditForm whose submit runs SaveChanges and whose content
        /// comes from BuildFormContent.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<EditForm>(0);
            builder.AddComponentParameter(1, nameof(EditForm.EditContext), editContext);
            builder.AddComponentParameter(2, nameof(EditForm.OnSubmit), EventCallback.Factory.Create<EditContext>(this, SaveChanges));
            // The form's EditContext argument is ignored; the lambda returns BuildFormContent as
            // the fragment, and that method reads the component's fields directly.
            builder.AddComponentParameter(3, nameof(EditForm.ChildContent), (RenderFragment<EditContext>)(context => BuildFormContent));
            builder.CloseComponent();
        }

        void BuildFormContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "card card-flush mb-6 mb-xl-9");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "card-header align-items-center py-5 gap-2 gap-md-5");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "card-title flex-column mb-0");
            builder.OpenElement(7, "h3");
            builder.AddContent(8, localizer["PortalBranding"].Value);
            builder.CloseElement();
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "text-muted fs-7 fw-normal");
            builder.AddContent(11, localizer["PortalBrandingHint"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "card-body pt-0 pb-5");
            builder.AddMarkupContent(14, "<div class=\"separator separator-dashed mb-7\"></div>");

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "row mb-6");
            // Each helper call gets its own outer sequence number, and the helper opens a region,
            // so its inner numbering starting at 0 cannot collide with this method's numbers.
            BuildSettingLabel(builder, 17, "PageTitle", "PageTitleDescription");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "col-lg-6");
            builder.OpenComponent<InputText>(20);
            builder.AddComponentParameter(21, "class", "form-control valid");
            builder.AddComponentParameter(22, "maxlength", "25");
            // The stored title appears only as placeholder text, while the bound value starts
            // empty, so an untouched box leaves AnySettingChanged false.
            builder.AddComponentParameter(23, "placeholder", portalBranding.PageTitle);
            builder.AddComponentParameter(24, nameof(InputText.Value), pageTitle);
            builder.AddComponentParameter(25, nameof(InputText.ValueChanged), EventCallback.Factory.Create<string>(this, (string value) => pageTitle = value));
            // InputText needs ValueExpression to identify the bound field for the EditContext's
            // validation and change tracking.
            builder.AddComponentParameter(26, nameof(InputText.ValueExpression), (Expression<Func<string>>)(() => pageTitle));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // The preview shows the uploaded image while a new logo is pending and otherwise the
            // stored logo URL; passing companyLogoChanged as canRemove shows the remove button
            // only while a new file is pending. The null cancel title leaves out the cancel button
            // for this row.
            BuildImageSettingRow(builder, 27, "CompanyLogo", "companyLogo", "CompanyLogo", "CompanyLogoDescription", "w-250px h-125px",
                companyLogoChanged ? "data:" + companyLogoFile.Base64Uri : portalBranding.CompanyLogoUrl,
                "Change logo", null, "Remove logo", companyLogoChanged);

            BuildImageSettingRow(builder, 28, "Favicon", "favicon", "PortalFavicon", "FaviconDescription", "w-50px h-50px",
                faviconChanged ? "data:" + faviconFile.Base64Uri : portalBranding.FaviconUrl,
                "Change favicon", "Cancel favicon", "Remove favicon", faviconChanged);

            // Worked cases for the footer row: with a stored image and no edits, the stored URL is
            // shown and remove is visible. After remove, the placeholder is shown and remove is
            // hidden. With no stored image and nothing picked, the placeholder is shown and remove
            // is hidden. After picking a file, the upload preview is shown and remove is visible.
            BuildImageSettingRow(builder, 29, "LoginPageFooterImage", "loginPageFooterImage", "LoginPageFooterImage", "LoginPageFooterImageDescription", "w-250px h-125px",
                loginPageFooterImageChanged && !loginPageFooterImageRemoved
                    ? "data:" + loginPageFooterImageFile.Base64Uri
                    : !noLoginPageFooterImage && !loginPageFooterImageRemoved ? portalBranding.LoginPageFooterImageUrl : EmptyImagePlaceholder,
                "Change footer image", "Cancel footer image", "Remove footer image",
                (!noLoginPageFooterImage || loginPageFooterImageChanged) && !loginPageFooterImageRemoved);

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "row mb-6");
            BuildSettingLabel(builder, 32, "ThemeColor", "ThemeColorDescription");
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "col-lg-6");
            builder.OpenElement(35, "input");
            builder.AddAttribute(36, "class", "form-control");
            builder.AddAttribute(37, "type", "color");
            // A plain color input is used instead of an Input component; BindConverter formats the
            // value and CreateBinder writes the browser's value back into themePrimaryColor on
            // change.
            builder.AddAttribute(38, "value", BindConverter.FormatValue(themePrimaryColor));
            builder.AddAttribute(39, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => themePrimaryColor = value, themePrimaryColor));
            // Tells the renderer that the browser itself updates the value attribute, so diffing
            // does not overwrite what the user picked.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(40, "<div class=\"separator mb-6\"></div>");
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "d-flex justify-content-end");
            builder.OpenComponent<ButtonWithConfirmationDialog>(43);
            builder.AddComponentParameter(44, "ButtonCss", "btn btn-light btn-active-light-primary me-3");
            // Discard is blocked while a save runs or when nothing differs from the stored
            // branding; the submit button below uses the same rule.
            builder.AddComponentParameter(45, "ButtonDisabled", isEditing || !AnySettingChanged());
            builder.AddComponentParameter(46, "ConfirmationMessage", localizer["AreYouSureYouWantToDiscard"].Value);
            // DiscardSettings runs only after the user confirms the warning dialog shown by
            // ButtonWithConfirmationDialog.
            builder.AddComponentParameter(47, "ConfirmationYesAction", EventCallback.Factory.Create(this, DiscardSettings));
            builder.AddComponentParameter(48, "IconType", IconType.Warning);
            builder.AddComponentParameter(49, "ChildContent", (RenderFragment)(content => content.AddContent(0, localizer["Discard"].Value)));
            builder.CloseComponent();
            builder.OpenElement(50, "button");
            builder.AddAttribute(51, "type", "submit");
            builder.AddAttribute(52, "class", "btn btn-primary");
            builder.AddAttribute(53, "id", "kt_project_settings_submit");
            builder.AddAttribute(54, "disabled", isEditing || !AnySettingChanged());
            if (isEditing)
            {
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
            builder.CloseElement();

            // Both dialogs are always rendered and only hidden with d-none, so showing one is just
            // a matter of setting its flag and re-rendering.
            BuildMessageDialog(builder, 59, showErrorMessage, "error", ErrorIconMarkup, "ErrorEditingPortalBranding",
                () => showErrorMessage = false);

            BuildMessageDialog(builder, 60, showSuccessMessage, "success", SuccessIconMarkup, "SuccessEditingPortalBranding",
                () =>
                {
                    showSuccessMessage = false;
                    // The refresh task is discarded, so the dialog closes without waiting for the
                    // parent's refresh to finish.
                    _ = OnSettingsChanged();
                });
        }

        /// <summary>
        /// Emits the left-hand title and description column for a settings row, looking both texts
        /// up by resource key.
        /// </summary>
        void BuildSettingLabel(RenderTreeBuilder builder, int sequence, string titleKey, string descriptionKey)
        {
            // The region gives the helper its own sequence-number space, so callers can invoke it
            // several times with different outer numbers.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-md-3");
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "fs-6 fw-bold mt-2");
            builder.AddContent(4, localizer[titleKey].Value);
            builder.CloseElement();
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "text-muted fs-7");
            builder.AddContent(7, localizer[descriptionKey].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds one image setting row: label, preview, change button wrapping an InputFile,
        /// optional cancel button, remove button and the allowed-types hint. imageSettingName must
        /// be one of the names handled in ChangeImageSetting and RemoveImageSetting, or picking and
        /// removing do nothing.
        /// </summary>
        void BuildImageSettingRow(RenderTreeBuilder builder, int sequence, string imageSettingName, string inputName, string titleKey, string descriptionKey,
            string imageSizeCss, string imageSource, string changeTitle, string cancelTitle, string removeTitle, bool canRemove)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row mb-6");
            BuildSettingLabel(builder, 2, titleKey, descriptionKey);
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "col-lg-8");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "image-input image-input-outline");
            builder.AddAttribute(7, "data-kt-image-input", "true");
            builder.OpenElement(8, "img");
            builder.AddAttribute(9, "class", "image-input-wrapper " + imageSizeCss);
            builder.AddAttribute(10, "style", "object-fit: contain");
            builder.AddAttribute(11, "src", imageSource);
            builder.AddAttribute(12, "loading", "lazy");
            builder.CloseElement();

            builder.OpenElement(13, "label");
            builder.AddAttribute(14, "class", ImageButtonCss);
            builder.AddAttribute(15, "data-kt-image-input-action", "change");
            builder.AddAttribute(16, "data-bs-toggle", "tooltip");
            builder.AddAttribute(17, "title", changeTitle);
            builder.AddMarkupContent(18, "<i class=\"bi bi-pencil-fill fs-7\"></i>");
            builder.OpenComponent<InputFile>(19);
            // The lambda captures imageSettingName, so the single ChangeImageSetting handler knows
            // which of the three images the chosen file is for.
            builder.AddComponentParameter(20, nameof(InputFile.OnChange), EventCallback.Factory.Create<InputFileChangeEventArgs>(this, args => ChangeImageSetting(args, imageSettingName)));
            builder.AddComponentParameter(21, "name", inputName);
            builder.AddComponentParameter(22, "accept", AcceptedImageTypes);
            builder.CloseComponent();
            // Hidden input named after the file input with a _remove suffix, placed inside the
            // change label.
            builder.AddMarkupContent(23, $"<input type=\"hidden\" name=\"{inputName}_remove\">");
            builder.CloseElement();

            // A null cancelTitle leaves out the cancel button entirely; the company logo row
            // passes null.
            if (cancelTitle != null)
            {
                builder.OpenElement(24, "span");
                builder.AddAttribute(25, "class", ImageButtonCss);
                builder.AddAttribute(26, "data-kt-image-input-action", "cancel");
                builder.AddAttribute(27, "data-bs-toggle", "tooltip");
                builder.AddAttribute(28, "title", cancelTitle);
                builder.AddAttribute(29, "disabled", isEditing);
                builder.AddMarkupContent(30, "<i class=\"bi bi-x fs-2\"></i>");
                builder.CloseElement();
            }

            builder.OpenElement(31, "span");
            // The remove button is always rendered and hidden with d-none when canRemove is false,
            // which keeps the sequence numbers stable between renders.
            builder.AddAttribute(32, "class", ImageButtonCss + " " + (canRemove ? string.Empty : "d-none"));
            builder.AddAttribute(33, "data-kt-image-input-action", "remove");
            builder.AddAttribute(34, "data-bs-toggle", "tooltip");
            builder.AddAttribute(35, "title", removeTitle);
            builder.AddAttribute(36, "disabled", isEditing);
            // Removal is handled in C# through RemoveImageSetting, which updates the pending flags
            // that decide what the preview shows.
            builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveImageSetting(imageSettingName)));
            builder.AddMarkupContent(38, "<i class=\"bi bi-x fs-2\"></i>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "form-text");
            builder.AddContent(41, localizer["AllowedFileTypes"].Value);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders a modal-style message with an icon, a localised text and an OK button;
        /// visibility only toggles d-none, and onConfirm is responsible for clearing the flag that
        /// shows it.
        /// </summary>
        void BuildMessageDialog(RenderTreeBuilder builder, int sequence, bool visible, string iconType, string iconMarkup, string messageKey, Action onConfirm)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "swal2-container swal2-center swal2-backdrop-show " + (visible ? string.Empty : "d-none"));
            builder.OpenElement(2, "div");
            // iconType becomes part of the popup's class name, for example swal2-icon-error or
            // swal2-icon-success.
            builder.AddAttribute(3, "class", $"swal2-popup swal2-modal swal2-icon-{iconType} swal2-show d-grid");
            builder.AddMarkupContent(4, iconMarkup);
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "swal2-html-container text-center mt-10");
            builder.AddContent(7, localizer[messageKey].Value);
            builder.CloseElement();
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "swal2-actions");
            builder.OpenElement(10, "button");
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onConfirm));
            builder.AddAttribute(12, "type", "button");
            builder.AddAttribute(13, "class", "swal2-confirm btn btn-primary");
            builder.AddContent(14, localizer["OkMessage"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Runs once when the component starts: it checks for the PortalBranding.Manage permission,
        /// loads the stored branding and then rebinds the form to it.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            var permissions = await claimsTokenService.GetPermissions();

            if (!permissions.Contains("PortalBranding.Manage"))
            {
                // Sends users without the permission to the Forbidden page; the rest of this
                // method still runs afterwards.
                navigationManager.NavigateTo("/Forbidden", false, false);
            }

            await GetPortalBranding();
            // The EditContext is created again here because the one from the field initializer
            // points at a throwaway model, not the loaded branding.
            editContext = new(portalBranding);
        }

        /// <summary>
        /// Sends all pending values at once, including empty ones: untouched images are sent as
        /// fresh ImageFile instances and an empty title as empty, along with the removal flag and
        /// the current colour.
        /// </summary>
        async Task SaveChanges()
        {
            // Set before the await so the re-render during the call shows the spinner and disables
            // the buttons.
            isEditing = true;

            var result = await portalAdministrationService.UpdatePortalBranding(companyLogoFile, faviconFile, loginPageFooterImageFile, 
                loginPageFooterImageRemoved, pageTitle, themePrimaryColor, ComponentCancellationToken);

            // A dialog is shown only when a response with content came back; if the result or its
            // content is null, the method just clears isEditing and shows no dialog.
            if (result != null && result.Content is not null)
            {
                if (result.IsSuccessStatusCode)
                {
                    showSuccessMessage = true;
                    StateHasChanged();
                }
                else
                {
                    showErrorMessage = true;
                }
            }
            // Cleared on every path that returns normally, so the buttons come back after both
            // success and failure.
            isEditing = false;
        }

        /// <summary>
        /// Notifies the ancestor that supplied the cascading callback, so it can refresh branding
        /// shown elsewhere.
        /// </summary>
        async Task OnSettingsChanged()
        {
            await RefreshPortalBrandingEvent.InvokeAsync();
        }

        /// <summary>
        /// Routes a picked file by the setting name captured in BuildImageSettingRow, resizes it
        /// and marks that image as changed; names it does not know are ignored.
        /// </summary>
        async Task ChangeImageSetting(InputFileChangeEventArgs i, string imageSettingName)
        {
            switch (imageSettingName)
            {
                case "CompanyLogo":
                    companyLogoFile = await resizeIBrowserFileAndGetImage(i.File, imageSettingName);
                    companyLogoChanged = true;
                    break;
                case "Favicon":
                    faviconFile = await resizeIBrowserFileAndGetImage(i.File, imageSettingName);
                    faviconChanged = true;
                    break;
                case "LoginPageFooterImage":
                    loginPageFooterImageFile = await resizeIBrowserFileAndGetImage(i.File, imageSettingName);
                    // Picking a new footer image cancels an earlier remove, so the preview
                    // switches back from the placeholder to the new upload.
                    loginPageFooterImageRemoved = false;
                    loginPageFooterImageChanged = true;
                    break;
            }
        }

        /// <summary>
        /// For the logo and favicon this only drops a pending upload, so the preview returns to the
        /// stored URL. For the footer it marks the image for removal, and it counts as changed only
        /// when a stored image exists.
        /// </summary>
        void RemoveImageSetting(string imageSettingName)
        {
            switch (imageSettingName)
            {
                case "CompanyLogo":
                    companyLogoFile = new();
                    companyLogoChanged = false;
                    break;
                case "Favicon":
                    faviconFile = new();
                    faviconChanged = false;
                    break;
                case "LoginPageFooterImage":
                    loginPageFooterImageFile = new();
                    loginPageFooterImageRemoved = true;
                    // Example: with a stored footer image this sets Removed to true and Changed to
                    // true; with no stored image it sets Removed to true and Changed to false.
                    loginPageFooterImageChanged = noLoginPageFooterImage ? false : true;
                    break;
            }
        }

        /// <summary>
        /// Returns every pending edit to its "no change" state and restores the stored colour;
        /// noLoginPageFooterImage is left alone because it describes stored data.
        /// </summary>
        void DiscardSettings()
        {
            pageTitle = string.Empty;
            companyLogoFile = new();
            companyLogoChanged = false;
            faviconFile = new();
            faviconChanged = false;
            loginPageFooterImageFile = new();
            loginPageFooterImageChanged = false;
            loginPageFooterImageRemoved = false;
            themePrimaryColor = portalBranding.ThemePrimaryColor;
        }

        /// <summary>
        /// Decides whether the Save and Discard buttons are enabled. The colour comparison is
        /// ordinal, so "#FF0000" against a stored "#ff0000" counts as a change.
        /// </summary>
        bool AnySettingChanged()
        {
            return  companyLogoChanged || faviconChanged || loginPageFooterImageChanged || loginPageFooterImageRemoved || 
                    !string.IsNullOrEmpty(pageTitle) || !string.Equals(themePrimaryColor, portalBranding.ThemePrimaryColor, StringComparison.Ordinal);
        }

        /// <summary>
        /// Loads the stored branding and seeds the state derived from it; only an exactly empty
        /// footer URL counts as "no footer image".
        /// </summary>
        async Task GetPortalBranding()
        {
            portalBranding = await portalAdministrationService.GetPortalBranding();
            noLoginPageFooterImage = portalBranding.LoginPageFooterImageUrl == string.Empty;
            themePrimaryColor = portalBranding.ThemePrimaryColor;
        }

        /// <summary>
        /// Asks the browser to scale the image to fit within 1920 by 1080 in the same content type,
        /// so a 4000 by 3000 picture comes back at about 1440 by 1080. It then reads the whole
        /// result into memory for a base64 preview.
        /// </summary>
        async Task<ImageFile> resizeIBrowserFileAndGetImage(IBrowserFile browserFile, string imageSettingName)
        {
            var resizedImageFile = await browserFile.RequestImageFileAsync(browserFile.ContentType, 1920, 1080);
            // The buffer is sized from the reported size of the resized file, and ReadExactlyAsync
            // fills it completely or throws.
            var buffer = new byte[resizedImageFile.Size];
            // Opening the stream throws when the resized file is larger than 512000 bytes, so
            // oversized images make the pick fail and no flag is set.
            await resizedImageFile.OpenReadStream(maxAllowedSize: 512000).ReadExactlyAsync(buffer);
            // Builds a complete data URI from the original file's content type, for example
            // "data:image/png;base64,...".
            var previewBase64 = $"data:{browserFile.ContentType};base64,{Convert.ToBase64String(buffer)}";
            return new(imageSettingName, previewBase64, resizedImageFile, browserFile.ContentType);
        }

        void UpdateThemeColor(ChangeEventArgs evt)
        {
            string colorCode = evt.Value.ToString();

            // Remove # from the color code if present
            int colorValue = Convert.ToInt32(colorCode.StartsWith("#") ? colorCode.Substring(1) : colorCode, 16);
        }
    }
}
