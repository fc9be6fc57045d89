/*
 * Shows a two-step modal for importing one provider customer, and renders nothing until a parent
 * calls ImportCustomer with a customer. That call resets the step, stores the customer and starts
 * fetching its subscriptions without awaiting. BuildRenderTree then picks the error, success or
 * import view from the shared fields, in that order of priority. Step 0 asks for confirmation and
 * step 1 lists the fetched subscriptions; its Import button calls the customers service and stores
 * either the returned customer id or an error response. Closing any view clears customerToImport,
 * so the next render is empty again.
 */
#nullable disable warnings
using BaseRazorClassLibrary;
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels;
using BaseRazorClassLibrary.ViewModels.Customers;
using BaseRazorClassLibrary.ViewModels.Subscriptions;
using Generic.RazorClassLibrary;
using Generic.RazorClassLibrary.Enums;
using Generic.RazorClassLibrary.Partials;
using Generic.RazorClassLibrary.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Newtonsoft.Json.Linq;
using Spa.Services;
using Spa.ViewModels.Providers;
using System.Net;
using System.Net.Http.Json;

namespace Spa.Pages.Customers.Partials;

[Layout(typeof(PrivateLayout))]
public class ImportCustomerDialog : ComponentWithCancellationToken
{
    /// <summary>
    /// When set, it is passed to both service calls and moves the success link under the reseller's
    /// path.
    /// </summary>
    [Parameter]
    public string? ResellerId { get; set; }

    /// <summary>
    /// Its Id is read by both the subscription load and the import call, so it must be set before
    /// ImportCustomer runs.
    /// </summary>
    [Parameter]
    public ProviderInstanceViewModel providerInstance { get; set; }

    [Inject]
    private IClaimsTokenService claimsTokenService { get; set; } = default!;

    [Inject]
    private ICustomersService customersService { get; set; } = default!;

    [Inject]
    private IStringLocalizer<Resources> localizer { get; set; } = default!;

    /// <summary>
    /// Set once in OnInitializedAsync and read only by the success view to hide the View Customer
    /// link.
    /// </summary>
    private bool isReseller { get; set; }

    /// <summary>
    /// True while the import request is pending; it disables the Import button and swaps its label
    /// for a spinner.
    /// </summary>
    private bool isImportingCustomer { get; set; }

    /// <summary>
    /// Acts as the open flag for the whole dialog: null renders nothing, and every close path sets
    /// it back to null.
    /// </summary>
    private CustomerListItemViewModel? customerToImport { get; set; }

    /// <summary>
    /// Non-null only after a successful import; it selects the success view and supplies the id for
    /// the customer link.
    /// </summary>
    private string? importedCustomerId { get; set; }

    private bool showSuccessMessage { get; set; }

    /// <summary>
    /// Takes priority over importedCustomerId in BuildRenderTree, so an error view always wins when
    /// both are set.
    /// </summary>
    private ErrorResponseViewModel? errorResponse { get; set; }

    /// <summary>
    /// Only 0 and 1 produce a title, body and footer; any other value leaves the modal shell empty.
    /// Next and Back move it by one, and ImportCustomer resets it to 0.
    /// </summary>
    private int importStep { get; set; }

    /// <summary>
    /// Stays true while a fetch for the current customer is pending, so step 1 shows a spinner
    /// instead of the previous customer's list.
    /// </summary>
    private bool isLoadingSubscriptions { get; set; } = false;

    /// <summary>
    /// Not cleared between customers; the loading flag hides the old list until the new one
    /// replaces it.
    /// </summary>
    private IEnumerable<ProviderSubscriptionViewModel> customerSubscriptions { get; set; } = Enumerable.Empty<ProviderSubscriptionViewModel>();

    /// <summary>
    /// Chooses one of three views. The helpers use disjoint, ascending sequence-number ranges
    /// (0–20, 21–40 and 41–141), so the diffing keeps each view's frames distinct when the view
    /// switches.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (customerToImport == null)
        {
            return;
        }

