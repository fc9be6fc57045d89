/*
 * Serves one page for three routes showing a connection's customer, offer or subscription mapping.
 * The active tab is taken from the last URL segment. OnInitializedAsync subscribes to location
 * changes, checks the view permission and the role, then loads the connection and its connector,
 * redirecting when any step fails. Rendering shows a spinner until both are loaded, then a tab
 * strip filtered by per-tab permissions and only the mapping component matching the current tab.
 * Navigation between tabs updates the tab name through the LocationChanged handler, and Dispose
 * removes that subscription.
 */
using BaseRazorClassLibrary.Exceptions;
using BaseRazorClassLibrary.Models.Connectors;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Localization;

namespace Spa.Pages.Connectors;

[Layout(typeof(PrivateLayout))]
[Route("/Connectors/Connections/{ConnectionId}/CustomerMapping")]
[Route("/Connectors/Connections/{ConnectionId}/OfferMapping")]
[Route("/Connectors/Connections/{ConnectionId}/SubscriptionMapping")]
public class Base : ComponentWithCancellationToken
{
    [Parameter] public string ConnectionId { get; set; } = default!;

    private ConnectorConnectionViewModel connection = default!;
    private ConnectorViewModel connector = default!;

    /// <summary>
    /// Filled during initialization. AddTab hides any tab whose map permission is absent from this
    /// set.
    /// </summary>
    private HashSet<string> permissions = [];
    /// <summary>
    /// Holds the last URL segment, such as "OfferMapping". It is refreshed in OnParametersSet and
    /// on every location change, and selects both the active tab and the rendered mapping.
    /// </summary>
    private string tabName = string.Empty;
    private bool isInitializing;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Subheader>(0);
        builder.AddComponentParameter(1, "Title", localizer["Connections"].Value);
        builder.AddComponentParameter(2, "BreadCrumb", (RenderFragment)BuildBreadCrumb);
        builder.CloseComponent();

