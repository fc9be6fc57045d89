/*
 * Razor page logic that reads the user's permissions, role and context id from claims, then
 * chooses the active tab from the "tab" query value. It keeps that tab in step with later
 * navigation. OnInitializedAsync loads the claims before subscribing to LocationChanged, and
 * Dispose removes that subscription.
 */
using BaseRazorClassLibrary.Exceptions;
using BaseRazorClassLibrary.Extensions;
using BaseRazorClassLibrary.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using System.Security.Claims;
using BaseRazorClassLibrary.Enumerations;
using Spa.Pages.Login;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using Microsoft.Extensions.Localization;

namespace Spa.Pages.RiskCenter;

public partial class RiskCenter : ComponentWithCancellationToken
{
    [Inject]
    private IClaimsTokenService claimsTokenService { get; set; } = default!;

    [Inject]
    private NavigationManager navigationManager { get; set; } = default!; 

    [Inject]
    private IStringLocalizer<Resources> localizer { get; set; } = default!;

    bool IsLoading = true;

    private HashSet<string> permissions = default!;
    private string role = default!;
    private string tab = OverviewTabName;
    /// <summary>
    /// Set to the user context id only for the Reseller role; for other roles it stays null.
    /// </summary>
    private Guid? resellerId;

    private const string PECTabName = "pec";
    private const string AzureTabName = "azure";
    private const string OverviewTabName = "overview";

    /// <summary>
    /// Whitelist that GetCurrentTab checks query values against.
    /// </summary>
    private readonly HashSet<string> availableTabs = new HashSet<string>() { PECTabName, AzureTabName, OverviewTabName };

    private bool userCanViewAzurePartial = false;
    private bool userCanViewPecPartial = false;

    protected override async Task OnInitializedAsync()
    {
        permissions = await claimsTokenService.GetPermissions();
        role = await claimsTokenService.GetUserRole();
        var userContextId = await claimsTokenService.GetUserContextId();

        // string.Equals here is ordinal and case-sensitive.
        if (role.Equals(UserRole.Reseller.Name))
        {
            resellerId = userContextId;
        }

        tab = GetCurrentTab();
        // Dispose must detach this handler, or the navigation manager keeps calling a disposed
        // component.
        navigationManager.LocationChanged += OnLocationChanged;

        // A single permission governs both partials.
        userCanViewAzurePartial = userCanViewPecPartial = permissions.Contains("Subscription.View");

        IsLoading = false;
    }

    private void OnLocationChanged(object? sender, LocationChangedEventArgs args)
    {
        // InvokeAsync runs the update on the renderer's context, and StateHasChanged re-renders
        // with the new tab.
        InvokeAsync(() => { tab = GetCurrentTab(); StateHasChanged(); });
    }

    public override void Dispose()
    {
        base.Dispose();
        navigationManager.LocationChanged -= OnLocationChanged;
    }

    private string GetCurrentTab()
    {
        // If "tab" is absent, the value is empty and the page falls back to overview. Matching is
        // case-sensitive, so "?tab=azure" selects azure while "?tab=Azure" gives overview.
        navigationManager.TryGetQueryString<string>("tab", out var tempTabName);
        if (!string.IsNullOrWhiteSpace(tempTabName) && availableTabs.Contains(tempTabName))
        {
            return tempTabName;
        }
        return OverviewTabName;
    }

    public string BuildTabUrl(string tabName)
    {
        // For example, "pec" yields "RiskCenter?tab=pec".
        return $"RiskCenter?tab={tabName}";
    }
}
