/*
 * Offers look-back windows of 30, 60 or 90 days.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace BaseRazorClassLibrary.Enumerations;

[JsonConverter(typeof(EnumerationJsonConverter))]
[TypeConverter(typeof(EnumerationTypeConverter))]
public class DayRange : Enumeration<DayRange>
{
    /// <summary>
    /// Each Id is the day count itself, so FromId(60) gives Sixty and GetDayRange just returns the
    /// Id.
    /// </summary>
    public static readonly DayRange Thirty = new(30, nameof(Thirty));
    public static readonly DayRange Sixty = new(60, nameof(Sixty));
    public static readonly DayRange Ninety = new(90, nameof(Ninety));

    private DayRange(int id, string name) : base(id, name) { }

    /// <summary>The number of days the range spans.</summary>
    public int GetDayRange() => Id;
}
