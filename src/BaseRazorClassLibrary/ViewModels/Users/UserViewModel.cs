using System.ComponentModel.DataAnnotations;

namespace BaseRazorClassLibrary.ViewModels.Users;

/// <summary>
/// A user of the portal and the groups (which give its permissions) it belongs to.
/// </summary>
public class UserViewModel
{
    public Guid Id { get; set; }

    [Required]
    public string FullName { get; set; }

    [Required]
    [EmailAddress]
    public string Email { get; set; }

    public List<GroupViewModel> Groups { get; set; } = new();
}
