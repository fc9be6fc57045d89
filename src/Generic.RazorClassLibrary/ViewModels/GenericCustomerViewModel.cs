using BaseRazorClassLibrary.Enumerations;

namespace Generic.RazorClassLibrary.ViewModels;

/// <summary>
/// A customer on a Generic provider instance.
/// </summary>
public class GenericCustomerViewModel
{
    /// <summary>
    /// The segments a Generic provider's customer can buy offers from: only the commercial one.
    /// </summary>
    public static IList<Segment> GetProviderCustomerSegments() => new List<Segment> { Segment.Commercial };
}
