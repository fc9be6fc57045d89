// Stand-in: the portal API's routes for providers, provider instances and their customers, kept in the in-memory store.
using System.Text.Json.Nodes;

namespace Api.Routes;

public static class Providers
{
    public static void MapProviders(this RouteGroupBuilder secured)
    {
    }
}
