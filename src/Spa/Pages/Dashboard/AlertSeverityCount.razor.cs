/*
 * Loads the number of unresolved alerts for each severity and turns them into donut chart slices,
 * one per severity, each with a localized label and a fixed colour. The counts are summed first,
 * and when the total is zero a grey placeholder slice is added ahead of the severity slices.
 * isInitializing is set while the data is fetched.
 */
using Microsoft.AspNetCore.Components;
using BaseRazorClassLibrary.Constants;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using Microsoft.Extensions.Localization;

namespace Spa.Pages.Dashboard;

[Layout(typeof(PrivateLayout))]
public partial class AlertSeverityCount : ComponentWithCancellationToken
{
    [Inject]
    private IStringLocalizer<Resources> localizer { get; set; } = null!;
    [Inject]
    private IAlertsService alertService { get; set; } = null!;

    private int unresolvedAlerts;
    private bool isInitializing;

    private List<DonutOptionModel> severityOptions = new List<DonutOptionModel>();
    /// <summary>
    /// Keys must match each alert.Name exactly, because the dictionary indexer in the loop throws
    /// KeyNotFoundException for any other name.
    /// </summary>
    private Dictionary<string, string> SeverityToColorMapper = new Dictionary<string, string>()
    {
        { "high", "#D8536E" },
        { "medium", "#E9C231" },
        { "low", "#50CD89" },
        { "informational", "#7239EA" },
    };

    protected override async Task OnInitializedAsync()
    {
        isInitializing = true;

        var unresolvedAlertsBySeverity = await alertService.GetAlertsBySeverityCount(ComponentCancellationToken);
        // For example, high 2, medium 0 and low 3 give a total of 5.
        unresolvedAlerts = unresolvedAlertsBySeverity.Sum(x => x.Value);

        // Every count is zero here, so this slice with Value 1 gives the chart at least one
        // non-zero slice; the zero-valued severity slices are still added after it.
        if (unresolvedAlerts == 0)
        {
            severityOptions.Add(new DonutOptionModel
            {
                Label = "EmptyChart",
                Color = "#F1F1F3",
                Value = 1,
            });
        }

        foreach (var alert in unresolvedAlertsBySeverity)
        {
            severityOptions.Add(new DonutOptionModel
            {
                Label = localizer[alert.Name],
                Color = SeverityToColorMapper[alert.Name],
                Value = alert.Value,
            });
        }

        isInitializing = false;
    }
}
