using System.ComponentModel.DataAnnotations;
using BaseRazorClassLibrary.Enumerations;

namespace BaseRazorClassLibrary.Models;

/// <summary>
/// A margin (a rule and a percentage) added to the cost price to make the revenue price.
/// </summary>
public class PriceMargin
{
    /// <summary>The highest margin value accepted (exclusive).</summary>
    private const decimal MaxValue = 1000;

    public PriceMargin()
    {
    }

    public PriceMargin(MarginRule marginRule, decimal? value = null)
    {
        MarginRule = marginRule;
        Value = value;
    }

    [Required]
    public MarginRule MarginRule { get; set; }

    /// <summary>The margin in percent.</summary>
    [Required]
    public decimal? Value { get; set; }

    /// <summary>
    /// Returns <paramref name="errorMessage"/> when the value does not fit the rule (below 0, 1000 or more,
    /// or 100 or more for <see cref="MarginRule.Margin"/>), otherwise null.
    /// </summary>
    public string GetMarginValueError(string errorMessage)
    {
        if (Value is null)
        {
            return null;
        }

        var invalid = Value < 0 || Value >= MaxValue || (MarginRule.Margin.Equals(MarginRule) && Value >= 100);
        return invalid ? errorMessage : null;
    }
}
