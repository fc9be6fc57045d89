namespace BaseRazorClassLibrary.Models;

/// <summary>
/// A DNS record that must be created for a custom domain to be verified.
/// </summary>
public class DNSRecord
{
    public string Type { get; set; }

    public string Name { get; set; }

    public string Value { get; set; }
}
