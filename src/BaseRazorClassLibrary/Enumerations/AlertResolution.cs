/*
 * Lists how an alert was closed; None, with Id 0, means no resolution yet and is filtered out of
 * the choices offered to a user.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace BaseRazorClassLibrary.Enumerations;

[JsonConverter(typeof(EnumerationJsonConverter))]
[TypeConverter(typeof(EnumerationTypeConverter))]
public class AlertResolution : Enumeration<AlertResolution>
{
    /// <summary>
    /// PossibleResolutions drops this value through Equals, which compares type and Id, so its Id
    /// must stay unique.
    /// </summary>
    public static readonly AlertResolution None = new(0, nameof(None));
    public static readonly AlertResolution Fixed = new(1, nameof(Fixed));
    public static readonly AlertResolution Dismissed = new(2, nameof(Dismissed));

    private AlertResolution(int id, string name) : base(id, name) { }

    /// <summary>The resolutions a user can give an unresolved alert.</summary>
    public static IEnumerable<AlertResolution> PossibleResolutions() => List().Where(resolution => !resolution.Equals(None));
}
