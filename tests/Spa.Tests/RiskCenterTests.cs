/*
 * Renders the risk center page and its Azure and PEC tabs against canned API answers, then checks
 * what is shown and which requests are sent. Each test signs in with a role and permissions,
 * registers answers with Http.Answer, renders a component, and waits for the asynchronous loads
 * before clicking. Afterwards Http.To returns the recorded requests for a path, and the tests read
 * their bodies and query strings. AnswerOverview and Tiles are shared by the four overview tests
 * that call them.
 */
using System.Net;
using System.Text;
using System.Web;
using Bunit;
using Spa.Pages.RiskCenter;

namespace Spa.Tests;

public class RiskCenterTests : PortalTestContext
{
    /// <summary>
    /// Single alert id, used both in the overview list answer and in the resolution URL, so the PUT
    /// can be matched to the row that was clicked.
    /// </summary>
    private const string AlertId = "4e2c316d-2615-4a14-b0e7-0e89ed7c29ad";

    /// <summary>
    /// Answers every GET the overview page makes. The resolution argument also sets the status:
    /// "None" gives an Active alert and anything else gives a Resolved one, as
    /// AResolvedAlertShowsItsResolutionInsteadOfTheResolveMenu needs.
    /// </summary>
    private void AnswerOverview(string resolution = "None")
    {
        Http.Answer(HttpMethod.Get, "/v1/Alerts", new
        {
            items = new[]
            {
                new
                {
                    // alertTriggerData is a JSON string nested inside the JSON answer. Its
                    // MonthlyBudget of 500 is what shows as "500.00" once the row is expanded.
                    id = AlertId, policy = "BudgetThreshold", entityId = "sub-1", entityName = "Adatum Azure subscription",
                    status = resolution == "None" ? "Active" : "Resolved", startDate = "2025-01-05T07:30:00Z", lastDetected = "2025-01-09T07:30:00Z",
                    severity = "High", resolution,
                    alertTriggerData = "{\"CurrentValue\":82,\"Threshold\":80,\"Currency\":\"EUR\",\"RevenuePrice\":410,\"MonthlyBudget\":500}"
                }
            },
            totalCount = 1, totalPages = 1
        });
        // The four counts are 2, 3, 1 and 4, so no two are the same, and each tile in the
        // assertion can only match its own endpoint.
        Http.Answer(HttpMethod.Get, "/v1/Alerts/UnresolvedCount", 2);
        Http.Answer(HttpMethod.Get, "/v1/Alerts/LastSevenDaysCount", 1);
        Http.Answer(HttpMethod.Get, "/v1/Subscriptions/outdated-consumptions/count", 3);
        Http.Answer(HttpMethod.Get, "/v1/Subscriptions/without-pec/count", 4);
    }

    /// <summary>
    /// Maps each tile's data-count key to its text. ToDictionary throws on a repeated key, so two
    /// tiles with the same key would fail the test instead of one hiding the other.
    /// </summary>
    private static Dictionary<string, string> Tiles(IRenderedComponent<RiskCenter> page) =>
        page.FindAll("[data-count]").ToDictionary(tile => tile.GetAttribute("data-count"), tile => tile.TextContent);

    [Fact]
    public void OverviewShowsTheAlertsAndCountsAndResolvingAnAlertSendsItsResolution()
    {
        SignIn("CSP", "Alerts.View", "Alerts.Create", "Subscription.View");
        AnswerOverview();
        Http.Answer(HttpMethod.Put, $"/v1/Alerts/{AlertId}/Resolution", _ => new HttpResponseMessage(HttpStatusCode.NoContent));

        var page = Render<RiskCenter>();

        page.WaitForAssertion(() => Assert.Contains("Adatum Azure subscription", page.Markup));
        page.WaitForAssertion(() => Assert.Equal(new Dictionary<string, string>
        {
            ["OutdatedSubscriptionConsumptions"] = "3", ["SubscriptionsWithoutPEC"] = "4", ["LastSevenDaysAlerts"] = "1", ["UnresolvedAlerts"] = "2"
        }, Tiles(page)));
        // Expanding the row shows the trigger data, where the monthly budget is formatted with two
        // decimals.
        page.Find("button[aria-expanded]").Click();
        Assert.Contains("500.00", page.Markup);

        // Chooses the Dismissed resolution from the row menu, then confirms it in the modal that
        // opens.
        page.FindAll("a.menu-link").Single(link => link.TextContent.Contains("Dismissed")).Click();
        page.Find(".modal.show .btn-primary").Click();

        // The body is compared as exact JSON text, so the property name and its casing are part of
        // the contract.
        page.WaitForAssertion(() => Assert.Equal("{\"resolution\":\"Dismissed\"}", Http.To($"/v1/Alerts/{AlertId}/Resolution").Single().Body));
        page.WaitForAssertion(() => Assert.Contains("resolution was updated.", page.Markup));
        // One fetch on load plus one refetch after the resolution is saved. Http.To counts only
        // this path and not its count subpaths, because the Single check after loading in the
        // export test would otherwise fail.
        Assert.Equal(2, Http.To("/v1/Alerts").Count());
    }

