/*
 * Blazor page that lists generated report files in a paged table and lets the user download the
 * ones that are ready. OnInitializedAsync reads permissions and the user role from claims,
 * redirects to /Forbidden when "Reporting.View" is missing, and builds an id-to-alias map of
 * Microsoft provider instances, narrowed to one reseller's instances when a reseller applies.
 * Until that finishes, BuildRenderTree shows only a spinner. After that, the Table component
 * requests pages through FetchGeneratedReports, and each row is drawn by RenderReportRow using the
 * alias map. DownloadReportFile gets a download descriptor, streams the file through an HTTP
 * client into a JavaScript download function, and tracks in-flight report ids so the row's button
 * shows progress.
 */
using System.Net.Http.Json;
using Spa.ViewModels.Providers;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels;
using BaseRazorClassLibrary.ViewModels.Reports;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Spa.Services;
using BaseRazorClassLibrary.ViewModels.Resellers;
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Constants;

namespace Spa.Pages.Reports
{
    /// <summary>
    /// The markup is built by hand in BuildRenderTree rather than from a Razor template, and the
    /// page renders inside PrivateLayout.
    /// </summary>
    [Layout(typeof(PrivateLayout))]
    public class GeneratedReports : ComponentWithCancellationToken, IDisposable
    {
        /// <summary>
        /// Stays null until the table's first OnFetchData call completes, and is then replaced on
        /// every page request.
        /// </summary>
        private PagedCollection<ReportFileViewModel>? reports;
        /// <summary>
        /// Checked once in OnInitializedAsync by ValidatePagePermissions.
        /// </summary>
        private const string requiredPermission = "Reporting.View";
        #region Inject

        [Inject]
        private IHttpClientFactory? httpClientFactory { get; set; }
        [Inject]
        private NavigationManager? navigationManager { get; set; }
        [Inject]
        private IClaimsTokenService? claimsTokenService { get; set; }
        [Inject]
        private IStringLocalizer<Resources>? localizer { get; set; }
        [Inject]
        private IProvidersService? providersService { get; set; }
        [Inject]
        private IReportsService? reportsService { get; set; }
        [Inject]
        private IResellersService? resellersService { get; set; }
        [Inject]
        private IJSRuntime? jsRuntime { get; set; }

        /// <summary>
        /// While true, only the spinner is rendered, so the table and the fetches it triggers exist
        /// only after the provider alias map is filled.
        /// </summary>
        private bool isInitializing = true;
        #endregion

        #region Table
        /// <summary>
        /// Set by the component reference capture in BuildRenderTree once the table has been
        /// rendered, and passed to the refresh button.
        /// </summary>
        private Table<ReportFileViewModel> tableComponent = null!;
        private List<TableColumnHeaderModel>? tableColumnHeaders;
        #endregion

        #region Permissions
        private HashSet<string>? permissions;
        #endregion

        private bool showErrorMessage = false;
        private ErrorResponseViewModel? errorResponse;

        /// <summary>
        /// Shown in the provider column when a report has no provider instance id or its id is not
        /// in the alias map.
        /// </summary>
        private const string EmptyProviderInstanceDisplayName = "-";
        /// <summary>
        /// Filled once during initialization; TryAdd keeps the first alias if the same instance id
        /// appears twice.
        /// </summary>
        private Dictionary<Guid, string> providerInstanceIdToName = new Dictionary<Guid, string>();

        /// <summary>
        /// Parsed from the claims role name; the Reseller role changes which reseller is used for
        /// provider filtering.
        /// </summary>
        private UserRole? userRole;

        /// <summary>
        /// Passed unchanged to the report query, and used for provider filtering unless the user
        /// has the Reseller role.
        /// </summary>
        [Parameter]
        public Guid? ResellerId { get; set; }

