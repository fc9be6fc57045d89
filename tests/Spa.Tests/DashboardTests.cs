/*
 * Tests for the dashboard: the home page's count tiles, alert chart and carousel, plus the
 * SummaryTiles and AlertSeverityCount components rendered on their own. AnswerDashboard registers
 * the three dashboard endpoints, and the severity pairs it receives become the alert counts.
 * SummaryTiles is rendered directly with parameters so that the role alone decides which tiles
 * appear and how wide they are.
 */
using BaseRazorClassLibrary.Enumerations;
using Bunit;
using Spa.Pages.Dashboard;

namespace Spa.Tests;

public class DashboardTests : PortalTestContext
{
    /// <summary>
    /// Each (Name, Value) pair becomes one severity entry; the summary and carousel answers stay
    /// the same in every test.
    /// </summary>
    private void AnswerDashboard(params (string Name, int Value)[] severities)
    {
        Http.Answer(HttpMethod.Get, "/v1/Dashboard/Summary", new
        {
            customersCount = 3, subscriptionsCount = 4, seatsCount = 57,
            outdatedSubscriptionConsumptionsCount = 1, subscriptionWithoutPECCount = 2
        });
        Http.Answer(HttpMethod.Get, "/v1/Dashboard/Carousel", new[] { new { imageUrl = "panel.png", link = "" } });
        Http.Answer(HttpMethod.Get, "/v1/Alerts/SeverityCount", severities.Select(s => new { name = s.Name, value = s.Value }));
    }

    [Fact]
    public void HomePageShowsTheCountsTheApiReturnsForTheSignedInReseller()
    {
        SignIn("Reseller", "Alerts.View");
        AnswerDashboard(("high", 2), ("low", 1));

        var home = Render<Home>();

        // Each tile is identified by its data-count attribute and compared by its text. The
        // summary answer carries no reseller count, so the Reseller user sees no Resellers tile.
        home.WaitForAssertion(() => Assert.Equal(
            new Dictionary<string, string>
            {
                ["Customers"] = "3", ["Subscriptions"] = "4", ["Seats"] = "57",
                ["OutdatedSubscriptionConsumptions"] = "1", ["SubscriptionsWithoutPEC"] = "2"
            },
            home.FindAll("[data-count]").ToDictionary(tile => tile.GetAttribute("data-count"), tile => tile.TextContent)));
        // The total counts every unresolved alert across severities: 2 high plus 1 low gives 3.
        home.WaitForAssertion(() => Assert.Contains("3 unresolved alerts by severity", home.Markup));
        Assert.Single(home.FindAll(".carousel-item img[src='panel.png']"));
    }

    [Theory]
    [InlineData("CSP", "Resellers,Customers,Subscriptions,Seats,OutdatedSubscriptionConsumptions,SubscriptionsWithoutPEC", "col-md-3")]
    [InlineData("Reseller", "Customers,Subscriptions,Seats,OutdatedSubscriptionConsumptions,SubscriptionsWithoutPEC", "col-md-4")]
    [InlineData("Customer", "Subscriptions,Seats", "col-md-6")]
    public void SummaryTilesShowWhatTheRoleMaySee(string role, string tiles, string subscriptionsTileClass)
    {
        // Every count is passed, so the role is what hides tiles. The expected names are checked
        // in this exact order, and the column class is read three elements above the Subscriptions
        // tile.
        var summary = Render<SummaryTiles>(parameters => parameters
            .Add(p => p.Role, UserRole.FromName(role))
            .Add(p => p.ResellerCount, 2).Add(p => p.CustomerCount, 5).Add(p => p.SubscriptionsCount, 4)
            .Add(p => p.SeatsCount, 57).Add(p => p.OutdatedSubscriptionConsumptionsCount, 1).Add(p => p.SubscriptionWithoutPECCount, 2));

        Assert.Equal(tiles.Split(','), summary.FindAll("[data-count]").Select(tile => tile.GetAttribute("data-count")));
        Assert.Contains(subscriptionsTileClass, summary.Find("[data-count=Subscriptions]").ParentElement.ParentElement.ParentElement.ClassName);
    }

    [Fact]
    public void SummaryTilesHideACountTheApiDidNotGiveOnceLoaded()
    {
        // With IsLoading false and only SubscriptionsCount set, counts left unset produce no tile
        // at all.
        var summary = Render<SummaryTiles>(parameters => parameters
            .Add(p => p.Role, UserRole.CSP).Add(p => p.IsLoading, false).Add(p => p.SubscriptionsCount, 4));

        Assert.Equal(["Subscriptions"], summary.FindAll("[data-count]").Select(tile => tile.GetAttribute("data-count")));
    }

    [Fact]
    public void AlertSeverityCountDrawsAnEmptyChartWhenNoAlertIsUnresolved()
    {
        SignIn("CSP");
        AnswerDashboard(("high", 0), ("low", 0));

        var alerts = Render<AlertSeverityCount>();

        alerts.WaitForAssertion(() => Assert.Contains("0 unresolved alerts by severity", alerts.Markup));
        // Even with both counts at zero, the chart draws three circles, with strokes in this
        // order.
        Assert.Equal(["#F1F1F3", "#D8536E", "#50CD89"], alerts.FindAll("circle").Select(circle => circle.GetAttribute("stroke")));
    }
}
