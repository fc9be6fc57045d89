namespace BaseRazorClassLibrary.ViewModels.Dashboard;

public class CarouselPanelViewModel
{
    public Guid? Id { get; set; }

    public string ImageUrl { get; set; }

    public string Link { get; set; }

    /// <summary>Whether resellers see the panel (editable carousel only).</summary>
    public bool ResellerAccess { get; set; }

    /// <summary>Whether customers see the panel (editable carousel only).</summary>
    public bool CustomerAccess { get; set; }
}
