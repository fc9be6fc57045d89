/*
 * Exercises the settings pages: tabs chosen by role and custom domain, portal branding and
 * defaults, support widget, carousel, terms and conditions, invoicing, alerts and e-mail digest,
 * API access and GDAP roles. SignInAs places a claims token in the stubbed localStorage, canned
 * Http answers feed the page's loads, and the test then edits inputs and submits forms. Assertions
 * read the recorded request bodies through Sent and PutsTo, and they read localized texts through
 * Text, so they follow the resource files. Refusals come from AnswerError, which gives a
 * correlation id and a description that the pages are expected to show.
 */
using System.Net;
using System.Text.Json.Nodes;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using Bunit;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Spa.Pages.Settings.Partials.PortalSettings;
using AlertsPage = Spa.Pages.Settings.Partials.AlertsNotifications.Details;
using ApiAccessPage = Spa.Pages.Settings.Partials.ApiAccess.Details;
using GdapPage = Spa.Pages.Settings.Partials.Gdap.Details;
using InvoicingPage = Spa.Pages.Settings.Partials.Invoicing.Details;
using TermsPage = Spa.Pages.Settings.Partials.TermsConditions.Details;

namespace Spa.Tests;

public class SettingsTests : PortalTestContext
{
    /// <summary>
    /// Context id placed in the claims token. It also appears in reseller URLs and as the digest's
    /// resellerId, which ties the requests to the signed-in context.
    /// </summary>
    private static readonly Guid Context = Guid.Parse("bf00f9c8-d8f1-4c3b-9963-14c817f4b2c9");

    /// <summary>
    /// Grants every settings permission, so in tests that use it only the role and the custom
    /// domain decide what is shown.
    /// </summary>
    private static readonly string[] All = ["PortalBranding.Manage", "PortalDefaults.Manage", "InvoiceSettings.View", "InvoiceSettings.Manage",
        "Alerts.Create", "EmailDigests.Manage", "ApiAccess.View", "ApiAccess.Create", "ApiAccess.Manage", "GdapSettings.Manage", "TermsConditions.Manage"];

    /// <summary>
    /// Marks the user authorized and grants the HasClaimsToken policy. It then answers the
    /// localStorage.getItem("claimsToken") interop call with a token built from the role, the
    /// context and the permissions.
    /// </summary>
    private void SignInAs(string role, params string[] permissions)
    {
        Auth.SetAuthorized("Test User");
        Auth.SetPolicies("HasClaimsToken");
        JSInterop.Setup<string>("localStorage.getItem", "claimsToken").SetResult(ClaimsToken(role, Context, null, permissions));
    }

    /// <summary>
    /// Resolves a resource key through the registered localizer, so the expected messages match
    /// whatever text the resources hold.
    /// </summary>
    private string Text(string key) => Services.GetRequiredService<IStringLocalizer<Resources>>()[key].Value;

    /// <summary>
    /// Fails unless exactly one non-GET request was made to the path. It then parses that request's
    /// body as JSON, so zero writes and two writes both fail the test.
    /// </summary>
    private JsonNode Sent(string path) => JsonNode.Parse(Assert.Single(Http.To(path), r => r.Request.Method != HttpMethod.Get).Body);

    /// <summary>
    /// A 400 answer carrying a correlation id and a description. The tests then look for either
    /// value in the page's error display.
    /// </summary>
    private void AnswerError(HttpMethod method, string path) =>
        Http.Answer(method, path, new { CorrelationId = "corr-42", Description = "Refused by the API." }, HttpStatusCode.BadRequest);

    /// <summary>
    /// Bodies of PUT requests only, so that the page's GET loads to the same path are ignored.
    /// </summary>
    private IEnumerable<string> PutsTo(string path) => Http.To(path).Where(r => r.Request.Method == HttpMethod.Put).Select(r => r.Body);

