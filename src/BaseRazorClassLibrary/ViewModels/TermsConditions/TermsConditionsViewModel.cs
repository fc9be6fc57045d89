using BaseRazorClassLibrary.Enumerations;

namespace BaseRazorClassLibrary.ViewModels.TermsConditions;

/// <summary>
/// The terms and conditions that users accept.
/// </summary>
public class TermsConditionsViewModel
{
    public TermConditionType Type { get; set; }

    /// <summary>For a file, its address.</summary>
    public string Value { get; set; }
}
