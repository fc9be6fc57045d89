/*
 * Shows a modal listing the provider instances that can still be added to a customer, each as a
 * link to that instance's add page. OnInitializedAsync loads the list once per component instance
 * through LoadProviderInstances, then clears isLoading. BuildRenderTree shows a spinner, an info
 * notice or the list, depending on isLoading and how many instances survived filtering. When
 * ResellerId is set, the reseller is checked first and the links use reseller routes. The modal
 * never hides itself: Show comes from the parent, and the Cancel button only raises OnClosed.
 */
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels.Customers;
using BaseRazorClassLibrary.ViewModels.Resellers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Spa.Services;
using Spa.ViewModels.Providers;
namespace Spa.Pages.Customers.Partials;

[Layout(typeof(PrivateLayout))]
public class AddProviderInstanceModal : ComponentWithCancellationToken
{
    [Inject]
    private NavigationManager navigationManager { get; set; } = null!;

    [Inject]
    private IResellersService resellersService { get; set; } = null!;

    [Inject]
    private ICustomersService customersService { get; set; } = null!;

    [Inject]
    private IStringLocalizer<Resources> localizer { get; set; } = null!;

    /// <summary>
    /// Gates rendering only; loading happens at initialization whether or not the modal is visible,
    /// and this component never assigns Show.
    /// </summary>
    [Parameter]
    public bool Show { get; set; }

    /// <summary>
    /// An empty value means the plain customer context; a non-empty value must parse as a GUID and
    /// name an existing reseller, or the user is sent to /PageNotFound.
    /// </summary>
    [Parameter]
    public string ResellerId { get; set; } = string.Empty;

    [Parameter]
    public CustomerViewModel Customer { get; set; } = null!;

    /// <summary>
    /// Raised by the Cancel button; this is the only way the modal asks to be closed.
    /// </summary>
    [Parameter]
    public EventCallback OnClosed { get; set; }

    private ResellerViewModel? reseller;
    /// <summary>
    /// Starts true so that the render Blazor performs while OnInitializedAsync is still awaiting
    /// shows the spinner instead of the empty-list notice.
    /// </summary>
    private bool isLoading = true;
    private List<ProviderInstanceViewModel> providerInstances = [];