    [Fact]
    public void AResolvedAlertShowsItsResolutionInsteadOfTheResolveMenu()
    {
        SignIn("CSP", "Alerts.View", "Alerts.Create");
        AnswerOverview("Fixed");

        var page = Render<RiskCenter>();

        page.WaitForAssertion(() => Assert.Contains("Adatum Azure subscription", page.Markup));
        // A resolved alert has no resolve menu, and the last cell of the row shows the resolution.
        Assert.Empty(page.FindAll("a.menu-link"));
        Assert.Contains("Fixed", page.FindAll("tbody td").Last().TextContent);
    }

    [Theory]
    [InlineData("CSP", "overview,azure,pec", "OutdatedSubscriptionConsumptions,SubscriptionsWithoutPEC,LastSevenDaysAlerts,UnresolvedAlerts")]
    [InlineData("Customer", "overview", "LastSevenDaysAlerts,UnresolvedAlerts")]
    public void TabsAndTilesFollowTheRole(string role, string tabs, string tiles)
    {
        SignIn(role, "Alerts.View", "Subscription.View");
        AnswerOverview();

        var page = Render<RiskCenter>();

        // The tiles are compared as a sequence, so the role decides both which tiles appear and
        // the order they appear in. A Customer sees only the two alert tiles.
        page.WaitForAssertion(() => Assert.Equal(tiles.Split(','), Tiles(page).Keys));
        Assert.Equal(tabs.Split(',').Select(tab => $"RiskCenter?tab={tab}"), page.FindAll(".nav-tabs a").Select(a => a.GetAttribute("href")));
        // Alerts.Create is not granted here, so no row offers the resolve menu.
        Assert.Empty(page.FindAll("a.menu-link"));
    }

    [Fact]
    public void AlertsAreAskedForWithTheChosenFiltersAndTheExportSendsThem()
    {
        SignIn("Reseller", "Alerts.View");
        AnswerOverview();
        Http.Answer(HttpMethod.Post, "/v1/Alerts/Export", new { id = Guid.NewGuid() });
        var page = Render<RiskCenter>();
        // Waits for the first list fetch so that the later .Last() request is the refetch made
        // with the changed filters.
        page.WaitForAssertion(() => Assert.Single(Http.To("/v1/Alerts")));

        // Runs the filter changes on the renderer's dispatcher and blocks until each one finishes,
        // so the export reads the updated filters.
        page.InvokeAsync(() => Overview.SelectAlertSeverity("Informational")).Wait();
        page.InvokeAsync(() => Overview.UnselectAlertPolicy("UnexpectedConsumption")).Wait();
        page.Find(".card-toolbar button").Click();
        page.Find(".modal.show .btn-primary").Click();

        page.WaitForAssertion(() => Assert.Contains("The alerts report was requested.", page.Markup));
        var fetched = HttpUtility.ParseQueryString(Http.To("/v1/Alerts").Last().Request.RequestUri.Query);
        var exported = HttpUtility.ParseQueryString(Http.To("/v1/Alerts/Export").Single().Request.RequestUri.Query);
        // The list refetch and the export must carry the same filters. The expected values show
        // Informational added after the already selected severities and UnexpectedConsumption
        // removed, which leaves BudgetThreshold.
        foreach (var query in new[] { fetched, exported })
        {
            Assert.Equal("Low,Medium,High,Informational", query["severities"]);
            Assert.Equal("Active", query["statuses"]);
            Assert.Equal("BudgetThreshold", query["policies"]);
            Assert.Equal("LastDetected", query["sortPropertyName"]);
        }
    }

