/*
 * Names the kinds of email digest; the one kind shown covers subscriptions that will soon expire.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace BaseRazorClassLibrary.Enumerations;

[JsonConverter(typeof(EnumerationJsonConverter))]
[TypeConverter(typeof(EnumerationTypeConverter))]
public class EmailDigestType : Enumeration<EmailDigestType>
{
    public static readonly EmailDigestType UpcomingSubscriptionsExpiring = new(1, nameof(UpcomingSubscriptionsExpiring));

    private EmailDigestType(int id, string name) : base(id, name) { }
}
