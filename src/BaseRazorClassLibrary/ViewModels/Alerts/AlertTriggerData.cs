namespace BaseRazorClassLibrary.ViewModels.Alerts;

/// <summary>
/// What made a policy raise an alert; read from <see cref="AlertViewModel.AlertTriggerData"/> by the alert's policy.
/// </summary>
public abstract class AlertTriggerData
{
    /// <summary>The value observed, in percent.</summary>
    public decimal CurrentValue { get; set; }

    /// <summary>The trigger's threshold, in percent.</summary>
    public decimal Threshold { get; set; }

    /// <summary>The ISO currency code of the amounts.</summary>
    public string Currency { get; set; }

    public class BudgetThresholdAlertTriggerData : AlertTriggerData
    {
        public decimal? RevenuePrice { get; set; }

        public decimal? MonthlyBudget { get; set; }
    }

    public class UnexpectedConsumptionAlertTriggerData : AlertTriggerData
    {
        public decimal? AverageCostRevenuePrice { get; set; }

        public decimal? DailyCostRevenuePrice { get; set; }
    }
}
