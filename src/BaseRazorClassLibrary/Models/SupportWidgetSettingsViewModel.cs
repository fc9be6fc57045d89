/*
 * Support widget settings: a required script, plus reseller and customer access flags.
 */
using System.ComponentModel.DataAnnotations;

namespace BaseRazorClassLibrary.Models;

public class SupportWidgetSettingsViewModel
{
    [Required]
    public string ScriptContent { get; set; }

    public bool ResellerAccess { get; set; }

    public bool CustomerAccess { get; set; }
}
