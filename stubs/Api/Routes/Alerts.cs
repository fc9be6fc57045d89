// Stand-in: the portal API's routes for risk-centre alerts, kept in the in-memory store.
using System.Text.Json.Nodes;

namespace Api.Routes;

public static class Alerts
{
    public static void MapAlerts(this RouteGroupBuilder secured)
    {
    }
}
