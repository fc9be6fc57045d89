/*
 * Renders the users administration page: a paged, searchable and sortable user table with a group
 * filter dropdown and add, edit and delete modals. The table component asks for data through
 * FetchUsers, which sends the table's page and sort plus the page's own searchValue,
 * filteredGroups and ResellerId to usersService.GetUsers. Search, filter apply and reset, and the
 * modals' update callbacks all refetch through tableComponent.FetchItems, so every reload keeps
 * the table's current paging. OnInitializedAsync loads permissions, role, context id and groups,
 * and only then clears isInitializing so the markup renders. Per-permission CSS hiding relies on
 * the permissions set loaded there.
 */
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Partials.Users;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.ViewModels.Users;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Spa.Services;

namespace Spa.Pages.Users;

/// <summary>
/// The page is served at /Users inside PrivateLayout; the base class supplies the
/// ComponentCancellationToken passed to each service call.
/// </summary>
[Layout(typeof(PrivateLayout))]
[Route("/Users")]
public class List : ComponentWithCancellationToken
{
    /// <summary>
    /// Scopes the user list: it is passed to GetUsers and to AddUser. For the Reseller role
    /// OnInitializedAsync overwrites any incoming value with the signed-in user's context id.
    /// </summary>
    [Parameter] public Guid? ResellerId { get; set; }
    /// <summary>
    /// When set, the subheader is not rendered; for the Customer role OnInitializedAsync fills it
    /// from the signed-in user's context id. It is also passed to AddUser.
    /// </summary>
    [Parameter] public Guid? CustomerId { get; set; }

    [Inject] private ICustomersService customersService { get; set; }
    [Inject] private IClaimsTokenService claimsTokenService { get; set; }
    [Inject] private NavigationManager navigationManager { get; set; }
    [Inject] private IStringLocalizer<BaseRazorClassLibrary.Shared.ResourceFiles.Resources> localizer { get; set; }
    [Inject] private IUsersService usersService { get; set; }

    /// <summary>
    /// Captured during render; SearchUsers and UpdateList call FetchItems on it, which in turn
    /// invokes FetchUsers through FetchTableItemsCallback.
    /// </summary>
    private Table<UserViewModel> tableComponent;
    /// <summary>
    /// The current page of users, handed to the table as CollectionToDisplay and replaced on every
    /// successful fetch.
    /// </summary>
    private PagedCollection<UserViewModel> users;
    private UserViewModel userToDelete;
    private UserViewModel userToEdit;
    /// <summary>
    /// The signed-in user's id as a string; each row parses it to a Guid to hide Delete on the
    /// user's own row, so it must hold a GUID string when rows render.
    /// </summary>
    private string userId;
    /// <summary>
    /// The last search term; null until the first search, and sent with every fetch, so paging and
    /// sorting keep the active search.
    /// </summary>
    private string searchValue;
    private SortFilter defaultSortFilter;
    private List<TableColumnHeaderModel> tableColumnHeaders;
    public bool deleteUser = false;
    /// <summary>
    /// Permission names from the claims token; HideComponent checks against it to hide markup with
    /// the d-none class.
    /// </summary>
    private HashSet<string> permissions;
    /// <summary>
    /// While true, BuildRenderTree emits nothing, so the page stays blank until OnInitializedAsync
    /// has loaded role, ids and groups.
    /// </summary>
    private bool isInitializing = true;
    /// <summary>
    /// All groups, fetched once; each becomes one checkbox in the filter dropdown.
    /// </summary>
    private IList<GroupViewModel> groups;
    /// <summary>
    /// Groups currently checked in the filter; starts empty, is sent to GetUsers on each fetch, and
    /// disables Apply while empty.
    /// </summary>
    private IList<GroupViewModel> filteredGroups = new List<GroupViewModel>();
    private AddUser? addUserComponent;
    private DeleteUser? deleteUserComponent;
    /// <summary>
    /// Decides whether the subheader shows and which of ResellerId or CustomerId is taken from the
    /// user's context.
    /// </summary>
    private UserRole userRole;

