/*
 * Renders a page where a user in the csp role picks a provider instance from a dropdown and, once
 * one is chosen, shows the offer-creation form for it. On initialization the page loads all
 * provider instances from the providers service and keeps only those whose provider is named
 * "Generic". A spinner shows until loading ends, and an info notice shows if no instances remain.
 * The dropdown is an InputSelect2 component that is given the name of the static JS-invokable
 * OnChangeProviderInstance. That method looks up the chosen instance and asks the most recently
 * constructed page to re-render. The instance list, the selection and the page reference are
 * static, so every instance of the page in the process shares them.
 */
using Generic.RazorClassLibrary.Partials;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Shared;
using Spa.Services;
using Spa.ViewModels.Providers;
using Generic_Resources = Generic.RazorClassLibrary.Shared.ResourceFiles.Resources;
using General_Resources = BaseRazorClassLibrary.Shared.ResourceFiles.Resources;
using BaseRazorClassLibrary.Shared.Layouts;

namespace Spa.Pages.Offers;

/// <summary>
/// CreateOffer is the page on which a provider instance is chosen and a new offer is created for it.
/// </summary>
[Authorize(Roles = "csp")]
[Route("/Offers/CreateOffer")]
[Layout(typeof(PrivateLayout))]
public class CreateOffer : ComponentWithCancellationToken
{
    private bool isInitializing = true;
    /// <summary>
    /// Static so that the static OnChangeProviderInstance can search it. OnInitializedAsync
    /// replaces it on every page initialization.
    /// </summary>
    private static List<ProviderInstanceViewModel> providerInstances = [];
    /// <summary>
    /// Lets the static callback reach a component to call StateHasChanged on. Each construction
    /// overwrites it with the newest page.
    /// </summary>
    private static CreateOffer self;
    /// <summary>
    /// Null means nothing is chosen. It controls the row's extra margin class, which option renders
    /// as selected, and whether the offer form appears.
    /// </summary>
    private static ProviderInstanceViewModel selectedProviderInstance = null;

    [Inject]
    private IProvidersService providersService { get; set; }

    [Inject]
    private NavigationManager NavigationManager { get; set; }

    [Inject]
    private IStringLocalizer<General_Resources> generalLocalizer { get; set; }

    [Inject]
    private IStringLocalizer<Generic_Resources> localizer { get; set; }

