/*
 * Ranks alert severities from Informational (Id 1) to High (Id 4).
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace BaseRazorClassLibrary.Enumerations;

[JsonConverter(typeof(EnumerationJsonConverter))]
[TypeConverter(typeof(EnumerationTypeConverter))]
public class AlertSeverity : Enumeration<AlertSeverity>
{
    /// <summary>
    /// OrderedSeverities sorts by Id, so the Ids carry the rank; renumbering these fields reorders
    /// every list built from it.
    /// </summary>
    public static readonly AlertSeverity Informational = new(1, nameof(Informational));
    public static readonly AlertSeverity Low = new(2, nameof(Low));
    public static readonly AlertSeverity Medium = new(3, nameof(Medium));
    public static readonly AlertSeverity High = new(4, nameof(High));

    private AlertSeverity(int id, string name) : base(id, name) { }

    /// <summary>The severities from the lowest to the highest.</summary>
    public static IEnumerable<AlertSeverity> OrderedSeverities() => List().OrderBy(severity => severity.Id);
}
