/*
 * Renders the reporting page as a tab strip above a card that shows a loading spinner, the
 * generated-reports component or the Power BI reports component. The active tab comes from the
 * "tab" query string, is checked against a fixed set, and falls back to business.
 * OnInitializedAsync loads the user role, reads the tab, subscribes to navigation changes and
 * clears the loading flag. Each later location change re-reads the tab and re-renders, and Dispose
 * removes the subscription. The Subscriptions and GeneratedReports tabs render only when a role is
 * known and it is not "customer".
 */
using BaseRazorClassLibrary.Extensions;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Spa.Services;
using Spa.ViewModels.Reports;

namespace Spa.Pages.Reports
{
    [Layout(typeof(PrivateLayout))]
    [Route("/Reporting")]
    public class Reports : ComponentWithCancellationToken
    {
        #region Inject

        [Inject]
        private NavigationManager? navigationManager { get; set; }
        [Inject]
        private IClaimsTokenService? claimsTokenService { get; set; }
        [Inject]
        private IStringLocalizer<Resources>? localizer { get; set; }
        [Inject]
        private IReportsService? powerBIService { get; set; }
        [Inject]
        private IJSRuntime? JSRuntime { get; set; }
        #endregion

        private const string BusinessTabName = "business";
        private const string AzurePlanTabName = "azureplan";
        private const string SubscriptionsTabName = "Subscriptions";
        private const string GeneratedReportsTabName = "GeneratedReports";

        /// <summary>
        /// Stays null until OnInitializedAsync assigns it, so a render before that await completes
        /// shows only the business and azureplan tabs.
        /// </summary>
        private string role = null!;

        /// <summary>
        /// While true, every tab link gets the disabled-div class and the card body shows the
        /// spinner instead of any report component.
        /// </summary>
        private bool IsLoading = true;

        private string tab = "business";

        /// <summary>
        /// The default string comparer is case-sensitive, so "?tab=Business" is not found here and
        /// falls back to the business tab.
        /// </summary>
        private readonly HashSet<string> availableTabs = new HashSet<string>
        {
            "business",
            "azureplan",
            "Subscriptions",
            "GeneratedReports"
        };

        private static IDictionary<string, PowerBIReport> cachedPowerBIReports = new Dictionary<string, PowerBIReport>();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Subheader>(0);
            builder.AddComponentParameter(1, "Title", "Reporting");
            builder.CloseComponent();

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "d-flex");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "id", "kt_app_content_container");
            builder.AddAttribute(6, "class", "app-container container-xxl");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "flex-lg-row-fluid");

            builder.OpenElement(9, "ul");
            builder.AddAttribute(10, "class", "nav nav-custom nav-tabs nav-line-tabs nav-line-tabs-2x border-1 border-gray-300 fs-6 fw-bold mb-8");

            // Each region gives a RenderTab call its own sequence-number scope, so the numbers 0
            // to 5 that RenderTab reuses don't collide between tabs when the two conditional tabs
            // come and go.
            builder.OpenRegion(11);
            // Business is also treated as active when tab is blank.
            RenderTab(builder, BusinessTabName, string.IsNullOrWhiteSpace(tab) || tab.Equals(BusinessTabName));
            builder.CloseRegion();

            builder.OpenRegion(12);
            RenderTab(builder, AzurePlanTabName, tab.Equals(AzurePlanTabName));
            builder.CloseRegion();

            if (role != null && !role.Equals("customer"))
            {
                builder.OpenRegion(13);
                RenderTab(builder, SubscriptionsTabName, tab.Equals(SubscriptionsTabName));
                builder.CloseRegion();

                builder.OpenRegion(14);
                RenderTab(builder, GeneratedReportsTabName, tab.Equals(GeneratedReportsTabName));
                builder.CloseRegion();
            }
            builder.CloseElement();

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "card card-flush mb-6 mb-xl-9");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "card-body py-1 px-1");
            if (IsLoading)
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "h-700px d-flex justify-content-center align-items-center");
                builder.OpenComponent<LoadingSpinner>(21);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (tab == GeneratedReportsTabName)
            {
                builder.OpenComponent<GeneratedReports>(22);
                builder.CloseComponent();
            }
            else
            {
                // Every tab other than GeneratedReports renders here, with the tab name passed as
                // the parameter, for example "azureplan".
                builder.OpenComponent<PowerBiReports>(23);
                builder.AddComponentParameter(24, "CurrentTab", tab);
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderTab(RenderTreeBuilder builder, string tabName, bool isActive)
        {
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "class", "nav-item");
            builder.OpenElement(2, "a");
            builder.AddAttribute(3, "href", BuildTabUrl(tabName));
            // Example: while loading, an inactive tab gets "... cursor-pointer disabled-div " and
            // after loading an active tab gets "... cursor-pointer  active".
            builder.AddAttribute(4, "class", "nav-link text-active-primary pb-4 cursor-pointer " + (IsLoading ? "disabled-div" : string.Empty) + " " + (isActive ? "active" : string.Empty));
            // The tab name doubles as the resource key for the localized label.
            builder.AddContent(5, localizer![tabName].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            role = await claimsTokenService!.GetUserRole();
            tab = GetCurrentTab();
            // Subscribing after the first read means later navigations keep tab in step with the
            // URL.
            navigationManager!.LocationChanged += OnLocationChanged;
            IsLoading = false;
        }

        private void OnLocationChanged(object? sender, LocationChangedEventArgs args)
        {
            // LocationChanged can be raised outside the renderer's synchronization context, so the
            // update and StateHasChanged are marshalled through InvokeAsync.
            InvokeAsync(() => { tab = GetCurrentTab(); StateHasChanged(); });
        }

        public override void Dispose()
        {
            base.Dispose();
            // Removing the handler stops the navigation manager from keeping a reference to this
            // component and from triggering renders after it is disposed.
            navigationManager!.LocationChanged -= OnLocationChanged;
        }

        private string GetCurrentTab()
        {
            string tab;
            navigationManager!.TryGetQueryString("tab", out tab);

            // Example: "?tab=Subscriptions" returns "Subscriptions", while "?tab=other" or no tab
            // at all returns "business".
            return (!string.IsNullOrWhiteSpace(tab) && availableTabs.Contains(tab)) ? tab : BusinessTabName;
        }

        public string BuildTabUrl(string tabName)
        {
            // Example: "azureplan" gives "Reporting?tab=azureplan", which still matches the
            // /Reporting route, so clicking a tab only changes the query string and raises
            // LocationChanged.
            return $"Reporting?tab={tabName}";
        }
    }
}
