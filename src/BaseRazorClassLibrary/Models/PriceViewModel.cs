using BaseRazorClassLibrary.Enumerations;

namespace BaseRazorClassLibrary.Models;

/// <summary>
/// An amount of money in a currency.
/// </summary>
public class PriceViewModel
{
    public decimal Value { get; set; }

    public Currency Currency { get; set; }
}
