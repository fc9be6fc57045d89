/*
 * Names how the terms and conditions are supplied; a file is the only way shown.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace BaseRazorClassLibrary.Enumerations;

/// <summary>How the active terms and conditions are given.</summary>
[JsonConverter(typeof(EnumerationJsonConverter))]
[TypeConverter(typeof(EnumerationTypeConverter))]
public class TermConditionType : Enumeration<TermConditionType>
{
    public static readonly TermConditionType File = new(1, nameof(File));

    private TermConditionType(int id, string name) : base(id, name) { }
}
