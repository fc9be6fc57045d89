/*
 * Renders the catalogue administration page as two tabs, with a subheader whose breadcrumb ends in
 * the localized name of the active tab. The active tab comes from the "tab" query string, both at
 * initialization and on every navigation event. It falls back to Providers when the value is
 * missing, blank or not allowed. Tab links only change the query string, so switching tabs runs
 * through the LocationChanged handler, which is detached on disposal. IsLoading greys out both
 * links and, on the marketplace tab, shows a spinner instead of the publishers list.
 */
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Localization;
using Spa.Services;
using Microsoft.JSInterop;

namespace Spa.Pages.Catalogue;

[Layout(typeof(PrivateLayout))]
[Route("/Catalogue")]
public class Catalogue : ComponentWithCancellationToken
{
    [Inject]
    private NavigationManager navigationManager { get; set; }

    [Inject]
    private IClaimsTokenService claimsTokenService { get; set; }

    [Inject]
    private IStringLocalizer<Resources> localizer { get; set; }

    [Inject]
    private IReportsService powerBIService { get; set; }

    [Inject]
    private IJSRuntime JSRuntime { get; set; }

    private bool IsLoading;

    /// <summary>
    /// Holds Providers until GetCurrentTab replaces it during initialization.
    /// </summary>
    private string tab = ProvidersTabName;

    private const string ProvidersTabName = "Providers";
    private const string MarketplaceProvidersTabName = "MicrosoftMarketplace";

    /// <summary>
    /// Allowed query-string values. Any other value, such as ?tab=Other, renders the Providers tab.
    /// </summary>
    private readonly HashSet<string> availableTabs = new HashSet<string>
    {
        ProvidersTabName,
        MarketplaceProvidersTabName
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The breadcrumb lambda captures this local, so its last crumb matches the subheader
        // title.
        var tabName = GetTabName(tab);
        // Appended to both tab links while loading, so neither can be used mid-load.
        var disabledClass = IsLoading ? "disabled-div" : string.Empty;

        builder.OpenComponent<Subheader>(0);
        builder.AddComponentParameter(1, "Title", GetTabName(tab));
        // The breadcrumb is passed as a RenderFragment, so sequence numbers 3 to 15 belong to that
        // fragment's own builder.
        builder.AddAttribute(2, "BreadCrumb", (RenderFragment)(crumbs =>
        {
            crumbs.OpenElement(3, "ul");
            crumbs.AddAttribute(4, "class", "breadcrumb breadcrumb-custom fw-bold fs-7 my-1");

            crumbs.OpenElement(5, "li");
            crumbs.AddAttribute(6, "class", "breadcrumb-item text-muted");
            crumbs.AddContent(7, localizer["Administration"].Value);
            crumbs.CloseElement();
            crumbs.AddMarkupContent(8, "\n            ");

            crumbs.OpenElement(9, "li");
            crumbs.AddAttribute(10, "class", "breadcrumb-item text-muted");
            crumbs.AddContent(11, localizer["Catalogue"].Value);
            crumbs.CloseElement();
            crumbs.AddMarkupContent(12, "\n            ");

            crumbs.OpenElement(13, "li");
            crumbs.AddAttribute(14, "class", "breadcrumb-item text-dark");
            crumbs.AddContent(15, tabName);
            crumbs.CloseElement();

            crumbs.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(16, "\n\n");

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "d-flex");
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "id", "kt_app_content_container");
        builder.AddAttribute(21, "class", "app-container container-xxl");
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "flex-lg-row-fluid");

        builder.OpenElement(24, "ul");
        builder.AddAttribute(25, "class", "nav nav-custom nav-tabs nav-line-tabs nav-line-tabs-2x border-1 border-gray-300 fs-6 fw-bold mb-8");

        builder.OpenElement(26, "li");
        builder.AddAttribute(27, "class", "nav-item");
        builder.OpenElement(28, "a");
        builder.AddAttribute(29, "href", BuildTabUrl(ProvidersTabName));
        // Only the link whose constant equals tab gets "active". On the marketplace tab this
        // link's class ends with an empty slot.
        builder.AddAttribute(30, "class", $"nav-link text-active-primary pb-4 cursor-pointer {disabledClass} {(tab.Equals(ProvidersTabName) ? "active" : string.Empty)}");
        builder.AddContent(31, localizer[ProvidersTabName].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(32, "\n                ");

        builder.OpenElement(33, "li");
        builder.AddAttribute(34, "class", "nav-item");
        builder.OpenElement(35, "a");
        builder.AddAttribute(36, "href", BuildTabUrl(MarketplaceProvidersTabName));
        builder.AddAttribute(37, "class", $"nav-link text-active-primary pb-4 cursor-pointer {disabledClass} {(tab.Equals(MarketplaceProvidersTabName) ? "active" : string.Empty)}");
        builder.AddContent(38, localizer[MarketplaceProvidersTabName].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        // GetCurrentTab only ever returns one of the two constants, so exactly one of these
        // branches renders content.
        if (tab.Equals(ProvidersTabName))
        {
            builder.OpenComponent<Providers>(39);
            builder.CloseComponent();
        }
        else if (tab.Equals(MarketplaceProvidersTabName))
        {
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "card card-flush mb-6 mb-xl-9");
            if (IsLoading)
            {
                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "h-700px d-flex justify-content-center align-items-center");
                builder.OpenComponent<LoadingSpinner>(44);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<MarketplacePublishers>(45);
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        // Closes the flex-lg-row-fluid, container and d-flex divs, in reverse order of opening.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        tab = GetCurrentTab();
        // Following a tab link to the same route reuses this component instance instead of
        // initializing it again. Without this subscription, the tab would never change after the
        // first load.
        navigationManager.LocationChanged += OnLocationChanged;
        IsLoading = false;
    }

    private void OnLocationChanged(object? sender, LocationChangedEventArgs args)
    {
        // The event can fire outside the renderer's synchronization context, so InvokeAsync
        // marshals the update. StateHasChanged is needed because this is not a component event
        // handler.
        InvokeAsync(() => { tab = GetCurrentTab(); StateHasChanged(); });
    }

    public override void Dispose()
    {
        base.Dispose();
        // Detaching keeps the NavigationManager from holding this page and re-rendering it after
        // disposal.
        navigationManager.LocationChanged -= OnLocationChanged;
    }

    private string GetCurrentTab()
    {
        if (navigationManager.TryGetQueryString("tab", out string? val))
        {
            // The HashSet uses the default case-sensitive comparer, so ?tab=providers falls back
            // to Providers.
            if (!string.IsNullOrWhiteSpace(val) && availableTabs.Contains(val))
            {
                return val;
            }
        }
        return ProvidersTabName;
    }

    /// <summary>
    /// A relative URL resolved against the document base, e.g.
    /// "Catalogue?tab=MicrosoftMarketplace".
    /// </summary>
    public string BuildTabUrl(string tabName) => $"Catalogue?tab={tabName}";

    /// <summary>
    /// The LocalizedString is converted implicitly to its value. An unrecognized tab yields an
    /// empty title.
    /// </summary>
    private string GetTabName(string currentTab)
    {
        if (currentTab.Equals(MarketplaceProvidersTabName))
        {
            return localizer[MarketplaceProvidersTabName];
        }
        else if (currentTab.Equals(ProvidersTabName))
        {
            return localizer[ProvidersTabName];
        }
        return string.Empty;
    }
}
