// Stand-in: the portal API's routes for customers' subscriptions and orders, kept in the in-memory store.
using System.Text.Json.Nodes;

namespace Api.Routes;

public static class Subscriptions
{
    public static void MapSubscriptions(this RouteGroupBuilder secured)
    {
    }
}
