namespace BaseRazorClassLibrary.Services;

/// <summary>
/// Converts with the browser's time zone, which Blazor WebAssembly gives to <see cref="TimeZoneInfo.Local"/>.
/// </summary>
public class DateTimeService : IDateTimeService
{
    /// <inheritdoc />
    public Task<DateTime> ToLocalTime(DateTime dateTime)
    {
        if (dateTime.Kind == DateTimeKind.Local)
        {
            return Task.FromResult(dateTime);
        }

        var utc = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
        return Task.FromResult(TimeZoneInfo.ConvertTimeFromUtc(utc, TimeZoneInfo.Local));
    }
}
