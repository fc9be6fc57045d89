namespace BaseRazorClassLibrary.Services;

public interface IDateTimeService
{
    /// <summary>
    /// Converts a UTC date and time from the API to the browser's time zone.
    /// </summary>
    Task<DateTime> ToLocalTime(DateTime dateTime);
}
