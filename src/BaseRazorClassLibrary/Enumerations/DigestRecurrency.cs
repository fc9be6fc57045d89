/*
 * Sets whether an email digest is sent daily, weekly or monthly, serialised by name.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace BaseRazorClassLibrary.Enumerations;

[JsonConverter(typeof(EnumerationJsonConverter))]
[TypeConverter(typeof(EnumerationTypeConverter))]
public class DigestRecurrency : Enumeration<DigestRecurrency>
{
    public static readonly DigestRecurrency Daily = new(1, nameof(Daily));
    public static readonly DigestRecurrency Weekly = new(2, nameof(Weekly));
    public static readonly DigestRecurrency Monthly = new(3, nameof(Monthly));

    private DigestRecurrency(int id, string name) : base(id, name) { }
}
