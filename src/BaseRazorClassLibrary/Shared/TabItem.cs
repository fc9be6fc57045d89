namespace BaseRazorClassLibrary.Shared;

/// <summary>One tab of a <see cref="TabMenu"/>: its title and the address it leads to.</summary>
public class TabItem
{
    public string Title { get; set; }

    public string Link { get; set; }
}
