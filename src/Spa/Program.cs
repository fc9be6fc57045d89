using BaseRazorClassLibrary.Services;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Spa;
using Spa.Extensions;
using Spa.MessageHandlers;
using Spa.Policies.Handlers;
using Spa.Services;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");

Program.AddPortalServices(builder.Services, builder.Configuration);

var host = builder.Build();
await host.SetDefaultCulture();
await host.RunAsync();

public partial class Program
{
    /// <summary>The program's services; the tests register the same.</summary>
    public static void AddPortalServices(IServiceCollection services, IConfiguration configuration)
    {
        services.AddTransient<AccessTokenHandler>();
        services.AddTransient<CorrelationHandler>();
        services.AddTransient<HttpErrorWithExceptionTrackingHandler>();
        services.AddTransient<HttpErrorWithoutExceptionTrackingHandler>();
        services.AddHttpClients(configuration);
        services.AddMsalAuth(configuration);
        services.AddAuthCore();
        services.AddScoped<IAuthorizationHandler, ClaimsTokenHandler>();
        services.AddScoped<IAuthorizationHandler, MFAEnabledHandler>();
        services.AddBlazoredLocalStorage();
        services.AddLocalization();

        services.AddScoped<IClaimsTokenService, ClaimsTokenService>();
        services.AddScoped<ITelemetryService, TelemetryService>();
        services.AddSingleton<IHttpErrorDisplayService, HttpErrorDisplayService>();
        services.AddScoped<IPortalAdministrationService, PortalAdministrationService>();
        services.AddScoped<IDashboardService, DashboardService>();
        services.AddScoped<IAlertsService, AlertsService>();
    }
}
