// Stand-in: the portal's REST back end and the Microsoft identity platform, in one small app for running the Spa locally.
using Api;
using Api.Routes;

var builder = WebApplication.CreateBuilder(args);

// launchSettings.json gives the URL to `dotnet run`; this covers running the built app directly. --urls still wins.
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
{
    builder.WebHost.UseUrls("https://127.0.0.1:5081");
}

builder.Services.AddSingleton(new Store(Path.Combine(AppContext.BaseDirectory, "seed.json")));
builder.Services.AddCors(options => options.AddDefaultPolicy(policy => policy
    .WithOrigins("http://127.0.0.1:5000", "http://localhost:5000")
    .AllowAnyHeader()
    .AllowAnyMethod()
    .WithExposedHeaders("X-Correlation-Id")));

var app = builder.Build();

app.Use(async (context, next) =>
{
    if (context.Request.Headers.TryGetValue("X-Correlation-Id", out var correlationId))
    {
        context.Response.Headers["X-Correlation-Id"] = correlationId;
    }
    await next(context);
});
app.UseCors();

app.MapGet("/", () => Results.Text(
    "Stand-in back end and identity platform for the Spa. Authority: /stub, API: /v1."));

app.MapIdentity();

var open = app.MapGroup("/v1");
var secured = app.MapGroup("/v1").RequireBearer();
open.MapPortalAdministration(secured);
secured.MapUsers();
secured.MapTelemetry();
secured.MapDashboard();
secured.MapCustomers();
secured.MapProviders();
secured.MapSubscriptions();
secured.MapResellers();
secured.MapAuditLogs();
secured.MapOffers();
secured.MapInvoices();
secured.MapReports(open);
secured.MapSettings();
secured.MapAlerts();
secured.MapConnectors();

app.Run();
