using BaseRazorClassLibrary.Models;

namespace BaseRazorClassLibrary.Services;

public interface IAlertsService
{
    /// <summary>The unresolved alerts within the signed-in user's context, counted by severity.</summary>
    Task<List<AlertSeverityCountModel>> GetAlertsBySeverityCount(CancellationToken cancellationToken);
}
