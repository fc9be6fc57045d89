using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.ViewModels.Dashboard;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using BaseRazorClassLibrary.Enumerations;

namespace Spa.Pages.Settings.Partials.PortalSettings
{
    [Layout(typeof(PrivateLayout))]
    public partial class Carousel : ComponentWithCancellationToken
    {
        /// <summary>
        /// Whether the page is initializing or not.
        /// </summary>
        private bool isInitializing = true;

        /// <summary>
        /// Whether the user is currently editing the page.
        /// </summary>
        private bool isEditing;

        /// <summary>
        /// The editable context within the form.
        /// </summary>
        private EditContext? editContext = new(new List<CarouselPanelUpdateViewModel>());

        /// <summary>
        /// Whether the success message should show.
        /// </summary>
        private bool showSuccessMessage;

        /// <summary>
        /// Whether the error message should show.
        /// </summary>
        private bool showErrorMessage;

        /// <summary>
        /// A list of editable carousel panels in the current state.
        /// </summary>
        private List<CarouselPanelUpdateViewModel> panels = [];

        /// <summary>
        /// The current user's role.
        /// </summary>
        private string? role;

        /// <summary>
        /// When the component initializes, get dashboard properties for editing.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            role = await claimsTokenService.GetUserRole();

            await GetEditableCarouselPanels();

            editContext = new(panels);
        }

        /// <summary>
        /// Update a panel's image.
        /// </summary>
        private void UpdatePanelImage(CarouselPanelUpdateViewModel panel, ImageFile? image) 
        { 
            panel.ImageFile = image?.File;
            panel.Id = null;
        }

        /// <summary>
        /// A panel needs either an Id or an ImageFile
        /// </summary>
        private bool IsValid()
        {
            return panels.All(p => p.Id != null || p.ImageFile != null);
        }

        /// <summary>
        /// Move a panel to a new desired index.
        /// </summary>
        private void MovePanel(int panelIndex, int desiredIndex)
        {
            if (panelIndex == desiredIndex || panelIndex < 0 || desiredIndex < 0 || panelIndex >= panels.Count || desiredIndex >= panels.Count)
            {
                return;
            }

            var panelToMove = panels[panelIndex];

            panels[panelIndex] = panels[desiredIndex];

            panels[desiredIndex] = panelToMove;
        }

        /// <summary>
        /// Save the changes of the current page.
        /// </summary>
        private async Task SaveChanges()
        {
            isEditing = true;

            if (role!.Equals(UserRole.Reseller.Name))
            { 
                panels.ForEach(p => p.CustomerAccess = true);
            }

            var response = await dashboardService.UpdateDashboardCarousel(panels, ComponentCancellationToken);

            if (response != null && response.Content != null)
            {
                if (response.IsSuccessStatusCode)
                {
                    showSuccessMessage = true;

                    StateHasChanged();
                }
                else
                {
                    showErrorMessage = true;
                }
            }
            else
            {
                showErrorMessage = true;
            }

            isEditing = false;
        }

        /// <summary>
        /// Get the editable carousel panels from the back and convert them to local update panels.
        /// </summary>
        private async Task GetEditableCarouselPanels()
        {
            isInitializing = true;

            var viewModelPanels = await dashboardService.GetDashboardEditableCarousel(ComponentCancellationToken);

            panels = viewModelPanels.Select(p => new CarouselPanelUpdateViewModel { Id = p.Id, Link = p.Link, ImageUrl = p.ImageUrl, ResellerAccess = p.ResellerAccess, CustomerAccess = p.CustomerAccess }).ToList();

            isInitializing = false;
        }

        private bool IsAtPanelLimit() { return panels.Count >= 6; }

        #region Services

        /// <summary>
        /// The navigation manager to be injected into the page.
        /// </summary>
        [Inject]
        private NavigationManager navigationManager { get; set; } = default!;

        /// <summary>
        /// The dashboard service to be injected into the page.
        /// </summary>
        [Inject]
        private IDashboardService dashboardService { get; set; } = default!;

        /// <summary>
        /// The portal service to be injected into the page.
        /// </summary>
        [Inject]
        private IPortalAdministrationService portalAdministrationService { get; set; } = default!;

        /// <summary>
        /// The claims token service to be injected into the page.
        /// </summary>
        [Inject]
        private IClaimsTokenService claimsTokenService { get; set; } = default!;

        /// <summary>
        /// The telemetry service to be injected into the razor page.
        /// </summary>
        [Inject]
        private ITelemetryService TelemetryService { get; set; } = default!;

        /// <summary>
        /// The localizer service to be injected into the razor page.
        /// </summary>
        [Inject]
        private IStringLocalizer<Resources> localizer { get; set; } = default!;

        #endregion
    }
}
