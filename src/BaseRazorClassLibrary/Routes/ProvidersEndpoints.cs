namespace BaseRazorClassLibrary.Routes;

/// <summary>
/// Routes of the API's providers resource.
/// </summary>
public static class ProvidersEndpoints
{
    private const string Base = "/v1/Providers";

    public static string GetProviderInstance(Guid providerInstanceId) => $"{Base}/Instances/{providerInstanceId}";
}
