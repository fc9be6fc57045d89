using BaseRazorClassLibrary.ViewModels.Connections;

namespace BaseRazorClassLibrary.Models.Connectors;

/// <summary>
/// An offer's (with its segment, term and billing frequency) mapping to a service of a connection.
/// </summary>
public class ConnectionOfferViewModel : ConnectionMappingViewModel
{
    public Guid OfferId { get; set; }

    public string OfferName { get; set; }

    public string OfferSegment { get; set; }

    public string OfferTerm { get; set; }

    public string OfferBillingFrequency { get; set; }

    public string ConnectionOfferId { get; set; }

    public string ConnectionOfferName { get; set; }

    protected override string MappedValue { get => ConnectionOfferId; set => ConnectionOfferId = value; }

    protected override string MappedText { get => ConnectionOfferName; set => ConnectionOfferName = value; }
}