        [Parameter]
        public Guid? CustomerId { get; set; }
        /// <summary>
        /// Ids of reports whose download is in progress; RenderReportRow reads this set to disable
        /// the button and show a spinner.
        /// </summary>
        private HashSet<Guid> reportFilesWithRequestBeingSubmitted = new HashSet<Guid>();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals per source position so the renderer can diff
            // branches correctly; the spinner branch and the table branch use distinct ranges.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card");
            if (isInitializing)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "d-flex justify-content-center pt-10 pb-10");
                builder.OpenComponent<LoadingSpinner>(4);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "card-header border-0 pt-6 pb-2");
                builder.OpenComponent<TableRefreshButton<ReportFileViewModel>>(7);
                builder.AddComponentParameter(8, "Table", tableComponent);
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "card-body pt-0");
                builder.OpenComponent<Table<ReportFileViewModel>>(11);
                builder.AddComponentParameter(12, "Items", reports);
                // The table invokes this with the requested page number and size, and
                // FetchGeneratedReports replaces reports with the result.
                builder.AddComponentParameter(13, "OnFetchData", EventCallback.Factory.Create<TableRequestArgs>(this, FetchGeneratedReports));
                builder.AddComponentParameter(14, "ColumnHeaders", tableColumnHeaders);
                builder.AddComponentParameter(15, "HeaderClass", "text-start text-gray-400 fw-bolder fs-7 text-uppercase gs-0");
                builder.AddComponentParameter(16, "RowTemplate", new RenderFragment<ReportFileViewModel>(RenderReportRow));
                builder.AddComponentReferenceCapture(17, table => tableComponent = (Table<ReportFileViewModel>)table);
                builder.CloseComponent();
                builder.CloseElement();

                // Set only by a failed download; OnClosed clears the flag so the next render drops
                // the modal.
                if (showErrorMessage)
                {
                    builder.OpenComponent<ErrorModal>(18);
                    builder.AddComponentParameter(19, "Message", errorResponse?.LocalizedDescription);
                    builder.AddComponentParameter(20, "CorrelationId", errorResponse?.CorrelationId);
                    builder.AddComponentParameter(21, "Show", showErrorMessage);
                    builder.AddComponentParameter(22, "OnClosed", EventCallback.Factory.Create(this, () => { showErrorMessage = false; }));
                    builder.CloseComponent();
                }
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Produces five cells in the same order as the headers from BuildTableHeaderColumns: type
        /// with optional suffix badge, provider alias, date, status badge and actions.
        /// </summary>
        private RenderFragment RenderReportRow(ReportFileViewModel report) => builder =>
        {
            builder.OpenElement(0, "td");
            builder.AddAttribute(1, "class", "text-gray-600");
            builder.AddContent(2, localizer![report.ReportType.Name].Value);
            string reportSuffix = report.GetReportSuffix();
            if (!string.IsNullOrEmpty(reportSuffix))
            {
                builder.OpenElement(3, "span");
                builder.AddAttribute(4, "class", "badge bg-light-primary text-primary ms-2");
                builder.AddContent(5, reportSuffix);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(6, "td");
            builder.AddAttribute(7, "class", "text-gray-600");
            builder.AddContent(8, GetProviderInstanceNameFromReport(report));
            builder.CloseElement();

            builder.OpenElement(9, "td");
            builder.AddAttribute(10, "class", "text-gray-600");
            // The date format has no culture argument, so the month abbreviation follows the
            // current culture.
            builder.AddContent(11, report.LastUpdate.ToString("d MMM yyyy"));
            builder.CloseElement();

            builder.OpenElement(12, "td");
            builder.AddAttribute(13, "class", "text-gray-600 text-end");
            builder.OpenElement(14, "span");
            // The badge's colour class is looked up by status in MappersToCss.FileStatusMapper.
            builder.AddAttribute(15, "class", "badge " + MappersToCss.FileStatusMapper[report.Status]);
            builder.AddContent(16, localizer![report.Status.Name].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(17, "td");
            builder.AddAttribute(18, "class", "text-gray-600 text-end");
            // The Download button appears only for Available files that have a file location;
            // otherwise the actions cell stays empty.
            if (report.Status.Equals(FileStatus.Available) && !string.IsNullOrEmpty(report.FileLocation))
            {
                bool isSubmitting = IsSubmittingDownloadingRequestForReportFile(report.Id);
                builder.OpenElement(19, "button");
                builder.AddAttribute(20, "class", "btn btn-sm btn-primary");
                builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadReportFile(report.Id)));
                // Disabling the button while the id is in the in-flight set blocks a second click
                // from starting a duplicate request.
                builder.AddAttribute(22, "disabled", isSubmitting);
                if (!isSubmitting)
                {
                    builder.OpenElement(23, "span");
                    builder.AddAttribute(24, "class", "indicator-label");
                    builder.AddContent(25, localizer!["Download"].Value);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(26, "span");
                    builder.AddAttribute(27, "class", "indicator-progress d-flex");
                    builder.AddContent(28, localizer!["Submitting"].Value);
                    builder.OpenComponent<SmallSpinner>(29);
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        };

        /// <summary>
        /// Steps run in sequence: permissions and role first, then the permission check and
        /// headers, then the provider map, and finally the flag that lets the table render.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            permissions = await FetchPermissions();
            userRole = UserRole.FromName(await claimsTokenService!.GetUserRole());

            // NavigateTo does not end this method; initialization continues after the redirect is
            // requested.
            ValidatePagePermissions(permissions, requiredPermission);
            tableColumnHeaders = BuildTableHeaderColumns();

            // Keeps only instances whose provider name equals "Microsoft", compared without regard
            // to case.
            List<ProviderInstanceViewModel> providerInstances = (await providersService!.GetAllProviderInstances(ComponentCancellationToken))
                .Where(p => p.GetProviderName().Equals("Microsoft", StringComparison.InvariantCultureIgnoreCase)).ToList();

            Guid? resellerId = ResellerId;
            Guid? userResellerId = await claimsTokenService.GetUserContextId();
            // For a Reseller user, the reseller id from the claims context replaces the parameter.
            // This affects only the provider filter; FetchGeneratedReports still sends the
            // ResellerId parameter.
            if (userRole.Equals(UserRole.Reseller))
            {
                resellerId = userResellerId;
            }
            providerInstances = await FilterProviderInstancesForReseller(resellerId, providerInstances);
            foreach (ProviderInstanceViewModel provider in providerInstances)
            {
                // TryAdd skips ids already in the map instead of throwing on a duplicate.
                providerInstanceIdToName.TryAdd(provider.Id, provider.Alias);
            }

            isInitializing = false;
        }

        /// <summary>
        /// If the reseller passed as param isn't null it will return the instances from that reseller.
        /// If the reseller is null, returns the instances passed as param as they are.
        /// </summary>
        private async Task<List<ProviderInstanceViewModel>> FilterProviderInstancesForReseller(
            Guid? resellerId,
            List<ProviderInstanceViewModel> instancesToFilter)
        {
            // With no reseller, every Microsoft instance stays eligible for the alias map.
            if (!resellerId.HasValue)
            {
                return instancesToFilter;

            }
            ResellerViewModel reseller = await resellersService!
                .GetResellerById(resellerId.Value, ComponentCancellationToken);

            // An unknown reseller sends the user to /PageNotFound and yields an empty list, so
            // every row would show the "-" placeholder.
            if (reseller == null)
            {
                navigationManager!.NavigateTo("/PageNotFound", false, false);
                return new List<ProviderInstanceViewModel>();
            }

            List<ProviderInstanceViewModel> filtered = new List<ProviderInstanceViewModel>();
            foreach (ProviderInstanceViewModel provider in instancesToFilter)
            {
                // Keeps an instance only when the reseller has a provider reseller link for that
                // instance id, preserving the input order.
                if (reseller.HasProviderResellerByProviderInstanceId(provider.Id))
                {
                    filtered.Add(provider);
                }
            }
            return filtered;
        }

        private async Task<HashSet<string>> FetchPermissions()
        {
            return await claimsTokenService!.GetPermissions();
        }

        /// <summary>
        /// The order here must match the cell order in RenderReportRow; the Actions column has an
        /// empty key.
        /// </summary>
        private List<TableColumnHeaderModel> BuildTableHeaderColumns()
        {
            return new List<TableColumnHeaderModel>()
            {
                TableColumnHeaderModel.CreateNew(localizer!["Type"], "ReportType", "min-w-100px"),
                TableColumnHeaderModel.CreateNew(localizer!["ProviderInstance"], "ProviderInstanceId", "min-w-100px"),
                TableColumnHeaderModel.CreateNew(localizer!["Date"], "Timestamp", "min-w-100px"),
                TableColumnHeaderModel.CreateNew(localizer!["Status"], "Status" , "min-w-80px text-end"),
                TableColumnHeaderModel.CreateNew(localizer!["Actions"], string.Empty, "text-end min-w-100px "),
            };
        }

        private async Task FetchGeneratedReports(TableRequestArgs tableRequestArgs)
        {
            // A null argument leaves reports unchanged.
            if (tableRequestArgs != null)
            {
                this.reports = await this.reportsService!.GetReportFiles(tableRequestArgs.PageNumber,
                tableRequestArgs.PageSize, ResellerId, CustomerId, ComponentCancellationToken);
            }
        }

        /// <summary>
        /// Redirects to /Forbidden when the set or required name is null or lacks the permission;
        /// it does not throw or return a result.
        /// </summary>
        private void ValidatePagePermissions(HashSet<string> userPermissions, string requiredPermission)
        {
            if (userPermissions == null || requiredPermission == null || !userPermissions.Contains(requiredPermission))
            {
                navigationManager!.NavigateTo("/Forbidden", false, false);
            }
        }
        /// <summary>
        /// Returns the alias from the map, or "-" when the report is null, has no instance id, or
        /// its id is unmapped.
        /// </summary>
        private string GetProviderInstanceNameFromReport(ReportFileViewModel reportFile)
        {
            if (reportFile != null
                && reportFile.ProviderInstanceId.HasValue)
            {
                string? providerInstanceNameFromReport;
                var hasInstanceDisplayName = providerInstanceIdToName.TryGetValue(reportFile.ProviderInstanceId.Value, out providerInstanceNameFromReport);

                if (hasInstanceDisplayName)
                {
                    return providerInstanceNameFromReport!;
                }

            }

            return EmptyProviderInstanceDisplayName;
        }

        private bool IsSubmittingDownloadingRequestForReportFile(Guid reportId)
        {
            return reportFilesWithRequestBeingSubmitted.Contains(reportId);
        }
        /// <summary>
        /// Marks the id as in flight, asks the reports service for a download descriptor, then
        /// either streams the file to the browser or fills the error modal, and finally clears the
        /// in-flight mark.
        /// </summary>
        private async Task DownloadReportFile(Guid reportId)
        {
            // Added before the first await, so the re-render during the request shows the progress
            // spinner.
            reportFilesWithRequestBeingSubmitted.Add(reportId);
            var response = await reportsService!.GetReportFile(reportId, ComponentCancellationToken);

            // A non-success status or null content takes the error path, which reads the error
            // body from the same response.
            if (response.IsSuccessStatusCode && response.Content != null)
            {
                var file = await response.Content.ReadFromJsonAsync<ReportFileDownloadViewModel>();
                // A blank file location ends the download without an error message.
                if (!string.IsNullOrWhiteSpace(file.FileLocation))
                {
                    // The file is fetched with the named "ExternalFilesClient" from the location
                    // in the descriptor, not from the reports service.
                    var fileStream = await httpClientFactory!.CreateClient("ExternalFilesClient")
                        .GetStreamAsync(file.FileLocation, ComponentCancellationToken);

                    // The reference lets JavaScript read the stream, and the using declaration
                    // disposes it when the method returns.
                    using var streamRef = new DotNetStreamReference(stream: fileStream);

                    // Hands the file name and stream to the JavaScript function
                    // "triggerFileDownloadWithRename".
                    await jsRuntime!.InvokeVoidAsync("triggerFileDownloadWithRename", file.FileName, streamRef);
                }
            }
            else
            {
                errorResponse = await ErrorResponseViewModel.ReadFromAsync(response);
                // Replaces the description read from the response with a localized
                // download-failure message.
                errorResponse.LocalizedDescription = localizer!["ErrorDownloadingReportFile"];
                showErrorMessage = true;
            }

            // Removing the id re-enables the row's button on the next render.
            reportFilesWithRequestBeingSubmitted.Remove(reportId);
        }
    }
}
