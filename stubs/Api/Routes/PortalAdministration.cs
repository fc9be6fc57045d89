// Stand-in: portal administration routes of the stand-in back end (branding and support widget).
using System.Text.Json.Nodes;

namespace Api.Routes;

public static class PortalAdministration
{
    public static void MapPortalAdministration(this RouteGroupBuilder open, RouteGroupBuilder secured)
    {
        // Read before sign-in, so no bearer is needed.
        open.MapGet("/PortalAdministration/Branding", (Store store) => Results.Json(store.Get("portalBranding") ?? new JsonObject()));
        open.MapGet("/PortalAdministration/SupportWidget", (Store store) => Results.Json(store.Get("supportWidget") ?? new JsonObject()));

        secured.MapPut("/PortalAdministration/Branding", (JsonObject body, Store store) =>
        {
            store.Set("portalBranding", body);
            return Results.Json(store.Get("portalBranding"));
        });
        secured.MapPut("/PortalAdministration/SupportWidget", (JsonObject body, Store store) =>
        {
            store.Set("supportWidget", body);
            return Results.Json(store.Get("supportWidget"));
        });
    }
}
