/*
 * Fetches the dashboard carousel panels once, when the component initialises, and keeps a loading
 * flag set while the request runs. The request uses the component's cancellation token.
 */
using Microsoft.AspNetCore.Components;
using BaseRazorClassLibrary.Shared.Layouts;
using Microsoft.Extensions.Localization;
using BaseRazorClassLibrary.Constants;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.ViewModels.Dashboard;
using BaseRazorClassLibrary.Shared.ResourceFiles;

namespace Spa.Pages.Dashboard;

[Layout(typeof(PrivateLayout))]
public partial class Carousel : ComponentWithCancellationToken
{
    [Inject]
    private IDashboardService dashboardService { get; set; } = null!;

    [Inject]
    private IStringLocalizer<Resources> localizer { get; set; } = null!;

    private List<CarouselPanelViewModel> panels = new List<CarouselPanelViewModel>();

    private bool isLoading;

    protected override async Task OnInitializedAsync()
    {
        isLoading = true;
        // Replaces the initial empty list as a whole rather than adding to it.
        panels = await dashboardService.GetDashboardCarousel(ComponentCancellationToken);
        isLoading = false;
    }
}