    /// <summary>
    /// The integer passed with each builder call is a sequence number that Blazor uses to diff
    /// renders; each must stay fixed for its position and increase through the method, so
    /// renumbering or reusing them changes how updates are matched.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (!isInitializing)
        {
            if (!CustomerId.HasValue)
            {
                // The subheader shows only with no customer selected and either a Reseller user,
                // or a CSP user not viewing a specific reseller. Example: a CSP opening the page
                // with a ResellerId gets no subheader; a Customer user never does, because
                // CustomerId is set during initialization.
                if (userRole.Equals(UserRole.Reseller) || (userRole.Equals(UserRole.CSP) && !ResellerId.HasValue))
                {
                    __builder.OpenComponent<Subheader>(0);
                    __builder.AddComponentParameter(1, nameof(Subheader.Title), (string)localizer["UsersList"]);
                    // The breadcrumb is a fragment that Subheader renders in its own markup.
                    __builder.AddAttribute(2, nameof(Subheader.BreadCrumb), (RenderFragment)((__builder2) =>
                    {
                        __builder2.OpenElement(3, "ul");
                        __builder2.AddAttribute(4, "class", "breadcrumb breadcrumb-custom text-muted fs-7 fw-bold");
                        __builder2.OpenElement(5, "li");
                        __builder2.AddAttribute(6, "class", "breadcrumb-item text-muted");
                        __builder2.AddContent(7, (string)localizer["Administration"]);
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(8, "\n                    ");
                        __builder2.OpenElement(9, "li");
                        __builder2.AddAttribute(10, "class", "breadcrumb-item text-dark");
                        __builder2.AddContent(11, (string)localizer["Users"]);
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }));
                    __builder.CloseComponent();
                }
            }
            __builder.OpenElement(12, "div");
            __builder.AddAttribute(13, "id", "kt_app_content");
            __builder.AddAttribute(14, "class", "app-content flex-column-fluid");
            __builder.OpenElement(15, "div");
            __builder.AddAttribute(16, "id", "kt_app_content_container");
            __builder.AddAttribute(17, "class", "app-container container-xxl");
            __builder.OpenElement(18, "div");
            __builder.AddAttribute(19, "class", "card");
            __builder.OpenElement(20, "div");
            __builder.AddAttribute(21, "class", "card-header border-0 pt-6");
            __builder.OpenElement(22, "div");
            __builder.AddAttribute(23, "class", "card-title");
            __builder.OpenComponent<SearchBox>(24);
            __builder.AddComponentParameter(25, nameof(SearchBox.SearchPlaceholder), (string)localizer["SearchByNameOrEmail"]);
            // SearchBox raises SearchUsers with the entered text; the refetch happens there only
            // when the text changed.
            __builder.AddComponentParameter(26, nameof(SearchBox.SearchEventCallback), EventCallback.Factory.Create<string>(this, SearchUsers));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(27, "\n                    ");
            __builder.OpenElement(28, "div");
            // Without User.Create the whole toolbar, including the filter dropdown and Add User
            // button, gets d-none; it is hidden, not removed from the DOM.
            __builder.AddAttribute(29, "class", "card-toolbar " + HideComponent("User.Create"));
            __builder.OpenElement(30, "div");
            __builder.AddAttribute(31, "class", "d-flex justify-content-end");
            __builder.OpenElement(32, "button");
            __builder.AddAttribute(33, "class", "btn btn-sm btn-flex btn-light btn-active-primary fw-bolder cursor-pointer me-6");
            __builder.AddAttribute(34, "data-kt-menu-trigger", "click");
            __builder.AddAttribute(35, "data-kt-menu-placement", "bottom-end");
            __builder.AddAttribute(36, "data-kt-menu-flip", "top-end");
            __builder.AddMarkupContent(37, "<span class=\"svg-icon svg-icon-5 svg-icon-gray-500 me-1\"><svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"none\"><path d=\"M19.0759 3H4.72777C3.95892 3 3.47768 3.83148 3.86067 4.49814L8.56967 12.6949C9.17923 13.7559 9.5 14.9582 9.5 16.1819V19.5072C9.5 20.2189 10.2223 20.7028 10.8805 20.432L13.8805 19.1977C14.2553 19.0435 14.5 18.6783 14.5 18.273V13.8372C14.5 12.8089 14.8171 11.8056 15.408 10.964L19.8943 4.57465C20.3596 3.912 19.8856 3 19.0759 3Z\" fill=\"currentColor\"></path></svg></span>\n                                ");
            __builder.AddContent(38, (string)localizer["Filter"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(39, "\n                            ");
            __builder.OpenElement(40, "div");
            __builder.AddAttribute(41, "class", "menu menu-sub menu-sub-dropdown w-300px w-md-325px");
            __builder.AddAttribute(42, "data-kt-menu", "true");
            __builder.OpenElement(43, "div");
            __builder.AddAttribute(44, "class", "px-7 py-5");
            __builder.OpenElement(45, "div");
            __builder.AddAttribute(46, "class", "fs-5 text-dark fw-bolder");
            __builder.AddContent(47, (string)localizer["FilterOptions"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(48, "\n                                <div class=\"separator border-gray-200\"></div>\n                                ");
            __builder.OpenElement(49, "div");
            __builder.AddAttribute(50, "class", "px-7 py-5");
            // The group section is skipped when groups is null or empty, leaving only the Reset
            // and Apply buttons in the dropdown.
            if (groups != null && groups.Count > 0)
            {
                __builder.OpenElement(51, "div");
                __builder.AddAttribute(52, "class", "mb-10");
                __builder.OpenElement(53, "label");
                __builder.AddAttribute(54, "class", "form-label fw-bold");
                __builder.AddContent(55, (string)localizer["Group"]);
                __builder.AddContent(56, ":");
                __builder.CloseElement();
                __builder.AddMarkupContent(57, "\n                                            ");
                __builder.OpenElement(58, "div");
                __builder.AddAttribute(59, "class", "d-flex flex-column");
                foreach (var group in groups)
                {
                    __builder.OpenElement(60, "label");
                    __builder.AddAttribute(61, "class", "form-check form-check-sm form-check-custom form-check-solid me-5 mb-3");
                    __builder.OpenElement(62, "input");
                    __builder.AddAttribute(63, "class", "form-check-input");
                    __builder.AddAttribute(64, "type", "checkbox");
                    // The lambda captures the foreach variable, which C# scopes per iteration, so
                    // each checkbox toggles its own group.
                    __builder.AddAttribute(65, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => ToogleGroup(e, group)));
                    // Checked state is recomputed from filteredGroups on every render, so Reset
                    // unchecks all boxes on the next render.
                    __builder.AddAttribute(66, "checked", CheckedGroup(group));
                    __builder.CloseElement();
                    __builder.AddMarkupContent(67, "\n                                                        ");
                    __builder.OpenElement(68, "span");
                    __builder.AddAttribute(69, "class", "form-check-label");
                    __builder.AddContent(70, group.Name);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.OpenElement(71, "div");
            __builder.AddAttribute(72, "class", "d-flex justify-content-end");
            __builder.OpenElement(73, "button");
            __builder.AddAttribute(74, "type", "reset");
            __builder.AddAttribute(75, "class", "btn btn-sm btn-light fw-bold me-2 px-6");
            __builder.AddAttribute(76, "data-kt-menu-dismiss", "true");
            // Reset empties the selected groups and reloads the table without any group filter.
            __builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetGroupsFilter));
            __builder.AddContent(78, (string)localizer["Reset"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(79, "\n                                        ");
            __builder.OpenElement(80, "button");
            __builder.AddAttribute(81, "type", "submit");
            // Apply stays disabled with no group checked; clearing the filter goes through Reset
            // instead.
            __builder.AddAttribute(82, "disabled", filteredGroups.Count == 0);
            __builder.AddAttribute(83, "class", "btn btn-sm btn-primary fw-bold px-6");
            __builder.AddAttribute(84, "data-kt-menu-dismiss", "true");
            __builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplyFilterOptions));
            __builder.AddContent(86, (string)localizer["Apply"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(87, "\n                            ");
            __builder.OpenElement(88, "button");
            __builder.AddAttribute(89, "type", "button");
            // Passing null opens the AddUser modal for a new user rather than editing one.
            __builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAddUserModal(null)));
            __builder.AddAttribute(91, "class", "btn btn-primary");
            __builder.AddMarkupContent(92, "<span class=\"svg-icon svg-icon-2\"><svg xmlns=\"http://www.w3.org/2000/svg\" xmlns:xlink=\"http://www.w3.org/1999/xlink\" width=\"24px\" height=\"24px\" viewBox=\"0 0 24 24\" version=\"1.1\"><rect fill=\"currentColor\" x=\"4\" y=\"11\" width=\"16\" height=\"2\" rx=\"1\"></rect>\n                                        <rect fill=\"currentColor\" opacity=\"0.5\" transform=\"translate(12.000000, 12.000000) rotate(-270.000000) translate(-12.000000, -12.000000)\" x=\"4\" y=\"11\" width=\"16\" height=\"2\" rx=\"1\"></rect></svg></span>\n                                ");
            __builder.AddContent(93, (string)localizer["AddUser"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(94, "\n                ");
            __builder.OpenElement(95, "div");
            __builder.AddAttribute(96, "class", "card-body pt-0");
            __builder.OpenComponent<Table<UserViewModel>>(97);
            __builder.AddComponentParameter(98, nameof(Table<UserViewModel>.CollectionToDisplay), users);
            __builder.AddComponentParameter(99, nameof(Table<UserViewModel>.DefaultSortFilter), defaultSortFilter);
            // The table calls back into FetchUsers with its page number, page size and sort
            // whenever it needs data.
            __builder.AddComponentParameter(100, nameof(Table<UserViewModel>.FetchTableItemsCallback), EventCallback.Factory.Create<TableRequestArgs>(this, FetchUsers));
            __builder.AddComponentParameter(101, nameof(Table<UserViewModel>.TableColumnHeaders), tableColumnHeaders);
            __builder.AddComponentParameter(102, nameof(Table<UserViewModel>.TableRowColumnCss), "text-start text-gray-400 fw-bolder fs-7 text-uppercase gs-0");
            // Each row is rendered by this template, with context being the row's UserViewModel.
            __builder.AddComponentParameter(103, "TableRowTemplate", (RenderFragment<UserViewModel>)((context) => (__builder2) =>
            {
                __builder2.OpenElement(104, "td");
                __builder2.AddAttribute(105, "class", "text-gray-800");
                __builder2.AddContent(106, context.FullName);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(107, "\n                            ");
                __builder2.OpenElement(108, "td");
                __builder2.AddContent(109, context.Email);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(110, "\n                            ");
                __builder2.OpenElement(111, "td");
                // A row's groups are shown as badges sorted by name, regardless of their order in
                // the view model.
                foreach (var group in context.Groups.OrderBy(g => g.Name))
                {
                    __builder2.OpenElement(112, "span");
                    __builder2.AddAttribute(113, "class", "badge badge-light fw-bolder m-1");
                    __builder2.AddContent(114, group.Name);
                    __builder2.CloseElement();
                }
                __builder2.CloseElement();
                __builder2.AddMarkupContent(115, "\n                            ");
                __builder2.OpenElement(116, "td");
                // Without User.Manage the actions cell gets d-none, matching the d-none added to
                // the Actions column header in OnInitialized.
                __builder2.AddAttribute(117, "class", "text-end " + HideComponent("User.Manage"));
                __builder2.OpenElement(118, "a");
                __builder2.AddAttribute(119, "id", "kt_user_menu");
                __builder2.AddAttribute(120, "class", "btn btn-sm btn-light btn-active-light-primary");
                __builder2.AddAttribute(121, "data-kt-menu-trigger", "click");
                __builder2.AddAttribute(122, "data-kt-menu-placement", "bottom-end");
                __builder2.AddContent(123, (string)localizer["Actions"]);
                __builder2.AddMarkupContent(124, "\n                                    ");
                __builder2.AddMarkupContent(125, "<span class=\"svg-icon svg-icon-5 m-0\"><svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M11.4343 12.7344L7.25 8.55005C6.83579 8.13583 6.16421 8.13584 5.75 8.55005C5.33579 8.96426 5.33579 9.63583 5.75 10.05L11.2929 15.5929C11.6834 15.9835 12.3166 15.9835 12.7071 15.5929L18.25 10.05C18.6642 9.63584 18.6642 8.96426 18.25 8.55005C17.8358 8.13584 17.1642 8.13584 16.75 8.55005L12.5657 12.7344C12.2533 13.0468 11.7467 13.0468 11.4343 12.7344Z\" fill=\"currentColor\"></path></svg></span>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(126, "\n                                ");
                __builder2.OpenElement(127, "div");
                __builder2.AddAttribute(128, "class", "menu menu-sub menu-sub-dropdown menu-column menu-rounded menu-gray-600 menu-state-bg-light-primary fw-bold fs-7 w-125px py-4");
                __builder2.AddAttribute(129, "data-kt-menu", "true");
                __builder2.OpenElement(130, "div");
                __builder2.AddAttribute(131, "class", "menu-item px-3");
                __builder2.OpenElement(132, "a");
                __builder2.AddAttribute(133, "class", "menu-link px-3");
                // Edit reuses the AddUser modal, passing the row's view model instead of null.
                __builder2.AddAttribute(134, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAddUserModal(context)));
                __builder2.OpenElement(135, "span");
                __builder2.AddContent(136, (string)localizer["Edit"]);
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                // Delete is offered on every row except the signed-in user's own.
                if (context.Id != Guid.Parse(userId))
                {
                    __builder2.OpenElement(137, "div");
                    __builder2.AddAttribute(138, "class", "menu-item px-3");
                    __builder2.OpenElement(139, "a");
                    __builder2.AddAttribute(140, "class", "menu-link px-3");
                    __builder2.AddAttribute(141, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenDeleteUserModal(context)));
                    __builder2.OpenElement(142, "span");
                    __builder2.AddContent(143, (string)localizer["Delete"]);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
                __builder2.CloseElement();
                __builder2.CloseElement();
            }));
            // Stores the table instance so other methods can trigger FetchItems on it.
            __builder.AddComponentReferenceCapture(144, (__value) =>
            {
                tableComponent = (Table<UserViewModel>)__value;
            });
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            // After a save, AddUser invokes UpdateList, which refetches the table at its current
            // page and sort.
            __builder.OpenComponent<AddUser>(145);
            __builder.AddComponentParameter(146, nameof(AddUser.CustomerId), CustomerId);
            __builder.AddComponentParameter(147, nameof(AddUser.ResellerId), ResellerId);
            __builder.AddComponentParameter(148, nameof(AddUser.UserUpdatedEventCallback), EventCallback.Factory.Create(this, UpdateList));
            __builder.AddComponentReferenceCapture(149, (__value) =>
            {
                addUserComponent = (AddUser)__value;
            });
            __builder.CloseComponent();
            __builder.AddMarkupContent(150, "\n    ");
            // After a deletion, DeleteUser invokes UpdateList to reload the table.
            __builder.OpenComponent<DeleteUser>(151);
            __builder.AddComponentParameter(152, nameof(DeleteUser.UserDeletedEventCallback), EventCallback.Factory.Create(this, UpdateList));
            __builder.AddComponentReferenceCapture(153, (__value) =>
            {
                deleteUserComponent = (DeleteUser)__value;
            });
            __builder.CloseComponent();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // Check permissions
        permissions = await claimsTokenService.GetPermissions();
        // Users without User.View are sent to /Forbidden.
        if (!permissions.Contains("User.View"))
        {
            navigationManager.NavigateTo("/Forbidden", false);
        }

        // The role name from the claims token is turned into a UserRole for the Equals checks in
        // this method and in BuildRenderTree.
        userRole = UserRole.FromName(await claimsTokenService.GetUserRole());
        var idContext = await claimsTokenService.GetUserContextId();

        // Reseller users are pinned to their own context id and Customer users to theirs; other
        // roles keep whatever ResellerId and CustomerId came in as parameters.
        if (userRole.Equals(UserRole.Reseller))
        {
            ResellerId = idContext;

        }
        else if (userRole.Equals(UserRole.Customer))
        {
            CustomerId = idContext;

        }

        // Groups are loaded once per page instance for the filter dropdown.
        groups = await usersService.GetGroups(ComponentCancellationToken);

        // Clearing the flag lets BuildRenderTree emit the page on the next render.
        isInitializing = false;

        userId = await claimsTokenService.GetUserId();
    }

    /// <summary>
    /// Builds the default sort and column headers. The Actions header class depends on User.Manage:
    /// without it the class becomes "text-end min-w-70px d-none", hiding the column header as the
    /// row cells are hidden.
    /// </summary>
    protected override async void OnInitialized()
    {
        var permissions = await claimsTokenService.GetPermissions();
        var hideActions = "text-end min-w-70px";
        if (!permissions.Contains("User.Manage"))
        {
            hideActions += " d-none";
        }

        // The table starts sorted by Name.
        defaultSortFilter = SortFilter.CreateNew("Name");
        // The second argument of each header is the field name the table uses for sorting; the
        // Actions column has no field. The last two headers pass false as a fourth argument.
        tableColumnHeaders = new List<TableColumnHeaderModel>()
        {
            TableColumnHeaderModel.CreateNew(localizer["Name"], "Name", "min-w-125px"),
            TableColumnHeaderModel.CreateNew(localizer["Email"], "Email.Value", "min-w-125px"),
            TableColumnHeaderModel.CreateNew(localizer["Groups"], "Email.Value", "min-w-125px" , false),
            TableColumnHeaderModel.CreateNew(localizer["Actions"], string.Empty, hideActions, false)

        };
    }

    /// <summary>
    /// Refetches only when the term differs from the stored one. Example: the first search, even
    /// for empty text, fetches because searchValue is null; repeating the same text afterwards does
    /// nothing.
    /// </summary>
    public async Task SearchUsers(string searchValue)
    {
        if (this.searchValue == null || !this.searchValue.Equals(searchValue))
        {
            this.searchValue = searchValue;
            await tableComponent.FetchItems();
        }
    }

    /// <summary>
    /// A null argument leaves users unchanged; otherwise the page, size and sort from the table are
    /// combined with the search term, checked groups and ResellerId.
    /// </summary>
    private async Task FetchUsers(TableRequestArgs? tableRequestArgs)
    {
        if (tableRequestArgs is not null)
        {
            users = await usersService.GetUsers(tableRequestArgs.PageNumber, tableRequestArgs.PageSize, searchValue, tableRequestArgs.SortFilter, filteredGroups, ResellerId, ComponentCancellationToken);
        }
    }

    /// <summary>
    /// Lets outside code force a re-render of this page.
    /// </summary>
    public void RefreshState()
    {
        StateHasChanged();
    }

    /// <summary>
    /// Reloads through the table, not GetUsers directly, so the table supplies its current paging
    /// and sort.
    /// </summary>
    public async Task UpdateList()
    {
        await tableComponent.FetchItems();
    }

    /// <summary>
    /// Returns an empty class when the user holds the permission and "d-none" otherwise; callers
    /// append it to a class list.
    /// </summary>
    private string HideComponent(string permission)
    {
        if (claimsTokenService.IsAuthorized(permissions, new[] { permission }))
        {
            return string.Empty;
        }
        return "d-none";
    }

    /// <summary>
    /// Membership in filteredGroups drives the checkbox's checked state.
    /// </summary>
    private bool CheckedGroup(GroupViewModel group)
    {
        return filteredGroups.Contains(group);
    }

    /// <summary>
    /// The checkbox change event carries a bool value. Adding only when absent and removing only
    /// when present keeps the list free of duplicates even if events repeat.
    /// </summary>
    private void ToogleGroup(ChangeEventArgs e, GroupViewModel group)
    {
        var value = (bool)e.Value;
        var alreadySelected = filteredGroups.Contains(group);

        if (value)
        {
            if (!alreadySelected)
            {
                filteredGroups.Add(group);
            }
        }
        else
        {
            if (alreadySelected)
            {
                filteredGroups.Remove(group);
            }
        }
    }

    /// <summary>
    /// filteredGroups is already updated by each checkbox toggle, so applying only needs a reload.
    /// </summary>
    private async Task ApplyFilterOptions()
    {
         await UpdateList();
    }

    /// <summary>
    /// A fresh list replaces the old one before reloading, so the next fetch sends no group filter
    /// and every checkbox renders unchecked.
    /// </summary>
    private async Task ResetGroupsFilter()
    {
        filteredGroups = new List<GroupViewModel>();
        await UpdateList();
    }

    /// <summary>
    /// Awaits the modal's opening; user is null for a new user and the row's model for an edit.
    /// </summary>
    private async Task OpenAddUserModal(UserViewModel? user)
    {
        await addUserComponent.OpenModal(user);
    }

    /// <summary>
    /// Opens the delete confirmation for the given row's user; the result arrives later through
    /// UserDeletedEventCallback.
    /// </summary>
    private void OpenDeleteUserModal(UserViewModel? user)
    {
        deleteUserComponent.OpenModal(user);
    }

}
