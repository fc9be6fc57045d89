namespace BaseRazorClassLibrary.Models;

/// <summary>The page a <see cref="PagedCollection{T}"/> holds.</summary>
public class PaginationParameters
{
    public int PageNumber { get; set; }

    public int PageSize { get; set; }
}
