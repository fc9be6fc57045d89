using BaseRazorClassLibrary.Enumerations;

namespace Microsoft.RazorClassLibrary.ViewModels;

/// <summary>
/// The Microsoft data of a customer (a provider customer's ProviderCustomerData JSON).
/// </summary>
public class MicrosoftCustomerViewModel
{
    public string Domain { get; set; }

    public string OrganizationRegistrationNumber { get; set; }

    /// <summary>Names of the segments the customer is qualified for, besides Commercial.</summary>
    public List<string> Segments { get; set; } = new();

    public IList<Segment> GetProviderCustomerSegments()
    {
        var segments = new List<Segment> { Segment.Commercial };
        foreach (var name in Segments ?? new List<string>())
        {
            var segment = Segment.FromName(name);
            if (segment != null && !segments.Contains(segment))
            {
                segments.Add(segment);
            }
        }

        return segments;
    }
}
