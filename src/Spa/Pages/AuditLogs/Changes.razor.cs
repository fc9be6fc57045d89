/*
 * Decides whether an audit log entry was an addition, an edit, a deletion or no change, based on
 * which of its old and new value sets are present. It then turns those values into a list of
 * changes for display. OnInitialized chooses the action and calls AuditLogHelper to build a change
 * tree. SetAuditChanges turns that tree into the page's rows. For the no-change and deletion
 * cases, SetFailedMessageAndCorrelationId copies the entry's message and correlation id for
 * display.
 */
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels.AuditLogs;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Spa.Helpers;
using Spa.Models;

namespace Spa.Pages.AuditLogs;

[Layout(typeof(PrivateLayout))]
public partial class Changes
{
    private AuditLogAction auditLogAction;
    private Guid? correlationId;
    private string errorMessage = string.Empty;

    #region Services
    [Inject]
    private NavigationManager navigationManager { get; set; }
    [Inject]
    private IStringLocalizer<Resources> localizer { get; set; }
    #endregion

    [Parameter]
    public AuditLogViewModel AuditLog { get; set; }

    private IList<AuditLogChange> AuditChanges { get; set; }

    protected override void OnInitialized()
    {
        // Without a view model there is nothing to classify, so the page goes to the service error
        // page and returns before the other branches run.
        if (AuditLog is null)
        {
            navigationManager.NavigateTo("/ServiceError", false);
            return;
        }
        if (AuditLog.OldValues is null)
        {
            if (AuditLog.NewValues is null)
            {
                auditLogAction = AuditLogAction.NoChanges;
                SetFailedMessageAndCorrelationId();
            }
            else
            {
                auditLogAction = AuditLogAction.Added;
                var result = AuditLogHelper.GenerateChangelessAuditLog(AuditLog.NewValues);
                SetAuditChanges(result);
            }
        }
        else
        {
            if(AuditLog.NewValues is not null)
            {
                auditLogAction = AuditLogAction.Edited;
                var result = AuditLogHelper.CalculateChanges(AuditLog.OldValues, AuditLog.NewValues);
                SetAuditChanges(result);
            }
            else
            {
                // Old values without new ones mean either a failed operation, which is shown as no
                // changes, or a deletion, whose old values are still listed.
                if (AuditLog.Status.Equals(AuditLogStatus.Failed))
                {
                    auditLogAction = AuditLogAction.NoChanges;
                    SetFailedMessageAndCorrelationId();
                }
                else
                {
                    auditLogAction = AuditLogAction.Deleted;
                    SetFailedMessageAndCorrelationId();
                    var result = AuditLogHelper.GenerateChangelessAuditLog(AuditLog.OldValues);
                    SetAuditChanges(result);
                }
            }
        }
    }

    private void SetFailedMessageAndCorrelationId()
    {
        // Each field is copied only when present, so an empty message or a missing id keeps the
        // initial empty string or null.
        if (!string.IsNullOrEmpty(AuditLog.Message))
        {
            errorMessage = AuditLog.Message;
        }
        if (AuditLog.CorrelationId.HasValue)
        {
            correlationId = AuditLog.CorrelationId;
        }
    }

    /// <summary>
    /// An object root is unwrapped so that its children become the rows. Any other change, such as
    /// a single value, becomes a one-item list.
    /// </summary>
    private void SetAuditChanges(AuditLogChange changes)
    {
        if (changes is AuditLogObject auditLogObject)
        {
            AuditChanges = auditLogObject.Children;
        }
        else
        {
            AuditChanges = new List<AuditLogChange> { changes };
        }
    }
}
