namespace BaseRazorClassLibrary.Models;

public class SupportWidgetSettingsViewModel
{
    public string ScriptContent { get; set; }

    public bool ResellerAccess { get; set; }

    public bool CustomerAccess { get; set; }
}