    public CreateOffer()
    {
        self = this;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Builds the breadcrumb passed to Subheader: a muted link back to /Offers followed by the
        // current page's label.
        RenderFragment breadCrumb = crumbs =>
        {
            crumbs.OpenElement(3, "ul");
            crumbs.AddAttribute(4, "class", "breadcrumb breadcrumb-custom fw-bold fs-7 my-1");

            crumbs.OpenElement(5, "li");
            crumbs.AddAttribute(6, "class", "breadcrumb-item text-muted");
            crumbs.OpenElement(7, "a");
            crumbs.AddAttribute(8, "href", "/Offers");
            crumbs.AddAttribute(9, "class", "text-muted text-hover-primary");
            crumbs.AddContent(10, (string)generalLocalizer["Offers"]);
            crumbs.CloseElement();
            crumbs.CloseElement();

            crumbs.AddMarkupContent(11, "\n            ");

            crumbs.OpenElement(12, "li");
            crumbs.AddAttribute(13, "class", "breadcrumb-item text-dark");
            crumbs.AddContent(14, (string)generalLocalizer["CreateOffer"]);
            crumbs.CloseElement();

            crumbs.CloseElement();
        };

        builder.OpenComponent<Subheader>(0);
        builder.AddComponentParameter(1, "Title", (string)localizer["CreateOfferTitle"]);
        builder.AddAttribute(2, "BreadCrumb", breadCrumb);
        builder.CloseComponent();

        builder.AddMarkupContent(15, "\n\n");

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "id", "kt_app_content");
        builder.AddAttribute(18, "class", "app-content flex-column-fluid");
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "id", "kt_app_content_container");
        builder.AddAttribute(21, "class", "app-container container-xxl");
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "card");
        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "card-body");

        // Chooses one of three states: loading, no usable instances, or the selector with an
        // optional form below it.
        if (isInitializing)
        {
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "d-flex justify-content-center p-10");
            builder.OpenComponent<LoadingSpinner>(28);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (providerInstances != null && providerInstances.Count == 0)
        {
            // Shown when loading finished but the filtered list is empty, including when instances
            // exist but none are Generic.
            RenderFragment noticeContent = notice => notice.AddContent(32, (string)localizer["NoOfferProviderInstancesFound"]);

            builder.OpenComponent<Notice>(29);
            builder.AddComponentParameter(30, "Type", NoticeType.Info);
            builder.AddAttribute(31, "ChildContent", noticeContent);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(33, "div");
            // Adds bottom margin only when a selection exists, which separates the row from the
            // offer form rendered beneath it.
            builder.AddAttribute(34, "class", "row " + (selectedProviderInstance == null ? "" : "mb-8"));

            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "col-form-label col-sm-2 pt-0 pb-0");
            builder.OpenElement(37, "label");
            builder.AddAttribute(38, "class", "fw-bold fs-6 required");
            builder.AddAttribute(39, "for", "provider-instance-alias");
            builder.AddContent(40, (string)generalLocalizer["ProviderInstance"]);
            builder.CloseElement();
            builder.AddMarkupContent(41, "\n                                ");
            builder.OpenElement(42, "p");
            builder.AddAttribute(43, "class", "text-muted fs-7 mb-1");
            builder.AddContent(44, (string)generalLocalizer["ProviderInstanceSelectDescription"]);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(45, "\n                            ");

            // The first option has an empty value and is selected while nothing is chosen. Each
            // instance then becomes an option whose value is its Id and whose text is "Alias
            // (InstanceProviderId)", so alias "Main" with provider id "abc" displays as "Main
            // (abc)".
            RenderFragment options = select =>
            {
                select.OpenElement(52, "option");
                select.AddAttribute(53, "value");
                select.AddAttribute(54, "selected", selectedProviderInstance == null);
                select.AddAttribute(55, "class", "text-muted");
                select.AddContent(56, (string)generalLocalizer["SelectAnOption"]);
                select.CloseElement();

                foreach (ProviderInstanceViewModel instance in providerInstances)
                {
                    select.OpenElement(57, "option");
                    select.AddAttribute(58, "selected", selectedProviderInstance != null && selectedProviderInstance.Id.Equals(instance.Id));
                    select.AddAttribute(59, "value", instance.Id);
                    select.AddContent(60, instance.Alias);
                    select.AddContent(61, " (");
                    select.AddContent(62, instance.InstanceProviderId);
                    select.AddContent(63, ")");
                    select.CloseElement();
                }
            };

            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "col-sm-10 col-md-6");
            // The Assembly and UpdateFunctionName strings match this project's assembly and the
            // JSInvokable static method below. A renamed method needs this string changed too.
            builder.OpenComponent<InputSelect2>(48);
            builder.AddComponentParameter(49, "Assembly", "Spa");
            builder.AddComponentParameter(50, "UpdateFunctionName", "OnChangeProviderInstance");
            builder.AddAttribute(51, "ChildContent", options);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();

            // Because GetProviderInstances already filters to Generic, any found selection passes
            // this check. A null selection skips the form.
            if (selectedProviderInstance != null && selectedProviderInstance.Provider.Name == "Generic")
            {
                builder.OpenComponent<CreateGenericOffer>(64);
                builder.AddComponentParameter(65, "ProviderInstanceId", selectedProviderInstance.Id);
                // The form receives the instance's billing currency as computed by the view model.
                builder.AddComponentParameter(66, "BillingCurrency", selectedProviderInstance.GetProviderInstanceBillingCurrency());
                builder.CloseComponent();
            }
        }

        // Closes card-body, card, container and content divs, innermost first, matching the four
        // elements opened before the state branch.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Clearing the flag after the load completes makes the next render show the list or the notice
    /// instead of the spinner.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        providerInstances = await GetProviderInstances();
        isInitializing = false;
    }

    private async Task<List<ProviderInstanceViewModel>> GetProviderInstances()
    {
        List<ProviderInstanceViewModel> instances = (await providersService.GetAllProviderInstances(ComponentCancellationToken)).ToList();

        if (instances == null || instances.Count == 0)
            return [];

        // Only instances whose provider name is exactly "Generic" are offered, because this page
        // can only create Generic offers.
        return instances.Where(instance => instance.Provider.Name == "Generic").ToList();
    }

    [JSInvokable]
    public static Task OnChangeProviderInstance(string value)
    {
        // The placeholder option sends an empty value, which clears the selection and hides the
        // form.
        if (!string.IsNullOrEmpty(value))
        {
            // Guid.Parse throws a FormatException for text that is not a GUID. An Id that is not
            // in the list makes FirstOrDefault return null, which also hides the form.
            Guid providerInstanceId = Guid.Parse(value);
            selectedProviderInstance = providerInstances.FirstOrDefault(instance => instance.Id == providerInstanceId);
        }
        else
            selectedProviderInstance = null;

        // A static method has no component of its own to re-render, so it uses the stored page
        // reference. The reference stays null until a page has been constructed.
        if (self != null)
            self.StateHasChanged();

        return Task.CompletedTask;
    }
}
