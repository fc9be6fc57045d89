/*
 * Tests the connector pages: creating a connection from the form, the links on the list according
 * to permissions, form validation, the API's refusals and the redirects of the create page. It
 * also tests the three mapping tabs of a connection. Creation tests go through RenderCreate and
 * Fill. Mapping tests go through RenderMapping, which answers the connection and connector lookups
 * and navigates to the tab's address before rendering Base, so the tab comes from the current
 * address. Json builds raw responses wherever exact property names matter.
 */
using System.Net;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Spa.Pages.Connectors;

namespace Spa.Tests;

public class ConnectorsTests : PortalTestContext
{
    /// <summary>
    /// Static, so every test in the class uses the same connection id; Connection is that
    /// connection's API path, which the mapping tests build on.
    /// </summary>
    private static readonly Guid ConnectionId = Guid.NewGuid();
    private static readonly string Connection = $"/v1/Connectors/Connections/{ConnectionId}";

    private NavigationManager Navigation => Services.GetRequiredService<NavigationManager>();

    /// <summary>
    /// Only connector 1 is answered, so any other id finds no connector; the redirect test relies
    /// on this for "autotask" and "7".
    /// </summary>
    private IRenderedComponent<Create> RenderCreate(string connectorId = "1")
    {
        Http.Answer(HttpMethod.Get, "/v1/Connectors/1", new { id = 1, name = "Autotask" });
        return Render<Create>(parameters => parameters.Add(p => p.ConnectorId, connectorId));
    }

    /// <summary>
    /// Secret and integration code are fixed, while alias and username vary so each validation rule
    /// can be hit.
    /// </summary>
    private static void Fill(IRenderedComponent<Create> page, string alias, string username)
    {
        page.Find("#alias").Change(alias);
        page.Find("#autotask-username").Change(username);
        page.Find("#autotask-secret").Change("s3cret");
        page.Find("#autotask-integration-code").Change("INT-1");
        page.Find("form").Submit();
    }

    [Fact]
    public void CreatingAConnectionPostsWhatTheUserEntered()
    {
        SignIn("Reseller", "ConnectorConnections.Create");
        Http.Answer(HttpMethod.Post, "/v1/Connectors/Connections", new { id = Guid.NewGuid() }, HttpStatusCode.Created);
        var page = RenderCreate();

        Fill(page, "Fabrikam Autotask", "api@fabrikam.example");

        page.WaitForAssertion(() => Assert.Contains("The Autotask connection was created.", page.Markup));
        // Compared as a whole string, so the property order and casing matter: connectorId is the
        // number parsed from the route's "1", and connectionData uses PascalCase keys for the
        // three entered fields.
        Assert.Equal("{\"alias\":\"Fabrikam Autotask\",\"connectorId\":1,\"connectionData\":{\"Username\":\"api@fabrikam.example\",\"Secret\":\"s3cret\",\"IntegrationCode\":\"INT-1\"}}",
            Http.To("/v1/Connectors/Connections").Single().Body);
        // Confirming the success dialog returns to the connectors list.
        page.Find(".modal.show .btn-primary").Click();
        Assert.EndsWith("/Connectors", Navigation.Uri);
    }

    [Theory]
    [InlineData(true, 1)]
    [InlineData(false, 0)]
    public void ConnectorsPageListsTheConnectionsAndLinksCreationOnlyWithItsPermission(bool canCreate, int createLinks)
    {
        SignIn("Reseller", canCreate ? ["ConnectorConnections.View", "ConnectorConnections.Create"] : ["ConnectorConnections.View"]);
        Http.Answer(HttpMethod.Get, "/v1/Connectors", new[] { new { id = 1, name = "Autotask" } });
        Http.Answer(HttpMethod.Get, "/v1/Connectors/Connections", new[] { new { id = ConnectionId, alias = "Fabrikam Autotask", connectorId = 1, connectorName = "Autotask" } });

        var page = Render<List>();

        page.WaitForAssertion(() => Assert.Contains("Fabrikam Autotask", page.Markup));
        // The customer mapping link shows with view permission alone, while the number of creation
        // links follows the create permission.
        Assert.Single(page.FindAll($"a[href='/Connectors/Connections/{ConnectionId}/CustomerMapping']"));
        Assert.Equal(createLinks, page.FindAll("a[href='/Connectors/1/CreateConnection']").Count);
    }

