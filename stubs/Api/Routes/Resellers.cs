// Stand-in: the portal API's routes for resellers, kept in the in-memory store.
using System.Text.Json.Nodes;

namespace Api.Routes;

public static class Resellers
{
    public static void MapResellers(this RouteGroupBuilder secured)
    {
    }
}
