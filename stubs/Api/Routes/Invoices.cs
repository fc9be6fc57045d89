// Stand-in: the portal API's routes for invoices and invoicing, kept in the in-memory store.
using System.Text.Json.Nodes;

namespace Api.Routes;

public static class Invoices
{
    public static void MapInvoices(this RouteGroupBuilder secured)
    {
    }
}