    /// <summary>
    /// A CSP with no custom domain gets the api tab. A Reseller on localhost keeps
    /// TermsAndConditions but loses the api tab. A Reseller with its own domain also loses
    /// TermsAndConditions. A Customer keeps only two tabs.
    /// </summary>
    [Theory]
    [InlineData("CSP", null, "PortalSettings,Invoicing,AlertsAndNotifications,api,Gdap,TermsAndConditions")]
    [InlineData("Reseller", "localhost", "PortalSettings,Invoicing,AlertsAndNotifications,Gdap,TermsAndConditions")]
    [InlineData("Reseller", "portal.fabrikam.example", "PortalSettings,Invoicing,AlertsAndNotifications,Gdap")]
    [InlineData("Customer", null, "PortalSettings,AlertsAndNotifications")]
    public void SettingsTabsFollowTheRoleAndTheResellersCustomDomain(string role, string customDomain, string tabs)
    {
        SignInAs(role, All);
        Http.Answer(HttpMethod.Get, $"/v1/Resellers/{Context}/custom-domain", new { customDomain });

        var settings = Render<Pages.Settings.Settings>();

        // Compared in order, so the tab order is part of what is checked.
        settings.WaitForAssertion(() => Assert.Equal(tabs.Split(',').Select(t => "/Settings/" + t),
            settings.FindAll("a.nav-link").Select(a => a.GetAttribute("href"))));
    }

    [Fact]
    public void PortalSettingsSaveTheBrandingColourAndTheDefaultCurrency()
    {
        SignInAs("CSP", All);
        Http.Answer(HttpMethod.Get, "/v1/PortalAdministration/SupportWidget", new { scriptContent = "<script></script>" });
        Http.Answer(HttpMethod.Get, "/v1/Dashboard/Carousel/Editable", Array.Empty<object>());
        Http.Answer(HttpMethod.Get, "/v1/PortalAdministration/PortalDefaults", new { defaultCurrency = "EUR" });
        Http.Answer(HttpMethod.Get, "/v1/Providers/Instances/billing-currencies", new { billingCurrencies = new[] { "EUR", "USD" } });
        Http.Answer(HttpMethod.Put, "/v1/PortalAdministration/Branding", new { });
        Http.Answer(HttpMethod.Put, "/v1/PortalAdministration/PortalDefaults", new { });

        var page = Render<Details>();
        // Waits for the colour input because the settings load asynchronously. Branding and
        // currency sit in separate forms, and each is submitted on its own.
        page.WaitForElement("input[type=color]").Change("#ff0000");
        page.Find("input[type=color]").Closest("form").Submit();
        page.Find("option[value=USD]").Closest("select").Change("USD");
        page.Find("option[value=USD]").Closest("form").Submit();

        page.WaitForAssertion(() => Assert.Contains(Text("SuccessEditingPortalBranding"), page.Find(".swal2-icon-success").ParentElement.TextContent));
        // The branding body is matched as raw text. The colour must follow the themePrimaryColor
        // name and a blank line, which is how a multipart form part separates its header from its
        // value.
        Assert.Contains("themePrimaryColor\r\n\r\n#ff0000", Assert.Single(PutsTo("/v1/PortalAdministration/Branding")));
        Assert.Equal("USD", (string)Sent("/v1/PortalAdministration/PortalDefaults")["defaultCurrency"]);
    }

    [Theory]
    [InlineData(typeof(PortalBranding))]
    [InlineData(typeof(Carousel))]
    public void PortalSettingsFormsRenderWhileTheirSettingsLoad(Type form)
    {
        Auth.SetAuthorized("Test User");
        // The interop call is set up without a result, so it stays pending and the settings never
        // finish loading. The form must still render in that state.
        JSInterop.Setup<string>("localStorage.getItem", "claimsToken");

        // Renders the component type given by the theory through a render fragment. Find throws if
        // no form element is present.
        Render(builder => { builder.OpenComponent(0, form); builder.CloseComponent(); }).Find("form");
    }

    [Fact]
    public void BrandingRefusedByTheApiShowsItsErrorMessage()
    {
        SignInAs("CSP", All);
        AnswerError(HttpMethod.Put, "/v1/PortalAdministration/Branding");

        var branding = Render<PortalBranding>();
        branding.WaitForElement("input[type=color]").Change("#ff0000");
        branding.Find("form").Submit();

        branding.WaitForAssertion(() => Assert.Contains(Text("ErrorEditingPortalBranding"), branding.Find(".swal2-icon-error").ParentElement.TextContent));
    }

