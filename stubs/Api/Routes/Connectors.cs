// Stand-in: the portal API's routes for connectors, connections and their mappings, kept in the in-memory store.
using System.Text.Json.Nodes;

namespace Api.Routes;

public static class Connectors
{
    public static void MapConnectors(this RouteGroupBuilder secured)
    {
    }
}
