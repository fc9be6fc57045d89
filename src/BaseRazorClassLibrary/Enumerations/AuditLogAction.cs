/*
 * Names what a change recorded in an audit log did: added, edited, deleted, or nothing changed.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace BaseRazorClassLibrary.Enumerations;

[JsonConverter(typeof(EnumerationJsonConverter))]
[TypeConverter(typeof(EnumerationTypeConverter))]
public class AuditLogAction : Enumeration<AuditLogAction>
{
    public static readonly AuditLogAction Added = new(1, nameof(Added));
    public static readonly AuditLogAction Edited = new(2, nameof(Edited));
    public static readonly AuditLogAction Deleted = new(3, nameof(Deleted));
    /// <summary>
    /// NoChanges records an entry where nothing was altered.
    /// </summary>
    public static readonly AuditLogAction NoChanges = new(4, nameof(NoChanges));

    private AuditLogAction(int id, string name) : base(id, name) { }
}