    [Fact]
    public void SupportWidgetWithoutAScriptIsRefusedWithItsMessage()
    {
        SignInAs("CSP", All);
        Http.Answer(HttpMethod.Get, "/v1/PortalAdministration/SupportWidget", new { scriptContent = "<script></script>", resellerAccess = true });

        var widget = Render<SupportWidget>();
        // Clearing the textarea triggers validation right away, with no submit.
        widget.WaitForElement("textarea").Change("");

        Assert.Contains("The ScriptContent field is required.", widget.Find(".validation-message").TextContent);
    }

    [Fact]
    public void SupportWidgetDiscardPutsBackTheSavedScript()
    {
        SignInAs("CSP", All);
        Http.Answer(HttpMethod.Get, "/v1/PortalAdministration/SupportWidget", new { scriptContent = "<script></script>", resellerAccess = true });

        var widget = Render<SupportWidget>();
        widget.WaitForElement("textarea").Change("<script>changed</script>");
        // Discard button, then the confirm button in the modal. The textarea must go back to the
        // script loaded at start.
        widget.Find("button.btn-light").Click();
        widget.Find(".modal-footer button.btn-primary").Click();

        Assert.Equal("<script></script>", widget.Find("textarea").GetAttribute("value"));
    }

    [Fact]
    public void CarouselPanelsNeedAnImageAndAreAtMostSix()
    {
        SignInAs("CSP", All);
        // Five valid panels are loaded. Adding a sixth panel with no image must disable save, and
        // reaching six must also disable adding.
        Http.Answer(HttpMethod.Get, "/v1/Dashboard/Carousel/Editable",
            Enumerable.Range(1, 5).Select(i => new { id = Guid.NewGuid(), imageUrl = $"panel{i}.png", link = "" }));

        var carousel = Render<Carousel>();
        // Looked up again on each call because the markup re-renders after the click. Single also
        // fails if more than one button carries the add text.
        AngleSharp.Dom.IElement Add() => carousel.FindAll("button").Single(b => b.TextContent.Contains(Text("AddPanel")));
        // Save is enabled only once the five loaded panels are in place, so this also waits for
        // the load.
        carousel.WaitForElement("button[type=submit]:not([disabled])");
        Add().Click();

        Assert.True(carousel.Find("button[type=submit]").HasAttribute("disabled"));
        Assert.True(Add().HasAttribute("disabled"));
    }

    [Fact]
    public void ResellerCarouselPanelsAreAlwaysShownToItsCustomers()
    {
        SignInAs("Reseller", All);
        // The panel is loaded with customerAccess false.
        Http.Answer(HttpMethod.Get, "/v1/Dashboard/Carousel/Editable", new[] { new { id = Guid.NewGuid(), imageUrl = "p.png", link = "", customerAccess = false } });
        Http.Answer(HttpMethod.Put, "/v1/Dashboard/Carousel", Array.Empty<object>());

        var carousel = Render<Carousel>();
        carousel.WaitForElement("form").Submit();

        Assert.Empty(carousel.FindAll("input[type=checkbox]"));
        // A Reseller gets no checkbox, and the saved body must contain True, so the panel is sent
        // as shown to customers anyway.
        carousel.WaitForAssertion(() => Assert.Contains("True", Assert.Single(PutsTo("/v1/Dashboard/Carousel"))));
    }

    [Fact]
    public void TermsAndConditionsReplaceTheCurrentFileWithAnUploadedPdf()
    {
        SignInAs("CSP", All);
        Http.Answer(HttpMethod.Get, "/v1/TermsConditions/Active", new { type = "File", value = "https://files.test/tc.pdf" });
        Http.Answer(HttpMethod.Post, "/v1/TermsConditions/File", new { });

        var terms = Render<TermsPage>();
        // Waiting for the link to the current file confirms the active terms were loaded before
        // replacing them.
        terms.WaitForElement("a[href='https://files.test/tc.pdf']");
        terms.Find("button.btn-light").Click();
        terms.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("%PDF-1.4", "terms.pdf"));
        terms.Find("button[type=submit]").Click();

