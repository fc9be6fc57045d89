using System.ComponentModel.DataAnnotations;
using BaseRazorClassLibrary.Enumerations;

namespace BaseRazorClassLibrary.ViewModels.EmailDigests;

/// <summary>
/// A periodic email digest of the distributor (no reseller) or a reseller.
/// </summary>
public class EmailDigestViewModel
{
    public Guid? ResellerId { get; set; }

    public EmailDigestType DigestType { get; set; }

    public bool IsActive { get; set; }

    [Required]
    public string Subject { get; set; }

    /// <summary>The recipients' email addresses.</summary>
    [Required]
    public string Recipients { get; set; }

    [Required]
    public DigestRecurrency Recurrency { get; set; }

    /// <summary>The settings of the digest's type.</summary>
    [ValidateComplexType]
    public EmailDigestSpecificSettingsViewModel SpecificSettings { get; set; } = new();
}
