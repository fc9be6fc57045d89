/*
 * Tracks a custom domain from Processing through AwaitingUserInput to Failed, each value with a
 * matching badge colour in MappersToCss.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace BaseRazorClassLibrary.Enumerations;

/// <summary>Where a reseller's custom domain is in its set-up.</summary>
[JsonConverter(typeof(EnumerationJsonConverter))]
[TypeConverter(typeof(EnumerationTypeConverter))]
public class CustomDomainStatus : Enumeration<CustomDomainStatus>
{
    public static readonly CustomDomainStatus Processing = new(1, nameof(Processing));
    public static readonly CustomDomainStatus AwaitingUserInput = new(2, nameof(AwaitingUserInput));
    /// <summary>
    /// No success value is declared, so a finished domain has none of these statuses.
    /// </summary>
    public static readonly CustomDomainStatus Failed = new(3, nameof(Failed));

    private CustomDomainStatus(int id, string name) : base(id, name) { }
}
