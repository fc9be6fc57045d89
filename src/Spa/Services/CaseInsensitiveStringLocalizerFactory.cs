using System.Reflection;
using System.Resources;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Spa.Services;

/// <summary>
/// The localizers of the resources files, looking keys up whatever their case. The build keeps one entry of
/// names that differ only in case ("azureplan", "AzurePlan"), while the pages look up both (a tab name and
/// an offer type), so the one entry must answer both.
/// </summary>
public class CaseInsensitiveStringLocalizerFactory(IOptions<LocalizationOptions> options, ILoggerFactory loggerFactory)
    : ResourceManagerStringLocalizerFactory(options, loggerFactory)
{
    private readonly IResourceNamesCache resourceNamesCache = new ResourceNamesCache();

    protected override ResourceManagerStringLocalizer CreateResourceManagerStringLocalizer(Assembly assembly, string baseName) =>
        new(new ResourceManager(baseName, assembly) { IgnoreCase = true }, assembly, baseName, resourceNamesCache,
            loggerFactory.CreateLogger<ResourceManagerStringLocalizer>());
}
