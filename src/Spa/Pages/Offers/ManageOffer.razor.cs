/*
 * Shows a management page for one offer of one provider instance, for users who hold the required
 * role. On initialization it loads the provider instance, derives that instance's billing
 * currency, then loads the offer as a commercial-segment offer and turns it into an editable view
 * model. Until this finishes, `isInitializing` stays true and the card shows a spinner. After
 * that, the card shows the provider instance in a disabled selector. Below it comes the generic
 * offer editor when the instance's provider is named "Generic", and a warning notice otherwise.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Models.Commercial.Offers;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels.Commercial.Offers;
using BaseRazorClassLibrary.ViewModels.Offers;
using Generic.RazorClassLibrary.Partials;
using Spa.Services;
using Spa.ViewModels.Providers;

namespace Spa.Pages.Offers
{
    [Authorize(Roles = "csp")]
    [Route("/ProviderInstances/{ProviderInstanceId:guid}/Offers/{OfferId:guid}/Manage")]
    [Layout(typeof(PrivateLayout))]
    public class ManageOffer: ComponentWithCancellationToken
    {
        [Parameter]
        public Guid ProviderInstanceId { get; set; }

        [Parameter]
        public Guid OfferId { get; set; }

        private static ManageOffer self;
        /// <summary>
        /// Null until `OnInitializedAsync` assigns it; the render branch that reads its `Id` and
        /// `Alias` runs only once `isInitializing` is false.
        /// </summary>
        private ProviderInstanceViewModel providerInstance { get; set; }
        private EditableOfferViewModel offer { get; set; }
        /// <summary>
        /// Computed once from the loaded provider instance and passed unchanged to the offer editor
        /// as its `BillingCurrency`.
        /// </summary>
        private string providerBillingCurrency { get; set; }
        
        /// <summary>
        /// The order of steps matters: the offer lookup needs `providerInstance.Id`, so the
        /// provider instance must be fetched first. Both awaits use the component's cancellation
        /// token, so leaving the page can cancel the pending calls.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            providerInstance = await providersService.GetProviderInstanceById(ProviderInstanceId, ComponentCancellationToken);

            providerBillingCurrency = providerInstance.GetProviderInstanceBillingCurrency();
            
            // The two null arguments and `Segment.Commercial` are passed as fixed values, so this
            // page always asks for the offer in the commercial segment.
            var offerData = await offersService.GetOfferById(OfferId, providerInstance.Id, null, null, Segment.Commercial, ComponentCancellationToken);
            
            offer = offerData.ToEditableOfferViewModel();
            
            // Set only after both loads succeed; if either call throws, the flag stays true and
            // the spinner branch keeps rendering.
            isInitializing = false;
        }

        /// <summary>
        /// Each integer passed to the builder is a sequence number that Blazor uses to diff
        /// successive renders. Each call site keeps its own constant number, and the numbers
        /// increase through the method, so reordering or reusing them would confuse the diff.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Subheader>(0);
            builder.AddComponentParameter(1, "Title", (string)localizer["ManageOfferTitle"]);
            // Blazor can render the page before `OnInitializedAsync` completes, so this fragment
            // may run while `offer` is still null. That is why the whole breadcrumb list sits
            // behind the null check.
            builder.AddComponentParameter(2, "BreadCrumb", (RenderFragment)(breadCrumb =>
            {
                if (offer != null)
                {
                    breadCrumb.OpenElement(3, "ul");
                    breadCrumb.AddAttribute(4, "class", "breadcrumb breadcrumb-custom fw-bold fs-7 my-1");
                    breadCrumb.OpenElement(5, "li");
                    breadCrumb.AddAttribute(6, "class", "breadcrumb-item text-muted");
                    breadCrumb.OpenElement(7, "a");
                    breadCrumb.AddAttribute(8, "href", "/Offers");
                    breadCrumb.AddAttribute(9, "class", "text-muted text-hover-primary");
                    breadCrumb.AddContent(10, (string)localizer["Offers"]);
                    breadCrumb.CloseElement();
                    breadCrumb.CloseElement();
                    // The literal newline-and-spaces markup only reproduces whitespace between the
                    // list items and has no effect on layout logic.
                    breadCrumb.AddMarkupContent(11, "\n                ");
                    breadCrumb.OpenElement(12, "li");
                    breadCrumb.AddAttribute(13, "class", "breadcrumb-item text-muted");
                    breadCrumb.AddContent(14, offer?.Name);
                    breadCrumb.CloseElement();
                    breadCrumb.AddMarkupContent(15, "\n                ");
                    breadCrumb.OpenElement(16, "li");
                    breadCrumb.AddAttribute(17, "class", "breadcrumb-item text-dark");
                    breadCrumb.AddContent(18, (string)localizer["ManageOffer"]);
                    breadCrumb.CloseElement();
                    // Closes the `ul` opened at the start of the breadcrumb; the three `li` items
                    // are each closed before it.
                    breadCrumb.CloseElement();
                }
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(19, "\n\n");

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "app-content flex-column-fluid");
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "app-container container-xxl");
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "card");
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "card-body");

            // While data is loading, only the spinner is drawn inside the card body, so nothing
            // below touches `providerInstance` before it is set.
            if (isInitializing)
            {
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "d-flex justify-content-center p-10");
                builder.OpenComponent<LoadingSpinner>(30);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(31, "div");
                builder.AddAttribute(32, "class", "row mb-8");

                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "class", "col-form-label col-sm-2 pt-0 pb-0");
                builder.OpenElement(35, "label");
                builder.AddAttribute(36, "class", "fw-bold fs-6 required");
                builder.AddAttribute(37, "for", "provider-instance-alias");
                builder.AddContent(38, (string)localizer["ProviderInstance"]);
                builder.CloseElement();
                builder.AddMarkupContent(39, "\n                            ");
                builder.OpenElement(40, "p");
                builder.AddAttribute(41, "class", "text-muted fs-7 mb-1");
                builder.AddContent(42, (string)localizer["ProviderInstanceSelectDescription"]);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(43, "\n                        ");

                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "col-sm-10 col-md-6");
                // The selector is disabled and offers just one option, the current instance. It
                // therefore displays which instance owns the offer and cannot switch it, and the
                // instance is taken from the route.
                builder.OpenComponent<InputSelect2>(46);
                builder.AddComponentParameter(47, "Assembly", "Spa");
                builder.AddComponentParameter(48, "InitialValue", providerInstance.Id.ToString());
                builder.AddComponentParameter(49, "Disabled", true);
                builder.AddComponentParameter(50, "ChildContent", (RenderFragment)(options =>
                {
                    options.OpenElement(51, "option");
                    options.AddAttribute(52, "selected");
                    // The option text is built as alias followed by `InstanceProviderId` in
                    // parentheses. For example, alias "Main" with id "X1" yields "Main (X1)".
                    options.AddAttribute(53, "value", (object)providerInstance.Id);
                    options.AddContent(54, providerInstance.Alias);
                    options.AddContent(55, " (");
                    options.AddContent(56, providerInstance.InstanceProviderId);
                    options.AddContent(57, ")");
                    options.CloseElement();
                }));
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();

                // The provider name is compared by exact, case-sensitive string equality. A
                // missing provider or name makes the comparison false and falls through to the
                // warning notice.
                if (providerInstance?.Provider?.Name == "Generic")
                {
                    // The editor receives the route's `ProviderInstanceId` rather than
                    // `providerInstance.Id`, along with the loaded editable offer and the derived
                    // currency.
                    builder.OpenComponent<EditGenericOffer>(58);
                    builder.AddComponentParameter(59, "BillingCurrency", providerBillingCurrency);
                    builder.AddComponentParameter(60, "ProviderInstanceId", ProviderInstanceId);
                    builder.AddComponentParameter(61, "Offer", offer);
                    builder.CloseComponent();
                }
                else
                {
                    // For any provider other than "Generic", no editing UI is rendered at all;
                    // only the localized "not editable" warning is shown.
                    builder.OpenComponent<Notice>(62);
                    builder.AddComponentParameter(63, "Type", NoticeType.Warning);
                    builder.AddComponentParameter(64, "ChildContent", (RenderFragment)(content =>
                    {
                        content.AddContent(65, (string)localizer["ProviderInstanceOffersAreNotEditable"]);
                    }));
                    builder.CloseComponent();
                }
            }

            // These four closes match, innermost first, the card-body, card, container and
            // app-content `div`s opened before the branch.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        #region Inject
        /// <summary>
        /// These services are supplied by dependency injection before initialization runs, which
        /// `OnInitializedAsync` relies on.
        /// </summary>
        [Inject] private IOffersService offersService { get; set; }
        [Inject] private IProvidersService providersService { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private IStringLocalizer<Resources> localizer { get; set; }
        #endregion
        
        /// <summary>
        /// Starts true, so the first render, which can occur before the loads complete, shows the
        /// spinner instead of reading unloaded data.
        /// </summary>
        private bool isInitializing = true;
    }
}
