using System.ComponentModel;
using System.Text.Json.Serialization;
using BaseRazorClassLibrary.Enumerations;

namespace Autotask.RazorClassLibrary.Enumerations;

/// <summary>
/// The fields an Autotask connection is created with, and the kind of input each one takes.
/// </summary>
[JsonConverter(typeof(EnumerationJsonConverter))]
[TypeConverter(typeof(EnumerationTypeConverter))]
public class AutotaskConnectionField : Enumeration<AutotaskConnectionField>
{
    public static readonly AutotaskConnectionField Username = new(1, nameof(Username), "email");
    public static readonly AutotaskConnectionField Secret = new(2, nameof(Secret), "password");
    public static readonly AutotaskConnectionField IntegrationCode = new(3, nameof(IntegrationCode), "text");

    /// <summary>The HTML input type of the field.</summary>
    public string InputType { get; }

    private AutotaskConnectionField(int id, string name, string inputType) : base(id, name)
    {
        InputType = inputType;
    }
}
