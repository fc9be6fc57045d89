/*
 * Registers the SPA's named HTTP clients, MSAL sign-in and its authorization policy, and each
 * method returns the same collection so startup can chain the calls. The four API clients share
 * the ApiUrl base address and the correlation handler, and differ in error handling, token
 * attachment and timeout.
 */
using System;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Spa.Auth;
using Spa.MessageHandlers;
using Spa.Policies.Requirements;

namespace Spa.Extensions;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddHttpClients(this IServiceCollection services, IConfiguration configuration)
    {
        // Outgoing requests pass through handlers in the order they were added, so the error
        // handler gets each response after the correlation and token handlers. Only this client
        // raises its timeout, to four minutes, above the HttpClient default of 100 seconds.
        services.AddHttpClient("CloudCockpitAPIAuthenticatedClient",
                client => { client.BaseAddress = new Uri(configuration["ApiUrl"]!);
                    client.Timeout = TimeSpan.FromMinutes(4); })
            .AddHttpMessageHandler<HttpErrorWithExceptionTrackingHandler>()
            .AddHttpMessageHandler<CorrelationHandler>()
            .AddHttpMessageHandler<AccessTokenHandler>();
        services.AddHttpClient("CloudCockpitAPIUnauthenticatedClient",
                client => client.BaseAddress = new Uri(configuration["ApiUrl"]!))
            .AddHttpMessageHandler<HttpErrorWithoutExceptionTrackingHandler>()
            .AddHttpMessageHandler<CorrelationHandler>();
        // This has the same chain as the authenticated client minus the error handler, so no error
        // handler ever sees its responses.
        services.AddHttpClient("CloudCockpitAPIAuthenticatedNoErrorHandlingClient",
                client => client.BaseAddress = new Uri(configuration["ApiUrl"]!))
            .AddHttpMessageHandler<CorrelationHandler>()
            .AddHttpMessageHandler<AccessTokenHandler>();
        // Configured the same way as the previous client; only the name differs.
        services.AddHttpClient("CloudCockpitAPITelemetryAuthenticatedClient",
                client => client.BaseAddress = new Uri(configuration["ApiUrl"]!))
            .AddHttpMessageHandler<CorrelationHandler>()
            .AddHttpMessageHandler<AccessTokenHandler>();
        // Has no base address or handlers, so requests through it need absolute URIs.
        services.AddHttpClient("ExternalFilesClient");
        return services;
    }

    public static IServiceCollection AddMsalAuth(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddMsalAuthentication(options =>
            {
                configuration.Bind("AzureAd", options.ProviderOptions.Authentication);
                options.ProviderOptions.DefaultAccessTokenScopes.Add(configuration["ApiAccessScope"]!);

                options.ProviderOptions.LoginMode = "redirect";
                options.ProviderOptions.Cache.CacheLocation = "localStorage";

                options.UserOptions.RoleClaim = "role";
                // The redirect URI comes from the middleware's post-login setting. Because it is
                // set after Bind, it overrides any RedirectUri bound from the AzureAd section.
                options.ProviderOptions.Authentication.RedirectUri = configuration["AuthenticationMiddleware:PostLoginURI"];
            })
            .AddAccountClaimsPrincipalFactory<CustomAccountFactory>();

        return services;
    }

    public static IServiceCollection AddAuthCore(this IServiceCollection services)
    {
        return services.AddAuthorizationCore(options =>
        {
            options.AddPolicy("HasClaimsToken", policy =>
            {
                policy.RequireAuthenticatedUser();
                policy.Requirements.Add(new ClaimsTokenRequirement());
            });
        });
    }
}
