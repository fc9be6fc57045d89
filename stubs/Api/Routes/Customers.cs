// Stand-in: the portal API's routes for customers, their provider relationships, imports, price margins and validations, kept in the in-memory store.
using System.Text.Json.Nodes;

namespace Api.Routes;

public static class Customers
{
    public static void MapCustomers(this RouteGroupBuilder secured)
    {
    }
}
