/*
 * Shows the provider instances a reseller can still be linked to. Each instance is loaded once
 * when the component initializes, and any instance for which the reseller already reports a
 * provider reseller is dropped. isLoading is true until that load finishes. Reseller must be set
 * before initialization, because the filter reads it.
 */
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels.Resellers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Spa.Services;
using Spa.ViewModels.Providers;

namespace Spa.Pages.Resellers.Partials;

[Layout(typeof(PrivateLayout))]
public partial class AddProviderInstanceModal : ComponentWithCancellationToken
{
    [Parameter]
    public bool Show { get; set; }

    [Parameter]
    public ResellerViewModel Reseller { get; set; }

    [Parameter]
    public EventCallback OnClosed { get; set; }

    [Inject]
    private NavigationManager navigationManager { get; set; }

    [Inject]
    private IResellersService resellersService { get; set; }

    [Inject]
    private IProvidersService providersService { get; set; }

    [Inject]
    private IStringLocalizer<Resources> localizer { get; set; }

    /// <summary>
    /// Starts true, so the first render sees the loading state. Blazor renders at the first await
    /// in OnInitializedAsync, which comes before the load has finished.
    /// </summary>
    private bool isLoading = true;

    private List<ProviderInstanceViewModel> providerInstances = new();

    protected override async Task OnInitializedAsync()
    {

        await LoadProviderInstances();

        isLoading = false;
    }

    private async Task LoadProviderInstances()
    {
        // This local shadows the field of the same name. The field changes only by the assignment
        // at the end.
        var providerInstances = (await providersService.GetAllProviderInstances(ComponentCancellationToken)).ToList();

        // With no instances, the method returns early and the field keeps its initial empty list,
        // not null.
        if (providerInstances.Count == 0)
        {
            return;
        }

        var filteredProviderInstances = new List<ProviderInstanceViewModel>();
        foreach (var providerInstance in providerInstances)
        {
            // Worked example: with instances A, B and C, where the reseller reports B, the list
            // becomes A and C.
            if (!Reseller.HasProviderResellerByProviderInstanceId(providerInstance.Id))
            {
                filteredProviderInstances.Add(providerInstance);
            }
        }

        // The field is swapped in one step after filtering, so it never holds a half-built list.
        this.providerInstances = filteredProviderInstances;
    }
}
