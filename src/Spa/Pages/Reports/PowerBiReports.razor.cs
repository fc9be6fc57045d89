/*
 * Embeds a Power BI report, chosen by CurrentTab, into a container div through JavaScript. After
 * each render in which the tab differs from the one last loaded, LoadReport gets the report from a
 * static cache or the reports service. It then calls InitializePowerBIReport and schedules a timer
 * that reloads when the embed token expires. IsLoading shows a spinner while the container stays
 * in the DOM but hidden, since the script targets it by id.
 */
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Collections.Concurrent;
using Spa.Services;
using Spa.ViewModels.Reports;

namespace Spa.Pages.Reports
{
    [Layout(typeof(PrivateLayout))]
    public class PowerBiReports : ComponentWithCancellationToken, IDisposable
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

        private Timer? timer;

        private string? loadedTab;

        private string role = null!;

        private bool IsLoading = true;

        /// <summary>
        /// Lists the tabs whose embedded report shows its own Power BI tabs. LoadReport adds the
        /// business tab for csp and reseller roles, and nothing removes it for the life of the
        /// instance.
        /// </summary>
        private readonly HashSet<string> reportsWithPowerBITabs = new HashSet<string>
        {
            AzurePlanTabName
        };

        /// <summary>
        /// Being static, this cache is shared by every instance of the component in the process and
        /// is keyed by tab name.
        /// </summary>
        private static IDictionary<string, PowerBIReport> cachedPowerBIReports = new ConcurrentDictionary<string, PowerBIReport>();

        [Parameter]
        public string? CurrentTab { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (IsLoading)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "h-700px d-flex justify-content-center align-items-center");
                builder.OpenComponent<LoadingSpinner>(2);
                builder.CloseComponent();
                builder.CloseElement();
            }
            // The container is always rendered and only hidden with d-none while loading, so
            // #reportContainer exists whenever the script runs.
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "id", "reportContainer");
            builder.AddAttribute(5, "class", "h-700px " + (IsLoading ? "d-none" : string.Empty));
            builder.CloseElement();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The Reporting page keeps this component when its tab changes: embed again for a new CurrentTab.
            if (firstRender || loadedTab != CurrentTab)
            {
                loadedTab = CurrentTab;
                await LoadReport();
            }
        }

        private async Task LoadReport()
        {
            // The role is read again on every load, including reloads started by the timer.
            role = await claimsTokenService!.GetUserRole();
            IsLoading = true;
            StateHasChanged();

            PowerBIReport? report = await GetReport();
            if (report != null)
            {
                if (role == "csp" || role == "reseller")
                {
                    reportsWithPowerBITabs.Add(BusinessTabName);
                }

                bool shouldDisplayTabs = reportsWithPowerBITabs.Contains(CurrentTab);
                await JSRuntime!.InvokeVoidAsync("InitializePowerBIReport", "#reportContainer", report.EmbedToken, report.EmbedUrl, report.ReportId, report.DatasetId, shouldDisplayTabs);
                timer?.Dispose();
                // The due time is the token's expiration minus now; for a token expiring in 60
                // minutes, the timer fires once after 60 minutes. The infinite period makes it
                // one-shot, and each load disposes and replaces the previous timer.
                timer = new Timer(async (state) => { await LoadReport(); }, null, report.EmbedTokenExpiration - DateTime.UtcNow, Timeout.InfiniteTimeSpan);
            }

            IsLoading = false;
            StateHasChanged();
        }
        private async Task<PowerBIReport?> GetReport()
        {
            // A cached entry is reused only while its token has not expired; otherwise it is
            // removed and the report is fetched again.
            if (cachedPowerBIReports.ContainsKey(CurrentTab))
            {
                var cachedReport = cachedPowerBIReports[CurrentTab];
                if (cachedReport.EmbedTokenExpiration > DateTime.UtcNow)
                {
                    return cachedReport;
                }
                else
                {
                    cachedPowerBIReports.Remove(CurrentTab);
                }
            }

            PowerBIReport report = null;
            switch (CurrentTab)
            {
                case BusinessTabName:
                    report = await powerBIService!.GetBusinessReport(ComponentCancellationToken);
                    break;
                case AzurePlanTabName:
                    report = await powerBIService!.GetAzurePlanReport(ComponentCancellationToken);
                    break;
                case SubscriptionsTabName:
                    report = await powerBIService!.GetCurrentSubscriptionsReport(ComponentCancellationToken);
                    break;
                // An unknown tab falls back to the business report, but the result is cached under
                // that unknown tab name.
                default:
                    report = await powerBIService!.GetBusinessReport(ComponentCancellationToken);
                    break;
            }
            if (report != null)
            {
                cachedPowerBIReports[CurrentTab] = report;
            }
            return report;
        }

        /// <summary>
        /// Disposing the timer as well stops a pending token-expiry reload from running after the
        /// component is gone.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            timer?.Dispose();
        }
    }
}
