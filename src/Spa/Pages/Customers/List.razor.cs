/*
 * Renders the customer list page as a hand-built Blazor render tree: a subheader when no reseller
 * is given, a card with search and toolbar, a paged table of customers, a relationship modal and a
 * delete modal. OnInitializedAsync loads permissions, the user role, the column headers and the
 * provider instances, then clears isInitializing so the card and table render. The table pulls
 * data through FetchCustomers, which reads the shared searchValue and searchField set by the
 * search box and select. Row cells, the expandable-row test and the expanded details all depend on
 * userRole, permissions and providerInstances.
 */
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.ViewModels;
using BaseRazorClassLibrary.ViewModels.Customers;
using Generic.RazorClassLibrary.Partials.Customers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.RazorClassLibrary.Partials.Customers;
using Spa.Pages.Customers.Partials;
using Spa.Services;
using Spa.ViewModels.Providers;
using BaseRazorClassLibrary.ViewModels.Providers;
using Spa.Pages.Customers.Partials;

namespace Spa.Pages.Customers;

[Layout(typeof(PrivateLayout))]
[Route("/Customers")]
public class List : ComponentWithCancellationToken
{
	/// <summary>
	/// When null or whitespace, the page works at top level and shows its own subheader. Otherwise
	/// it must parse as a Guid, because FetchCustomers calls Guid.Parse on it.
	/// </summary>
	[Parameter]
	public string? ResellerId { get; set; }
	/// <summary>
	/// Set by the reference capture when the table renders. The search box and select that call
	/// FetchItems on it render inside the same block, so they only exist once it is assigned.
	/// </summary>
	private Table<CustomerViewModel> tableComponent = null!;
	private UserRole userRole = null!;
	/// <summary>
	/// Replaced on every fetch and passed to the table as Items. It stays null until the table's
	/// first fetch completes.
	/// </summary>
	private PagedCollection<CustomerViewModel> customers = null!;
	/// <summary>
	/// Null until the first search, so SearchCustomers treats its first call as a change and always
	/// fetches.
	/// </summary>
	private string? searchValue;
	private SortFilter defaultSortFilter = null!;
	private List<TableColumnHeaderModel> tableColumnHeaders = null!;
	private HashSet<string> permissions = null!;
	private bool creatingCustomerRelationship = false;

	[Inject]
	private IClaimsTokenService claimsTokenService { get; set; } = null!;
	[Inject]
	private NavigationManager NavigationManager { get; set; } = null!;
	[Inject]
	private IProvidersService providersService { get; set; } = null!;
	[Inject]
	private ICustomersService customersService { get; set; } = null!;
	[Inject]
	private IStringLocalizer<BaseRazorClassLibrary.Shared.ResourceFiles.Resources> localizer { get; set; } = null!;
	/// <summary>
	/// Holds the value of the chosen search option, passed to GetCustomers as the field to search
	/// in. It starts on the company name, matching the first option.
	/// </summary>
	private string searchField = "Company.Name";
	private bool isInitializing = true;
	/// <summary>
	/// Keyed by provider instance Id. It starts empty, so no row counts as expandable until
	/// OnInitializedAsync fills it.
	/// </summary>
	private Dictionary<Guid, ProviderInstanceViewModel> providerInstances = new();
	private Delete deleteComponent = null!;

	/// <summary>
	/// Inline SVG icon markup added after the localized Actions label in each row's menu button.
	/// </summary>
	private const string ActionsIconMarkup =
		"<span class=\"svg-icon svg-icon-5 m-0\"><svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M11.4343 12.7344L7.25 8.55005C6.83579 8.13583 6.16421 8.13584 5.75 8.55005C5.33579 8.96426 5.33579 9.63583 5.75 10.05L11.2929 15.5929C11.6834 15.9835 12.3166 15.9835 12.7071 15.5929L18.25 10.05C18.6642 9.63584 18.6642 8.96426 18.25 8.55005C17.8358 8.13584 17.1642 8.13584 16.75 8.55005L12.5657 12.7344C12.2533 13.0468 11.7467 13.0468 11.4343 12.7344Z\" fill=\"currentColor\"></path></svg></span>";

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// Only the top-level page shows its own subheader with the title and breadcrumb.
		if (string.IsNullOrWhiteSpace(ResellerId))
		{
			builder.OpenComponent<Subheader>(0);
			builder.AddComponentParameter(1, "Title", (string)localizer["CustomersList"]);
			builder.AddComponentParameter(2, "BreadCrumb", (RenderFragment)(breadCrumb =>
			{
				breadCrumb.OpenElement(0, "ul");
				breadCrumb.AddAttribute(1, "class", "breadcrumb breadcrumb-custom text-muted fs-7 fw-bold");
				breadCrumb.OpenElement(2, "li");
				breadCrumb.AddAttribute(3, "class", "breadcrumb-item text-dark");
				breadCrumb.AddContent(4, (string)localizer["Customers"]);
				breadCrumb.CloseElement();
				breadCrumb.CloseElement();
			}));
			builder.CloseComponent();
		}

