/*
 * Declares how the SPA gets reports: three fixed Power BI reports, a paged list of report files
 * narrowed by optional reseller or customer ids, and one file's raw HTTP response by id.
 */
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.ViewModels.Reports;
using Spa.ViewModels.Reports;

namespace Spa.Services;

public interface IReportsService
{
    Task<PowerBIReport> GetBusinessReport(CancellationToken cancellationToken);
    Task<PowerBIReport> GetAzurePlanReport(CancellationToken cancellationToken);
    Task<PowerBIReport> GetCurrentSubscriptionsReport(CancellationToken cancellationToken);
    Task<PagedCollection<ReportFileViewModel>> GetReportFiles(int pageNumber, int pageSize, Guid? resellerId, Guid? customerId, CancellationToken cancellationToken);
    Task<HttpResponseMessage> GetReportFile(Guid id, CancellationToken cancellationToken);
}
