namespace Microsoft.RazorClassLibrary.ViewModels;

/// <summary>A license (product SKU) of a customer's Microsoft tenant and how many of its seats are assigned.</summary>
public class MicrosoftLicenseViewModel
{
    public string ProductName { get; set; }

    public int AssignedLicenses { get; set; }

    public int TotalLicenses { get; set; }
}
