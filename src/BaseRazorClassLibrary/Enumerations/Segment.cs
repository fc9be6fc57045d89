/*
 * Names the four market segments an offer can belong to, read and written as their names in JSON.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace BaseRazorClassLibrary.Enumerations;

/// <summary>
/// The market segment an offer is sold in.
/// </summary>
[JsonConverter(typeof(EnumerationJsonConverter))]
[TypeConverter(typeof(EnumerationTypeConverter))]
public class Segment : Enumeration<Segment>
{
    public static readonly Segment Commercial = new(1, nameof(Commercial));
    public static readonly Segment Education = new(2, nameof(Education));
    public static readonly Segment Government = new(3, nameof(Government));
    public static readonly Segment Nonprofit = new(4, nameof(Nonprofit));

    private Segment(int id, string name) : base(id, name) { }
}
