/*
 * Properties for invoice file generation, defaulting the format to a culture name.
 */
using BaseRazorClassLibrary.Constants;

namespace Spa.ViewModels.Invoices;

public class GenerateInvoiceFileProperties
{
    public string FileFormat { get; set; } = CultureConstants.DefaultCulture.Name;
}
