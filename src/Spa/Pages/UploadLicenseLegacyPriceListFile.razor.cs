/*
 * A Blazor page, built with a hand-written render tree, lets a user holding the "Offer.Manage"
 * permission pick a provider and upload a legacy-license price list file with a set of currencies.
 * On initialization it checks the permission, loads the provider instances that support the
 * legacy-license offer type, reduces them to distinct providers and preselects the first one. Only
 * when the selected provider is named "Microsoft" does it show a child component that collects the
 * currencies and the file, plus a Submit button that calls UploadPriceList. The file and the
 * change event are static, so JavaScript can clear the file through RemoveFile, and the event then
 * re-renders the page so Submit becomes disabled.
 */
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.ViewModels;
using BaseRazorClassLibrary.ViewModels.Providers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Microsoft.RazorClassLibrary.Partials.Offers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace Spa.Pages
{
    [Layout(typeof(PrivateLayout))]
    [Route("/UploadPriceList/LicenseLegacy")]
    public class UploadLicenseLegacy : ComponentWithCancellationToken
    {
        /// <summary>
        /// Static, so it is shared by every instance of this page. OnInitializedAsync assigns it
        /// with "=", which replaces the handler, so only the most recently initialized instance is
        /// re-rendered when RemoveFile raises it.
        /// </summary>
        private static event OnFile OnFileChanged;

        /// <summary>
        /// The signature of the re-render callback stored in OnFileChanged: no arguments and no
        /// result.
        /// </summary>
        protected delegate void OnFile();

        [Inject]
        private NavigationManager navigationManager { get; set; }

        [Inject]
        private BaseRazorClassLibrary.Services.IClaimsTokenService claimsTokenService { get; set; }

        [Inject]
        private BaseRazorClassLibrary.Services.ITelemetryService TelemetryService { get; set; }

        [Inject]
        private IStringLocalizer<BaseRazorClassLibrary.Shared.ResourceFiles.Resources> localizer { get; set; }

        [Inject]
        private BaseRazorClassLibrary.Services.IOffersService offersService { get; set; }

        [Inject]
        private Services.IProvidersService providersService { get; set; }

        /// <summary>
        /// Stays null until OnInitializedAsync finds at least one instance; the select render loop
        /// checks for null before listing options.
        /// </summary>
        private List<ProviderViewModel> providers;

        //Provider
        private string providerId;
        /// <summary>
        /// Passed as the provider-instances argument of the upload call; nothing in this class
        /// changes it from its empty initial value.
        /// </summary>
        private string ProviderInstances = string.Empty;

        /// <summary>
        /// JSON text of an array of objects with a "value" property, written by the child component
        /// through CurrenciesChanged. While it is null or empty, Submit is disabled, and
        /// UploadPriceList deserializes it.
        /// </summary>
        private string Currencies;
        /// <summary>
        /// Static, so the chosen file is shared across page instances and kept between visits until
        /// RemoveFile or the child component replaces it.
        /// </summary>
        private static IBrowserFile LicenseLegacyPriceListFile;

        //Others
        private bool isUploading;
        /// <summary>
        /// The localized success message; it is shown only when errorResponse is null.
        /// </summary>
        private string successResponse = string.Empty;
        /// <summary>
        /// Set from a failed upload response; while it is non-null it takes precedence over
        /// successResponse in the alert area.
        /// </summary>
        private ErrorResponseViewModel errorResponse;

        /// <summary>
        /// The sequence numbers are hard-coded and must stay fixed for each position, because the
        /// renderer diffs by them. Options inside the provider loop reuse the same numbers on each
        /// pass, which is the expected pattern for loops.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Subheader>(0);
            builder.AddComponentParameter(1, "Title", (string)localizer["UploadLicenseLegacy"]);
            // The breadcrumb is passed to Subheader as a RenderFragment parameter. It renders
            // three localized items, and only the last one is styled as the current page.
            builder.AddAttribute(2, "BreadCrumb", (RenderFragment)(breadcrumb =>
            {
                breadcrumb.OpenElement(3, "ul");
                breadcrumb.AddAttribute(4, "class", "breadcrumb breadcrumb-custom fw-bold fs-7 my-1");
                breadcrumb.OpenElement(5, "li");
                breadcrumb.AddAttribute(6, "class", "breadcrumb-item text-muted");
                breadcrumb.AddContent(7, (string)localizer["Administration"]);
                breadcrumb.CloseElement();
                breadcrumb.AddMarkupContent(8, "\n            ");
                breadcrumb.OpenElement(9, "li");
                breadcrumb.AddAttribute(10, "class", "breadcrumb-item text-muted");
                breadcrumb.AddContent(11, (string)localizer["PriceListUpload"]);
                breadcrumb.CloseElement();
                breadcrumb.AddMarkupContent(12, "\n            ");
                breadcrumb.OpenElement(13, "li");
                breadcrumb.AddAttribute(14, "class", "breadcrumb-item text-dark");
                breadcrumb.AddContent(15, (string)localizer["LegacyLicense"]);
                breadcrumb.CloseElement();
                breadcrumb.CloseElement();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(16, "\n");

            // The nine nested containers opened from here down to the "col-xl-9" column are closed
            // by the nine CloseElement calls at the end of the method, so adding or removing a
            // wrapper means updating both places.
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "id", "kt_app_content");
            builder.AddAttribute(19, "class", "app-content flex-column-fluid");
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "id", "kt_app_content_container");
            builder.AddAttribute(22, "class", "app-container container-xxl");
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "card");
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "card-body border-top p-9");
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "row justify-content-center px-8 px-lg-10");
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "col-xl-12 col-xxl-10");
            builder.OpenElement(31, "form");
            builder.AddAttribute(32, "class", "form fv-plugins-bootstrap fv-plugins-framework");
            builder.AddAttribute(33, "id", "kt_form");
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "row justify-content-center");
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "col-xl-9");

            // Both outcomes are cleared at the start of each upload, and only one is set
            // afterwards, so at most one alert shows.
            if (errorResponse != null)
            {
                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "align-items-center alert alert-custom alert-danger alert-dismissible d-flex p-5 mb-10");
                builder.AddMarkupContent(40, "<i class=\"fas fa-exclamation-triangle text-danger fs-2 mt-auto mb-auto me-4\"></i>\n                                            ");
                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "class", "d-flex flex-column pe-0 pe-sm-10");
                builder.OpenElement(43, "div");
                builder.AddContent(44, errorResponse.LocalizedDescription);
                builder.CloseElement();
                // The correlation row appears only when the error response carries a non-empty id.
                if (!string.IsNullOrEmpty(errorResponse.CorrelationId))
                {
                    builder.OpenElement(45, "div");
                    builder.AddMarkupContent(46, "<span>CorrelationId:</span>\n                                                        ");
                    builder.OpenElement(47, "span");
                    builder.AddContent(48, errorResponse.CorrelationId);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(49, "\n                                            ");
                // Bootstrap's data-bs-dismiss hides the alert in the browser only; errorResponse
                // keeps its value, so the alert can come back on the next render.
                builder.AddMarkupContent(50, "<button type=\"button\" class=\"position-relative m-2 m-sm-0 top-0 end-0 btn btn-icon ms-sm-auto\" data-bs-dismiss=\"alert\"><span class=\"svg-icon svg-icon-1 svg-icon-danger\"><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"none\"><path opacity=\"0.25\" fill-rule=\"evenodd\" clip-rule=\"evenodd\" d=\"M2.36899 6.54184C2.65912 4.34504 4.34504 2.65912 6.54184 2.36899C8.05208 2.16953 9.94127 2 12 2C14.0587 2 15.9479 2.16953 17.4582 2.36899C19.655 2.65912 21.3409 4.34504 21.631 6.54184C21.8305 8.05208 22 9.94127 22 12C22 14.0587 21.8305 15.9479 21.631 17.4582C21.3409 19.655 19.655 21.3409 17.4582 21.631C15.9479 21.8305 14.0587 22 12 22C9.94127 22 8.05208 21.8305 6.54184 21.631C4.34504 21.3409 2.65912 19.655 2.36899 17.4582C2.16953 15.9479 2 14.0587 2 12C2 9.94127 2.16953 8.05208 2.36899 6.54184Z\" fill=\"#12131A\"></path>\n                                                        <path fill-rule=\"evenodd\" clip-rule=\"evenodd\" d=\"M8.29289 8.29289C8.68342 7.90237 9.31658 7.90237 9.70711 8.29289L12 10.5858L14.2929 8.29289C14.6834 7.90237 15.3166 7.90237 15.7071 8.29289C16.0976 8.68342 16.0976 9.31658 15.7071 9.70711L13.4142 12L15.7071 14.2929C16.0976 14.6834 16.0976 15.3166 15.7071 15.7071C15.3166 16.0976 14.6834 16.0976 14.2929 15.7071L12 13.4142L9.70711 15.7071C9.31658 16.0976 8.68342 16.0976 8.29289 15.7071C7.90237 15.3166 7.90237 14.6834 8.29289 14.2929L10.5858 12L8.29289 9.70711C7.90237 9.31658 7.90237 8.68342 8.29289 8.29289Z\" fill=\"#12131A\"></path></svg></span></button>");
                builder.CloseElement();
            }
            else if (!string.IsNullOrWhiteSpace(successResponse))
            {
                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "class", "align-items-center alert alert-custom alert-success alert-dismissible d-flex p-5 mb-10");
                builder.AddMarkupContent(53, "<i class=\"fas fa-check text-success fs-2 mt-auto mb-auto me-4\"></i>\n                                            ");
                builder.OpenElement(54, "div");
                builder.AddAttribute(55, "class", "d-flex flex-column pe-0 pe-sm-10");
                builder.OpenElement(56, "div");
                builder.AddContent(57, successResponse);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(58, "\n                                            ");
                builder.AddMarkupContent(59, "<button type=\"button\" class=\"position-relative m-2 m-sm-0 top-0 end-0 btn btn-icon ms-sm-auto\" data-bs-dismiss=\"alert\"><span class=\"svg-icon svg-icon-1 svg-icon-success\"><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"none\"><path opacity=\"0.25\" fill-rule=\"evenodd\" clip-rule=\"evenodd\" d=\"M2.36899 6.54184C2.65912 4.34504 4.34504 2.65912 6.54184 2.36899C8.05208 2.16953 9.94127 2 12 2C14.0587 2 15.9479 2.16953 17.4582 2.36899C19.655 2.65912 21.3409 4.34504 21.631 6.54184C21.8305 8.05208 22 9.94127 22 12C22 14.0587 21.8305 15.9479 21.631 17.4582C21.3409 19.655 19.655 21.3409 17.4582 21.631C15.9479 21.8305 14.0587 22 12 22C9.94127 22 8.05208 21.8305 6.54184 21.631C4.34504 21.3409 2.65912 19.655 2.36899 17.4582C2.16953 15.9479 2 14.0587 2 12C2 9.94127 2.16953 8.05208 2.36899 6.54184Z\" fill=\"#12131A\"></path>\n                                                        <path fill-rule=\"evenodd\" clip-rule=\"evenodd\" d=\"M8.29289 8.29289C8.68342 7.90237 9.31658 7.90237 9.70711 8.29289L12 10.5858L14.2929 8.29289C14.6834 7.90237 15.3166 7.90237 15.7071 8.29289C16.0976 8.68342 16.0976 9.31658 15.7071 9.70711L13.4142 12L15.7071 14.2929C16.0976 14.6834 16.0976 15.3166 15.7071 15.7071C15.3166 16.0976 14.6834 16.0976 14.2929 15.7071L12 13.4142L9.70711 15.7071C9.31658 16.0976 8.68342 16.0976 8.29289 15.7071C7.90237 15.3166 7.90237 14.6834 8.29289 14.2929L10.5858 12L8.29289 9.70711C7.90237 9.31658 7.90237 8.68342 8.29289 8.29289Z\" fill=\"#12131A\"></path></svg></span></button>");
                builder.CloseElement();
            }

            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "row mb-6");
            builder.OpenElement(62, "label");
            builder.AddAttribute(63, "class", "col-lg-3 col-form-label fw-bold fs-6");
            builder.OpenElement(64, "span");
            builder.AddAttribute(65, "class", "required");
            builder.AddContent(66, (string)localizer["Provider"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(67, "\n                                        ");
            builder.OpenElement(68, "div");
            builder.AddAttribute(69, "class", "col-lg-9 fv-row");
            builder.OpenElement(70, "select");
            builder.AddAttribute(71, "class", "form-select fw-bold");
            // Two-way binding: the value is formatted from providerId, the onchange binder writes
            // the chosen option back, and SetUpdatesAttributeName tells the renderer that the
            // browser updates "value" itself.
            builder.AddAttribute(72, "value", BindConverter.FormatValue(providerId));
            builder.AddAttribute(73, "onchange", EventCallback.Factory.CreateBinder(this, value => providerId = value, providerId));
            builder.SetUpdatesAttributeName("value");
            // Before loading finishes, or when no instances were returned, the select renders with
            // no options.
            if (providers != null)
            {
                foreach (var provider in providers)
                {
                    builder.OpenElement(74, "option");
                    builder.AddAttribute(75, "value", provider.Id);
                    builder.AddContent(76, provider.Name);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // providerId only ever comes from a provider's Id, either from the default in
            // OnInitializedAsync or from a rendered option. So when it is non-empty, providers is
            // loaded and the string parses back into a Guid for the lookup.
            if (!string.IsNullOrWhiteSpace(providerId))
            {
                var selectedProvider = providers.Where(x => x.Id.Equals(new Guid(providerId))).FirstOrDefault();

                // An exact, case-sensitive name match. For any other provider, nothing is rendered
                // below the select.
                if (selectedProvider != null && selectedProvider.Name != null && selectedProvider.Name.Equals("Microsoft"))
                {
                    // The child component owns the currency and file inputs. The two Changed
                    // callbacks write its values back into Currencies and the static file field,
                    // which re-renders this page and re-evaluates isSubmitDisabled.
                    builder.OpenComponent<MicrosoftUploadLicenseLegacyPriceList>(77);
                    builder.AddComponentParameter(78, "Currencies", Currencies);
                    builder.AddComponentParameter(79, "CurrenciesChanged", EventCallback.Factory.Create<string>(this, value => Currencies = value));
                    builder.AddComponentParameter(80, "LicenseLegacyPriceListFile", LicenseLegacyPriceListFile);
                    builder.AddComponentParameter(81, "LicenseLegacyPriceListFileChanged", EventCallback.Factory.Create<IBrowserFile>(this, value => LicenseLegacyPriceListFile = value));
                    builder.CloseComponent();
                    builder.AddMarkupContent(82, "\n                                                ");
                    builder.OpenElement(83, "div");
                    builder.AddAttribute(84, "class", "d-flex justify-content-between border-top pt-10 mt-15");
                    builder.AddMarkupContent(85, "<div></div>\n                                                    ");
                    builder.OpenElement(86, "div");
                    builder.OpenElement(87, "button");

                    // Disabled until both a file and currencies are present, and also while an
                    // upload is in progress, which blocks a second click from starting a parallel
                    // upload.
                    var isSubmitDisabled = LicenseLegacyPriceListFile == null || string.IsNullOrEmpty(Currencies) || isUploading;
                    builder.AddAttribute(88, "disabled", isSubmitDisabled);
                    builder.AddAttribute(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UploadPriceList));
                    builder.AddAttribute(90, "type", "button");
                    builder.AddAttribute(91, "class", "btn btn-primary fw-bolder py-4 px-9");
                    builder.OpenElement(92, "span");
                    // The label and the progress span are toggled with d-none and d-flex classes
                    // instead of being removed, so the element structure stays the same between
                    // renders.
                    builder.AddAttribute(93, "class", "indicator-label " + (isUploading ? "d-none" : string.Empty));
                    builder.AddContent(94, (string)localizer["Submit"]);
                    builder.CloseElement();
                    builder.AddMarkupContent(95, "\n                                                            ");
                    builder.OpenElement(96, "span");
                    builder.AddAttribute(97, "class", "indicator-progress " + (isUploading ? "d-flex" : "d-none"));
                    builder.AddContent(98, (string)localizer["Submitting"]);
                    builder.AddMarkupContent(99, "\n                                                                ");
                    builder.OpenComponent<SmallSpinner>(100);
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The permission check runs first, but NavigateTo does not end the method, so the provider
        /// loading below still runs after the redirect is requested.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            var hasManagePermission = (await claimsTokenService.GetPermissions()).Contains("Offer.Manage");

            if (!hasManagePermission)
                navigationManager.NavigateTo("/Forbidden");


            var allInstances = await providersService.GetAllInstancesThatSupportLicenseLegacyOfferType(ComponentCancellationToken);

            if (allInstances != null && allInstances.Any())
            {
                // Several instances can share one provider, so they are grouped by provider Id and
                // the first of each group is kept. For example, instances A1 and A2 of provider P
                // and B1 of provider Q give the list [P, Q] in first-seen order.
                providers = allInstances
                  .Select(x => x.Provider)
                  .GroupBy(x => x.Id)
                  .Select(x => x.FirstOrDefault())
                  .ToList();

                // Preselects the first provider so the select and providerId agree on first
                // render. Without this, the Microsoft form would not appear until the user changed
                // the selection.
                providerId = providers.ElementAtOrDefault(0)?.Id.ToString();
            }

            // Connects the static event to this instance's StateHasChanged so that a static call
            // to RemoveFile can trigger a re-render.
            OnFileChanged = () =>
            {
                StateHasChanged();
            };
        }

        /// <summary>
        /// Static because it is invoked from JavaScript by assembly and method name rather than
        /// through an object reference. It clears the shared file and asks the registered page
        /// instance to re-render, which disables Submit again.
        /// </summary>
        [JSInvokable]
        public static Task RemoveFile()
        {
            LicenseLegacyPriceListFile = null;
            OnFileChanged?.Invoke();

            // Returns an already completed task, because nothing here needs to be awaited.
            return Task.FromResult(0);
        }

        /// <summary>
        /// Clears the previous outcome, marks the upload as running, turns the currency tags into a
        /// comma-separated list and sends the file through offersService. It then records a success
        /// message or an error response. Blazor re-renders after this handler's task completes,
        /// which shows the alert and re-enables the button.
        /// </summary>
        private async Task UploadPriceList()
        {
            errorResponse = null;
            successResponse = string.Empty;
            isUploading = true;

            // For example, Currencies of [{"value":"EUR"},{"value":"USD"}] yields two Tags, which
            // are joined into "EUR,USD". The JSON property must be lower-case "value", because
            // System.Text.Json matches property names case-sensitively by default.
            var tags = JsonSerializer.Deserialize<IList<Tags>>(Currencies);
            var currencies = string.Join(',', tags.Select(x => x.value).ToArray());
            // The offer type is sent by its Name together with the selected provider Id and the
            // component's cancellation token.
            HttpResponseMessage response = await offersService.UploadPriceListFile(LicenseLegacyPriceListFile, providerId, currencies, OfferType.LicenseLegacy.Name, ProviderInstances, ComponentCancellationToken);

            if (response.IsSuccessStatusCode)
            {
                successResponse = localizer["SuccessUploadingPriceListFile"];
            }
            else
            {
                // The error details, including any CorrelationId, are read from the response body.
                // The description is then replaced by the localized generic message, so the alert
                // text is always the same, whatever the server returned.
                errorResponse = await ErrorResponseViewModel.ReadFromAsync(response);
                errorResponse.LocalizedDescription = localizer["ErrorUploadingPriceListFile"];
            }

            isUploading = false;
        }

        /// <summary>
        /// The shape of one element of the Currencies JSON array; only its "value" property is
        /// read.
        /// </summary>
        private class Tags
        {
            public string value { get; set; }
        }
    }
}
