/*
 * Invoice-file modal driven by its parent: the parent calls OpenModal with an invoice id, the form
 * edits a fresh properties object, and HandleSubmit closes the modal and passes the id and chosen
 * file format back through the callback. OpenModal must run before HandleSubmit, which relies on
 * the id and properties it sets.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;

using BaseRazorClassLibrary.Constants;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;

using Spa.ViewModels.Invoices;

namespace Spa.Pages.Invoices.Partials;

[Layout(typeof(PrivateLayout))]
public partial class GenerateInvoiceFile : ComponentBase
{
    [Inject] private IStringLocalizer<Resources> localizer { get; set; } = null!;

    [Parameter] public EventCallback<(Guid invoiceId, string fileFormat)> GenerateInvoiceFileEvent { get; set; }

    private EditContext editContext = null!;
    private bool showModal = false;

    private GenerateInvoiceFileProperties generateInvoiceFileProperties = new();

    private Guid invoiceId;

    public void OpenModal(Guid invoiceIdentifier)
    {
        showModal = true;
        invoiceId = invoiceIdentifier;

        // Both the properties and the EditContext are recreated, so a format chosen earlier does
        // not carry into the next invoice.
        generateInvoiceFileProperties = new();
        editContext = new(generateInvoiceFileProperties);

        // Needed because the parent calls OpenModal through a component reference, and Blazor does
        // not re-render automatically for such calls.
        RefreshComponent();
    }

    public async Task HandleSubmit()
    {
        showModal = false;
        // Hides the modal before invoking the callback, so it stays closed even if the parent's
        // handler fails.
        await GenerateInvoiceFileEvent.InvokeAsync((invoiceId, generateInvoiceFileProperties.FileFormat));
    }

    private void RefreshComponent()
        => StateHasChanged();
}
