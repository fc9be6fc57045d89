/*
 * Lets a user move marketplace publishers between an "available" table and a "selected" table,
 * then save the selected set. FetchData loads a page of each from the offers service, using the
 * search term stored for each table, and drops from the available page any publisher already
 * selected. The checkbox handlers collect row ids per table. The move and remove methods shift
 * those rows between the two in-memory collections without calling the service. SaveSelectedItems
 * then sends the selected collection's current items in one update call.
 */
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels.Providers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Spa.Services;

namespace Spa.Pages.Catalogue
{

    [Authorize(Roles = "csp")]
    [Layout(typeof(PrivateLayout))]
    public partial class MarketplacePublishers : ComponentWithCancellationToken
    {

        [Inject]
        private IOffersService offersService { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private IClaimsTokenService claimsTokenService { get; set; }

        [Inject] private IStringLocalizer<Resources> localizer { get; set; }
        [Inject] private IProvidersService providersService { get; set; }

        /// <summary>
        /// Ids of checked rows in the available table; MoveSelectedItemsToSecondTable reads this
        /// list and then clears it.
        /// </summary>
        private List<Guid> selectedItemsFirstTable = new List<Guid>();
        private List<Guid> selectedItemsSecondTable = new List<Guid>();
        private Table<MarketplacePublisherViewModel> availablePublishersTable;
        private Table<MarketplacePublisherViewModel> selectedPublishersTable;
        /// <summary>
        /// Starts true and is cleared only at the end of OnInitializedAsync.
        /// </summary>
        private bool isInitializing = true;

        /// <summary>
        /// The available page minus publishers present in allSelectedPublishers; FetchData rebuilds
        /// it and the move and remove methods replace it locally.
        /// </summary>
        private PagedCollection<MarketplacePublisherViewModel>? filteredPublishers;
        /// <summary>
        /// The selected publishers whose Items are sent as-is by SaveSelectedItems, including local
        /// moves that were never fetched.
        /// </summary>
        private PagedCollection<MarketplacePublisherViewModel>? allSelectedPublishers;
        private SortFilter defaultSortFilter;
        private List<TableColumnHeaderModel> tableColumnHeaders;
        private bool showSuccessMessage;
        private bool showErrorMessage;
        /// <summary>
        /// Set only by RemoveSelectedItemsFromSecondTable; nothing shown resets it.
        /// </summary>
        private bool addItems = false;
        private bool isSaving = false;
        /// <summary>
        /// Reflects only the last server response for selected publishers; local moves and removals
        /// do not update it.
        /// </summary>
        private bool isTableEmpty;
        private string? searchValueSecondTable;
        private string? searchValueFirstTable;

        protected override async Task OnInitializedAsync()
        {
            var permissions = await claimsTokenService.GetPermissions();

            // NavigateTo does not return from this method, so the sort filter and headers below
            // are still set after redirecting.
            if (!permissions.Contains("Provider.View"))
            {
                NavigationManager.NavigateTo("/Forbidden");
            }


            // The default sort is by publisher name, and the column header list starts empty.
            defaultSortFilter = SortFilter.CreateNew(nameof(MarketplacePublisherViewModel.PublisherName));
            tableColumnHeaders = new List<TableColumnHeaderModel> { };

            isInitializing = false;
            StateHasChanged();
        }

        private void Cancel()
        {
            NavigationManager.NavigateTo("/Catalogue?tab=MicrosoftMarketplace");
        }

        private bool IsItemSelectedFirstTable(Guid itemId)
        {
            return selectedItemsFirstTable.Contains(itemId);
        }

        private bool IsItemSelectedSecondTable(Guid itemId)
        {
            return selectedItemsSecondTable.Contains(itemId);
        }

        /// <summary>
        /// A null search value is ignored without refetching, but an empty string is stored and
        /// refetches. The table is matched by reference; an unrecognised table still refetches with
        /// both stored terms unchanged.
        /// </summary>
        public async Task SearchPublishersTable(string? searchValue, string searchField, Table<MarketplacePublisherViewModel> tableComponent)
        {
            if (searchValue != null)
            {
                if (tableComponent == availablePublishersTable)
                {
                    searchValueFirstTable = searchValue;
                }
                else if (tableComponent == selectedPublishersTable)
                {
                    searchValueSecondTable = searchValue;
                }

                // Refetches from page 1 so a new search does not land on a page past its results.
                await tableComponent.FetchItems(1);
            }
        }





        /// <summary>
        /// Unlike the overload above, a null value is stored, which clears that table's search term
        /// before refetching.
        /// </summary>
        public async Task SearchPublishersTable(string? searchValue, Table<MarketplacePublisherViewModel> tableComponent)
        {
            if (tableComponent == availablePublishersTable)
            {
                searchValueFirstTable = searchValue;
            }
            else if (tableComponent == selectedPublishersTable)
            {
                searchValueSecondTable = searchValue;
            }

            await tableComponent.FetchItems(1);
        }


        /// <summary>
        /// Both requests use the same page number and size from the table's arguments. Selected
        /// publishers are fetched first because their ids are needed to filter the available page.
        /// </summary>
        private async Task FetchData(TableRequestArgs tableRequestArgs)
        {
            allSelectedPublishers = await offersService.GetSelectedMarketplacePublishers(
                tableRequestArgs.PageNumber,
                searchValueSecondTable,
                tableRequestArgs.PageSize,
                ComponentCancellationToken);

            isTableEmpty = allSelectedPublishers.Items.Count() == 0;

            var availablePublishers = await offersService.GetAllMarketplacePublishers(
                tableRequestArgs.PageNumber,
                searchValueFirstTable,
                tableRequestArgs.PageSize,
                ComponentCancellationToken);



            // Filter available publishers to exclude already selected ones
            var selectedPublisherIds = new HashSet<Guid>(allSelectedPublishers.Items.Select(p => p.Id));
            // For example, if the available page holds 10 publishers and 3 are already selected, 7
            // remain and TotalCount becomes 7, while TotalPages keeps the server's value.
            var filteredAvailablePublishers = availablePublishers.Items
                .Where(p => !selectedPublisherIds.Contains(p.Id))
                .ToList();

            // Update filteredPublishers with the filtered list
            filteredPublishers = new PagedCollection<MarketplacePublisherViewModel>
            {
                Items = filteredAvailablePublishers,
                PaginationParameters = availablePublishers.PaginationParameters,
                TotalPages = availablePublishers.TotalPages,
                TotalCount = filteredAvailablePublishers.Count
            };
        }

        private void OnChangeCheckboxFirstTable(Guid itemId, ChangeEventArgs evt)
        {

            // Unchecking, a null event or a null value removes the id. A value that is not a bool
            // makes the cast throw.
            if (evt != null && evt.Value != null && (bool)evt.Value)
            {
                // Guards against adding the same id twice when the checked event repeats.
                if (!selectedItemsFirstTable.Contains(itemId))
                {
                    selectedItemsFirstTable.Add(itemId);
                }
            }
            else
            {
                // Remove on an id not in the list leaves the list unchanged.
                selectedItemsFirstTable.Remove(itemId);
            }

        }

        private void OnChangeCheckboxSecondTable(Guid itemId, ChangeEventArgs evt)
        {
            // Same rules as the first table's handler, applied to the selected table's checked
            // ids.
            if (evt != null && evt.Value != null && (bool)evt.Value)
            {
                if (!selectedItemsSecondTable.Contains(itemId))
                {
                    selectedItemsSecondTable.Add(itemId);
                }
            }
            else
            {
                selectedItemsSecondTable.Remove(itemId);
            }
        }


        /// <summary>
        /// Moves checked rows from the available collection into the selected one by building new
        /// collections. The selected TotalCount is copied unchanged, while the available TotalCount
        /// drops by the number moved. For example, 5 available rows with 2 moved gives 3.
        /// </summary>
        private void MoveSelectedItemsToSecondTable()
        {
            var itemsToMove = new List<MarketplacePublisherViewModel>();



            // Collect items from the filteredPublishers that are in the selectedItems list
            foreach (var itemId in selectedItemsFirstTable)
            {
                // Only ids present on the current available page are found; the rest are skipped.
                var item = filteredPublishers.Items.FirstOrDefault(i => i.Id == itemId);

                // Rows already in the selected collection are not added again.
                if (item != null && !allSelectedPublishers.Items.Any(i => i.Id == itemId)) // Check for duplicates
                {
                    itemsToMove.Add(item);
                }
            }

            // Add these items to allSelectedPublishers
            allSelectedPublishers = new PagedCollection<MarketplacePublisherViewModel>
            {
                Items = allSelectedPublishers.Items.Concat(itemsToMove).ToList(),
                PaginationParameters = allSelectedPublishers.PaginationParameters,
                TotalPages = allSelectedPublishers.TotalPages,
                TotalCount = allSelectedPublishers.TotalCount
            };

            // Remove those items from filteredPublishers
            filteredPublishers = new PagedCollection<MarketplacePublisherViewModel>
            {
                Items = filteredPublishers.Items.Where(item => !selectedItemsFirstTable.Contains(item.Id)).ToList(),
                PaginationParameters = filteredPublishers.PaginationParameters,
                TotalPages = filteredPublishers.TotalPages,
                TotalCount = (filteredPublishers.Items.Count() - itemsToMove.Count())
            };

            // Clear the selectedItems list after moving
            selectedItemsFirstTable.Clear();

            // Re-renders both tables, since the collections were replaced outside any event that
            // re-renders by itself.
            StateHasChanged();
        }


        /// <summary>
        /// Removes checked rows from the selected collection and puts them back on the available
        /// page. The result is re-sorted by publisher name, and the available TotalCount rises by
        /// the number removed.
        /// </summary>
        private void RemoveSelectedItemsFromSecondTable()
        {
            var itemsToRemove = allSelectedPublishers.Items
            .Where(item => selectedItemsSecondTable.Contains(item.Id))
            .ToList();

            // Remove selected items from allSelectedPublishers
            allSelectedPublishers = new PagedCollection<MarketplacePublisherViewModel>
            {
                Items = allSelectedPublishers.Items.Except(itemsToRemove).ToList(),
                PaginationParameters = allSelectedPublishers.PaginationParameters,
                TotalPages = allSelectedPublishers.TotalPages,
                TotalCount = allSelectedPublishers.TotalCount
            };



            // Add removed items back to filteredPublishers
            filteredPublishers = new PagedCollection<MarketplacePublisherViewModel>
            {
                Items = filteredPublishers.Items.Concat(itemsToRemove).OrderBy(p => p.PublisherName).ToList(),
                PaginationParameters = filteredPublishers.PaginationParameters,
                TotalPages = filteredPublishers.TotalPages,
                TotalCount = filteredPublishers.Items.Count() + itemsToRemove.Count()
            };


            // Marks that rows were returned to the available table; this is set only here.
            addItems = true;
            // Clear the selected items
            selectedItemsSecondTable.Clear();

            StateHasChanged();
        }

        /// <summary>
        /// Sends the full selected list in one update call, then reports the outcome through the
        /// success or error flag.
        /// </summary>
        private async Task SaveSelectedItems()
        {
            isSaving = true;

            // Save the selected publishers to the backend
            var selectedPublishersDto = allSelectedPublishers.Items.ToList();


            var response = await offersService.UpdateSelectedMarketplacePublishers(
               selectedPublishersDto,
               ComponentCancellationToken);


            // The selected table's checked ids are cleared before the response is inspected,
            // whatever its status.
            selectedItemsSecondTable.Clear();


            // Neither message flag is reset here, so a later save can leave both true. If the
            // awaited call throws, isSaving is never reset.
            if (response.IsSuccessStatusCode)
            {
                showSuccessMessage = true;
            }
            else
            {
                showErrorMessage = true;
            }

            isSaving = false;
        }
    }

}