        // Also keeps showing the spinner when a load failed and a redirect to /PageNotFound is
        // pending, so the mapping code never sees a null connection or connector.
        if (isInitializing || connection is null || connector is null)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "d-flex justify-content-center pt-10 mb-10");
            builder.OpenComponent<PageSpinner>(5);
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "d-flex");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "id", "kt_app_content_container");
        builder.AddAttribute(10, "class", "app-container container-xxl");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "flex-lg-row-fluid");
        builder.OpenElement(13, "ul");
        builder.AddAttribute(14, "class", "nav nav-custom nav-tabs nav-line-tabs nav-line-tabs-2x border-1 border-gray-300 fs-6 fw-bold mb-8");
        // Each tab sits in its own region with a distinct outer sequence. Inside the region,
        // numbering restarts, so the shared AddTab code can reuse 0 to 5 for every tab.
        AddTab(builder, 15, "ConnectorConnectionCustomer.Map", "CustomerMapping");
        AddTab(builder, 16, "ConnectorConnectionsOffer.Map", "OfferMapping");
        AddTab(builder, 17, "ConnectorConnectionSubscription.Map", "SubscriptionMapping");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // At most one of these renders because AddMapping compares the tab argument with tabName.
        AddMapping<Partials.CustomerMapping>(builder, 18, "CustomerMapping");
        AddMapping<Partials.OfferMapping>(builder, 19, "OfferMapping");
        AddMapping<Partials.SubscriptionMapping>(builder, 20, "SubscriptionMapping");
    }

    private void BuildBreadCrumb(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "ul");
        builder.AddAttribute(1, "class", "breadcrumb breadcrumb-custom text-muted fs-7 fw-bold");

        builder.OpenElement(2, "li");
        builder.AddAttribute(3, "class", "breadcrumb-item text-muted");
        builder.AddContent(4, localizer["Administration"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(5, "\n");

        builder.OpenElement(6, "li");
        builder.AddAttribute(7, "class", "breadcrumb-item text-muted");
        builder.OpenElement(8, "a");
        builder.AddAttribute(9, "href", "/Connectors");
        builder.AddAttribute(10, "class", "text-muted text-hover-primary");
        builder.AddContent(11, localizer["Connectors"].Value);
        builder.CloseElement();
        builder.CloseElement();

        if (connection is not null)
        {
            builder.OpenElement(12, "li");
            builder.AddAttribute(13, "class", "breadcrumb-item text-muted");
            builder.AddContent(14, connection.Alias);
            builder.CloseElement();
            builder.AddMarkupContent(15, "\n");

            builder.OpenElement(16, "li");
            builder.AddAttribute(17, "class", "breadcrumb-item text-dark");
            builder.AddContent(18, GetLocalizedTabName(tabName));
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void AddTab(RenderTreeBuilder builder, int sequence, string permission, string tab)
    {
        if (!permissions.Contains(permission))
        {
            return;
        }

        builder.OpenRegion(sequence);
        builder.OpenElement(0, "li");
        builder.AddAttribute(1, "class", "nav-item");
        builder.OpenElement(2, "a");
        builder.AddAttribute(3, "href", $"/Connectors/Connections/{ConnectionId}/{tab}");
        // An ordinal, case-sensitive match against tabName marks the current tab as active.
        builder.AddAttribute(4, "class", "nav-link text-active-primary pb-4 cursor-pointer " + (tabName.Equals(tab) ? "active" : string.Empty));
        builder.AddContent(5, GetLocalizedTabName(tab));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void AddMapping<TComponent>(RenderTreeBuilder builder, int sequence, string tab) where TComponent : IComponent
    {
        if (!tabName.Equals(tab))
        {
            return;
        }

        builder.OpenRegion(sequence);
        builder.OpenComponent<TComponent>(0);
        // The mapping component receives the connector's name and the connection's id rather than
        // the view models.
        builder.AddComponentParameter(1, "ConnectorName", connector.Name);
        builder.AddComponentParameter(2, "ConnectionId", connection.Id);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    protected override void OnParametersSet()
    {
        // The framework runs this after OnInitializedAsync completes and again when parameters
        // change, such as a different ConnectionId.
        tabName = GetCurrentTab();
    }

    private void OnLocationChanged(object? sender, LocationChangedEventArgs args)
    {
        // InvokeAsync moves the update onto the renderer's context before changing state and
        // re-rendering, so moving between the three tab routes switches the visible mapping.
        InvokeAsync(() => { tabName = GetCurrentTab(); StateHasChanged(); });
    }

    public override void Dispose()
    {
        base.Dispose();
        // Unsubscribing stops the navigation manager from calling back into a disposed component.
        navigationManager.LocationChanged -= OnLocationChanged;
    }

    protected override async Task OnInitializedAsync()
    {
        isInitializing = true;
        // Subscribes before any await. Dispose removes the handler even if initialization later
        // redirects away.
        navigationManager.LocationChanged += OnLocationChanged;
        // The null-forgiving operator only silences the compiler, and the null case is handled by
        // the check below.
        permissions = (await claimsTokenService.GetPermissions())!;

        var role = await claimsTokenService.GetUserRole();
        // Access needs a non-blank role, the view permission and a role other than "customer". The
        // role comparison is case-sensitive.
        if (permissions is null || string.IsNullOrWhiteSpace(role) || !permissions.Contains("ConnectorConnections.View") ||
            role.Equals("customer"))
        {
            navigationManager.NavigateTo("/Forbidden", false, false);
            return;
        }

        // Order matters: SetConnectorAsync reads connection.ConnectorId and returns early when the
        // connection could not be loaded.
        await SetConnectionAsync();
        await SetConnectorAsync();

        // Cleared even after a redirect inside the loaders. The null checks in BuildRenderTree
        // still keep the spinner up in that case.
        isInitializing = false;
    }

    private async Task SetConnectionAsync()
    {
        // A blank id, an unparsable id or the all-zero Guid goes straight to /PageNotFound without
        // calling the service.
        if (string.IsNullOrWhiteSpace(ConnectionId) ||
            !Guid.TryParse(ConnectionId, out var connectionGuid) ||
            connectionGuid.Equals(Guid.Empty))
        {
            navigationManager.NavigateTo("/PageNotFound", false, false);
            return;
        }

        try
        {
            // An ApiErrorException is swallowed and leaves connection null, which the check below
            // turns into /PageNotFound. Other exceptions propagate.
            connection = await connectorConnectionsService.GetConnectionAsync(connectionGuid, ComponentCancellationToken);
        }
        catch (ApiErrorException)
        {
        }

        if (connection is null)
        {
            navigationManager.NavigateTo("/PageNotFound", false, false);
        }
    }

    private async Task SetConnectorAsync()
    {
        if (connection is null)
        {
            return;
        }

        try
        {
            // This fetch follows the same pattern: an API error leaves connector null and triggers
            // the redirect below.
            connector = await connectorService.GetByIdAsync(connection.ConnectorId, ComponentCancellationToken);
        }
        catch (ApiErrorException)
        {
        }

        if (connector is null)
        {
            navigationManager.NavigateTo("/PageNotFound", false, false);
        }
    }

    private string GetCurrentTab()
    {
        var uri = navigationManager.ToBaseRelativePath(navigationManager.Uri);
        // For example, "Connectors/Connections/abc/OfferMapping" gives "OfferMapping". With no
        // slash, LastIndexOf returns -1, so the slice starts at 0 and returns the whole path.
        return uri[(uri.LastIndexOf('/') + 1)..];
    }

    private string GetLocalizedTabName(string tab)
    {
        var localizedTabName = string.Empty;
        // An unknown tab yields an empty string rather than a missing-key placeholder.
        if (tabNameToLocalizedKeyMap.TryGetValue(tab, out var localizedKey))
        {
            localizedTabName = localizer[localizedKey];
        }

        return localizedTabName;
    }

    [Inject] private NavigationManager navigationManager { get; set; } = default!;
    [Inject] private IStringLocalizer<Resources> localizer { get; set; } = default!;
    [Inject] private IConnectorConnectionsService connectorConnectionsService { get; set; } = default!;
    [Inject] private IConnectorsService connectorService { get; set; } = default!;
    [Inject] private IClaimsTokenService claimsTokenService { get; set; } = default!;

    /// <summary>
    /// Maps tab names from the URL to resource keys. Only these three tabs can be shown with a
    /// localized name.
    /// </summary>
    private Dictionary<string, string> tabNameToLocalizedKeyMap = new()
    {
        { "OfferMapping", "OfferMapping" },
        { "SubscriptionMapping", "SubscriptionMapping" },
        { "CustomerMapping", "CustomerMapping" }
    };
}
