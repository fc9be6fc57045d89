using System.ComponentModel;
using System.Text.Json.Serialization;

namespace BaseRazorClassLibrary.Enumerations;

/// <summary>
/// The state of an entity created on a provider (a provider customer or a provider reseller).
/// </summary>
[JsonConverter(typeof(EnumerationJsonConverter))]
[TypeConverter(typeof(EnumerationTypeConverter))]
public class EntityStatus : Enumeration<EntityStatus>
{
    public static readonly EntityStatus Processing = new(1, nameof(Processing));
    public static readonly EntityStatus Success = new(2, nameof(Success));
    public static readonly EntityStatus Failed = new(3, nameof(Failed));

    private EntityStatus(int id, string name) : base(id, name) { }
}
