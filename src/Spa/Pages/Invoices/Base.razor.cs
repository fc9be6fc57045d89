/*
 * Blazor page at /Invoices that lists invoices for one provider instance and one invoice type,
 * scoped to the whole platform, one reseller or one customer. OnInitializedAsync reads the user's
 * permissions, role and context id, narrows the provider instances to those the reseller or
 * customer has, and picks a default. Until it finishes, isInitializing keeps the render to a
 * spinner. After that, the Table component calls FetchInvoices for each page, and a filter change
 * clears its continuation tokens and reloads page one. Row buttons start file generation through
 * the GenerateInvoiceFile modal or download a finished file; invoicesWithRequestBeingSubmitted
 * marks invoices with a request in flight, and failures fill errorResponse and raise an error
 * overlay.
 */
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.ViewModels;
using BaseRazorClassLibrary.ViewModels.Customers;
using BaseRazorClassLibrary.ViewModels.Invoices;
using BaseRazorClassLibrary.ViewModels.Resellers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Spa.Pages.Invoices.Partials;
using Spa.Services;
using Spa.ViewModels.Providers;
using System.Net.Http.Json;
using static BaseRazorClassLibrary.Constants.CultureConstants;
using static BaseRazorClassLibrary.Constants.MappersToCss;
using static BaseRazorClassLibrary.Helpers.CultureHelper;

namespace Spa.Pages.Invoices;

[Route("/Invoices")]
[Layout(typeof(PrivateLayout))]
public class Base : ComponentWithCancellationToken
{    
    private PagedCollection<InvoiceViewModel>? invoices;
    private const string defaultProviderInstanceName = "Microsoft";
    private const string requiredPermission = "Invoice.View";
    /// <summary>
    /// Stays true until OnInitializedAsync has run to its end, so BuildRenderTree shows only the
    /// page spinner while the filters and provider instances are still null.
    /// </summary>
    private bool isInitializing = true;
    private SortFilter defaultSortFilter = null!;
    private Table<InvoiceViewModel>? tableComponent;
    private List<TableColumnHeaderModel> tableColumnHeaders = null!;
    private ProviderInstanceViewModel? currentProviderInstance;
    /// <summary>
    /// Holds the value of the selected invoice-type option and is sent as the type filter to
    /// GetInvoices; it starts as the OneTime type.
    /// </summary>
    private string currentInvoiceType = InvoiceType.OneTime.ToString();
    private List<InvoiceType> invoiceTypes = null!;
    public List<ProviderInstanceViewModel>? providerInstances;
    private HashSet<string> permissions = null!;
    /// <summary>
    /// Ids of invoices whose generate or download request is still awaited; rows check it to
    /// disable their button and show the Submitting label with a spinner.
    /// </summary>
    private HashSet<Guid> invoicesWithRequestBeingSubmitted = [];
    private bool showErrorMessage = false;
    private ErrorResponseViewModel errorResponse = null!;
    /// <summary>
    /// Set at the end of OnInitializedAsync; it decides whether the Subheader with the
    /// Administration and Invoices breadcrumb is rendered.
    /// </summary>
    private bool shouldDefineBreadcrumbs = false;
    private UserRole? userRole;
    /// <summary>
    /// Captured from the render tree so OpenGenerateInvoiceFileModal can call OpenModal on the
    /// modal instance.
    /// </summary>
    private GenerateInvoiceFile generateInvoiceFileComponent = null!;

    [Parameter]
    public Guid? ResellerId { get; set; }

    [Parameter]
    public Guid? CustomerId { get; set; }
    [Inject]
    private IResellersService resellersService { get; set; } = null!;
    [Inject]
    private IProvidersService providersService { get; set; } = null!;
    [Inject]
    private IHttpClientFactory httpClientFactory { get; set; } = null!;
    [Inject]
    private ICustomersService customersService { get; set; } = null!;
    [Inject]
    private IJSRuntime jsRuntime { get; set; } = null!;
    [Inject]
    private IInvoicesService invoicesService { get; set; } = null!;
    [Inject]
    private NavigationManager navigationManager { get; set; } = null!;
    [Inject]
    private IClaimsTokenService claimsTokenService { get; set; } = null!;
    [Inject]
    private IStringLocalizer<BaseRazorClassLibrary.Shared.ResourceFiles.Resources> localizer { get; set; } = null!;

