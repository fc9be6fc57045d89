// Stand-in: unsigned JSON web tokens ("alg":"none") for the stand-in identity platform and claims token.
using System.Text;
using System.Text.Json.Nodes;

namespace Api;

public static class Jwt
{
    /// <summary>
    /// The Microsoft identity platform signs its tokens; these carry no signature at all.
    /// </summary>
    private const string Header = "{\"alg\":\"none\",\"typ\":\"JWT\"}";

    /// <summary>header.payload. with an empty signature.</summary>
    public static string Create(JsonObject payload) =>
        Base64Url(Encoding.UTF8.GetBytes(Header)) + "." + Base64Url(Encoding.UTF8.GetBytes(payload.ToJsonString())) + ".";

    /// <summary>The payload of a token made of three dot-separated parts, or null when it is not one.</summary>
    public static JsonObject Read(string token)
    {
        var parts = token?.Split('.');
        if (parts == null || parts.Length != 3) return null;
        try
        {
            return JsonNode.Parse(Encoding.UTF8.GetString(FromBase64Url(parts[1]))) as JsonObject;
        }
        catch (Exception e) when (e is FormatException or System.Text.Json.JsonException or ArgumentException)
        {
            return null;
        }
    }

    public static long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    public static string Base64Url(byte[] bytes) =>
        Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    public static byte[] FromBase64Url(string text)
    {
        var s = text.Replace('-', '+').Replace('_', '/');
        return Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
    }
}
