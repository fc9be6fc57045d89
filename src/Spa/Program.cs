/*
 * Boots the Blazor WebAssembly client. App is mounted at the #app element and HeadOutlet just
 * after head. Every service is registered through AddPortalServices, then the host is built, its
 * default culture is applied and it runs. The order is fixed: services can only be added before
 * Build, and the culture is set on the built host before RunAsync, so the first render already
 * uses it. AddPortalServices is public and static, so another host can reuse the same
 * registrations without running this entry point.
 */
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Services.Connectors;
using Generic.RazorClassLibrary.Services;
using Generic.RazorClassLibrary.Services.Contracts;
using Microsoft.RazorClassLibrary.Services;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.Extensions.Localization;
using Spa;
using Spa.Extensions;
using Spa.MessageHandlers;
using Spa.Policies.Handlers;
using Spa.Services;

// Top-level statements. The static partial Program below shares the class these statements are
// compiled into.
var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");

// All registrations must happen here; once Build is called, the service collection is fixed.
Program.AddPortalServices(builder.Services, builder.Configuration);

var host = builder.Build();
// Awaited on the built host before RunAsync, so no component renders under a different culture
// first.
await host.SetDefaultCulture();
await host.RunAsync();

public partial class Program
{
    /// <summary>The program's services; the tests register the same.</summary>
    public static void AddPortalServices(IServiceCollection services, IConfiguration configuration)
    {
        // Message handlers are transient because IHttpClientFactory needs a fresh handler instance
        // for each pipeline it builds. A shared instance would fail once it had been placed in one
        // pipeline.
        services.AddTransient<AccessTokenHandler>();
        services.AddTransient<CorrelationHandler>();
        services.AddTransient<HttpErrorWithExceptionTrackingHandler>();
        services.AddTransient<HttpErrorWithoutExceptionTrackingHandler>();
        services.AddHttpClients(configuration);
        services.AddMsalAuth(configuration);
        services.AddAuthCore();
        // Both handlers are registered as IAuthorizationHandler, which adds to the set rather than
        // replacing it. The authorization service runs every registered handler against each
        // requirement.
        services.AddScoped<IAuthorizationHandler, ClaimsTokenHandler>();
        services.AddScoped<IAuthorizationHandler, MFAEnabledHandler>();
        services.AddBlazoredLocalStorage();
        // Must stay ahead of AddLocalization, which only tries to add its own factory. This way
        // every injected IStringLocalizer<T> comes from the case-insensitive factory, and that
        // factory is a singleton shared by all of them.
        services.AddSingleton<IStringLocalizerFactory, CaseInsensitiveStringLocalizerFactory>();
        services.AddLocalization();

        // A WebAssembly app has one scope for its lifetime in the tab, so these scoped services
        // act as single shared instances per app.
        services.AddScoped<IClaimsTokenService, ClaimsTokenService>();
        services.AddScoped<ITelemetryService, TelemetryService>();
        services.AddSingleton<IHttpErrorDisplayService, HttpErrorDisplayService>();
        services.AddScoped<IPortalAdministrationService, PortalAdministrationService>();
        services.AddScoped<IDashboardService, DashboardService>();
        services.AddScoped<IAlertsService, AlertsService>();
        services.AddScoped<IDateTimeService, DateTimeService>();
        services.AddScoped<ICustomersService, CustomersService>();
        services.AddScoped<IResellersService, ResellersService>();
        services.AddScoped<IUsersService, UsersService>();
        services.AddScoped<IProvidersService, ProvidersService>();
        services.AddScoped<IProviderInstancesService, ProviderInstancesService>();
        services.AddScoped<IValidationsService, ValidationsService>();
        services.AddScoped<IAuditLogsService, AuditLogsService>();
        services.AddScoped<ISubscriptionsService, SubscriptionsService>();
        services.AddScoped<IOrdersService, OrdersService>();
        services.AddScoped<IOffersService, OffersService>();
        services.AddScoped<IOfferPriceService, OfferPriceService>();
        services.AddScoped<IGenericOffersService, GenericOffersService>();
        services.AddScoped<IMicrosoftCustomersService, MicrosoftCustomersService>();
        services.AddScoped<IMicrosoftSubscriptionsService, MicrosoftSubscriptionsService>();
        services.AddScoped<IInvoicesService, InvoicesService>();
        services.AddScoped<IReportsService, ReportsService>();
        services.AddScoped<ITermsConditionsService, TermsConditionsService>();
        services.AddScoped<IEmailDigestService, EmailDigestService>();
        services.AddScoped<IApiAccessesService, ApiAccessesService>();
        services.AddScoped<IConnectorsService, ConnectorsService>();
        services.AddScoped<IConnectorConnectionsService, ConnectorConnectionsService>();
        services.AddScoped<IConnectionCustomerService, ConnectionCustomerService>();
        services.AddScoped<IConnectionOfferService, ConnectionOfferService>();
        services.AddScoped<IConnectionSubscriptionService, ConnectionSubscriptionService>();
    }
}
