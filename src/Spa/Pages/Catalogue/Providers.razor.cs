/*
 * Shows provider instances in a paged table for users in the csp role who also hold the
 * Provider.View permission, which is read from the claims token service. OnInitializedAsync loads
 * the permissions, the column headers and the available providers, then clears isInitializing. The
 * table calls FetchProviderInstances with a page number and size to load each page. HideComponent
 * uses the same loaded permission set to return a CSS class that hides controls the user lacks
 * permission for.
 */
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels.Providers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Spa.Services;
using Spa.ViewModels.Providers;

namespace Spa.Pages.Catalogue;

[Authorize(Roles = "csp")]
[Layout(typeof(PrivateLayout))]
public partial class Providers : ComponentWithCancellationToken
{
    private bool isInitializing = true;

    #region Services
    [Inject]
    private NavigationManager navigationManager { get; set; }
    [Inject]
    private IClaimsTokenService claimsTokenService { get; set; }
    [Inject]
    private IStringLocalizer<Resources> localizer { get; set; }
    [Inject]
    private IProvidersService providersService { get; set; }
    #endregion

    private List<ProviderViewModel> availableProviders;
    private List<string> unsupportedProviders = new() { "Broadcom", "Kaspersky" };
    private PagedCollection<ProviderInstanceViewModel> providersInstances;

    private Table<ProviderInstanceViewModel> tableComponent;
    private HashSet<string> permissions;
    private List<TableColumnHeaderModel> tableColumnHeaders;

    protected override async Task OnInitializedAsync()
    {
        permissions = await claimsTokenService.GetPermissions();
        if (!permissions.Contains("Provider.View"))
        {
            navigationManager.NavigateTo("/Forbidden", false);
        }
        // An empty list is assigned before the awaited call, so any render that happens during the
        // await sees a non-null list.
        availableProviders = new List<ProviderViewModel>();
        tableColumnHeaders = GetTableColumnHeaderModels();

        availableProviders = await providersService.GetAvailableProviders(ComponentCancellationToken);

        isInitializing = false;
    }

    private async Task FetchProviderInstances(TableRequestArgs tableRequestArgs)
    {
        // A null request leaves the currently loaded page of instances unchanged.
        if (tableRequestArgs is not null)
        {
            providersInstances = await providersService.GetProviderInstances(tableRequestArgs.PageNumber, tableRequestArgs.PageSize, ComponentCancellationToken);
        }
    }

    private List<TableColumnHeaderModel> GetTableColumnHeaderModels()
    {
        return new List<TableColumnHeaderModel>
        {
            TableColumnHeaderModel.CreateNew(localizer["ProviderInstanceAlias"], "min-w-125px"),
            TableColumnHeaderModel.CreateNew(localizer["Provider"], "min-w-125px"),
            TableColumnHeaderModel.CreateNew(localizer["InstanceProviderId"], "min-w-125px"),
            TableColumnHeaderModel.CreateNew(localizer["Actions"], "min-w-50px text-end"),
        };
    }

    /// <summary>
    /// Returns an empty string when the user's permissions include the given one, and d-none
    /// otherwise. For example, a permission missing from the set yields d-none, which hides the
    /// element that uses the class.
    /// </summary>
    private string HideComponent(string permission)
    {
        if (claimsTokenService.IsAuthorized(userPermissions: permissions, acceptedPermissions: new[] { permission }))
        {
            return string.Empty;
        }
        return "d-none";
    }

}
