using System.ComponentModel.DataAnnotations;
using BaseRazorClassLibrary.Enumerations;

namespace BaseRazorClassLibrary.ViewModels.Resellers;

/// <summary>
/// A reseller's own domain for the portal and where its set-up is.
/// </summary>
public class CustomDomainViewModel
{
    [Required]
    public string CustomDomain { get; set; }

    public CustomDomainStatus Status { get; set; }
}
