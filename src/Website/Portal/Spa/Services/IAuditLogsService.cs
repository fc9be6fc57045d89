/*
 * Declares audit log reading: a filtered, paged list of entries, and a list of operation names.
 */
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.ViewModels.AuditLogs;
using Spa.ViewModels.AuditLogs;
using System.Collections.Generic;
using System.Threading;

namespace Spa.Services;

public interface IAuditLogsService
{
    Task<PagedCollection<AuditLogViewModel>> GetAuditLogs (int pageNumber, int pageSize, AuditLogFilters filters, CancellationToken cancellationToken);
    Task<IList<string>> GetAuditLogsOperations(CancellationToken cancellationToken);
}
