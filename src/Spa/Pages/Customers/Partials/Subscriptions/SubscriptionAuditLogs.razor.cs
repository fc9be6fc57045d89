/*
 * Shows a paged table of audit-log entries for one subscription of one customer.
 * OnInitializedAsync sets up three columns and adds a fourth sync-status column only when a
 * connection subscription exists for this subscription. The table asks for each page through
 * FetchAuditLogs, which loads the entries and converts their timestamps to local time.
 * IsExpandableRow and LocalizedSyncStatus are evaluated per row to decide expansion and the text
 * shown in the sync column.
 */
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Services.Connectors;

namespace Spa.Pages.Customers.Partials.Subscriptions;

[Layout(typeof(PrivateLayout))]
public partial class SubscriptionAuditLogs : ComponentWithCancellationToken
{
    //Child Component Reference
    private Table<BaseRazorClassLibrary.ViewModels.AuditLogs.SynchronizableAuditLogViewModel>? tableComponent;

    //Data
    private List<TableColumnHeaderModel> tableColumnHeaders = null!;
    private PagedCollection<BaseRazorClassLibrary.ViewModels.AuditLogs.SynchronizableAuditLogViewModel>? auditLogs { get; set; }

    //State
    private bool isFetching = false;
    private bool hasConnection = false;
    private TableColumnHeaderModel? syncStatusHeader;

    //Injections
    [Inject]
    private IDateTimeService dateTimeService { get; set; } = null!;
    [Inject]
    private ISubscriptionsService subscriptionsService { get; set; } = null!;
    [Inject]
    private IConnectionSubscriptionService connectionSubscriptionService { get; set; } = null!;
    [Inject]
    private IStringLocalizer<Resources> localizer { get; set; } = null!;

    //Parameters
    [Parameter]
    public Guid SubscriptionId { get; set; }
    [Parameter]
    public Guid CustomerId { get; set; }

    //Lifecycle Methods
    protected override async Task OnInitializedAsync()
    {
        // Only Timestamp gets a non-empty second argument here; the Operation and user columns
        // pass an empty string.
        tableColumnHeaders = [ 
            TableColumnHeaderModel.CreateNew(localizer["Timestamp"], "Timestamp", "min-w-150px"),
            TableColumnHeaderModel.CreateNew(localizer["Operation"], string.Empty, "min-w-200px"),
            TableColumnHeaderModel.CreateNew(localizer["user"], string.Empty, "min-w-200px"),
        ];

        // Any failure of the connection lookup is swallowed, so the page still loads with three
        // columns and hasConnection stays false.
        try
        {
            var connectionSubscription = await connectionSubscriptionService.GetConnectionSubscriptionBySubscriptionIdAsync(CustomerId,
                SubscriptionId, ComponentCancellationToken);
            if (connectionSubscription != null)
            {
                hasConnection = true;
                tableColumnHeaders.Add(TableColumnHeaderModel.CreateNew(localizer["SyncStatus"], "SyncStatus",
                    "min-w-100px"));
            }
        }
        catch (Exception)
        {
            //ignored
        }
    }

    //Methods
    private async Task FetchAuditLogs(TableRequestArgs? tableRequestArgs)
    {
        // A null request fetches nothing, and auditLogs keeps whatever page it held before.
        if (tableRequestArgs != null)
        {
            isFetching = true;

            auditLogs = await subscriptionsService.GetSubscriptionAuditLogs(SubscriptionId, CustomerId,
                tableRequestArgs.PageNumber, tableRequestArgs.PageSize, ComponentCancellationToken);

            // Each conversion is awaited in turn, and timestamps are overwritten in place before
            // isFetching is cleared.
            foreach (var auditLog in auditLogs.Items)
            {
                auditLog.AuditLog.Timestamp = await dateTimeService.ToLocalTime(auditLog.AuditLog.Timestamp);
            }

            // Reached only if the fetch and every conversion succeed; an exception leaves
            // isFetching true.
            isFetching = false;
        }
    }

    private bool IsExpandableRow(BaseRazorClassLibrary.ViewModels.AuditLogs.SynchronizableAuditLogViewModel auditLog)
    {
        // Only entries with a Failed or Succeded status can be expanded; any other status renders
        // as a plain row.
        return auditLog.AuditLog.Status.Equals(AuditLogStatus.Failed) ||
               auditLog.AuditLog.Status.Equals(AuditLogStatus.Succeded);
    }

    private string LocalizedSyncStatus(BaseRazorClassLibrary.ViewModels.AuditLogs.SynchronizableAuditLogViewModel auditLog)
    {
        // A null status shows "-", and "outofsync" maps to the NotSynced resource. Any other value
        // is used directly as the resource key, so a status of "synced" would look up
        // localizer["synced"].
        if (auditLog.SyncStatus == null)
        {
            return "-";
        }
        else if (auditLog.SyncStatus == "outofsync")
        {
            return localizer["NotSynced"];
        }

        return localizer[auditLog.SyncStatus];
    }
}
