using BaseRazorClassLibrary.Enums;

namespace BaseRazorClassLibrary.Services;

/// <summary>
/// Sends logs, exceptions and business metrics to the API's telemetry.
/// </summary>
public interface ITelemetryService
{
    Task TrackLog(string message, LogEventLevel severityLevel);

    Task TrackException(string message, Exception exception, LogEventLevel severityLevel);

    Task TrackBusinessMetric(string metricName, Dictionary<string, string> customProperties);
}
