using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.ViewModels.AuditLogs;
using Spa.ViewModels.AuditLogs;

namespace Spa.Services;

/// <summary>
/// pageNumber and pageSize are always sent. An AuditLogFilters with no status, blank reseller and
/// customer, an open date range and no operations requests just that page.
/// </summary>
public interface IAuditLogsService
{
    /// <summary>
    /// Retrieves a collection of audit logs based on the provided pagination details and filter criteria.
    /// </summary>
    /// <param name="pageNumber">The page number to retrieve.</param>
    /// <param name="pageSize">The number of audit logs to include per page.</param>
    /// <param name="filters">The audit log query filters.</param>
    /// <param name="cancellationToken">A cancellation token used to propagate notification that this operation should be canceled.</param>
    /// <returns>
    /// A <see cref="PagedCollection{AuditLogViewModel}"/> containing the list of audit logs that match the filtering criteria and paging details, or <c>null</c> if an error occurred.
    /// </returns>
    Task<PagedCollection<AuditLogViewModel>?> GetAuditLogs(int pageNumber, int pageSize, 
        AuditLogFilters filters, CancellationToken cancellationToken);
    
    /// <summary>
    /// Retrieves the list of audit logs operations available.
    /// </summary>
    /// <param name="cancellationToken">A cancellation token used to propagate notification that this operation should be canceled.</param>
    /// <returns>Returns a list with the operations available. Can be null if the request failed.</returns>
    Task<IList<string>?> GetAuditLogsOperations(CancellationToken cancellationToken);
}
