namespace BaseRazorClassLibrary.ViewModels.Dashboard;

public class CarouselPanelViewModel
{
    public string ImageUrl { get; set; }

    public string Link { get; set; }
}
