namespace BaseRazorClassLibrary.Models;

/// <summary>
/// The roles that GDAP relationships can grant.
/// </summary>
public class GdapAvailableRolesViewModel
{
    public List<GdapRole> AvailableRoles { get; set; } = [];
}
