/*
 * Tells whether an invoice bills licenses, a one-time purchase, or usage.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace BaseRazorClassLibrary.Enumerations;

[JsonConverter(typeof(EnumerationJsonConverter))]
[TypeConverter(typeof(EnumerationTypeConverter))]
public class InvoiceType : Enumeration<InvoiceType>
{
    public static readonly InvoiceType License = new(1, nameof(License));
    public static readonly InvoiceType OneTime = new(2, nameof(OneTime));
    public static readonly InvoiceType Usage = new(3, nameof(Usage));

    private InvoiceType(int id, string name) : base(id, name) { }
}