        if (errorResponse != null)
        {
            BuildErrorDialog(builder);
        }
        else if (importedCustomerId != null)
        {
            BuildSuccessDialog(builder);
        }
        else
        {
            BuildImportDialog(builder);
        }
    }

    private void BuildErrorDialog(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "swal2-container swal2-center swal2-backdrop-show");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "swal2-popup swal2-modal swal2-icon-error swal2-show d-grid");
        builder.AddMarkupContent(4, "<div class=\"swal2-icon swal2-error swal2-icon-show d-flex\"><span class=\"swal2-x-mark\"><span class=\"swal2-x-mark-line-left\"></span>\n<span class=\"swal2-x-mark-line-right\"></span></span></div>\n");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "swal2-html-container text-center mt-10");
        // Prefers the localized message and falls back to the raw Description only when
        // LocalizedDescription is null.
        builder.AddContent(7, errorResponse?.LocalizedDescription ?? errorResponse?.Description);
        // The fallback error built in ConfirmImportCustomer sets CorrelationId to empty, so this
        // row is left out for that case.
        if (!string.IsNullOrWhiteSpace(errorResponse?.CorrelationId))
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "mt-6 fs-7");
            builder.AddMarkupContent(10, "<span>CorrelationId:</span>\n");
            builder.OpenElement(11, "span");
            builder.AddContent(12, errorResponse.CorrelationId);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(13, "\n");

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "swal2-actions");
        builder.OpenElement(16, "button");
        // The callback is created with this component as receiver, so the component re-renders
        // after the handler runs. Clearing both fields therefore closes the dialog and leaves it
        // ready for the next ImportCustomer call.
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
        {
            errorResponse = null;
            customerToImport = null;
        }));
        builder.AddAttribute(18, "type", "button");
        builder.AddAttribute(19, "class", "swal2-confirm btn btn-primary");
        builder.AddContent(20, localizer["OkMessage"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildSuccessDialog(RenderTreeBuilder builder)
    {
        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "swal2-container swal2-center swal2-backdrop-show");

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "swal2-popup swal2-modal swal2-icon-success swal2-show d-grid");
        builder.AddMarkupContent(25, "<div class=\"swal2-icon swal2-success swal2-icon-show d-flex\"><div class=\"swal2-success-circular-line-left\" style=\"background-color: rgb(255, 255, 255);\"></div>\n<span class=\"swal2-success-line-tip\"></span> <span class=\"swal2-success-line-long\"></span>\n<div class=\"swal2-success-ring\"></div> <div class=\"swal2-success-fix\" style=\"background-color: rgb(255, 255, 255);\"></div>\n<div class=\"swal2-success-circular-line-right\" style=\"background-color: rgb(255, 255, 255);\"></div></div>\n");

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "swal2-html-container text-center mt-10");
        builder.AddContent(28, localizer["CustomerImportedSuccessfully"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(29, "\n");

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "swal2-actions");
        builder.OpenElement(32, "button");
        builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
        {
            importedCustomerId = null;
            customerToImport = null;
        }));
        builder.AddAttribute(34, "type", "button");
        builder.AddAttribute(35, "class", "swal2-confirm btn btn-light me-3");
        builder.AddContent(36, localizer["Close"].Value);
        builder.CloseElement();
        // Resellers get only the Close button; everyone else also gets a link built by
        // GetImportedCustomerUrl.
        if (!isReseller)
        {
            builder.OpenElement(37, "a");
            builder.AddAttribute(38, "href", GetImportedCustomerUrl());
            builder.AddAttribute(39, "class", "swal2-confirm btn btn-primary");
            builder.AddContent(40, localizer["ViewCustomer"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildImportDialog(RenderTreeBuilder builder)
    {
        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "swal2-container swal2-center swal2-backdrop-show");
        builder.OpenElement(43, "div");
        builder.AddAttribute(44, "class", "modal d-block");
        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "modal-dialog grid-center modal-dialog-scrollable modal-dialog-centered mw-750px");
        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "class", "modal-content");

        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "class", "modal-header border-0 pb-0");
        builder.OpenElement(51, "h4");
        builder.AddAttribute(52, "class", "modal-title");
        // Step 1 shows a breadcrumb-style title, with the escaped ">" in markup content separating
        // the two localized labels.
        if (importStep == 0)
        {
            builder.OpenElement(53, "span");
            builder.AddContent(54, localizer["ImportCustomer"].Value);
            builder.CloseElement();
        }
        else if (importStep == 1)
        {
            builder.OpenElement(55, "span");
            builder.AddContent(56, localizer["ImportCustomer"].Value);
            builder.AddMarkupContent(57, "\n&gt; \n");
            builder.AddContent(58, localizer["Subscriptions"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(59, "\n\n");

        builder.OpenElement(60, "div");
        builder.AddAttribute(61, "class", "modal-body");
        if (importStep == 0)
        {
            // The localized message is rendered as raw markup below, so the company name is
            // encoded first. For example, "A & B" becomes "A &amp; B" and cannot inject tags.
            string customerName = WebUtility.HtmlEncode(customerToImport.CompanyName);
            builder.OpenElement(62, "p");
            // The placeholder is replaced by plain string substitution, so the resource text must
            // contain the literal "{customerName}".
            builder.AddContent(63, new MarkupString(localizer["ConfirmImportMessage"].Value.Replace("{customerName}", customerName)));
            builder.CloseElement();
        }
        else if (importStep == 1)
        {
            // BuildSubscriptionsStep uses sequence numbers 64–108, which fit between 63 and 109
            // here, so numbers stay ascending in emission order.
            BuildSubscriptionsStep(builder);
        }
        builder.CloseElement();
        builder.AddMarkupContent(109, "\n");

        builder.OpenElement(110, "div");
        builder.AddAttribute(111, "class", "modal-footer border-0 pt-0");
        builder.OpenElement(112, "div");
        builder.AddAttribute(113, "class", "text-center w-100");
        if (importStep == 0)
        {
            builder.OpenElement(114, "button");
            // Cancel only clears the customer; step and subscriptions are reset by the next
            // ImportCustomer call.
            builder.AddAttribute(115, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                customerToImport = null;
            }));
            builder.AddAttribute(116, "class", "btn btn-light me-3");
            builder.AddAttribute(117, "data-kt-users-modal-action", "cancel");
            builder.AddContent(118, localizer["Cancel"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(119, "\n");
            builder.OpenElement(120, "button");
            // Moves to step 1, where the subscriptions may still be loading from the fetch that
            // ImportCustomer started.
            builder.AddAttribute(121, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                importStep++;
            }));
            builder.AddAttribute(122, "class", "btn btn-primary");
            builder.AddContent(123, localizer["Next"].Value);
            builder.CloseElement();
        }
        else if (importStep == 1)
        {
            builder.OpenElement(124, "button");
            builder.AddAttribute(125, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                importStep--;
            }));
            builder.AddAttribute(126, "class", "btn btn-light me-3");
            builder.AddAttribute(127, "data-kt-users-modal-action", "cancel");
            builder.AddContent(128, localizer["Back"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(129, "\n");
            builder.OpenElement(130, "button");
            // Blazor awaits the returned task and re-renders after it completes, which shows the
            // success or error view.
            builder.AddAttribute(131, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmImportCustomer));
            builder.AddAttribute(132, "class", "btn btn-primary");
            // Blocks repeated clicks while a request is in flight; ConfirmImportCustomer clears
            // the flag at its end.
            builder.AddAttribute(133, "disabled", isImportingCustomer);
            builder.AddAttribute(134, "data-kt-users-modal-action", "submit");
            builder.OpenElement(135, "span");
            // The two spans toggle opposite visibility classes, so exactly one of label and
            // spinner is shown.
            builder.AddAttribute(136, "class", "indicator-label " + (isImportingCustomer ? "d-none" : string.Empty));
            builder.AddContent(137, localizer["Import"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(138, "\n");
            builder.OpenElement(139, "span");
            builder.AddAttribute(140, "class", "indicator-progress " + (isImportingCustomer ? "d-flex" : "d-none"));
            builder.OpenComponent<SmallSpinner>(141);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildSubscriptionsStep(RenderTreeBuilder builder)
    {
        // Returns early so neither the notice nor the table is emitted while loading.
        if (isLoadingSubscriptions)
        {
            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "text-center");
            builder.OpenComponent<LoadingSpinner>(66);
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        builder.OpenComponent<Notice>(67);
        builder.AddComponentParameter(68, "Type", NoticeType.Info);
        builder.AddComponentParameter(69, "AdditionalClasses", "mb-4");
        builder.AddAttribute(70, "ChildContent", (RenderFragment)(content =>
        {
            content.AddContent(71, localizer["ImportCustomerSubscriptionsInfo"].Value);
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(72, " \n");

        builder.OpenElement(73, "table");
        builder.AddAttribute(74, "class", "table table-row-dashed fs-6 fw-bold gs-0 gy-3 gx-2 mb-0");

        builder.OpenElement(75, "thead");
        builder.OpenElement(76, "tr");
        builder.AddAttribute(77, "class", "text-start text-gray-400 fw-bolder fs-7 text-uppercase gs-0");
        builder.OpenElement(78, "th");
        builder.AddAttribute(79, "class", "min-w-100px sorting_disabled");
        builder.AddContent(80, localizer["Name"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(81, "\n");
        builder.OpenElement(82, "th");
        builder.AddAttribute(83, "class", "sorting_disabled");
        builder.AddContent(84, localizer["Term"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(85, "\n");
        builder.OpenElement(86, "th");
        builder.AddAttribute(87, "class", "text-end min-w-50px sorting_disabled");
        builder.AddContent(88, localizer["Quantity"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(89, "\n");

        builder.OpenElement(90, "tbody");
        // Each subscription's term name is used as the resource key for its localized label.
        foreach (ProviderSubscriptionViewModel subscription in customerSubscriptions)
        {
            builder.OpenElement(91, "tr");
            builder.OpenElement(92, "td");
            builder.AddAttribute(93, "class", "fw-bold text-gray-800");
            builder.AddContent(94, subscription.Name);
            builder.CloseElement();
            builder.AddMarkupContent(95, "\n");
            builder.OpenElement(96, "td");
            builder.AddAttribute(97, "class", "text-gray-600");
            builder.AddContent(98, localizer[subscription.Term.Name].Value);
            builder.CloseElement();
            builder.AddMarkupContent(99, "\n");
            builder.OpenElement(100, "td");
            builder.AddAttribute(101, "class", "text-gray-600 text-end");
            builder.AddContent(102, subscription.Quantity);
            builder.CloseElement();
            builder.CloseElement();
        }
        // With zero subscriptions, a single row spanning all three columns shows the no-records
        // message instead.
        if (!customerSubscriptions.Any())
        {
            builder.OpenElement(103, "tr");
            builder.OpenElement(104, "td");
            builder.AddAttribute(105, "valign", "top");
            builder.AddAttribute(106, "colspan", "3");
            builder.AddAttribute(107, "class", "text-center text-gray-600");
            builder.AddContent(108, localizer["NoMatchingRecordsWereFound"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// isReseller is true only when the role name from the claims token resolves to
    /// UserRole.Reseller.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        UserRole role = UserRole.FromName(await claimsTokenService.GetUserRole());
        isReseller = role.Equals(UserRole.Reseller);
    }

    /// <summary>
    /// Entry point for parents; customerToImport must become non-null before the load is started,
    /// because the load compares against it.
    /// </summary>
    public void ImportCustomer(CustomerListItemViewModel customer)
    {
        importStep = 0;
        customerToImport = customer;
        // Not awaited, so this method returns while the request is pending. The load sets its flag
        // synchronously and calls StateHasChanged itself when it finishes.
        LoadCustomerSubscriptions(customer);
    }

    private async Task ConfirmImportCustomer()
    {
        isImportingCustomer = true;

        // customerToImport is assumed non-null here because the Import button exists only while a
        // customer is open.
        HttpResponseMessage result = await customersService.ImportProviderInstanceCustomer(providerInstance.Id, customerToImport!.Id, ResellerId, ComponentCancellationToken);

        // A missing response or body is treated as a failure with a generic localized message and
        // no correlation id.
        if (result != null
            && result.Content != null)
        {
            if (result.IsSuccessStatusCode)
            {
                // The success body is read as a JSON string holding the new customer id. A null
                // value leaves importedCustomerId null, so the import view stays shown.
                string? importedCustomerId = await result.Content.ReadFromJsonAsync<string>();
                this.importedCustomerId = importedCustomerId;
            }
            else
            {
                ErrorResponseViewModel? errorResponse = await ErrorResponseViewModel.ReadFromAsync(result);
                this.errorResponse = errorResponse!;
                // The server's parsed error keeps its CorrelationId, but its message is shown
                // through the generic localized text set here.
                this.errorResponse.LocalizedDescription = localizer["ErrorImportingCustomer"];
            }
        }
        else
        {
            // A fresh error object is needed because no server error body is available in this
            // branch.
            errorResponse = new ErrorResponseViewModel();
            errorResponse.LocalizedDescription = localizer["ErrorImportingCustomer"];
            errorResponse.CorrelationId = String.Empty;
        }

        isImportingCustomer = false;
    }

    /// <summary>
    /// The fetch result is applied only if the same customer is still open when it arrives.
    /// </summary>
    private async Task LoadCustomerSubscriptions(CustomerListItemViewModel customer)
    {
        // Set before the first await, so the spinner appears on the first render after
        // ImportCustomer.
        isLoadingSubscriptions = true;

        IEnumerable<ProviderSubscriptionViewModel> customerSubscriptions = await customersService.GetCustomerProviderInstanceSubscriptions(providerInstance.Id, customer.Id, ResellerId, ComponentCancellationToken);

        // Guards against stale responses. For example, if A is opened, cancelled and B opened
        // before A's fetch returns, A's list is discarded and B's own fetch sets the list. If the
        // dialog was closed, the flag stays true until the next ImportCustomer.
        if (customer.Id == customerToImport?.Id)
        {
            this.customerSubscriptions = customerSubscriptions;
            isLoadingSubscriptions = false;
        }
        
        // Needed because this task runs outside an event handler, so nothing else re-renders the
        // component when it completes.
        StateHasChanged();
    }

    /// <summary>
    /// Example: ResellerId "r1" and id "c9" give "/Resellers/r1/Customers/c9"; a null ResellerId
    /// gives "/Customers/c9".
    /// </summary>
    private string GetImportedCustomerUrl() => ResellerId == null ? $"/Customers/{importedCustomerId}": $"/Resellers/{ResellerId}/Customers/{importedCustomerId}";
    
}
