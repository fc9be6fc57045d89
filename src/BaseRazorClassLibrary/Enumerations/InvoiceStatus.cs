/*
 * Tells whether an invoice is still Pending or Completed, each with its own badge colour.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace BaseRazorClassLibrary.Enumerations;

[JsonConverter(typeof(EnumerationJsonConverter))]
[TypeConverter(typeof(EnumerationTypeConverter))]
public class InvoiceStatus : Enumeration<InvoiceStatus>
{
    public static readonly InvoiceStatus Pending = new(1, nameof(Pending));
    public static readonly InvoiceStatus Completed = new(2, nameof(Completed));

    private InvoiceStatus(int id, string name) : base(id, name) { }
}
