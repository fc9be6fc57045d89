/*
 * Tells whether an audited change came through the portal or through the API.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace BaseRazorClassLibrary.Enumerations;

[JsonConverter(typeof(EnumerationJsonConverter))]
[TypeConverter(typeof(EnumerationTypeConverter))]
public class AuditLogOrigin : Enumeration<AuditLogOrigin>
{
    public static readonly AuditLogOrigin Portal = new(1, nameof(Portal));
    public static readonly AuditLogOrigin Api = new(2, nameof(Api));

    private AuditLogOrigin(int id, string name) : base(id, name) { }
}
