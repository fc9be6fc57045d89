// Stand-in: portal administration routes of the stand-in back end (branding, support widget, portal defaults,
// invoice and GDAP settings of the signed-in context, and the uploaded files they point at).
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Api.Routes;

public static class PortalAdministration
{
    private static readonly string[] ImageTypes = ["image/png", "image/jpeg", "image/x-icon", "image/vnd.microsoft.icon", "image/webp"];

    public static void MapPortalAdministration(this RouteGroupBuilder open, RouteGroupBuilder secured)
    {
        // Read before sign-in, so no bearer is needed.
        open.MapGet("/PortalAdministration/Branding", (Store store) => Results.Json(store.Get("portalBranding") ?? new JsonObject()));
        open.MapGet("/PortalAdministration/SupportWidget", (HttpRequest request, Store store) =>
        {
            var widget = store.Get("supportWidget") as JsonObject ?? new JsonObject();
            // A reseller's or customer's portal gets the script only when the widget is shared with them.
            var access = Store.Str(ApiAuth.CurrentUser(request) ?? new JsonObject(), "role") switch { "Reseller" => "resellerAccess", "Customer" => "customerAccess", _ => null };
            if (access != null && (bool?)Store.Prop(widget, access) != true) widget["scriptContent"] = "";
            return Results.Json(widget);
        });
        open.MapGet("/PortalAdministration/Files/{id}", (string id, Store store) =>
        {
            var file = store.Find("uploadedFiles", id);
            return file == null ? Results.NotFound()
                : Results.File(Convert.FromBase64String(Store.Str(file, "data")), Store.Str(file, "contentType"), Store.Str(file, "name"));
        });

        secured.MapPut("/PortalAdministration/Branding", async (HttpRequest request, Store store) =>
        {
            if (Settings.Denied(store, request, "PortalBranding.Manage") is { } denied) return denied;
            var form = await request.ReadFormAsync();
            string color = form["themePrimaryColor"], title = form["pageTitle"];
            if (color != null && !Regex.IsMatch(color, "^#[0-9a-fA-F]{6}$"))
                return Settings.Error(request, $"'{color}' is not a colour such as #009ef7.");
            if (title?.Length > 25) return Settings.Error(request, "The page title has more than 25 characters.");
            if (form.Files.FirstOrDefault(f => !ImageTypes.Contains(f.ContentType)) is { } wrong)
                return Settings.Error(request, $"{wrong.FileName} is not a PNG, JPEG, ICO or WebP image.");

            var old = store.Get("portalBranding") as JsonObject ?? new JsonObject();
            var branding = old.DeepClone().AsObject();
            if (!string.IsNullOrWhiteSpace(title)) branding["pageTitle"] = title;
            if (color != null) branding["themePrimaryColor"] = color;
            foreach (var (field, url) in new[] { ("companyLogo", "companyLogoUrl"), ("favicon", "faviconUrl"), ("loginPageFooterImage", "loginPageFooterImageUrl") })
            {
                if (form.Files[field] is { } file) branding[url] = await Settings.Upload(store, request, file);
            }
            if (form["loginPageFooterImageRemoved"] == "True" && form.Files["loginPageFooterImage"] == null) branding["loginPageFooterImageUrl"] = "";
            store.Set("portalBranding", branding);
            AuditLogs.Record(store, request, "Update portal branding", old, branding);
            return Results.Json(branding);
        }).DisableAntiforgery();

        secured.MapPut("/PortalAdministration/SupportWidget", (JsonObject body, HttpRequest request, Store store) =>
        {
            if (Settings.Denied(store, request, "PortalBranding.Manage", "CSP") is { } denied) return denied;
            if (string.IsNullOrWhiteSpace(Store.Str(body, "scriptContent"))) return Settings.Error(request, "The support widget's script is required.");
            var old = store.Get("supportWidget") as JsonObject;
            store.Set("supportWidget", body);
            AuditLogs.Record(store, request, "Update support widget", old, body);
            return Results.Json(store.Get("supportWidget"));
        });

        secured.MapGet("/PortalAdministration/PortalDefaults", (HttpRequest request, Store store) =>
            Results.Json(PortalDefaultsOf(store, Settings.ContextId(request))));
        secured.MapPut("/PortalAdministration/PortalDefaults", (JsonObject body, HttpRequest request, Store store) =>
        {
            if (Settings.Denied(store, request, "PortalDefaults.Manage") is { } denied) return denied;
            var currency = Store.Str(body, "defaultCurrency");
            if (string.IsNullOrWhiteSpace(currency)) return Settings.Error(request, "A default currency is required.");
            if (!BillingCurrencies(store).Contains(currency)) return Settings.Error(request, $"No provider instance bills in {currency}.");
            var id = Settings.ContextId(request);
            var old = PortalDefaultsOf(store, id);
            var saved = Settings.Save(store, "portalDefaults", id, new JsonObject { ["defaultCurrency"] = currency });
            AuditLogs.Record(store, request, "Update portal defaults", old, saved);
            return Results.Json(saved);
        });
        secured.MapGet("/Providers/Instances/billing-currencies", (Store store) =>
            Results.Json(new JsonObject { ["billingCurrencies"] = new JsonArray(BillingCurrencies(store).Select(c => (JsonNode)c).ToArray()) }));

        secured.MapGet("/PortalAdministration/InvoiceSettings", (HttpRequest request, Store store) =>
            Results.Json(InvoiceSettingsOf(store, Settings.ContextId(request))));
        secured.MapPut("/PortalAdministration/InvoiceSettings", (JsonObject body, HttpRequest request, Store store) =>
            SaveInvoiceSettings(store, request, Settings.ContextId(request), body));
        secured.MapGet("/Resellers/{id}/InvoiceSettings", (string id, HttpRequest request, Store store) =>
            Settings.Denied(store, request, "InvoiceSettings.View", owner: id) ?? Results.Json(InvoiceSettingsOf(store, id)));
        secured.MapPut("/Resellers/{id}/InvoiceSettings", (string id, JsonObject body, HttpRequest request, Store store) =>
            SaveInvoiceSettings(store, request, id, body));

        secured.MapGet("/PortalAdministration/GdapSettings", (HttpRequest request, Store store) =>
            Results.Json(GdapSettingsOf(store, Settings.ContextId(request))));
        secured.MapPut("/PortalAdministration/GdapSettings", (JsonObject body, HttpRequest request, Store store) =>
        {
            if (Settings.Denied(store, request, "GdapSettings.Manage") is { } denied) return denied;
            var group = Store.Str(body, "securityGroup");
            if (string.IsNullOrWhiteSpace(group)) return Settings.Error(request, "A security group is required.");
            var known = store.List("gdapRoles").Select(r => Store.Str(r, "id")).ToHashSet();
            var roles = (Store.Prop(body, "defaultRolesIds") as JsonArray ?? []).Select(r => r?.ToString()).ToList();
            if (roles.FirstOrDefault(r => !known.Contains(r)) is { } unknown) return Settings.Error(request, $"There is no GDAP role {unknown}.");
            var id = Settings.ContextId(request);
            var old = GdapSettingsOf(store, id);
            Settings.Save(store, "gdapSettings", id, new JsonObject
            {
                ["securityGroup"] = group,
                ["defaultRolesIds"] = new JsonArray(roles.Select(r => (JsonNode)r).ToArray()),
            });
            var saved = GdapSettingsOf(store, id);
            AuditLogs.Record(store, request, "Update GDAP settings", old, saved);
            return Results.Json(saved);
        });
    }

