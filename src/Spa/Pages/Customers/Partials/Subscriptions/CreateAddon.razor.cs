/*
 * Renders the page for creating an add-on. For some offer types under one fixed provider name, it
 * hands off to the CreateAzureEntitlement component. Otherwise it shows a warning that a base
 * product is required, with a link that opens a modal listing compatible base products. During
 * initialization the prerequisite offers for OfferId are fetched, except for AzurePlan offers, and
 * stored in a field that the modal reads later. The showPrerequisiteOffers flag is set by the link
 * and cleared by the modal's close button, and it decides whether BuildRenderTree appends the
 * dialog.
 */
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels.Offers;
using BaseRazorClassLibrary.ViewModels.Providers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.RazorClassLibrary.Partials.Offers;

namespace Spa.Pages.Customers.Partials.Subscriptions
{
    /// <summary>
    /// Page content is placed inside PrivateLayout, and the ComponentCancellationToken handed to
    /// the service call is inherited from ComponentWithCancellationToken.
    /// </summary>
    [Layout(typeof(PrivateLayout))]
    public class CreateAddon : ComponentWithCancellationToken
    {
        [Parameter] public Guid OfferId { get; set; }
        [Parameter] public OfferType OfferType { get; set; }
        /// <summary>
        /// Every render reads Provider.Name, so this parameter must be supplied with a non-null
        /// Name, or BuildRenderTree throws.
        /// </summary>
        [Parameter] public ProviderViewModel Provider { get; set; } = default!;
        private bool isLoading;
        private bool showPrerequisiteOffers;
        /// <summary>
        /// Stays null for AzurePlan offers and until the fetch completes; the dialog checks for
        /// null before looping.
        /// </summary>
        private IList<OfferListItem> preRequisiteOffers;
        [Inject] NavigationManager navigationManager { get; set; } = default!;
        [Inject] IStringLocalizer<Resources> localizer { get; set; }
        [Inject] IOffersService offersService { get; set; } = default!;
        /// <summary>
        /// Blazor can render while the awaited call is pending, so the first render may run with
        /// preRequisiteOffers still null. For AzurePlan nothing is fetched, so if the warning path
        /// is reached the dialog lists no offers.
        /// </summary>
        protected override async Task OnInitializedAsync() 
        {
            if (OfferType != OfferType.AzurePlan)
            {
                isLoading = true;
                preRequisiteOffers = await offersService.GetPreRequisiteOffers(OfferId, ComponentCancellationToken);
                isLoading = false;
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Three offer types count as Azure offers; for example, a Marketplace offer from the
            // matching provider renders only CreateAzureEntitlement, while the same type from
            // another provider falls through to the warning.
            bool isAzureOffer = OfferType == OfferType.AzurePlan
                || OfferType == OfferType.AzureReservation
                || OfferType == OfferType.Marketplace;

            // string.Equals(string) is ordinal and case-sensitive, so a differently cased provider
            // name does not match; the early return skips both the warning and the dialog.
            if (Provider.Name.Equals("Microsoft") && isAzureOffer)
            {
                // Each builder call carries a fixed literal sequence number tied to its source
                // position, which lets the render diff match frames between renders; reusing or
                // reordering numbers would confuse that matching.
                builder.OpenComponent<CreateAzureEntitlement>(0);
                builder.CloseComponent();
                return;
            }

            // Opens and closes must balance: the outer div (1), the flex div (4) and the bold div
            // (6) are closed together after the text block, and the inner elements are closed
            // where they end.
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "notice d-flex bg-light-warning rounded border-warning border border-dashed p-6 mb-6");
            builder.AddMarkupContent(3, "<span class=\"svg-icon svg-icon-2tx svg-icon-warning me-4\"><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"24px\" height=\"24px\" viewBox=\"0 0 24 24\" version=\"1.1\" fill=\"currentcolor\"><path d=\"M11.1669899,4.49941818 L2.82535718,19.5143571 C2.557144,19.9971408 2.7310878,20.6059441 3.21387153,20.8741573 C3.36242953,20.9566895 3.52957021,21 3.69951446,21 L21.2169432,21 C21.7692279,21 22.2169432,20.5522847 22.2169432,20 C22.2169432,19.8159952 22.1661743,19.6355579 22.070225,19.47855 L12.894429,4.4636111 C12.6064401,3.99235656 11.9909517,3.84379039 11.5196972,4.13177928 C11.3723594,4.22181902 11.2508468,4.34847583 11.1669899,4.49941818 Z\" fill=\"currentcolor\" opacity=\"0.3\"></path>\n                <rect fill=\"currentcolor\" x=\"11\" y=\"9\" width=\"2\" height=\"7\" rx=\"1\"></rect>\n                <rect fill=\"currentcolor\" x=\"11\" y=\"17\" width=\"2\" height=\"2\" rx=\"1\"></rect></svg></span>\n        ");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "d-flex flex-stack flex-grow-1");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "fw-bold");

