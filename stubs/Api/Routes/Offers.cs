// Stand-in: the portal API's routes for offers, catalogue, marketplace publishers and price lists, kept in the in-memory store.
using System.Text.Json.Nodes;

namespace Api.Routes;

public static class Offers
{
    public static void MapOffers(this RouteGroupBuilder secured)
    {
    }
}