    /// <summary>
    /// Runs only once, so later changes to Customer or ResellerId do not reload the list.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadProviderInstances();
        isLoading = false;
    }


    private async Task LoadProviderInstances()
    {
        // The reseller lookup happens only in the reseller context; with an empty ResellerId it is
        // skipped and the empty string is passed on to the customers service.
        if (!string.IsNullOrEmpty(ResellerId))
        {
            // On a bad GUID the method returns early, leaving providerInstances empty; isLoading
            // is still cleared afterwards.
            if (!Guid.TryParse(ResellerId, out Guid resellerId))
            {
                navigationManager.NavigateTo("/PageNotFound", false, false);
                return;
            }

            reseller = await resellersService.GetResellerById(resellerId, ComponentCancellationToken);


            // A reseller id that parses but matches nothing is treated the same way as one that
            // does not parse.
            if (reseller == null)
            {
                navigationManager.NavigateTo("/PageNotFound", false, false);
                return;
            }
        }

        providerInstances = (await customersService.GetCustomerCreatableProvidersInstances(Customer.Id, ResellerId, ComponentCancellationToken)).ToList();

        // An instance is dropped when its SupportedCountries has neither "None" nor the customer's
        // Country, or when the customer already has a provider customer for it. With ["None"] it
        // stays for any country; with ["NL","BE"] and Country "DE" it is removed.
        providerInstances.RemoveAll(providerInstance => (!providerInstance.SupportedCountries.Contains("None") &&
                                                        !providerInstance.SupportedCountries.Contains(Customer.Country)) ||
                                                        Customer.HasProviderCustomerByProviderInstanceId(providerInstance.Id));
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Renders nothing at all while hidden, but the loaded data is kept for when Show turns
        // true.
        if (!Show)
        {
            return;
        }

        // Reused for both the body and the inner list container, so scrolling is enabled only when
        // there is something to list.
        var scrollClass = providerInstances.Count > 0 ? "scroll-y" : "";

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "swal2-container swal2-center swal2-backdrop-show");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "modal d-block");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "modal-dialog grid-center modal-dialog-centered");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "modal-content w-800px");

        // header
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "modal-header pb-0 border-0 justify-content-center");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "text-center");
        builder.OpenElement(12, "h1");
        builder.AddAttribute(13, "class", "mb-3 fs-2");
        builder.AddContent(14, localizer["ProviderInstances"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // body
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", $"modal-body {scrollClass} pt-2");

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "text-center mb-4");
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "text-muted fw-bold fs-6");
        builder.AddContent(22, localizer["SelectProviderInstance"].Value);
        builder.AddMarkupContent(23, ":");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "mb-8");
        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", $"mh-450px w-500px {scrollClass}");

        // The loading check comes first, so the empty-list notice cannot appear before loading has
        // finished.
        if (isLoading)
        {
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "d-flex justify-content-center mh-450px");
            builder.OpenComponent<LoadingSpinner>(31);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (providerInstances.Count == 0)
        {
            builder.OpenComponent<Notice>(32);
            builder.AddComponentParameter(33, "Type", NoticeType.Info);
            builder.AddAttribute(34, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(35, localizer["NoProviderInstancesAvailable"].Value);
            }));
            builder.CloseComponent();
        }
        else
        {
            // Sequence numbers repeat on each pass of the loop, as Blazor expects for elements
            // built in a loop.
            foreach (var providerInstance in providerInstances)
            {
                // The link target follows the same reseller and customer split as the loading
                // step.
                var link = !string.IsNullOrEmpty(ResellerId)
                    ? $"/Resellers/{ResellerId}/Customers/{Customer.Id}/AddProviderInstance/{providerInstance.Id}"
                    : $"/Customers/{Customer.Id}/AddProviderInstance/{providerInstance.Id}";

                builder.OpenElement(36, "a");
                builder.AddAttribute(37, "href", link);
                builder.AddAttribute(38, "class", "d-flex flex-stack py-5 border-bottom border-gray-300 border-bottom-dashed div-hoverable");
                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "class", "d-flex align-items-center mx-2");

                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "class", "symbol symbol-35px");
                builder.OpenElement(43, "img");
                builder.AddAttribute(44, "src", providerInstance.ImageUrl);
                builder.AddAttribute(45, "alt", "providerinstance-image");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(47, "div");
                builder.AddAttribute(48, "class", "ms-6");
                builder.OpenElement(49, "div");
                builder.AddAttribute(50, "class", "d-flex align-items-center fs-5 fw-bolder text-dark");
                builder.OpenElement(51, "span");
                builder.AddAttribute(52, "class", "text-gray-800");
                builder.AddContent(53, providerInstance.Alias);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(55, "div");
                builder.AddAttribute(56, "class", "fw-bold text-muted");
                // The secondary line reads as the provider name followed by the InstanceProviderId
                // in parentheses.
                builder.AddContent(57, providerInstance.GetProviderName());
                builder.AddContent(58, " (");
                builder.AddContent(59, providerInstance.InstanceProviderId);
                builder.AddContent(60, ")");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
        }

        builder.CloseElement();
        builder.CloseElement();

        // actions
        builder.OpenElement(62, "div");
        builder.AddAttribute(63, "class", "mt-4 swal2-actions justify-content-center");
        builder.OpenElement(64, "button");
        // Only forwards the click to the parent; no local state changes here.
        builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClosed.InvokeAsync()));
        builder.AddAttribute(66, "type", "button");
        builder.AddAttribute(67, "class", "swal2-confirm btn btn-primary");
        builder.AddContent(68, localizer["Cancel"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
