using System.ComponentModel.DataAnnotations;

namespace Autotask.RazorClassLibrary.Models;

/// <summary>
/// The credentials of the Autotask API user a connection signs in with.
/// </summary>
public class AutotaskConnectionData
{
    [Required]
    [EmailAddress]
    public string Username { get; set; }

    [Required]
    public string Secret { get; set; }

    [Required]
    public string IntegrationCode { get; set; }
}
