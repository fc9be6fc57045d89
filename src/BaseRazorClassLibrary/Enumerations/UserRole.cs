namespace BaseRazorClassLibrary.Enumerations;

public class UserRole : Enumeration<UserRole>
{
    public static readonly UserRole CSP = new(1, nameof(CSP));
    public static readonly UserRole Reseller = new(2, nameof(Reseller));
    public static readonly UserRole Customer = new(3, nameof(Customer));

    private UserRole(int id, string name) : base(id, name) { }
}
