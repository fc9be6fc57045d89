using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.ViewModels.Alerts;

namespace BaseRazorClassLibrary.Services;

public interface IAlertsService
{
    /// <summary>The unresolved alerts within the signed-in user's context, counted by severity.</summary>
    Task<List<AlertSeverityCountModel>> GetAlertsBySeverityCount(CancellationToken cancellationToken);

    /// <summary>A page of the alerts within the signed-in user's context that match the search and the filters.</summary>
    Task<PagedCollection<AlertViewModel>> GetAlerts(string searchText, IEnumerable<AlertSeverity> filteredSeverities,
        IEnumerable<AlertStatus> filteredStatus, IEnumerable<AlertPolicy> filteredPolicies, int currentPage, int itemsPerPage,
        SortFilter sortFilter, CancellationToken cancellationToken);

    /// <summary>Resolves an alert; the response tells whether it succeeded.</summary>
    Task<HttpResponseMessage> UpdateAlertResolution(Guid alertId, AlertResolution resolution, CancellationToken cancellationToken);

    /// <summary>Asks for a report file of the alerts that match the search and the filters.</summary>
    /// <exception cref="Exceptions.ApiErrorException">The API refused the request.</exception>
    Task RequestAlertExport(string searchText, SortFilter sortFilter, IEnumerable<AlertSeverity> filteredSeverities,
        IEnumerable<AlertStatus> filteredStatus, IEnumerable<AlertPolicy> filteredPolicies, CancellationToken cancellationToken);

    /// <summary>How many alerts within the signed-in user's context are unresolved.</summary>
    Task<int?> GetUnresolvedAlertsCount(CancellationToken cancellationToken);

    /// <summary>How many alerts within the signed-in user's context were raised in the last seven days.</summary>
    Task<int?> GetLastSevenDaysAlertsCount(CancellationToken cancellationToken);

    /// <summary>The alert settings of the signed-in user's context.</summary>
    Task<AlertSettingsViewModel> GetAlertSettings(CancellationToken cancellationToken);

    /// <summary>Saves the alert settings of the signed-in user's context.</summary>
    /// <exception cref="Exceptions.ApiErrorException">The API refused the settings.</exception>
    Task UpdateAlertSettings(AlertSettingsViewModel settings, CancellationToken cancellationToken);
}
