/*
 * Lets enumeration values cross JSON and form binding as their names. The JSON factory builds a
 * converter for each enumeration type, and the type converter turns a form string into a value;
 * both resolve through EnumerationValues, which scans the type's public static fields.
 */
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BaseRazorClassLibrary.Enumerations;

/// <summary>
/// Reads and writes an <see cref="Enumeration"/> as its name in JSON (the API sends names such as "High").
/// </summary>
public class EnumerationJsonConverter : JsonConverterFactory
{
    public override bool CanConvert(Type typeToConvert) => typeof(Enumeration).IsAssignableFrom(typeToConvert);

    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options) =>
        (JsonConverter)Activator.CreateInstance(typeof(NameConverter<>).MakeGenericType(typeToConvert));

    private class NameConverter<T> : JsonConverter<T> where T : Enumeration
    {
        /// <summary>
        /// A null token gives null, a number is looked up as an Id, and any other token is read as
        /// a name; an unknown Id or name gives null instead of an error.
        /// </summary>
        public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
            reader.TokenType switch
            {
                JsonTokenType.Null => null,
                JsonTokenType.Number => (T)EnumerationValues.FromId(typeToConvert, reader.GetInt32()),
                _ => (T)EnumerationValues.FromName(typeToConvert, reader.GetString()),
            };

        /// <summary>
        /// Always writes the name, so a value read from its numeric Id comes back out as a string.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options) =>
            writer.WriteStringValue(value.Name);
    }
}

/// <summary>
/// Converts an <see cref="Enumeration"/> from its name, so that form inputs (InputSelect) can bind to it.
/// </summary>
public class EnumerationTypeConverter : TypeConverter
{
    private readonly Type type;

    /// <summary>
    /// TypeDescriptor passes the attributed type here, so one converter class serves every
    /// enumeration.
    /// </summary>
    public EnumerationTypeConverter(Type type)
    {
        this.type = type;
    }

    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) =>
        sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) =>
        value is string name ? EnumerationValues.FromName(type, name) : base.ConvertFrom(context, culture, value);
}

internal static class EnumerationValues
{
    public static IEnumerable<Enumeration> List(Type type) =>
        type.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
            .Select(field => field.GetValue(null))
            .OfType<Enumeration>();

    /// <summary>
    /// A null or empty name gives null without scanning, which lets an empty select option bind to
    /// no value.
    /// </summary>
    public static Enumeration FromName(Type type, string name) =>
        string.IsNullOrEmpty(name)
            ? null
            : List(type).FirstOrDefault(item => string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase));

    public static Enumeration FromId(Type type, int id) => List(type).FirstOrDefault(item => item.Id == id);
}
