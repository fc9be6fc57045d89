// Stand-in: the portal API's routes for portal settings, terms and conditions, alert and e-mail digest settings, API accesses and GDAP, kept in the in-memory store.
using System.Text.Json.Nodes;

namespace Api.Routes;

public static class Settings
{
    public static void MapSettings(this RouteGroupBuilder secured)
    {
    }
}
