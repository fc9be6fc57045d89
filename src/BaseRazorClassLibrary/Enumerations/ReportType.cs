/*
 * Names the four reports that can be produced: alerts, subscriptions without PEC, outdated
 * subscription consumptions and price lists.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace BaseRazorClassLibrary.Enumerations;

[JsonConverter(typeof(EnumerationJsonConverter))]
[TypeConverter(typeof(EnumerationTypeConverter))]
public class ReportType : Enumeration<ReportType>
{
    public static readonly ReportType Alerts = new(1, nameof(Alerts));
    public static readonly ReportType SubscriptionsWithoutPec = new(2, nameof(SubscriptionsWithoutPec));
    public static readonly ReportType OutdatedSubscriptionConsumptions = new(3, nameof(OutdatedSubscriptionConsumptions));
    public static readonly ReportType PriceList = new(4, nameof(PriceList));

    private ReportType(int id, string name) : base(id, name) { }
}
