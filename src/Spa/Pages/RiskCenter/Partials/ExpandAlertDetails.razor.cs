/*
 * Parses an alert's raw JSON trigger payload once, when the component initializes, into a typed
 * object whose concrete class is chosen from the Policy parameter; the result is kept in
 * triggerData for the markup.
 */
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.ViewModels.Alerts;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;

namespace Spa.Pages.RiskCenter.Partials;

public partial class ExpandAlertDetails
{
    [Inject] private IStringLocalizer<BaseRazorClassLibrary.Shared.ResourceFiles.Resources> localizer { get; set; }
    [Parameter] public string AlertTriggerData { get; set; }
    [Parameter] public AlertPolicy Policy { get; set; }

    private AlertTriggerData triggerData;

    protected override void OnInitialized()
    {
        // Only the budget-threshold and unexpected-consumption policies are handled, and any other
        // policy leaves triggerData null, so the markup has to cope with a missing value.
        if (Policy.Equals(AlertPolicy.BudgetThreshold))
        {
            triggerData = JsonConvert
                .DeserializeObject<AlertTriggerData.BudgetThresholdAlertTriggerData>(AlertTriggerData);
        }
        else if (Policy.Equals(AlertPolicy.UnexpectedConsumption))
        {
            triggerData = JsonConvert
                .DeserializeObject<AlertTriggerData.UnexpectedConsumptionAlertTriggerData>(AlertTriggerData);
        }
    }
}
