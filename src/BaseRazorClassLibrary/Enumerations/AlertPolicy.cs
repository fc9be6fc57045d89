/*
 * Names the two kinds of alert policy, budget threshold and unexpected consumption, read and
 * written as their names through the enumeration converters.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace BaseRazorClassLibrary.Enumerations;

[JsonConverter(typeof(EnumerationJsonConverter))]
[TypeConverter(typeof(EnumerationTypeConverter))]
public class AlertPolicy : Enumeration<AlertPolicy>
{
    public static readonly AlertPolicy BudgetThreshold = new(1, nameof(BudgetThreshold));
    public static readonly AlertPolicy UnexpectedConsumption = new(2, nameof(UnexpectedConsumption));

    private AlertPolicy(int id, string name) : base(id, name) { }
}
