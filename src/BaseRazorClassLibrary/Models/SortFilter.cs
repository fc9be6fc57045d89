namespace BaseRazorClassLibrary.Models;

/// <summary>The property a list is sorted by, and in which direction.</summary>
public class SortFilter
{
    public string PropertyName { get; set; }

    public bool AscendingOrder { get; set; } = true;

    public static SortFilter CreateNew(string propertyName, bool ascendingOrder = true)
    {
        return new SortFilter { PropertyName = propertyName, AscendingOrder = ascendingOrder };
    }
}
