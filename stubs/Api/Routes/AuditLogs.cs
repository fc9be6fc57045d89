// Stand-in: the portal API's routes for audit logs, kept in the in-memory store.
using System.Text.Json.Nodes;

namespace Api.Routes;

public static class AuditLogs
{
    public static void MapAuditLogs(this RouteGroupBuilder secured)
    {
    }
}
