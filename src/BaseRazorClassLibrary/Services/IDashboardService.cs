using BaseRazorClassLibrary.ViewModels.Dashboard;

namespace BaseRazorClassLibrary.Services;

public interface IDashboardService
{
    /// <summary>The carousel's panels that the signed-in user may see.</summary>
    Task<List<CarouselPanelViewModel>> GetDashboardCarousel(CancellationToken cancellationToken);

    /// <summary>The home page's counts for the signed-in user's context.</summary>
    Task<DashboardSummaryViewModel> GetDashboardSummary(CancellationToken cancellationToken);
}
