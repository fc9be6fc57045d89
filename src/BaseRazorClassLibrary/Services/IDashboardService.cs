using BaseRazorClassLibrary.ViewModels.Dashboard;

namespace BaseRazorClassLibrary.Services;

public interface IDashboardService
{
    /// <summary>The carousel's panels that the signed-in user may see.</summary>
    Task<List<CarouselPanelViewModel>> GetDashboardCarousel(CancellationToken cancellationToken);

    /// <summary>The carousel's panels that the signed-in user edits, with who may see each.</summary>
    Task<List<CarouselPanelViewModel>> GetDashboardEditableCarousel(CancellationToken cancellationToken);

    /// <summary>Replaces the carousel's panels, in order, uploading the new images.</summary>
    Task<HttpResponseMessage> UpdateDashboardCarousel(List<CarouselPanelUpdateViewModel> panels, CancellationToken cancellationToken);

    /// <summary>The home page's counts for the signed-in user's context.</summary>
    Task<DashboardSummaryViewModel> GetDashboardSummary(CancellationToken cancellationToken);
}
