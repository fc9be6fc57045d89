/*
 * Sets the app's default culture at startup from the "culture" entry in browser local storage,
 * falling back to the shared default when none is saved. The thread culture default and the UI
 * culture default get the same value.
 */
using BaseRazorClassLibrary.Constants;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.Extensions.DependencyInjection;
using System.Globalization;

namespace Spa.Extensions;

public static class WebAssemblyHostExtensions
{
    public static async Task SetDefaultCulture(this WebAssemblyHost host)
    {
        var savedCulture = await host.Services.GetRequiredService<ILocalStorageService>().GetItemAsync<string>("culture");
        var defaultCulture = savedCulture is not null
        ? new CultureInfo(savedCulture)
        : CultureConstants.DefaultCulture;
        CultureInfo.DefaultThreadCurrentCulture = defaultCulture;
        CultureInfo.DefaultThreadCurrentUICulture = defaultCulture;
    }
}