		// The card and table wait for OnInitializedAsync to set the headers, role and permissions
		// that row rendering reads.
		if (!isInitializing)
		{
			builder.OpenElement(10, "div");
			builder.AddAttribute(11, "id", "kt_app_content");
			builder.AddAttribute(12, "class", "app-content flex-column-fluid");
			builder.OpenElement(13, "div");
			builder.AddAttribute(14, "id", "kt_app_content_container");
			builder.AddAttribute(15, "class", "app-container container-xxl");
			builder.OpenElement(16, "div");
			builder.AddAttribute(17, "class", "card");

			BuildCardHeader(builder);

			builder.OpenElement(18, "div");
			builder.AddAttribute(19, "class", "card-body pt-0");
			builder.OpenComponent<Table<CustomerViewModel>>(20);
			builder.AddComponentParameter(21, "Items", customers);
			builder.AddComponentParameter(22, "DefaultSortFilter", defaultSortFilter);
			// The table calls this to load each page, so paging, sorting, searching and refreshes
			// all go through FetchCustomers.
			builder.AddComponentParameter(23, "FetchItemsEventCallback", EventCallback.Factory.Create<TableRequestArgs>(this, FetchCustomers));
			builder.AddComponentParameter(24, "TableColumnHeaders", tableColumnHeaders);
			builder.AddComponentParameter(25, "TableHeaderCssClasses", "text-start text-gray-400 fw-bolder fs-7 text-uppercase gs-0");
			builder.AddComponentParameter(26, "IsExpandableRow", (Func<CustomerViewModel, bool>)IsExpandableRow);
			// Each customer maps to a fragment that writes its cells. These must match
			// tableColumnHeaders: name, Relationships for CSP users only, then Actions.
			builder.AddComponentParameter(27, "RowTemplate", (RenderFragment<CustomerViewModel>)(customer => row => BuildCustomerRow(row, customer)));
			builder.AddComponentParameter(28, "ExpandedRowTemplate", (RenderFragment<CustomerViewModel>)(customer => details => BuildProviderCustomerDetails(details, customer)));
			builder.AddComponentReferenceCapture(29, reference => tableComponent = (Table<CustomerViewModel>)reference);
			builder.CloseComponent();
			builder.CloseElement();

			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();

			// Set by the toolbar button and cleared by the modal's ModalClosed callback. Blazor
			// re-renders after each handler, so the overlay appears and disappears without an
			// explicit StateHasChanged.
			if (creatingCustomerRelationship)
			{
				builder.OpenElement(30, "div");
				builder.AddAttribute(31, "class", "swal2-container swal2-center swal2-backdrop-show");
				builder.OpenComponent<Microsoft.RazorClassLibrary.Pages.CreateCustomerRelationship>(32);
				builder.AddComponentParameter(33, "ResellerId", ResellerId);
				builder.AddComponentParameter(34, "ModalClosed", EventCallback.Factory.Create(this, CloseCreateCustomerRelationship));
				builder.CloseComponent();
				builder.CloseElement();
			}
		}

