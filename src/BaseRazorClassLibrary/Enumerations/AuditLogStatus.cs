/*
 * Tells whether an audited change succeeded or failed.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace BaseRazorClassLibrary.Enumerations;

[JsonConverter(typeof(EnumerationJsonConverter))]
[TypeConverter(typeof(EnumerationTypeConverter))]
public class AuditLogStatus : Enumeration<AuditLogStatus>
{
    /// <summary>
    /// JSON writes the field name as it is spelled here, so renaming it changes the text sent and
    /// accepted.
    /// </summary>
    public static readonly AuditLogStatus Succeded = new(1, nameof(Succeded));
    public static readonly AuditLogStatus Failed = new(2, nameof(Failed));

    private AuditLogStatus(int id, string name) : base(id, name) { }
}
