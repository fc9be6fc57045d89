namespace BaseRazorClassLibrary.Models;

/// <summary>
/// The GDAP settings: the security group and the roles that new GDAP relationships get.
/// </summary>
public class GdapSettingsViewModel
{
    public string SecurityGroup { get; set; }

    public List<string> DefaultRolesIds { get; set; } = [];

    public GdapAvailableRolesViewModel AvailableRoles { get; set; } = new();
}
