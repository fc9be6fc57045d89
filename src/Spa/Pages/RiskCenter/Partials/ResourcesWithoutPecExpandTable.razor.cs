/*
 * Shows, in an expandable table, the resources of one customer subscription that lack a PEC.
 * Initialization only builds the default sort and the two column headers. The fetch method, given
 * non-null table request arguments, loads the whole list from the subscriptions service and wraps
 * it as one paged collection. Beyond the null check, those arguments aren't passed to the service.
 */
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.ViewModels.Subscriptions;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Spa.Pages.RiskCenter.Partials;

public partial class ResourcesWithoutPecExpandTable
{
    [Inject] private NavigationManager navigationManager { get; set; }
    [Inject] private IStringLocalizer<BaseRazorClassLibrary.Shared.ResourceFiles.Resources> localizer { get; set; }
    [Inject] private ISubscriptionsService subscriptionsService { get; set; }
    [Parameter] public Guid SubscriptionId { get; set; }
    [Parameter] public Guid CustomerId { get; set; }

    /// <summary>
    /// Starts true so the markup can tell that the headers aren't built yet, and is set false at
    /// the end of OnInitializedAsync.
    /// </summary>
    private bool isInitializing = true;
    private bool isFetching;
    private Table<ResourcesWithoutPECViewModel> tableComponent;
    private List<TableColumnHeaderModel> tableColumnHeaders;
    private SortFilter defaultSortFilter;
    private PagedCollection<ResourcesWithoutPECViewModel> resources;
    private string emptyStateMessage;

    protected override async Task OnInitializedAsync()
    {
        defaultSortFilter = SortFilter.CreateNew("Resource");
        tableColumnHeaders = new List<TableColumnHeaderModel>
        {
            TableColumnHeaderModel.CreateNew(
                localizer["Resource"],
                "resourceName",
                "min-w-200px"
            ),
            TableColumnHeaderModel.CreateNew(
                localizer["Resource Group"],
                "resourceGroupName",
                "min-w-200px"
            )
        };

        isInitializing = false;
    }

    private async Task FetchResourcesWithoutPEC(TableRequestArgs tableRequestArgs)
    {
        if (tableRequestArgs != null)
        {
            isFetching = true;

            var resourcesWithoutPEC = await subscriptionsService.GetResourcesWithoutPEC(CustomerId, SubscriptionId, ComponentCancellationToken);

            // Null or empty results don't touch resources. On a first fetch it stays null and the
            // empty-state message is set, but after an earlier non-empty fetch the previous rows
            // remain.
            if (resourcesWithoutPEC != null && resourcesWithoutPEC.Any())
            {
                resources = PagedCollection<ResourcesWithoutPECViewModel>.ToPageCollection(resourcesWithoutPEC);
            }

            emptyStateMessage = resources is not null ? null : localizer["NoResourcesWithoutPEC"];
            isFetching = false;
        }
    }
}
