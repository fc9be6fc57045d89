namespace BaseRazorClassLibrary.Models;

/// <summary>
/// A Microsoft Entra role that a GDAP relationship can grant.
/// </summary>
public class GdapRole
{
    public string Id { get; set; }

    public string Name { get; set; }

    public bool IsRecommended { get; set; }
}
