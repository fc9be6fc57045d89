using BaseRazorClassLibrary.Enumerations;

namespace BaseRazorClassLibrary.ViewModels.Invoices;

/// <summary>
/// The file of an invoice's line items.
/// </summary>
public class InvoiceLineItemsFileViewModel
{
    public FileStatus Status { get; set; }

    /// <summary>The culture name the file was generated in (e.g. en-US).</summary>
    public string FileFormat { get; set; }

    /// <summary>Where the file can be downloaded once available.</summary>
    public string Location { get; set; }

    /// <summary>The name a downloaded line items file gets.</summary>
    public static string GetFileName(string invoiceType, DateTime invoiceDate) =>
        $"Invoice_{invoiceType}_{invoiceDate:yyyy-MM-dd}.csv";
}
