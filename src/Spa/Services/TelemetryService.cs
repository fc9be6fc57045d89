/*
 * Sends client-side logs, exceptions and business metrics to the telemetry API through a named
 * HttpClient. Each payload is stamped with a fixed application name, the executing assembly's
 * version and the host environment name. Each public method builds its payload and posts it to its
 * own route through the one generic Send. The version and environment are captured once per
 * instance.
 */
using System.Net.Http.Json;
using System.Reflection;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Services;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Spa.Models;

namespace Spa.Services;

public class TelemetryService : ITelemetryService
{
    private const string ApplicationName = "Spa";

    private readonly IHttpClientFactory _clientFactory;
    private readonly string _environment;
    /// <summary>
    /// Null when the assembly name carries no version, because the null-conditional skips ToString.
    /// Payloads then go out without a version.
    /// </summary>
    private readonly string _version = Assembly.GetExecutingAssembly().GetName().Version?.ToString();

    public TelemetryService(IHttpClientFactory clientFactory, IWebAssemblyHostEnvironment hostEnvironment)
    {
        _clientFactory = clientFactory;
        // The environment name from the WebAssembly host, for example Development, read once at
        // construction.
        _environment = hostEnvironment.Environment;
    }

    /// <inheritdoc />
    public async Task TrackLog(string message, LogEventLevel severityLevel)
    {
        await Send("/v1/Telemetry/Logs", LogModel.CreateNew(message, severityLevel, _version, _environment, ApplicationName));
    }

    /// <inheritdoc />
    public async Task TrackException(string message, Exception exception, LogEventLevel severityLevel)
    {
        // An anonymous object. PostAsJsonAsync uses the web serializer defaults, so the JSON
        // properties come out as log and exception.
        await Send("/v1/Telemetry/Exceptions", new
        {
            Log = LogModel.CreateNew(message, severityLevel, _version, _environment, ApplicationName),
            Exception = BaseExceptionModel.CreateFromException(exception)
        });
    }

    /// <inheritdoc />
    public async Task TrackBusinessMetric(string metricName, Dictionary<string, string> customProperties)
    {
        await Send("/v1/Telemetry/BusinessMetrics",
            BusinessMetricModel.CreateNew(metricName, customProperties, _version, _environment, ApplicationName));
    }

    /// <summary>Telemetry never breaks its caller: a failed send is dropped.</summary>
    private async Task Send<T>(string route, T payload)
    {
        try
        {
            // The routes are relative, so a send only works if the named client's registration
            // gives it a base address.
            var client = _clientFactory.CreateClient("CloudCockpitAPITelemetryAuthenticatedClient");
            // PostAsJsonAsync does not throw on an error status code. A 4xx or 5xx reply therefore
            // completes normally, and only thrown exceptions reach the catch.
            await client.PostAsJsonAsync(route, payload);
        }
        catch (Exception)
        {
        }
    }
}
