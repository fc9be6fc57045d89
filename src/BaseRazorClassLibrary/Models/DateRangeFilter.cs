namespace BaseRazorClassLibrary.Models;

/// <summary>A time range to filter by; either end may be open.</summary>
public class DateRangeFilter
{
    public DateTime? StartTime { get; set; }

    public DateTime? EndTime { get; set; }

    public static DateRangeFilter CreateNew(DateTime? startTime, DateTime? endTime)
    {
        return new DateRangeFilter { StartTime = startTime, EndTime = endTime };
    }
}