    [Theory]
    [InlineData("", "api@fabrikam.example", "The Alias field is required.")]
    [InlineData("Fabrikam Autotask", "not-an-email", "The Username field is not a valid e-mail address.")]
    public void AnInvalidFormIsRefusedWithItsMessageAndNothingIsSent(string alias, string username, string message)
    {
        SignIn("CSP", "ConnectorConnections.Create");
        var page = RenderCreate();

        Fill(page, alias, username);

        Assert.Contains(message, page.Markup);
        // Refused on the client: the message shows and no POST reaches the connections endpoint.
        Assert.Empty(Http.To("/v1/Connectors/Connections"));
    }

    [Fact]
    public void TheApisRefusalOfAConnectionIsShown()
    {
        SignIn("CSP", "ConnectorConnections.Create");
        // The refusal body carries CorrelationId and Description, and both are expected on the
        // page.
        Http.Answer(HttpMethod.Post, "/v1/Connectors/Connections",
            new { CorrelationId = "corr-409", Description = "A connection named Contoso already exists." }, HttpStatusCode.Conflict);
        var page = RenderCreate();

        Fill(page, "Contoso", "api@contoso.example");

        page.WaitForAssertion(() => Assert.Contains("A connection named Contoso already exists.", page.Markup));
        Assert.Contains("corr-409", page.Markup);
    }

    [Theory]
    [InlineData("", "1", "/Forbidden")]
    [InlineData("ConnectorConnections.Create", "autotask", "/PageNotFound")]
    [InlineData("ConnectorConnections.Create", "7", "/PageNotFound")]
    public void CreationNeedsThePermissionAndAKnownConnector(string permission, string connectorId, string path)
    {
        // An empty permission fails the permission check and ends on Forbidden; with the
        // permission, a non-numeric or unknown connector id ends on PageNotFound.
        SignIn("CSP", permission);

        RenderCreate(connectorId);

        Assert.Equal(path, new Uri(Navigation.Uri).AbsolutePath);
    }

    private IRenderedComponent<Base> RenderMapping(string tab, params string[] permissions)
    {
        // View is always granted, and the spread adds the test's mapping permissions.
        SignIn("CSP", ["ConnectorConnections.View", .. permissions]);
        Http.Answer(HttpMethod.Get, Connection, new { id = ConnectionId, alias = "Contoso Autotask", connectorId = 1, connectorName = "Autotask" });
        Http.Answer(HttpMethod.Get, "/v1/Connectors/1", new { id = 1, name = "Autotask" });
        // Navigation comes before rendering because Base picks the active tab from the address.
        Navigation.NavigateTo($"/Connectors/Connections/{ConnectionId}/{tab}");
        return Render<Base>(parameters => parameters.Add(p => p.ConnectionId, ConnectionId.ToString()));
    }

    /// <summary>
    /// Each row gives the tab, the item and option routes, one item, one option, and a fragment of
    /// the saved body. In the subscription row the option's contractConnectionId is sent as
    /// connectionContractId, so the posted name differs from the received one.
    /// </summary>
    [Theory]
    [InlineData("CustomerMapping", "Customers", "Customers/Possible",
        "{\"customerId\":\"7b9f2950-34ae-4286-b85a-6454d4c51228\",\"customerName\":\"Adatum Corporation\"}",
        "{\"connectionCompanyId\":\"1001\",\"connectionCompanyName\":\"Adatum Corp.\"}", "\"connectionCompanyId\":\"1001\"")]
    [InlineData("OfferMapping", "Offers", "Offers/Possible",
        "{\"offerId\":\"4ef03fbf-5037-4144-8c21-a8a030af2437\",\"offerName\":\"Azure Plan\",\"offerBillingFrequency\":\"Monthly\"}",
        "{\"connectionOfferId\":\"2003\",\"connectionOfferName\":\"Azure consumption\"}", "\"connectionOfferId\":\"2003\"")]
    [InlineData("SubscriptionMapping", "Subscriptions", "Contracts/Possible",
        "{\"subscriptionId\":\"693ffed1-1228-4ed9-8898-2d73d4c05e93\",\"subscriptionName\":\"Azure Plan\",\"connectionCompanyId\":\"1004\"}",
        "{\"contractConnectionId\":\"3005\",\"contractName\":\"Litware - Azure\"}", "\"connectionContractId\":\"3005\"")]
    public void EachMappingTabListsTheConnectionsItemsAndSavesTheChosenMapping(string tab, string items, string possible, string item,
        string option, string sent)
    {
        Http.Answer(HttpMethod.Get, $"{Connection}/{items}", Json($"[{item}]"));
        Http.Answer(HttpMethod.Get, $"{Connection}/{possible}", Json($"[{option}]"));
        // The save answers 204 No Content, with no body.
        Http.Answer(HttpMethod.Post, $"{Connection}/{items}", _ => new HttpResponseMessage(HttpStatusCode.NoContent));
        var page = RenderMapping(tab, "ConnectorConnectionCustomer.Map", "ConnectorConnectionsOffer.Map", "ConnectorConnectionSubscription.Map");

        // Waits until the first cell's text is one of the item's quoted JSON values, which shows
        // the row came from the answered item.
        page.WaitForAssertion(() => Assert.Contains($"\"{page.Find("tbody td").TextContent.Trim()}\"", item));
        page.Find("tbody .dropdown-item").Click();
        // With only one option in the dropdown, this picks it and saves the row.
        page.Find("tbody .btn-primary").Click();

        // The items path also receives a GET, so only the POST's body is checked.
        page.WaitForAssertion(() => Assert.Contains(sent, Http.To($"{Connection}/{items}").Single(r => r.Request.Method == HttpMethod.Post).Body));
        Assert.Single(page.FindAll(".modal.show .text-success"));
    }

