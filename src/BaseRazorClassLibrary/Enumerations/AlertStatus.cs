/*
 * Tells whether an alert is still Active or has been Resolved, serialised by name in JSON.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace BaseRazorClassLibrary.Enumerations;

[JsonConverter(typeof(EnumerationJsonConverter))]
[TypeConverter(typeof(EnumerationTypeConverter))]
public class AlertStatus : Enumeration<AlertStatus>
{
    public static readonly AlertStatus Active = new(1, nameof(Active));
    public static readonly AlertStatus Resolved = new(2, nameof(Resolved));

    private AlertStatus(int id, string name) : base(id, name) { }
}
