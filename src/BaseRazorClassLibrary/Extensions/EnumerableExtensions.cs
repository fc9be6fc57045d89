using BaseRazorClassLibrary.Models;

namespace BaseRazorClassLibrary.Extensions;

public static class EnumerableExtensions
{
    /// <summary>
    /// Appends the items of a page (nothing when the page is null) to a sequence.
    /// </summary>
    public static IEnumerable<T> AddFromPagedCollection<T>(this IEnumerable<T> items, PagedCollection<T> pagedCollection)
    {
        if (pagedCollection?.Items is null)
        {
            return items;
        }

        return items.Concat(pagedCollection.Items);
    }
}