    private static List<string> BillingCurrencies(Store store) =>
        store.List("providerInstances").Select(i => Store.Str(i, "billingCurrency")).Where(c => c != null).Distinct().Order().ToList();

    /// <summary>The context's portal defaults; until saved, the currency of the reseller or the distributor.</summary>
    private static JsonObject PortalDefaultsOf(Store store, string id) =>
        store.Find("portalDefaults", id)
        ?? new JsonObject { ["defaultCurrency"] = Store.Str(store.Find("resellers", id) ?? store.Get("distributor").AsObject(), "currency") };

    /// <summary>The context's invoice settings, with an entry (by default the provider's defaults) for every provider.</summary>
    private static JsonObject InvoiceSettingsOf(Store store, string id)
    {
        var settings = store.Find("invoiceSettings", id)
            ?? new JsonObject { ["markupLimit"] = false, ["discountLimit"] = false, ["rIsMarginOverERP"] = false };
        var byProvider = Store.Prop(settings, "providersInvoiceSettings") as JsonObject ?? new JsonObject();
        foreach (var provider in store.List("providers"))
        {
            var providerId = Store.Str(provider, "id");
            if (!byProvider.ContainsKey(providerId)) byProvider[providerId] = Store.Str(provider, "defaultInvoiceSettings") ?? "{}";
        }
        settings["providersInvoiceSettings"] = byProvider.DeepClone();
        settings.Remove("id");
        return settings;
    }

    private static IResult SaveInvoiceSettings(Store store, HttpRequest request, string id, JsonObject body)
    {
        if (Settings.Denied(store, request, "InvoiceSettings.Manage", owner: id) is { } denied) return denied;
        if (Store.Prop(body, "providersInvoiceSettings") is JsonObject byProvider)
        {
            foreach (var (providerId, value) in byProvider)
            {
                try { if (JsonNode.Parse(value?.ToString() ?? "") is not JsonObject) throw new FormatException(); }
                catch (Exception) { return Settings.Error(request, $"The invoice settings of provider {providerId} are not a JSON object."); }
            }
        }
        var old = InvoiceSettingsOf(store, id);
        Settings.Save(store, "invoiceSettings", id, body);
        var saved = InvoiceSettingsOf(store, id);
        AuditLogs.Record(store, request, "Update invoice settings", old, saved, resellerId: store.Find("resellers", id) is null ? null : id);
        return Results.Json(saved);
    }

    private static JsonObject GdapSettingsOf(Store store, string id)
    {
        var settings = store.Find("gdapSettings", id) ?? new JsonObject { ["securityGroup"] = "", ["defaultRolesIds"] = new JsonArray() };
        settings.Remove("id");
        settings["availableRoles"] = new JsonObject { ["availableRoles"] = new JsonArray(store.List("gdapRoles").Select(r => (JsonNode)r).ToArray()) };
        return settings;
    }
}
