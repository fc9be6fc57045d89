/*
 * Shows a confirmation dialog for deleting one customer and carries out the deletion. A caller
 * passes a customer to OpenModal, which stores its id and company name and opens the dialog.
 * Confirming runs DeleteCustomer, which sends the id to the customers service and then shows
 * either a success or an error modal; on success it also notifies the parent through
 * CustomerDeletedEventCallback. BuildRenderTree draws the spinner, the dialog, or neither,
 * depending on the state flags, and always adds the error and success modals, which only appear
 * when their Show flag is true.
 */
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels;
using BaseRazorClassLibrary.ViewModels.Customers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Spa.Services;
using System.Net;
namespace Spa.Pages.Customers.Partials;

[Layout(typeof(PrivateLayout))]
public class Delete : ComponentWithCancellationToken
{
    [Inject]
    private ICustomersService customersService { get; set; } = null!;

    [Inject] 
    private IStringLocalizer<Resources> localizer { get; set; } = null!;
    
    [Parameter] 
    public EventCallback CustomerDeletedEventCallback { get; set; }

    /// <summary>
    /// Set only by OpenModal and read by DeleteCustomer; the delete button is rendered only while
    /// showModal is true, so OpenModal has always run first.
    /// </summary>
    private Guid customerId;
    private string customerName = string.Empty;
    private bool showModal;
    private bool showErrorMessage;
    private bool showSuccessMessage;
    private bool isLoading;
    private string successResponse = string.Empty;
    private ErrorResponseViewModel? errorResponse;

    private async Task DeleteCustomer()
    {
        // Hiding the dialog and raising isLoading before the await means the render Blazor does
        // when the handler first yields shows the spinner during the request.
        showModal = false;
        isLoading = true;

        // The component's cancellation token is passed so the request can be abandoned with the
        // component.
        var results = await customersService.DeleteCustomer(customerId, ComponentCancellationToken);

        if (results.IsSuccessStatusCode)
        {
            successResponse = localizer["CustomerDeletedSuccessfully"];
            showSuccessMessage = true;

            // notify parent component that customer has been deleted
            await CustomerDeletedEventCallback.InvokeAsync();
        }
        else
        {
            // On a non-success status, the response body becomes the view model whose Description
            // and CorrelationId feed the ErrorModal parameters.
            errorResponse = await ErrorResponseViewModel.ReadFromAsync(results);
            showErrorMessage = true;
        }

        // Cleared on both branches so the spinner is removed whatever the outcome.
        isLoading = false;

        RefreshComponent();
    }

    /// <summary>
    /// Public so it can be called through a component reference; it takes the id and company name
    /// from the given customer.
    /// </summary>
    public void OpenModal(CustomerViewModel customer)
    {
        isLoading = true;

        customerId = customer.Id;
        customerName = customer.CompanyName;

        isLoading = false;

        showModal = true;
        RefreshComponent();
    }
    private void RefreshComponent()
    {
        StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The spinner takes priority, so the dialog stays hidden while a request runs even if
        // showModal were true.
        if (isLoading)
        {
            builder.OpenComponent<PageSpinner>(0);
            builder.CloseComponent();
        }
        else if (showModal)
        {
            // Sequence numbers are fixed per call site so Blazor's diffing can match elements
            // across renders.
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "swal2-container swal2-center swal2-backdrop-show");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "modal d-block");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "modal-dialog grid-center modal-dialog-centered mw-650px");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "modal-content");

            // header
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "modal-header border-0 pb-0");
            builder.OpenElement(11, "h4");
            builder.AddAttribute(12, "class", "modal-title");
            builder.AddContent(13, localizer["DeleteCustomer"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(15, "<div class=\"btn btn-icon btn-sm btn-active-light-primary ms-2\" data-bs-dismiss=\"modal\" aria-label=\"Close\"><span class=\"svg-icon svg-icon-2x\"></span></div>");
            builder.CloseElement();

            // body
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "modal-body");
            builder.OpenElement(19, "p");
            // The customer name is HTML-encoded before it is put into the "{customerName}"
            // placeholder, because the whole localized message is then rendered as raw markup, so
            // the name's characters display as text rather than markup.
            var confirmMessage = localizer["ConfirmDeleteCustomerMessage"].Value.Replace("{customerName}", WebUtility.HtmlEncode(customerName));
            builder.AddContent(20, new MarkupString(confirmMessage));
            builder.CloseElement();

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "text-center pt-5");

            builder.OpenElement(24, "button");
            // Cancelling only hides the dialog; an EventCallback created with this component as
            // receiver triggers a re-render after the handler runs.
            builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showModal = false; }));
            builder.AddAttribute(26, "class", "btn btn-light me-3");
            builder.AddAttribute(27, "data-kt-users-modal-action", "cancel");
            builder.AddContent(28, localizer["NotNow"].Value);
            builder.CloseElement();

            builder.OpenElement(30, "button");
            builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteCustomer));
            builder.AddAttribute(32, "class", "btn btn-danger");
            builder.AddAttribute(33, "data-kt-users-modal-action", "submit");
            builder.AddContent(34, localizer["YesDelete"].Value);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Rendered outside the spinner/dialog branches so the result modals stay available after
        // the dialog closes; each OnClosed callback resets its own Show flag.
        builder.OpenComponent<ErrorModal>(35);
        builder.AddComponentParameter(36, "Message", errorResponse?.Description);
        builder.AddComponentParameter(37, "CorrelationId", errorResponse?.CorrelationId);
        builder.AddComponentParameter(38, "Show", showErrorMessage);
        builder.AddComponentParameter(39, "OnClosed", EventCallback.Factory.Create(this, () => { showErrorMessage = false; }));
        builder.CloseComponent();

        builder.OpenComponent<SuccessModal>(41);
        builder.AddComponentParameter(42, "Message", successResponse);
        builder.AddComponentParameter(43, "Show", showSuccessMessage);
        builder.AddComponentParameter(44, "OnClosed", EventCallback.Factory.Create(this, () => { showSuccessMessage = false; }));
        builder.CloseComponent();
    }
}