        terms.WaitForAssertion(() => Assert.Contains("terms.pdf", Assert.Single(Http.To("/v1/TermsConditions/File")).Body));
        Assert.Contains(Text("SuccessEditingTermsAndConditionsSettings"), terms.Markup);
    }

    [Theory]
    [InlineData("terms.docx", false)]
    [InlineData("terms.pdf", true)]
    public void TermsAndConditionsShowWhyAFileIsRefused(string fileName, bool sent)
    {
        SignInAs("CSP", All);
        // 204 with no body, so there are no active terms and the upload input is shown straight
        // away.
        Http.Answer(HttpMethod.Get, "/v1/TermsConditions/Active", _ => new HttpResponseMessage(HttpStatusCode.NoContent));
        AnswerError(HttpMethod.Post, "/v1/TermsConditions/File");

        var terms = Render<TermsPage>();
        terms.WaitForComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("content", fileName));
        // A .docx is refused on the page with FileMustBePdf and nothing is posted. A .pdf is
        // posted, the API refuses it, and the description is shown.
        if (sent) terms.Find("button[type=submit]").Click();

        terms.WaitForAssertion(() => Assert.Contains(sent ? "Refused by the API." : Text("FileMustBePdf"),
            terms.Find(".swal2-icon-error").ParentElement.TextContent));
        // The correlation id can only come from the API error, so it appears only when the file
        // was sent.
        Assert.Equal(sent, terms.Markup.Contains("corr-42"));
    }

    /// <summary>
    /// Provider id that links the providers list to the key of providersInvoiceSettings.
    /// </summary>
    private const string MicrosoftId = "a048ab4f-f57a-4376-a1b1-fd63b1cb757b";

    /// <summary>
    /// The path differs by who reads the settings: the administration path for a CSP, the
    /// reseller's own path for a view-only reseller. The provider settings value is a JSON string
    /// inside the JSON answer, and it is sent back as a string.
    /// </summary>
    private void AnswerInvoicing(string path)
    {
        Http.Answer(HttpMethod.Get, path, new JsonObject
        {
            ["markupLimit"] = false, ["discountLimit"] = true, ["rIsMarginOverERP"] = false,
            ["providersInvoiceSettings"] = new JsonObject { [MicrosoftId] = "{\"IncludeAzurePlanConsumption\":false}" },
        });
        Http.Answer(HttpMethod.Get, "/v1/Providers", new[] { new { id = MicrosoftId, name = "Microsoft" } });
    }

    [Fact]
    public void InvoicingSavesTheChangedLimitsAndMicrosoftSettings()
    {
        SignInAs("CSP", All);
        AnswerInvoicing("/v1/PortalAdministration/InvoiceSettings");
        Http.Answer(HttpMethod.Put, "/v1/PortalAdministration/InvoiceSettings", new { });

        var invoicing = Render<InvoicingPage>();
        // Waits for all four checkboxes. Box 2 is the discount limit, the only one answered as
        // checked, as the reseller test shows. Turning boxes 0 and 1 on is what changes
        // markupLimit and IncludeAzurePlanConsumption from false to true.
        invoicing.WaitForElements("input[type=checkbox]", 4)[0].Change(true);
        invoicing.FindAll("input[type=checkbox]")[1].Change(true);
        invoicing.Find("form").Submit();

        invoicing.WaitForAssertion(() => Assert.Single(PutsTo("/v1/PortalAdministration/InvoiceSettings")));
        var sent = Sent("/v1/PortalAdministration/InvoiceSettings");
        // discountLimit stays true, and the provider settings are sent back re-serialized as a
        // string.
        Assert.Equal((true, true, "{\"IncludeAzurePlanConsumption\":true}"),
            ((bool)sent["markupLimit"], (bool)sent["discountLimit"], (string)sent["providersInvoiceSettings"][MicrosoftId]));
    }

    [Fact]
    public void ResellerWhoMayOnlyViewSeesItsOwnInvoicingSettingsDisabled()
    {
        SignInAs("Reseller", "InvoiceSettings.View");
        AnswerInvoicing($"/v1/Resellers/{Context}/InvoiceSettings");

        var invoicing = Render<InvoicingPage>();

        var boxes = invoicing.WaitForElements("input[type=checkbox]", 4);
        // Holding only InvoiceSettings.View leaves all four boxes disabled with no form to submit,
        // while the loaded values are still shown.
        Assert.All(boxes, box => Assert.True(box.HasAttribute("disabled")));
        Assert.True(boxes[2].HasAttribute("checked"));
        Assert.Empty(invoicing.FindAll("form"));
    }

    private void AnswerAlertsAndDigest()
    {
        // No existing alert triggers, and the digest is answered with null, which is treated as no
        // digest yet.
        Http.Answer(HttpMethod.Get, "/v1/Alerts/Settings", new { notificationSeverityThreshold = "Medium", alertTriggers = Array.Empty<object>() });
        Http.Answer(HttpMethod.Get, "/v1/email-digests", (object)null);
    }

    [Fact]
    public void AlertsAndNotificationsSaveANewAlertAndTheDigest()
    {
        SignInAs("Reseller", All);
        AnswerAlertsAndDigest();
        Http.Answer(HttpMethod.Put, "/v1/Alerts/Settings", new { });
        Http.Answer(HttpMethod.Post, "/v1/email-digests", new { });

        var page = Render<AlertsPage>();
        // The first add button creates a budget alert row whose inputs use index 0. In the next
        // test the second button creates an unexpected-consumption row.
        page.WaitForElements("button.btn-light-primary", 2)[0].Click();
        page.Find("#budgetalert-0-value").Change("80");
        page.Find("#budgetalert-0-severity").Change("High");
        // Alert triggers and the digest are separate forms, and each is submitted on its own.
        page.Find("#budgetalert-0-value").Closest("form").Submit();
        page.Find("input.form-check-input").Change(true);
        page.Find("#kt_tagify_email").Change("ops@fabrikam.example");
        page.Find("#kt_tagify_email").Closest("form").Submit();

        // Exact JSON, so the field order and the numeric value 80 are both checked.
        page.WaitForAssertion(() => Assert.Equal("{\"policy\":\"BudgetThreshold\",\"value\":80,\"severity\":\"High\"}",
            Sent("/v1/Alerts/Settings")["alertTriggers"][0].ToJsonString()));
        var digest = Sent("/v1/email-digests");
        // Weekly is expected even though the test never picks a recurrence. resellerId is the
        // signed-in context.
        Assert.Equal((true, "ops@fabrikam.example", "Weekly", Context.ToString()),
            ((bool)digest["isActive"], (string)digest["recipients"], (string)digest["recurrency"], (string)digest["resellerId"]));
    }

    [Fact]
    public void AlertValueNotAboveZeroIsRefusedWithItsMessage()
    {
        SignInAs("CSP", "Alerts.Create");
        AnswerAlertsAndDigest();

        var page = Render<AlertsPage>();
        page.WaitForElements("button.btn-light-primary", 2)[1].Click();
        page.Find("#unexpectedalert-0-value").Change("-5");

        // A value of -5 shows the message and disables save at once.
        Assert.Contains("The alert value must be above 0%.", page.Find(".validation-message").TextContent);
        Assert.True(page.Find("button[type=submit]").HasAttribute("disabled"));
    }

    [Fact]
    public void DigestWithoutASubjectIsRefusedWithItsMessage()
    {
        SignInAs("CSP", "EmailDigests.Manage");
        AnswerAlertsAndDigest();

        var page = Render<AlertsPage>();
        page.WaitForElement("input.form-check-input").Change(true);
        // The subject is the form-control input without an id. Clearing it must block the submit,
        // so no digest POST is recorded.
        page.Find("input.form-control:not([id])").Change("");
        page.Find("form").Submit();

        Assert.Contains("The Subject field is required.", page.Find(".validation-message").TextContent);
        Assert.DoesNotContain(Http.To("/v1/email-digests"), r => r.Request.Method == HttpMethod.Post);
    }

    [Fact]
    public void ApiAccessIsEnabledForAChosenGroupShowingItsSecretAndCanBeDisabled()
    {
        SignInAs("CSP", All);
        var group = new { id = Guid.NewGuid(), name = "Integrations" };
        // A null answer means API access is not enabled yet, so the page offers to enable it.
        Http.Answer(HttpMethod.Get, "/v1/api-access", (object)null);
        Http.Answer(HttpMethod.Get, "/v1/Users/Groups", new[] { group });
        Http.Answer(HttpMethod.Post, "/v1/api-access", new { clientId = "client-1", clientSecret = "secret-shown-once", groups = new[] { group } });
        Http.Answer(HttpMethod.Delete, "/v1/api-access", _ => new HttpResponseMessage(HttpStatusCode.NoContent));

        var page = Render<ApiAccessPage>();
        page.WaitForElement("button.btn-primary").Click();
        var submit = page.WaitForElement("button.fw-bolder");
        // Creating access stays disabled until a group is chosen in the select.
        Assert.True(submit.HasAttribute("disabled"));
        page.Find("select").Change(group.id.ToString());
        page.Find("button.fw-bolder").Click();

        page.WaitForAssertion(() => Assert.Contains(page.FindAll("input"), input => input.GetAttribute("value") == "secret-shown-once"));
        // The POST body is an array of the chosen groups, and its first entry carries the selected
        // group's id.
        Assert.Equal(group.id.ToString(), (string)Sent("/v1/api-access")[0]["id"]);
        // Disabling asks for confirmation. After the 204 on DELETE the page returns to the
        // not-enabled text.
        page.Find("button.btn-light-danger").Click();
        page.Find("button.btn-danger").Click();
        page.WaitForAssertion(() => Assert.Contains(Text("ApiAccessNotEnabled"), page.Markup));
    }

    [Fact]
    public void ApiAccessErrorIsShownWithItsCorrelationId()
    {
        SignInAs("CSP", All);
        Http.Answer(HttpMethod.Get, "/v1/api-access", new { clientId = "client-1", clientSecret = "abc***", groups = Array.Empty<object>() });
        AnswerError(HttpMethod.Post, "/v1/api-access/secret");

        var page = Render<ApiAccessPage>();
        // With access already enabled, the first light button opens the new-secret modal. Its
        // submit posts to the secret path, which is answered with the error.
        page.WaitForElements("button.btn-light-primary", 2)[0].Click();
        page.Find("button.btn-primary[data-kt-users-modal-action=submit]").Click();

        page.WaitForAssertion(() => Assert.Contains(Text("ErrorGeneratingNewSecret"), page.Find(".bg-light-danger").TextContent));
        Assert.Contains("corr-42", page.Find(".bg-light-danger").TextContent);
    }

    /// <summary>
    /// The roles list is wrapped in an object under availableRoles. The non-recommended role is
    /// answered first.
    /// </summary>
    private void AnswerGdap() => Http.Answer(HttpMethod.Get, "/v1/PortalAdministration/GdapSettings", new
    {
        securityGroup = "AdminAgents",
        defaultRolesIds = Array.Empty<string>(),
        availableRoles = new { availableRoles = new[] { new { id = "r2", name = "Global Reader", isRecommended = false }, new { id = "r1", name = "Helpdesk Administrator", isRecommended = true } } },
    });

    [Fact]
    public void GdapRolesChosenInTheModalAreSaved()
    {
        SignInAs("CSP", "GdapSettings.Manage");
        AnswerGdap();
        Http.Answer(HttpMethod.Put, "/v1/PortalAdministration/GdapSettings", new { });

        var page = Render<GdapPage>();
        page.WaitForElement("button.btn-light-primary").Click();
        // The modal shows Helpdesk Administrator first although the answer lists it second, so the
        // order comes from the page. It matches the role's isRecommended flag.
        Assert.Equal(["Helpdesk Administrator", "Global Reader"], page.FindAll(".modal-body label span:first-child").Select(s => s.TextContent));
        // Checks the role, confirms the modal, then saves the form. The list on the page updates
        // before the save request is checked.
        page.Find("#role_r1").Change(true);
        page.Find(".modal-footer button.btn-primary").Click();
        page.Find("form").Submit();

        Assert.Equal(["Helpdesk Administrator"], page.FindAll("#kt_accordion_gdap_roles_item li").Select(li => li.TextContent));
        page.WaitForAssertion(() => Assert.Equal("[\"r1\"]", Sent("/v1/PortalAdministration/GdapSettings")["defaultRolesIds"].ToJsonString()));
    }

    [Fact]
    public void GdapWithoutASecurityGroupShowsTheApisRefusal()
    {
        SignInAs("CSP", "GdapSettings.Manage");
        AnswerGdap();
        AnswerError(HttpMethod.Put, "/v1/PortalAdministration/GdapSettings");

        var page = Render<GdapPage>();
        // An empty security group is not stopped on the page. The request is sent with an empty
        // string, and the API's refusal is what gets shown.
        page.WaitForElement("#security-group").Change("");
        page.Find("form").Submit();

        page.WaitForAssertion(() => Assert.Contains("Refused by the API.", page.Find(".swal2-icon-error").ParentElement.TextContent));
        Assert.Equal("", (string)Sent("/v1/PortalAdministration/GdapSettings")["securityGroup"]);
    }
}
