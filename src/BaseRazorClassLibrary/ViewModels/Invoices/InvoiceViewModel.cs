using BaseRazorClassLibrary.Enumerations;

namespace BaseRazorClassLibrary.ViewModels.Invoices;

/// <summary>
/// A provider's invoice and the file of its line items.
/// </summary>
public class InvoiceViewModel
{
    public Guid Id { get; set; }

    /// <summary>The invoice type's name (see <see cref="InvoiceType"/>).</summary>
    public string Type { get; set; }

    public DateTime InvoiceDate { get; set; }

    /// <summary>When the invoice was last updated; the table sorts by it.</summary>
    public DateTime Timestamp { get; set; }

    public string Currency { get; set; }

    public InvoiceStatus Status { get; set; }

    public decimal Subtotal { get; set; }

    /// <summary>The line items file; null when none was requested.</summary>
    public InvoiceLineItemsFileViewModel LineItemsFile { get; set; }

    public FileStatus GetFileStatus() => LineItemsFile?.Status ?? FileStatus.NotRequested;

    public string GetFileFormat() => LineItemsFile?.FileFormat;

    public bool IsFileInQueuedOrProcessingStatus() =>
        GetFileStatus().Equals(FileStatus.Queued) || GetFileStatus().Equals(FileStatus.Processing);

    public bool CanGenerateInvoiceLineItemsFile() =>
        GetFileStatus().Equals(FileStatus.NotRequested) || GetFileStatus().Equals(FileStatus.Failed);

    public bool CanInvoiceLineItemsFileBeDownloaded() => GetFileStatus().Equals(FileStatus.Available);
}