    [Fact]
    public void ARefusedResolutionShowsTheErrorWithItsCorrelationId()
    {
        SignIn("CSP", "Alerts.View", "Alerts.Create");
        AnswerOverview();
        // A 409 answer whose body carries a correlation id and a description. The page must show
        // the correlation id next to its failure text.
        Http.Answer(HttpMethod.Put, $"/v1/Alerts/{AlertId}/Resolution",
            new { CorrelationId = "corr-409", Description = "The alert is already resolved." }, HttpStatusCode.Conflict);
        var page = Render<RiskCenter>();
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("a.menu-link")));

        page.FindAll("a.menu-link").First().Click();
        page.Find(".modal.show .btn-primary").Click();

        page.WaitForAssertion(() => Assert.Contains("corr-409", page.Markup));
        Assert.Contains("resolution could not be updated.", page.Markup);
    }

    [Theory]
    [InlineData(HttpStatusCode.OK, "The report of outdated consumptions was requested.")]
    [InlineData(HttpStatusCode.BadRequest, "The report of outdated consumptions could not be requested.")]
    public void AzureTabListsTheOutdatedConsumptionsAndExportsThemForTheChosenInstance(HttpStatusCode status, string message)
    {
        var instanceId = Guid.NewGuid();
        SignIn("CSP", "Subscription.View", "Reporting.View");
        Http.Answer(HttpMethod.Get, "/v1/Providers/Instances", new
        {
            items = new[] { new { id = instanceId, alias = "Partner Center", provider = new { name = "Microsoft" } } }, totalCount = 1
        });
        Http.Answer(HttpMethod.Get, "/v1/Subscriptions/outdated-consumptions", new
        {
            items = new[] { new { id = Guid.NewGuid(), subscriptionName = "Azure Plan", customerId = Guid.NewGuid(), customerName = "Litware Inc" } },
            totalCount = 1
        });
        // The body is the same for both statuses. Only the status decides whether the success or
        // the failure message is expected.
        Http.Answer(HttpMethod.Post, "/v1/Subscriptions/outdated-consumptions/report-file", _ => new HttpResponseMessage(status)
        {
            Content = new StringContent("{\"CorrelationId\":\"corr-400\"}", Encoding.UTF8, "application/json")
        });

        var azure = Render<Azure>();
        azure.WaitForAssertion(() => Assert.Contains("Litware Inc", azure.Markup));
        azure.Find(".card-toolbar button").Click();
        azure.Find(".modal.show .btn-primary").Click();

        azure.WaitForAssertion(() => Assert.Contains(message, azure.Markup));
        // The export query is compared exactly and holds only the chosen instance. The list query
        // is checked with Contains because it also carries other parameters.
        Assert.Equal($"?providerInstanceId={instanceId}", Http.To("/v1/Subscriptions/outdated-consumptions/report-file").Single().Request.RequestUri.Query);
        Assert.Contains($"providerInstanceId={instanceId}", Http.To("/v1/Subscriptions/outdated-consumptions").Single().Request.RequestUri.Query);
    }

    [Fact]
    public void PecTabExpandsASubscriptionIntoItsResourcesWithoutPec()
    {
        var customerId = Guid.NewGuid();
        var subscriptionId = Guid.NewGuid();
        SignIn("CSP", "Subscription.View");
        Http.Answer(HttpMethod.Get, "/v1/Subscriptions/without-pec", new
        {
            items = new[] { new { subscriptionId, subscriptionName = "Azure Plan", customerId, customerName = "Litware Inc" } }, totalCount = 1
        });
        // The resources URL is built from both the customer id and the subscription id of the
        // answered row. Expanding the row only finds resources if it requests exactly this path.
        Http.Answer(HttpMethod.Get, $"/v1/Customers/{customerId}/Subscriptions/{subscriptionId}/resources-without-pec",
            new[] { new { resourceName = "vm-litware-app01", resourceGroupName = "rg-litware-prod" } });

        var pec = Render<PEC>();
        // The click sits inside WaitForAssertion so that it is retried until the row's expand
        // button has rendered.
        pec.WaitForAssertion(() => pec.Find("button[aria-expanded]").Click());

        pec.WaitForAssertion(() => Assert.Contains("vm-litware-app01", pec.Markup));
        Assert.Contains("rg-litware-prod", pec.Markup);
    }
}
