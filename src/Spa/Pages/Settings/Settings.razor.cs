/*
 * Renders the Settings area as a layout: a localized subheader with a two-level breadcrumb, then a
 * tab menu that wraps the nested page body. On initialization it reads the user's permissions,
 * role and context id from the claims token service. For resellers it also fetches their custom
 * domain, which decides whether terms and conditions may be edited. These checks build the tab
 * list that BuildRenderTree passes to TabMenu. OnParametersSet sends the bare /Settings address to
 * the first tab's link.
 */
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using Microsoft.JSInterop;
using System.Threading;

namespace Spa.Pages.Settings;

[Layout(typeof(PrivateLayout))]
[Route("/Settings")]
public class Settings : LayoutComponentBase
{

    [Inject] private IResellersService resellersService { get; set; }

    [Inject] private IClaimsTokenService claimsTokenService { get; set; }
    [Inject] private NavigationManager navigationManager { get; set; }
    [Inject] private IStringLocalizer<Resources> localizer { get; set; }
    [Inject] private Spa.Services.IApiAccessesService apiAccessesService { get; set; }
    private bool isInitializing = true;

    private HashSet<string> permissions;
    private string role;
    private bool canEditTermsConditions;
    private bool canEditCarousels;
    /// <summary>
    /// Starts empty so a render before initialization finishes shows no tabs; CreateSettingsTabMenu
    /// replaces the list rather than adding to it.
    /// </summary>
    private List<TabItem> tabItems = new List<TabItem>();
    private Guid? resellerId;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The integer arguments are Blazor sequence numbers used to diff renders; each call site
        // keeps its own fixed number, rising in source order, so they must not be reused or
        // renumbered per render.
        builder.OpenComponent<Subheader>(0);
        builder.AddComponentParameter(1, "Title", (string)localizer["Administration"]);
        builder.AddAttribute(2, "BreadCrumb", (RenderFragment)(breadCrumb =>
        {
            breadCrumb.OpenElement(3, "ul");
            breadCrumb.AddAttribute(4, "class", "breadcrumb breadcrumb-custom text-muted fs-7 fw-bold");
            breadCrumb.OpenElement(5, "li");
            breadCrumb.AddAttribute(6, "class", "breadcrumb-item text-muted");
            breadCrumb.AddContent(7, (string)localizer["Administration"]);
            breadCrumb.CloseElement();
            breadCrumb.AddMarkupContent(8, "\n            ");
            breadCrumb.OpenElement(9, "li");
            breadCrumb.AddAttribute(10, "class", "breadcrumb-item text-dark");
            breadCrumb.AddContent(11, (string)localizer["Settings"]);
            breadCrumb.CloseElement();
            breadCrumb.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(12, "\n\n");
        builder.OpenComponent<TabMenu>(13);
        builder.AddComponentParameter(14, "Pages", tabItems);
        // Body is the routed child page from LayoutComponentBase, so every settings page is drawn
        // inside the tab menu.
        builder.AddComponentParameter(15, "RenderFragment", Body);
        builder.CloseComponent();
    }

    protected override
    void OnParametersSet()
    {
        if (navigationManager.Uri == navigationManager.BaseUri + "Settings")
        {
            var firstMenu = tabItems.FirstOrDefault();

            // On the first pass Blazor calls this after OnInitializedAsync completes, so tabItems
            // is already built; with no permitted tab it falls back to portal settings.
            navigationManager.NavigateTo(firstMenu?.Link ?? "/Settings/PortalSettings", false);
        }
    }

    protected override async Task OnInitializedAsync()
    {
        permissions = await claimsTokenService.GetPermissions();
        role = await claimsTokenService.GetUserRole();
        var userContextId = await claimsTokenService.GetUserContextId();

        string customDomain = null;
        // Only resellers look up a domain; for other roles customDomain stays null, which
        // CanEditTermsConditions ignores because it checks the domain for resellers only.
        if (role.Equals(UserRole.Reseller.Name))
        {
            customDomain = await GetResellerCustomDomain();
            resellerId = userContextId;
        }

        // Must be set before CreateSettingsTabMenu, which reads this flag for the terms tab.
        canEditTermsConditions = CanEditTermsConditions(customDomain);
        isInitializing = false;

        CreateSettingsTabMenu();
    }

    private bool CanEditTermsConditions(string customDomain)
    {
        bool canEdit = permissions.Contains("TermsConditions.Manage");
        if (canEdit && role.Equals(UserRole.Reseller.Name))
        {
            // Authority is host plus port when the port is non-default, so a stored domain without
            // the port never matches a portal served on a custom port.
            string currentDomain = new Uri(navigationManager.BaseUri).Authority;
            // A reseller without a custom domain, or visiting through a different host, loses edit
            // rights even with the permission.
            canEdit = canEdit && customDomain != null && customDomain.Equals(currentDomain);
        }

        return canEdit;
    }

    private async Task<string> GetResellerCustomDomain()
    {
        // No lookup happens without either permission; the null result then keeps terms editing
        // off.
        if (permissions.Contains("PortalBranding.Manage") || permissions.Contains("TermsConditions.Manage"))
        {
            var resellerId = await claimsTokenService.GetUserContextId();
            return await resellersService.GetResellerCustomDomainById(resellerId.Value, CancellationToken.None);
        }

        return null;
    }

    private void CreateSettingsTabMenu()
    {
        // The order of these checks sets the tab order, and the first tab is the redirect target
        // in OnParametersSet.
        tabItems = new List<TabItem>();

        if (permissions.Contains("PortalBranding.Manage") || permissions.Contains("PortalDefaults.Manage"))
        {
            tabItems.Add(new TabItem
            {
                Link = "/Settings/PortalSettings",
                Title = localizer["PortalSettings"]
            });
        }

        if (permissions.Contains("InvoiceSettings.View"))
        {
            // Invoicing needs both the view permission and a CSP or reseller role.
            if (role.Equals(UserRole.CSP.Name) || (role.Equals(UserRole.Reseller.Name)))
            {
                tabItems.Add(new TabItem
                {
                    Link = "/Settings/Invoicing",
                    Title = localizer["Invoicing"]
                });
            }
        }

        if (permissions.Contains("Alerts.Create"))
        {
            tabItems.Add(new TabItem
            {
                Link = "/Settings/AlertsAndNotifications",
                Title = localizer["AlertsAndNotifications"]
            });
        }

        // API access is offered to CSP users only, never to resellers.
        if (permissions.Contains("ApiAccess.View") && role.Equals(UserRole.CSP.Name))
        {
            tabItems.Add(new TabItem
            {
                Link = "/Settings/api",
                Title = localizer["api"]
            });
        }

        if (permissions.Contains("GdapSettings.Manage"))
        {
            if (role.Equals(UserRole.CSP.Name) || role.Equals(UserRole.Reseller.Name))
            {
                tabItems.Add(new TabItem
                {
                    Link = "/Settings/Gdap",
                    Title = localizer["GDAP"]
                });
            }
        }


        // The flag already includes the reseller domain check made during initialization.
        if (canEditTermsConditions)
        {
            if (role.Equals(UserRole.CSP.Name) || role.Equals(UserRole.Reseller.Name))
            {
                tabItems.Add(new TabItem
                {
                    Link = "/Settings/TermsAndConditions",
                    Title = localizer["TermsAndConditions"]
                });
            }
        }
    }

    private string GetCurrentTab()
    {
        // Takes the last path segment, e.g. "Settings/Gdap" gives "Gdap"; a query string stays
        // attached, so "Settings/Gdap?x=1" gives "Gdap?x=1".
        var uri = navigationManager.ToBaseRelativePath(navigationManager.Uri);
        var splitted = uri.Split('/');
        return splitted.Last();
    }
}
