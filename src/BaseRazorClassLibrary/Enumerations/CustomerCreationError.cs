using System.ComponentModel;
using System.Text.Json.Serialization;

namespace BaseRazorClassLibrary.Enumerations;

/// <summary>
/// Why the creation of a customer on a provider failed.
/// </summary>
[JsonConverter(typeof(EnumerationJsonConverter))]
[TypeConverter(typeof(EnumerationTypeConverter))]
public class CustomerCreationError : Enumeration<CustomerCreationError>
{
    public static readonly CustomerCreationError InvalidCompanyInfo = new(1, nameof(InvalidCompanyInfo));

    private CustomerCreationError(int id, string name) : base(id, name) { }
}
