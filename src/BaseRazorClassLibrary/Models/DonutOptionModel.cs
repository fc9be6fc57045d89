/*
 * A labelled, coloured value among a donut's options.
 */
namespace BaseRazorClassLibrary.Models;

public class DonutOptionModel
{
    public string Label { get; set; }

    public string Color { get; set; }

    public int Value { get; set; }
}
