using Microsoft.AspNetCore.Components.Forms;

namespace BaseRazorClassLibrary.ViewModels.Dashboard;

/// <summary>
/// A carousel panel being edited: an existing panel keeps its <see cref="Id"/>; a new or changed image is in <see cref="ImageFile"/>.
/// </summary>
public class CarouselPanelUpdateViewModel
{
    public Guid? Id { get; set; }

    public string ImageUrl { get; set; }

    public IBrowserFile ImageFile { get; set; }

    public string Link { get; set; }

    public bool ResellerAccess { get; set; }

    public bool CustomerAccess { get; set; }
}