		// Rendered outside the initialization check, so deleteComponent is captured on the first
		// render. After a deletion it calls RefreshItems to reload the table.
		builder.OpenComponent<Delete>(40);
		builder.AddComponentParameter(41, "CustomerDeletedEventCallback", EventCallback.Factory.Create(this, RefreshItems));
		builder.AddComponentReferenceCapture(42, reference => deleteComponent = (Delete)reference);
		builder.CloseComponent();
	}

	/// <summary>
	/// Builds the search area and the create/import toolbar. The search input reports through
	/// SearchCustomers, and the field select reports through ChangeSearchField.
	/// </summary>
	private void BuildCardHeader(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "card-header border-0 pt-6");

		builder.OpenElement(2, "div");
		builder.AddAttribute(3, "class", "card-title mw-100 col-12 w-sm-unset");
		builder.OpenComponent<SearchBox>(4);
		builder.AddComponentParameter(5, "SearchPlaceholder", (string)localizer["SearchBy"]);
		builder.AddComponentParameter(6, "SearchEventCallback", EventCallback.Factory.Create<string>(this, SearchCustomers));
		builder.AddComponentParameter(7, "InputCssClasses", "form-control w-200px ps-2");
		builder.AddComponentParameter(8, "SearchByElement", (RenderFragment)(searchBy =>
		{
			searchBy.OpenElement(0, "select");
			searchBy.AddAttribute(1, "class", "form-select w-175px");
			searchBy.AddAttribute(2, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ChangeSearchField));
			searchBy.AddAttribute(3, "value", searchField);
			AddSearchFieldOption(searchBy, 4, "Company.Name", "CompanyName");
			AddSearchFieldOption(searchBy, 5, "Domain", "Domain");
			AddSearchFieldOption(searchBy, 6, "InternalIdentifier", "InternalIdentifier");
			AddSearchFieldOption(searchBy, 7, "ProviderCustomerId", "ProviderCustomerId");
			searchBy.CloseElement();
		}));
		builder.CloseComponent();
		builder.CloseElement();

		builder.OpenElement(10, "div");
		// The toolbar is still rendered without Customer.Create permission. HideComponent only
		// adds d-none to hide it with CSS.
		builder.AddAttribute(11, "class", "card-toolbar col-12 w-sm-unset mw-100 " + HideComponent("Customer.Create"));
		builder.OpenElement(12, "div");
		builder.AddAttribute(13, "class", "d-flex flex-column flex-sm-row col-12 w-sm-unset justify-content-end gap-3 gap-sm-6");

		builder.OpenElement(14, "button");
		builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateCustomerRelationship));
		builder.AddAttribute(16, "class", "btn btn-light-primary col-12 w-sm-unset");
		builder.AddContent(17, (string)localizer["CreateCustomerRelationship"]);
		builder.CloseElement();

		builder.OpenElement(18, "a");
		builder.AddAttribute(19, "class", "btn btn-light-primary col-12 w-sm-unset");
		builder.AddAttribute(20, "href", GetImportCustomerUrl());
		builder.AddMarkupContent(21, "<i class=\"ki-duotone ki-exit-down fs-2\"><span class=\"path1\"></span><span class=\"path2\"></span></i>");
		builder.AddContent(22, (string)localizer["ImportCustomer"]);
		builder.CloseElement();

		builder.OpenElement(23, "a");
		builder.AddAttribute(24, "class", "btn btn-primary col-12 w-sm-unset");
		builder.AddAttribute(25, "href", GetCreateCustomerUrl());
		builder.AddMarkupContent(26, "<i class=\"ki-duotone ki-plus fs-2\"></i>");
		builder.AddContent(27, (string)localizer["CreateCustomer"]);
		builder.CloseElement();

		builder.CloseElement();
		builder.CloseElement();

		builder.CloseElement();
	}

	/// <summary>
	/// OpenRegion gives each option its own sequence scope, so the inner numbers can restart at 0
	/// on every call. The option value is the field path sent to the service, and the label comes
	/// from the resource key.
	/// </summary>
	private void AddSearchFieldOption(RenderTreeBuilder builder, int sequence, string value, string resourceKey)
	{
		builder.OpenRegion(sequence);
		builder.OpenElement(0, "option");
		builder.AddAttribute(1, "value", value);
		builder.AddContent(2, (string)localizer[resourceKey]);
		builder.CloseElement();
		builder.CloseRegion();
	}

	/// <summary>
	/// Writes the cells of one customer row. The role and permission checks here must stay in line
	/// with the headers built in OnInitializedAsync.
	/// </summary>
	private void BuildCustomerRow(RenderTreeBuilder builder, CustomerViewModel customer)
	{
		builder.OpenElement(0, "td");
		builder.OpenComponent<NavLink>(1);
		builder.AddComponentParameter(2, "href", GetCustomerAccountUrl(customer.Id));
		builder.AddComponentParameter(3, "Match", NavLinkMatch.All);
		builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(link =>
		{
			link.OpenElement(0, "div");
			link.AddAttribute(1, "class", "d-flex flex-column");
			link.OpenElement(2, "div");
			link.AddAttribute(3, "class", "text-gray-800 text-hover-primary");
			link.AddContent(4, customer.CompanyName);
			link.CloseElement();
			link.OpenElement(5, "div");
			link.AddAttribute(6, "class", "fw-normal fs-7 text-muted");
			link.AddContent(7, customer.InternalIdentifier);
			link.CloseElement();
			link.CloseElement();
		}));
		builder.CloseComponent();
		builder.CloseElement();

		// The same CSP check adds the Relationships header, so the cell and column counts stay
		// equal.
		if (userRole.Equals(UserRole.CSP))
		{
			// Associations with a ResellerId show their name, and those without show the localized
			// "Direct". For example, one reseller association named A plus one direct association
			// gives "A, Direct".
			var relationships = string.Join(", ", customer.CustomerAssociations
				.Select(association => association.ResellerId.HasValue ? association.Name : (string)localizer["Direct"])
				.ToList());

			builder.OpenElement(10, "td");
			builder.AddAttribute(11, "class", "text-gray-600");
			builder.OpenElement(12, "span");
			builder.AddAttribute(13, "data-bs-toggle", "tooltip");
			builder.AddAttribute(14, "data-bs-placement", "top");
			builder.AddAttribute(15, "title", relationships);
			builder.AddContent(16, relationships);
			builder.CloseElement();
			builder.CloseElement();
		}

		builder.OpenElement(20, "td");
		builder.AddAttribute(21, "class", "text-end");

		builder.OpenElement(22, "a");
		builder.AddAttribute(23, "id", "kt_customer_list_menu");
		builder.AddAttribute(24, "class", "btn btn-sm btn-light btn-active-light-primary");
		builder.AddAttribute(25, "data-kt-menu-trigger", "click");
		builder.AddAttribute(26, "data-kt-menu-placement", "bottom-end");
		builder.AddContent(27, (string)localizer["Actions"]);
		builder.AddMarkupContent(28, ActionsIconMarkup);
		builder.CloseElement();

		builder.OpenElement(29, "div");
		builder.AddAttribute(30, "class", "menu menu-sub menu-sub-dropdown menu-column menu-rounded menu-gray-600 menu-state-bg-light-primary fw-bold fs-7 w-175px py-4");
		builder.AddAttribute(31, "data-kt-menu", "true");

		// Subscriptions and GDAP appear for every user who can see the list. The extra entries
		// below depend on Customer.Manage and the role.
		AddMenuLink(builder, 32, GetCustomerAccountUrl(customer.Id) + "/Subscriptions", "Subscriptions");
		AddMenuLink(builder, 33, GetCustomerAccountUrl(customer.Id) + "/GDAP", "GDAP");

		if (permissions.Contains("Customer.Manage") && !userRole.Equals(UserRole.Customer))
		{
			AddMenuLink(builder, 34, GetCustomerAccountUrl(customer.Id) + "/ServiceManagement", "ServiceManagement");
		}

		if (permissions.Contains("Customer.Manage") && userRole.Equals(UserRole.CSP))
		{
			builder.OpenElement(35, "div");
			builder.AddAttribute(36, "class", "menu-item px-3");
			builder.OpenElement(37, "a");
			// The lambda captures this row's customer, so the delete modal opens for the clicked
			// row.
			builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteCustomer(customer)));
			builder.AddAttribute(39, "class", "menu-link px-3");
			builder.AddContent(40, (string)localizer["Delete"]);
			builder.CloseElement();
			builder.CloseElement();
		}

		builder.CloseElement();
		builder.CloseElement();
	}

	/// <summary>
	/// Adds one localized menu entry inside its own region, so callers pass just one sequence
	/// number per entry.
	/// </summary>
	private void AddMenuLink(RenderTreeBuilder builder, int sequence, string href, string resourceKey)
	{
		builder.OpenRegion(sequence);
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "menu-item px-3");
		builder.OpenElement(2, "a");
		builder.AddAttribute(3, "href", href);
		builder.AddAttribute(4, "class", "menu-link px-3");
		builder.AddContent(5, (string)localizer[resourceKey]);
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseRegion();
	}

	/// <summary>
	/// Lists the provider customers that GetDetailableProviderCustomers keeps, each rendered with
	/// the component for its provider name.
	/// </summary>
	private void BuildProviderCustomerDetails(RenderTreeBuilder builder, CustomerViewModel customer)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "px-8");

		var providerCustomers = GetDetailableProviderCustomers(customer);

		for (var index = 0; index < providerCustomers.Count; index++)
		{
			var (providerCustomer, providerInstance) = providerCustomers[index];

			if (providerInstance.Provider.Name == "Microsoft")
			{
				builder.OpenComponent<ProviderCustomerTableDetails>(2);
				builder.AddComponentParameter(3, "ProviderCustomer", providerCustomer);
				builder.AddComponentParameter(4, "Provider", providerInstance.Provider);
				builder.AddComponentParameter(5, "ProviderInstanceAlias", providerInstance.Alias);
				builder.CloseComponent();
			}
			else if (providerInstance.Provider.Name.Equals("Generic"))
			{
				builder.OpenComponent<GenericProviderCustomerTableDetails>(6);
				builder.AddComponentParameter(7, "ProviderCustomer", providerCustomer);
				builder.AddComponentParameter(8, "Provider", providerInstance.Provider);
				builder.AddComponentParameter(9, "ProviderInstanceAlias", providerInstance.Alias);
				builder.CloseComponent();
			}

			// Separators go only between entries. For example, three entries get two separators
			// and one entry gets none.
			if (index < providerCustomers.Count - 1)
			{
				builder.AddMarkupContent(10, "<div class=\"separator separator-dashed my-4\"></div>");
			}
		}

		builder.CloseElement();
	}

	/// <summary>
	/// Runs once before the page shows its content. The order matters because the headers and the
	/// row cells both read userRole.
	/// </summary>
	protected override async Task OnInitializedAsync()
	{
		permissions = await claimsTokenService.GetPermissions();

		if (!permissions.Contains("Customer.View"))
		{
			// forceLoad is false, so this is client-side navigation to the Forbidden page.
			NavigationManager.NavigateTo("/Forbidden", false);
		}

		defaultSortFilter = SortFilter.CreateNew("Company.Name");

		// Company name is the only header given a sort field. Relationships and Actions pass an
		// empty field.
		tableColumnHeaders = [
			TableColumnHeaderModel.CreateNew(localizer["CompanyName"], "Company.Name", "min-w-125px", true),
		];

		userRole = UserRole
			.FromName(await claimsTokenService.GetUserRole());

		if (userRole.Equals(UserRole.CSP))
		{
			tableColumnHeaders.Add(TableColumnHeaderModel
				.CreateNew(localizer["Relationships"], string.Empty, "min-w-125px"));
		}

		tableColumnHeaders.Add(TableColumnHeaderModel
				.CreateNew(localizer["Actions"], string.Empty, "text-end min-w-70px"));

		// Cleared before the provider instances load, so rows can render while providerInstances
		// is still empty. Until then, no row is expandable.
		isInitializing = false;

		var providerInstancesListed = await providersService.GetAllProviderInstances(this.ComponentCancellationToken);

		// ToDictionary throws if two instances share an Id.
		providerInstances = providerInstancesListed.ToDictionary(pi => pi.Id);

		// Re-renders so rows are re-evaluated for expansion once the dictionary is filled.
		StateHasChanged();
	}

	/// <summary>
	/// Fetches only when the text changes. For example, searching "abc" twice in a row triggers one
	/// fetch, while the first search always fetches because searchValue starts null.
	/// </summary>
	public async Task SearchCustomers(string searchValue)
	{
		if (this.searchValue is null || !this.searchValue.Equals(searchValue))
		{
			this.searchValue = searchValue;
			await tableComponent.FetchItems();
		}
	}

	/// <summary>
	/// Stores the page from the service in customers, which the table receives as Items on the next
	/// render. Null arguments leave the current page unchanged.
	/// </summary>
	private async Task FetchCustomers(TableRequestArgs tableRequestArgs)
	{
		if (tableRequestArgs != null)
		{
			Guid? resellerId = null;

			// A null resellerId asks for customers without a reseller filter. A non-GUID
			// ResellerId makes Guid.Parse throw a FormatException.
			if(!string.IsNullOrWhiteSpace(ResellerId))
				resellerId = Guid.Parse(ResellerId);

			customers = await customersService.GetCustomers(
				tableRequestArgs.PageNumber,
				searchValue,
				searchField,
				tableRequestArgs.PageSize,
				tableRequestArgs.SortFilter,
				base.ComponentCancellationToken,
				resellerId);
		}
	}

	private string GetCreateCustomerUrl()
	{
		if (string.IsNullOrWhiteSpace(ResellerId))
			return "/Customers/Create";

		return $"/Resellers/{ResellerId}/Customers/Create";
	}

	private string GetImportCustomerUrl()
	{
		if (string.IsNullOrWhiteSpace(ResellerId))
			return "/Customers/Import";

		return $"/Resellers/{ResellerId}/Customers/Import";
	}

	/// <summary>
	/// Used for the name link and as the base of every menu link. For example, the Subscriptions
	/// entry appends "/Subscriptions" to it.
	/// </summary>
	private string GetCustomerAccountUrl(Guid customerId)
	{
		if (string.IsNullOrWhiteSpace(ResellerId))
		{
			return $"/Customers/{customerId.ToString()}";
		}

		return $"Resellers/{ResellerId}/Customers/{customerId.ToString()}";
	}

	/// <summary>
	/// Returns a CSS class and not a flag, so it can be appended straight to a class attribute.
	/// </summary>
	private string HideComponent(string permission)
	{
		if (claimsTokenService.IsAuthorized(permissions, [ permission ]))
			return string.Empty;

		return "d-none";
	}

	/// <summary>
	/// Uses the same filter as the expanded template, so a row expands only when there is at least
	/// one details component to show.
	/// </summary>
	private bool IsExpandableRow(CustomerViewModel customer)
	{
		var providerCustomers = GetDetailableProviderCustomers(customer);

		return providerCustomers.Count > 0;
	}

	/// <summary>
	/// Keeps provider customers whose status is Success and whose provider instance is known and
	/// named Microsoft or Generic. It pairs each one with that instance. GetValueOrDefault cannot
	/// return null here because ContainsKey was checked first.
	/// </summary>
	private List<(ProviderCustomerViewModel, ProviderInstanceViewModel)> GetDetailableProviderCustomers(CustomerViewModel customer)
	{
		return customer.ProviderCustomers.Select(p => p.Value)
			.Where(p => p.Status.Equals(EntityStatus.Success) && this.providerInstances.ContainsKey(p.ProviderInstanceId))
			.Select(p => (p, this.providerInstances.GetValueOrDefault(p.ProviderInstanceId)))
			.Where(tuple => tuple.Item2.Provider.Name == "Microsoft" || tuple.Item2.Provider.Name.Equals("Generic"))
			.ToList();
	}

	/// <summary>
	/// Null events or values are ignored. Otherwise the selected option value becomes the search
	/// field, and the current search text is rerun against it.
	/// </summary>
	private async Task ChangeSearchField(ChangeEventArgs e)
	{
		if (e is not null && e.Value is not null)
		{
			searchField = e.Value.ToString()!;
			await tableComponent.FetchItems();
		}
	}

	private void CreateCustomerRelationship()
	{
		creatingCustomerRelationship = true;
	}

	private void CloseCreateCustomerRelationship()
	{
		creatingCustomerRelationship = false;
	}

	/// <summary>
	/// Reloads the table through FetchItems, which goes back through FetchCustomers with the
	/// table's own paging and sort.
	/// </summary>
	private async Task RefreshItems()
	{
		await tableComponent.FetchItems();
	}

	/// <summary>
	/// Hands the customer to the Delete component, which shows its modal. Completion comes back
	/// through CustomerDeletedEventCallback.
	/// </summary>
	private void DeleteCustomer(CustomerViewModel customer)
	{
		deleteComponent.OpenModal(customer);
	}
}
