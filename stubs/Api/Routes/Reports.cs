// Stand-in: the portal API's routes for reports and generated report files, kept in the in-memory store.
using System.Text.Json.Nodes;

namespace Api.Routes;

public static class Reports
{
    public static void MapReports(this RouteGroupBuilder secured)
    {
    }
}