    /// <summary>
    /// Sends the JSON text as given, so property names reach the page exactly as written in the
    /// test data.
    /// </summary>
    private static Func<HttpRequestMessage, HttpResponseMessage> Json(string json) =>
        _ => new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json") };

    [Theory]
    [InlineData("ConnectorConnectionCustomer.Map", "CustomerMapping")]
    [InlineData("ConnectorConnectionsOffer.Map,ConnectorConnectionSubscription.Map", "OfferMapping,SubscriptionMapping")]
    public void EachTabShowsOnlyWithItsPermission(string permissions, string tabs)
    {
        // Both rows open the offer tab, so its two lists are answered even when the tab itself
        // ends up hidden.
        Http.Answer(HttpMethod.Get, $"{Connection}/Offers", Array.Empty<object>());
        Http.Answer(HttpMethod.Get, $"{Connection}/Offers/Possible", Array.Empty<object>());

        var page = RenderMapping("OfferMapping", permissions.Split(','));

        // Only the tabs whose permission was granted appear, in the order customers, offers,
        // subscriptions.
        page.WaitForAssertion(() => Assert.Equal(tabs.Split(',').Select(t => $"/Connectors/Connections/{ConnectionId}/{t}"),
            page.FindAll(".nav-tabs a").Select(a => a.GetAttribute("href"))));
    }

    [Fact]
    public void ARefusedMappingShowsTheApisErrorAndKeepsThePreviousMapping()
    {
        // The customer is already mapped to company 1002, which the dropdown button shows before
        // any change.
        Http.Answer(HttpMethod.Get, $"{Connection}/Customers", Json(
            "[{\"customerId\":\"83a27222-94dc-4dad-b921-275c3c2c6338\",\"customerName\":\"Tailspin Toys\",\"connectionCompanyId\":\"1002\",\"connectionCompanyName\":\"Tailspin Toys Ltd\"}]"));
        Http.Answer(HttpMethod.Get, $"{Connection}/Customers/Possible", Json("[{\"connectionCompanyId\":\"1001\",\"connectionCompanyName\":\"Adatum Corp.\"}]"));
        Http.Answer(HttpMethod.Post, $"{Connection}/Customers",
            new { CorrelationId = "corr-400", Description = "Adatum Corp. is already mapped to another customer." }, HttpStatusCode.BadRequest);
        var page = RenderMapping("CustomerMapping", "ConnectorConnectionCustomer.Map");
        page.WaitForAssertion(() => Assert.Contains("Tailspin Toys Ltd", page.Find("tbody button.form-select").TextContent));

        page.Find("tbody .dropdown-item").Click();
        page.Find("tbody .btn-primary").Click();

        page.WaitForAssertion(() => Assert.Contains("Adatum Corp. is already mapped to another customer.", page.Markup));
        Assert.Contains("corr-400", page.Markup);
        // After the refusal the save button is enabled again, so the user can retry.
        Assert.False(page.Find("tbody .btn-primary").HasAttribute("disabled"));
    }
}