            builder.OpenElement(8, "h4");
            builder.AddAttribute(9, "class", "text-gray-900 fw-bolder");
            builder.AddContent(10, localizer["BaseProductRequired"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(11, "\n                ");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "fs-6 text-gray-700 cursor-pointer");
            builder.AddContent(14, localizer["NeedsBaseProduct"].Value);
            builder.AddMarkupContent(15, "\n                    ");
            builder.OpenElement(16, "a");
            builder.AddAttribute(17, "class", "fw-bolder");
            // Creating the callback with this as receiver makes the component re-render after the
            // click, so the dialog appears without an explicit StateHasChanged call.
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showPrerequisiteOffers = true; }));
            builder.AddContent(19, localizer["ViewCompatibleBaseProducts"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(20, ".\n                ");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The dialog is emitted as a sibling after the warning box, so both are visible while
            // the flag is set.
            if (showPrerequisiteOffers)
            {
                BuildPrerequisiteOffersDialog(builder);
            }
        }

        /// <summary>
        /// Builds the modal in four nested wrappers (sequences 21, 23, 25, 27), then the header
        /// with a close button, the title and hint, and one row per prerequisite offer; the four
        /// wrappers are closed last.
        /// </summary>
        private void BuildPrerequisiteOffersDialog(RenderTreeBuilder builder)
        {
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "swal2-container swal2-center swal2-backdrop-show");
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "modal d-block");
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "modal-dialog grid-center modal-dialog-centered mw-650px");
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "modal-content");

            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "modal-header pb-0 border-0 justify-content-end");
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "btn btn-sm btn-icon btn-active-color-primary");
            // Clearing the flag removes the dialog on the next render; the loaded offer list is
            // kept, so reopening needs no new fetch.
            builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showPrerequisiteOffers = false; }));
            builder.AddMarkupContent(34, "<span class=\"svg-icon svg-icon-1\"><svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"none\"><rect opacity=\"0.5\" x=\"6\" y=\"17.3137\" width=\"16\" height=\"2\" rx=\"1\" transform=\"rotate(-45 6 17.3137)\" fill=\"currentColor\"></rect>\n                                        <rect x=\"7.41422\" y=\"6\" width=\"16\" height=\"2\" rx=\"1\" transform=\"rotate(45 7.41422 6)\" fill=\"currentColor\"></rect></svg></span>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(35, "\n                        ");

            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "modal-body scroll-y mx-5 mx-xl-18 pt-0 pb-15");
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "text-center mb-13");
            builder.OpenElement(40, "h1");
            builder.AddAttribute(41, "class", "mb-3 fs-2");
            builder.AddContent(42, localizer["CompatibleBaseProducts"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(43, "\n                                ");
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "text-muted fw-bold fs-6");
            builder.AddContent(46, localizer["CompatibleBaseProductsHint"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(47, "\n                            ");

            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "mb-15");
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "mh-375px scroll-y me-n7 pe-7");
            // With a null list or an empty one, the scroll area renders with no rows.
            if (preRequisiteOffers != null)
            {
                // Every iteration reuses sequences 52 to 70, and no key is set, so the diff
                // matches rows by their position in the list.
                foreach (var offer in preRequisiteOffers)
                {
                    builder.OpenElement(52, "div");
                    builder.AddAttribute(53, "class", "d-flex flex-stack py-5 border-bottom border-gray-300 border-bottom-dashed");
                    builder.OpenElement(54, "div");
                    builder.AddAttribute(55, "class", "d-flex align-items-center");

                    builder.OpenElement(56, "div");
                    builder.AddAttribute(57, "class", "symbol symbol-35px");
                    builder.OpenElement(58, "img");
                    // Image URL, name and provider name come straight from each OfferListItem;
                    // AddContent emits the strings as text, not markup.
                    builder.AddAttribute(59, "src", offer.GetImageUrl());
                    builder.AddAttribute(60, "alt", "Pic");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(61, "\n                                                ");

                    builder.OpenElement(62, "div");
                    builder.AddAttribute(63, "class", "ms-6");
                    builder.OpenElement(64, "div");
                    builder.AddAttribute(65, "class", "d-flex align-items-center fs-5 fw-bolder text-dark");
                    builder.AddContent(66, offer.Name);
                    builder.CloseElement();
                    builder.AddMarkupContent(67, "\n                                                    ");
                    builder.OpenElement(68, "div");
                    builder.AddAttribute(69, "class", "fw-bold text-muted");
                    builder.AddContent(70, offer.ProviderName);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            // Closes the scroll div (50), the list wrapper (48) and the modal body (36).
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Closes modal-content, modal-dialog, the modal and the backdrop container, balancing
            // the four wrappers opened at the start.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