    /// <summary>
    /// Sequence numbers are unique across this method and the Render helpers because they all write
    /// into the same builder; a new element needs a number not used anywhere else here.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (isInitializing)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex justify-content-center py-10");
            builder.OpenComponent<PageSpinner>(2);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            if (shouldDefineBreadcrumbs)
            {
                RenderSubheader(builder);
            }
            RenderContent(builder);
            if (showErrorMessage)
            {
                RenderErrorMessage(builder);
            }
        }

        // Rendered outside the initializing branch, so the modal exists on every render; when it
        // raises its event with an invoice id and type, GenerateInvoiceLineItemsFile sends the
        // request.
        builder.OpenComponent<GenerateInvoiceFile>(155);
        builder.AddComponentParameter(156, "GenerateInvoiceFileEvent",
            EventCallback.Factory.Create<(Guid, string)>(this, GenerateInvoiceLineItemsFile));
        builder.AddComponentReferenceCapture(157, value => generateInvoiceFileComponent = (GenerateInvoiceFile)value);
        builder.CloseComponent();
    }
    private void RenderSubheader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Subheader>(3);
        builder.AddComponentParameter(4, "Title", (string)localizer["Invoices"]);
        builder.AddAttribute(5, "BreadCrumb", (RenderFragment)(crumbs =>
        {
            crumbs.OpenElement(6, "ul");
            crumbs.AddAttribute(7, "class", "breadcrumb breadcrumb-custom fw-bold fs-7 my-1");
            crumbs.OpenElement(8, "li");
            crumbs.AddAttribute(9, "class", "breadcrumb-item text-muted");
            crumbs.AddContent(10, (string)localizer["Administration"]);
            crumbs.CloseElement();
            crumbs.OpenElement(12, "li");
            crumbs.AddAttribute(13, "class", "breadcrumb-item text-dark");
            crumbs.AddContent(14, (string)localizer["Invoices"]);
            crumbs.CloseElement();
            crumbs.CloseElement();
        }));
        builder.CloseComponent();
    }
    private void RenderContent(RenderTreeBuilder builder)
    {
        // When no provider instance is left after filtering, the card shows only a notice, with no
        // filters, refresh button or table.
        var hasProviderInstances = providerInstances is not null && providerInstances.Count > 0;

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "id", "kt_app_content");
        builder.AddAttribute(17, "class", "app-content flex-column-fluid");
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "id", "kt_app_content_container");
        builder.AddAttribute(20, "class", "app-container container-xxl");
        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "card mb-5 mb-xl-10");

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "card-header border-0 pt-6");
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "card-title");
        if (hasProviderInstances)
        {
            RenderFilters(builder);
        }
        else
        {
            // RenderNotice uses this number and the next four, 55 to 59, which fit between the
            // filter sequences (27 to 54) and the toolbar's 60.
            RenderNotice(builder, 55, "NoProviderInstancesToShowContent");
        }
        builder.CloseElement();
        if (hasProviderInstances)
        {
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "card-toolbar");
            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "class", "d-flex justify-content-end");
            builder.OpenComponent<TableRefreshButton<InvoiceViewModel>>(64);
            builder.AddComponentParameter(65, "Table", tableComponent);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        if (hasProviderInstances)
        {
            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "card-body pt-0");
            builder.OpenComponent<Table<InvoiceViewModel>>(68);
            builder.AddComponentParameter(69, "Items", invoices);
            // Sorting starts on the Timestamp property, the same key as the Date column header.
            builder.AddComponentParameter(70, "DefaultSortFilter", SortFilter.CreateNew(nameof(InvoiceViewModel.Timestamp), false));
            // The Table calls FetchInvoices with its page number, page size and sort filter, and
            // reads the result through the Items parameter bound to invoices.
            builder.AddComponentParameter(71, "FetchItemsEvent", EventCallback.Factory.Create<TableRequestArgs>(this, FetchInvoices));
            builder.AddComponentParameter(72, "TableColumnHeaders", tableColumnHeaders);
            builder.AddComponentParameter(73, "HeaderRowClass", "text-start text-gray-400 fw-bolder fs-7 text-uppercase gs-0");
            builder.AddComponentParameter(74, "RowTemplate", (RenderFragment<InvoiceViewModel>)RenderInvoiceRow);
            // The table reference is used by the refresh button and by the filter and generate
            // handlers to clear tokens and fetch page one again.
            builder.AddComponentReferenceCapture(133, value => tableComponent = (Table<InvoiceViewModel>)value);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
    private void RenderFilters(RenderTreeBuilder builder)
    {
        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "col-sm-auto col-6 my-1");
        builder.OpenElement(29, "select");
        // Changing the selection runs HandleProviderInstanceChangeEvent, which parses the option
        // value back into a Guid.
        builder.AddAttribute(30, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleProviderInstanceChangeEvent));
        builder.AddAttribute(31, "value", currentProviderInstance?.Id);
        builder.AddAttribute(32, "class", "form-select form-select");
        builder.AddAttribute(33, "title", (string)localizer["ProviderInstance"]);
        // The null-forgiving operator rests on the caller: RenderFilters runs only when
        // RenderContent found the list non-null and non-empty.
        foreach (var providerInstance in providerInstances!)
        {
            builder.OpenElement(34, "option");
            builder.AddAttribute(35, "value", providerInstance.Id);
            builder.AddContent(36, providerInstance.Alias);
            builder.AddContent(37, " (");
            builder.AddContent(38, providerInstance.Provider.Name);
            builder.AddContent(39, ")");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        if (invoiceTypes is not null && invoiceTypes.Count > 0)
        {
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "col-sm-auto col-6 my-1 ms-2");
            builder.OpenElement(42, "select");
            builder.AddAttribute(43, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleInvoiceTypeChangeEvent));
            // The option values are the InvoiceType names, so the selected name is what
            // currentInvoiceType stores and what GetInvoices receives.
            builder.AddAttribute(44, "value", currentInvoiceType);
            builder.AddAttribute(45, "class", "form-select form-select");
            builder.AddAttribute(46, "title", (string)localizer["InvoiceTypes"]);
            foreach (var invoiceType in invoiceTypes)
            {
                builder.OpenElement(47, "option");
                builder.AddAttribute(48, "value", invoiceType.Name);
                builder.AddContent(49, (string)localizer[invoiceType.Name]);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            // The notice takes sequences 50 to 54 in place of the invoice-type select, which sits
            // on 40 to 49.
            RenderNotice(builder, 50, "NoInvoiceTypesToShowContent");
        }
    }
    /// <summary>
    /// Takes a base sequence and uses it plus the next four numbers for the component, its two
    /// parameters, the child content and the text, so each caller must leave those five numbers
    /// free.
    /// </summary>
    private void RenderNotice(RenderTreeBuilder builder, int sequence, string messageKey)
    {
        builder.OpenComponent<Notice>(sequence);
        builder.AddComponentParameter(sequence + 1, "Type", NoticeType.Info);
        builder.AddComponentParameter(sequence + 2, "AdditionalClasses", "mb-4");
        builder.AddAttribute(sequence + 3, "ChildContent", (RenderFragment)(content =>
            content.AddContent(sequence + 4, (string)localizer[messageKey])));
        builder.CloseComponent();
    }
    private RenderFragment RenderInvoiceRow(InvoiceViewModel invoice) => row =>
    {
        row.OpenElement(75, "td");
        row.AddAttribute(76, "class", "text-gray-600");
        // The date is formatted with the fixed pattern "d MMM yyyy", e.g. 5 Mar 2024, with month
        // names from the current culture.
        row.AddContent(77, invoice.InvoiceDate.ToString("d MMM yyyy"));
        row.CloseElement();
        row.OpenElement(79, "td");
        row.AddAttribute(80, "class", "text-gray-600");
        row.AddContent(81, invoice.Currency);
        row.CloseElement();
        row.OpenElement(83, "td");
        row.AddAttribute(84, "class", "text-gray-600 text-end");
        row.OpenElement(85, "span");
        // The badge CSS class comes from InvoiceStatusMapper, so every status that can reach a row
        // needs an entry there or the indexer lookup fails.
        row.AddAttribute(86, "class", "badge " + InvoiceStatusMapper[invoice.Status]);
        row.AddContent(87, (string)localizer[invoice.Status.Name]);
        row.CloseElement();
        row.CloseElement();

        // Only completed invoices show a subtotal, file details and actions; any other status gets
        // fixed placeholder markup for the rest of the row, and the delegate returns early.
        if (!invoice.Status.Equals(InvoiceStatus.Completed))
        {
            row.AddMarkupContent(131, "<td class=\"text-gray-600 text-end\"><span class=\"no-value\"></span></td>\n");
            row.AddMarkupContent(132, "<td class=\"text-gray-600 text-end\"><span class=\"no-value\"></span></td>\n<td class=\"text-end\"></td>");
            return;
        }

        row.OpenElement(88, "td");
        row.AddAttribute(89, "class", "text-gray-600 text-end");
        // The subtotal is rounded to two decimals before locale and currency formatting;
        // Math.Round with no mode rounds a midpoint to even, so 12.345 becomes 12.34 and 12.355
        // becomes 12.36.
        row.AddContent(90, GetDecimalValueAccordingToUserLocaleAndCurrency(Math.Round(invoice.Subtotal, 2), invoice.Currency));
        row.CloseElement();

        row.OpenElement(92, "td");
        row.AddAttribute(93, "class", "text-gray-600 text-end");
        var fileStatus = invoice.GetFileStatus();
        row.OpenElement(94, "span");
        row.AddAttribute(95, "class", "badge " + FileStatusMapper[fileStatus]);
        row.AddContent(96, (string)localizer[fileStatus.Name]);
        row.CloseElement();
        row.CloseElement();

        row.OpenElement(98, "td");
        row.AddAttribute(99, "class", "text-gray-600 text-end");
        var fileFormat = invoice.GetFileFormat();
        // A blank file format shows the no-value placeholder; otherwise the format is looked up in
        // CultureLanguageMapping for display, so a format missing from that map fails the lookup.
        if (string.IsNullOrWhiteSpace(fileFormat))
        {
            row.AddMarkupContent(100, "<span class=\"no-value\"></span>");
        }
        else
        {
            row.AddContent(101, CultureLanguageMapping[fileFormat]);
        }
        row.CloseElement();

        row.OpenElement(103, "td");
        row.AddAttribute(104, "class", "text-gray-600 text-end");
        var isFileBeingProcessed = invoice.IsFileInQueuedOrProcessingStatus();
        var canGenerateFile = invoice.CanGenerateInvoiceLineItemsFile();
        // The generate button is also shown while a file is queued or processing, but then it is
        // disabled; the download button is offered only when neither case holds and the file can
        // be downloaded.
        if (isFileBeingProcessed || canGenerateFile)
        {
            row.OpenElement(105, "button");
            row.AddAttribute(106, "type", "button");
            // The lambda captures this row's invoice, so each button opens the modal for its own
            // invoice id.
            row.AddAttribute(107, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenGenerateInvoiceFileModal(invoice.Id)));
            // Disabled while this invoice has a request in flight or its file is still being
            // produced, so a second generate request cannot be started from the row.
            row.AddAttribute(108, "disabled", IsSubmittingRequestForInvoice(invoice.Id) || isFileBeingProcessed);
            row.AddAttribute(109, "class", "btn btn-sm btn-primary");
            if (!IsSubmittingRequestForInvoice(invoice.Id))
            {
                row.OpenElement(110, "span");
                row.AddAttribute(111, "class", "indicator-label");
                row.AddContent(112, (string)localizer["Generate file"]);
                row.CloseElement();
            }
            else
            {
                row.OpenElement(113, "span");
                row.AddAttribute(114, "class", "indicator-progress d-flex");
                row.AddContent(115, (string)localizer["Submitting"]);
                row.OpenComponent<SmallSpinner>(117);
                row.CloseComponent();
                row.CloseElement();
            }
            row.CloseElement();
        }
        else if (invoice.CanInvoiceLineItemsFileBeDownloaded())
        {
            row.OpenElement(118, "button");
            row.AddAttribute(119, "type", "button");
            // Passes the invoice type and date along so the downloaded file can be given a name
            // built by InvoiceLineItemsFileViewModel.GetFileName.
            row.AddAttribute(120, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadInvoiceLineItemsFile(invoice.Id, invoice.Type, invoice.InvoiceDate)));
            row.AddAttribute(121, "disabled", IsSubmittingRequestForInvoice(invoice.Id));
            row.AddAttribute(122, "class", "btn btn-sm btn-primary");
            if (!IsSubmittingRequestForInvoice(invoice.Id))
            {
                row.OpenElement(123, "span");
                row.AddAttribute(124, "class", "indicator-label");
                row.AddContent(125, (string)localizer["Download"]);
                row.CloseElement();
            }
            else
            {
                row.OpenElement(126, "span");
                row.AddAttribute(127, "class", "indicator-progress d-flex");
                row.AddContent(128, (string)localizer["Submitting"]);
                row.OpenComponent<SmallSpinner>(130);
                row.CloseComponent();
                row.CloseElement();
            }
            row.CloseElement();
        }
        row.CloseElement();
    };
    /// <summary>
    /// Draws a modal-style overlay over the page from errorResponse; it stays until the OK button
    /// sets showErrorMessage back to false.
    /// </summary>
    private void RenderErrorMessage(RenderTreeBuilder builder)
    {
        builder.OpenElement(134, "div");
        builder.AddAttribute(135, "class", "swal2-container swal2-center swal2-backdrop-show");
        builder.OpenElement(136, "div");
        builder.AddAttribute(137, "class", "swal2-popup swal2-modal swal2-icon-error swal2-show d-grid");
        builder.AddMarkupContent(138, "<div class=\"swal2-icon swal2-error swal2-icon-show d-flex\"><span class=\"swal2-x-mark\"><span class=\"swal2-x-mark-line-left\"></span>\n<span class=\"swal2-x-mark-line-right\"></span></span></div>\n");
        builder.OpenElement(139, "div");
        builder.AddAttribute(140, "class", "swal2-html-container text-center mt-10");
        builder.AddContent(141, errorResponse?.LocalizedDescription);
        // The CorrelationId line is shown only when the error response carries a non-blank id.
        if (!string.IsNullOrWhiteSpace(errorResponse?.CorrelationId))
        {
            builder.OpenElement(142, "div");
            builder.AddAttribute(143, "class", "mt-6 fs-7");
            builder.AddMarkupContent(144, "<span>CorrelationId:</span>\n");
            builder.OpenElement(145, "span");
            builder.AddContent(146, errorResponse.CorrelationId);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.OpenElement(148, "div");
        builder.AddAttribute(149, "class", "swal2-actions");
        builder.OpenElement(150, "button");
        builder.AddAttribute(151, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showErrorMessage = false));
        builder.AddAttribute(152, "type", "button");
        builder.AddAttribute(153, "class", "swal2-confirm btn btn-primary");
        builder.AddContent(154, (string)localizer["OkMessage"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
    protected override async Task OnInitializedAsync()
    {
        // Order matters: role and context id must be read, and ResellerId or CustomerId set from
        // them, before permissions are checked and before invoice types and provider instances are
        // chosen, because all of these read those ids.
        permissions = await FetchPermissions();

        userRole = UserRole.FromName(await claimsTokenService.GetUserRole());
        Guid? userContextId = await claimsTokenService.GetUserContextId();
        if (userRole?.Equals(UserRole.Reseller) ?? false)
        {
            // A reseller user is always scoped to its own reseller id, whatever the route
            // parameter said; the Value access expects the reseller role to come with a context
            // id.
            ResellerId = userContextId!.Value;
        }
        if (userRole?.Equals(UserRole.Customer) ?? false)
        {
            CustomerId = userContextId;
        }

        // After the two assignments above, the reseller and customer checks in
        // ValidatePagePermissions compare the context id with the value just copied from it.
        ValidatePagePermissions(permissions, requiredPermission, userRole, userContextId);

        SetInvoiceTypes();

        tableColumnHeaders = BuildTableHeaderColumns();
        // Only instances whose provider name equals defaultProviderInstanceName are kept, then
        // reseller and customer membership narrow the list further.
        providerInstances = (await providersService.GetAllProviderInstances(ComponentCancellationToken))
                .Where(pi => pi.Provider.Name.Equals(defaultProviderInstanceName))
                .ToList();
        providerInstances = await FilterResellerProviderInstancesAsync(providerInstances);
        providerInstances = await FilterCustomerProviderInstancesAsync(providerInstances);
        // The list is already limited to the default provider name, so a non-empty list yields its
        // first element here; an empty list yields null, and FetchInvoices then loads nothing.
        currentProviderInstance = SelectDefaultProviderInstance(providerInstances!, defaultProviderInstanceName);
        // Breadcrumbs appear for the unscoped view and for a reseller user on its own reseller
        // view; any customer-scoped view hides them. E.g. a reseller user has ResellerId set and
        // CustomerId null, so the flag is true.
        shouldDefineBreadcrumbs = (ResellerId == null && CustomerId == null) || (ResellerId != null && CustomerId == null && (userRole?.Equals(UserRole.Reseller) ?? false));
        isInitializing = false;
    }
    /// <summary>
    /// Applies only when a reseller is given without a customer; with a customer id the narrowing
    /// is left to FilterCustomerProviderInstancesAsync, and a null input list is returned as is.
    /// </summary>
    private async Task<List<ProviderInstanceViewModel>?> FilterResellerProviderInstancesAsync(List<ProviderInstanceViewModel>? providersInstances)
    {
        var filteredProviderInstances = providersInstances;
        if (providersInstances is not null)
        {
            if (ResellerId is not null)
            {
                if (CustomerId is null)
                {
                    //Check if the given ResellerId exists
                    var reseller = await resellersService.GetResellerById(ResellerId!.Value, ComponentCancellationToken);

                    // An unknown reseller, or one with no ProviderResellers, sends the user to
                    // PageNotFound and returns an empty list so the page shows the no-provider
                    // notice.
                    if (reseller?.ProviderResellers is null)
                    {
                        navigationManager.NavigateTo("/PageNotFound", forceLoad: false, replace: false);
                        return [];
                    }

                    // A new list is built, so the list passed in is not modified; only instances
                    // the reseller has a ProviderReseller for are copied.
                    filteredProviderInstances = [];

                    foreach (var providerInstance in providersInstances)
                    {
                        if (providerInstance is not null && reseller!.HasProviderResellerByProviderInstanceId(providerInstance.Id))
                        {
                            filteredProviderInstances.Add(providerInstance);
                        }
                    }
                }
            }
        }
        return filteredProviderInstances;
    }
    private async Task<List<ProviderInstanceViewModel>?> FilterCustomerProviderInstancesAsync(List<ProviderInstanceViewModel>? providersInstances)
    {
        var filteredProviderInstances = providersInstances;
        if (providersInstances is not null)
        {
            if (CustomerId is not null)
            {
                //Check if the given CustomerId exists
                var customer = await customersService.GetCustomerById(CustomerId!.Value, ResellerId, ComponentCancellationToken);

                // A missing customer, or one with no ProviderCustomers, redirects to PageNotFound
                // and yields an empty list, which hides the filters and table.
                if (customer?.ProviderCustomers is null)
                {
                    navigationManager.NavigateTo("/PageNotFound", forceLoad: false, replace: false);
                    return [];
                }

                filteredProviderInstances = [];

                foreach (var providerInstance in providersInstances)
                {
                    if (providerInstance is not null && customer!.HasProviderCustomerByProviderInstanceId(providerInstance.Id))
                    {
                        filteredProviderInstances.Add(providerInstance);
                    }
                }
            }
        }
        return filteredProviderInstances;
    }
    private async Task<HashSet<string>> FetchPermissions()
    {
        return await claimsTokenService.GetPermissions();
    }
    /// <summary>
    /// Receives the invoice id and type from the GenerateInvoiceFile modal; the id is in the
    /// in-flight set only while the service call is awaited.
    /// </summary>
    private async Task GenerateInvoiceLineItemsFile((Guid invoiceId, string invoiceType) properties)
    {
        invoicesWithRequestBeingSubmitted.Add(properties.invoiceId);
        var response = await invoicesService.GenerateInvoiceLineItemsFile(properties.invoiceId, ResellerId, CustomerId, properties.invoiceType, ComponentCancellationToken);
        invoicesWithRequestBeingSubmitted.Remove(properties.invoiceId);

        // On success the table goes back to page one so the invoice's new file status is shown.
        if (response.IsSuccessStatusCode)
        {
            //Refresh the page
            await tableComponent!.FetchItems(pageNumber: 1);
        }
        else
        {
            //Handle reading validation errors
            errorResponse = await ErrorResponseViewModel.ReadFromAsync(response);
            // The response's description is replaced by a localized message, while its other
            // fields such as CorrelationId are kept for the overlay.
            errorResponse.LocalizedDescription = localizer["ErrorGeneratingInvoiceLineItemsFile"];
            showErrorMessage = true;
        }
    }
    private bool IsSubmittingRequestForInvoice(Guid invoiceId)
    {
        return invoicesWithRequestBeingSubmitted.Contains(invoiceId);
    }
    /// <summary>
    /// Asks the invoices service for the file's location, fetches the file from that URL with the
    /// named ExternalFilesClient, and streams it to the triggerFileDownloadWithRename JavaScript
    /// function under a name built from the invoice type and date.
    /// </summary>
    private async Task DownloadInvoiceLineItemsFile(Guid invoiceId, string invoiceType, DateTime invoiceDate)
    {
        invoicesWithRequestBeingSubmitted.Add(invoiceId);
        try
        {
            var response = await invoicesService.DownloadInvoiceLineItemsFile(invoiceId, ResellerId, CustomerId, ComponentCancellationToken);

            if (response.IsSuccessStatusCode)
            {
                var fileUrl = await response.Content.ReadFromJsonAsync<InvoiceLineItemsFileViewModel>();

                // A success response with a blank location does nothing: no download and no error
                // overlay.
                if (!string.IsNullOrWhiteSpace(fileUrl!.Location))
                {
                    var stream = await httpClientFactory.CreateClient("ExternalFilesClient")
                            .GetStreamAsync(fileUrl!.Location, ComponentCancellationToken);

                    // The stream reference is disposed when this block ends, after the JavaScript
                    // call has been awaited.
                    using var streamRef = new DotNetStreamReference(stream: stream);
                    await jsRuntime.InvokeVoidAsync("triggerFileDownloadWithRename", InvoiceLineItemsFileViewModel.GetFileName(invoiceType, invoiceDate), streamRef);
                }
            }
            else
            {
                //Handle reading errors
                errorResponse = await response.Content.ReadFromJsonAsync<ErrorResponseViewModel>();
                errorResponse.LocalizedDescription = localizer["ErrorDownloadingInvoiceLineItemsFile"];
                showErrorMessage = true;
            }
        }
        catch (Exception) when (!ComponentCancellationToken.IsCancellationRequested)
        {
            errorResponse = new ErrorResponseViewModel { LocalizedDescription = localizer["ErrorDownloadingInvoiceLineItemsFile"] };
            showErrorMessage = true;
        }
        finally
        {
            // Runs in every outcome, so the row's button is enabled again even after an error.
            invoicesWithRequestBeingSubmitted.Remove(invoiceId);
        }
    }
    /// <summary>
    /// Prefers the first instance whose provider name matches the given name and falls back to the
    /// first element; null or empty input returns null.
    /// </summary>
    private ProviderInstanceViewModel? SelectDefaultProviderInstance(List<ProviderInstanceViewModel> providerInstances, string defaultProviderInstanceName)
    {
        if (providerInstances is null || providerInstances.Count == 0)
        {
            return null;
        }

        var defaultProviderInstance = providerInstances.FirstOrDefault(instance => instance.Provider.Name.Equals(defaultProviderInstanceName));
        if (defaultProviderInstance is not null)
        {
            return defaultProviderInstance;
        }

        //Return the first element of the collection if there isn't a default one
        return providerInstances.First();
    }
    private async Task HandleProviderInstanceChangeEvent(ChangeEventArgs changeEvent)
    {
        if (changeEvent is null || changeEvent.Value is null)
        {
            return;
        }
        // The option value is parsed as a Guid; if no instance has that id,
        // currentProviderInstance becomes null and FetchInvoices skips loading.
        currentProviderInstance = providerInstances!.SingleOrDefault(x => x!.Id!.Equals(Guid.Parse(changeEvent.Value.ToString()!)))!;
        //Clean the table's continuation tokens
        tableComponent!.ClearContinuationTokens();
        await tableComponent!.FetchItems(pageNumber: 1);
    }
    private async Task HandleInvoiceTypeChangeEvent(ChangeEventArgs evt)
    {
        if (evt is null || evt.Value is null)
        {
            return;
        }
        // The option value is kept as a string and sent unchanged as the type filter.
        currentInvoiceType = evt.Value.ToString()!;
        //Clean the table's continuation tokens
        tableComponent!.ClearContinuationTokens();
        await tableComponent!.FetchItems(pageNumber: 1);
    }
    /// <summary>
    /// The seven headers line up with the cells RenderInvoiceRow writes for a completed invoice;
    /// the last three have no property name, and only Date is built with true as its fourth
    /// argument.
    /// </summary>
    private List<TableColumnHeaderModel> BuildTableHeaderColumns()
    {
        return new List<TableColumnHeaderModel> {
            TableColumnHeaderModel.CreateNew(
                localizer["Date"], nameof(InvoiceViewModel.Timestamp), "min-w-100px", true, false),
            TableColumnHeaderModel.CreateNew(
                localizer["Currency"], nameof(InvoiceViewModel.Currency), "min-w-70px", false, false),
            TableColumnHeaderModel.CreateNew(
                localizer["Status"], nameof(InvoiceViewModel.Status), "min-w-80px text-end", false, false),
            TableColumnHeaderModel.CreateNew(
                localizer["Subtotal"], nameof(InvoiceViewModel.Subtotal), "min-w-80px text-end", false, false),
            TableColumnHeaderModel.CreateNew(
                localizer["FileStatus"], string.Empty, "min-w-100px text-end", false, false),
            TableColumnHeaderModel.CreateNew(
                localizer["FileFormat"], string.Empty, "min-w-100px text-end", false, false),
            TableColumnHeaderModel.CreateNew(
                localizer["Actions"], string.Empty, "text-end min-w-100px ", false, false)
        };
    }

    private async Task FetchInvoices(TableRequestArgs tableRequestArgs)
    {
        // Nothing is fetched when no provider instance is selected, so invoices keeps its previous
        // value.
        if (tableRequestArgs is not null && currentProviderInstance is not null)
        {
            invoices = await invoicesService.GetInvoices(
                            providerInstanceId: currentProviderInstance!.Id,
                            type: currentInvoiceType,
                            tableRequestArgs.PageNumber,
                            tableRequestArgs.PageSize,
                            tableRequestArgs.SortFilter,
                            ResellerId,
                            CustomerId,
                            ComponentCancellationToken);
        }
    }
    /// <summary>
    /// A missing permission or role redirects to Forbidden and stops; otherwise customer and
    /// reseller users are redirected when their context id differs from the CustomerId or
    /// ResellerId in use.
    /// </summary>
    private void ValidatePagePermissions(HashSet<string> userPermissions, string requiredPermission, UserRole? role, Guid? userContextId)
    {
        if (userPermissions is null || requiredPermission is null || !userPermissions.Contains(requiredPermission) || role is null)
        {
            navigationManager.NavigateTo("/Forbidden", forceLoad: false, replace: false);
            return;
        }
        if (role!.Equals(UserRole.Customer) && !userContextId!.Equals(CustomerId))
        {
            navigationManager.NavigateTo("/Forbidden", forceLoad: false, replace: false);
        }
        if (role!.Equals(UserRole.Reseller) && !userContextId!.Equals(ResellerId))
        {
            navigationManager.NavigateTo("/Forbidden", forceLoad: false, replace: false);
        }
    }
    /// <summary>
    /// Customer views offer only the OneTime and License types; every other view gets the full
    /// InvoiceType list.
    /// </summary>
    private void SetInvoiceTypes()
    {
        if (CustomerId is not null)
        {
            invoiceTypes = new List<InvoiceType>
            {
                InvoiceType.OneTime,
                InvoiceType.License
            };
            return;
        }
        invoiceTypes = [.. InvoiceType.List()];
    }
    /// <summary>
    /// Opens the modal for this invoice; generation starts only when the modal raises
    /// GenerateInvoiceFileEvent.
    /// </summary>
    private void OpenGenerateInvoiceFileModal(Guid invoiceId)
    {
        generateInvoiceFileComponent.OpenModal(invoiceId);
    }
}
