namespace BaseRazorClassLibrary.Enumerations;

/// <summary>The signed-in user's role, named as the claims token and the pages spell it: "csp", "reseller", "customer".</summary>
public class UserRole : Enumeration<UserRole>
{
    public static readonly UserRole CSP = new(1, "csp");
    public static readonly UserRole Reseller = new(2, "reseller");
    public static readonly UserRole Customer = new(3, "customer");

    private UserRole(int id, string name) : base(id, name) { }
}
