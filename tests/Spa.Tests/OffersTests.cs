/*
 * Bunit tests for the offers, catalogue and price-list pages. Each test signs in with a set of
 * permissions, registers canned answers for the API routes the page calls, renders the page and
 * drives it through its DOM. It then checks both the markup shown and the requests recorded on
 * those routes through Http.To. Two shared anonymous instances, one whose provider is named
 * "Microsoft" and one named "Generic", are wrapped by helpers into a one-page result envelope.
 * Answers are registered before Render, because the pages start calling the API as they render.
 * Checks on asynchronously loaded content go through WaitForAssertion.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using System.Web;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Spa.Pages;
using Spa.Pages.Catalogue;
using Spa.Pages.Offers;

namespace Spa.Tests;

public class OffersTests : PortalTestContext
{
    /// <summary>
    /// These ids appear in the fixtures and again in the routes and request bodies that the tests
    /// assert on.
    /// </summary>
    private const string MicrosoftId = "a048ab4f-f57a-4376-a1b1-fd63b1cb757b";
    private const string GenericId = "79f7d7a6-768e-4f7a-ad98-2bc1af1e3bf3";
    private const string OfferId = "203dbdb2-d387-434d-a300-ca5f31e9fa75";

    /// <summary>
    /// Its providerData has Country PT, which the report test expects as the market. It is the only
    /// fixture whose offerTypes include LicenseLegacy. Its provider id is checked for in the upload
    /// body.
    /// </summary>
    private static readonly object Microsoft = new
    {
        id = MicrosoftId, alias = "Partner Center", instanceProviderId = "tenant", providerData = "{\"BillingCurrency\":\"EUR\",\"Country\":\"PT\"}",
        offerTypes = new[] { "License", "LicenseLegacy" }, supportedCountries = new[] { "PT", "ES" },
        provider = new { id = "0c6bb1ba-6e3e-4a56-9b44-4b7f4b8a1d01", name = "Microsoft" }
    };

    /// <summary>
    /// The create-offer test expects USD prices for this instance, which matches its
    /// BillingCurrency.
    /// </summary>
    private static readonly object Generic = new
    {
        id = GenericId, alias = "Backup", instanceProviderId = "backup", providerData = "{\"BillingCurrency\":\"USD\"}",
        offerTypes = new[] { "License" }, supportedCountries = new[] { "PT" }, provider = new { id = "5d2f7e1c-2b8a-4c3d-8e9f-0a1b2c3d4e02", name = "Generic" }
    };

    /// <summary>
    /// Wraps the items in a single page whose totalCount is the item count. With no arguments this
    /// gives an empty list and totalCount 0.
    /// </summary>
    private static object Page(params object[] items) =>
        new { items, totalCount = items.Length, totalPages = 1, paginationParameters = new { pageNumber = 1, pageSize = 25 } };

    /// <summary>
    /// Uses default System.Text.Json options, so JSON names keep the member casing: camelCase for
    /// most fixtures, PascalCase for CorrelationId and Description.
    /// </summary>
    private static HttpResponseMessage Json(object body, HttpStatusCode status = HttpStatusCode.OK) =>
        new(status) { Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json") };

    /// <summary>
    /// Looks up the same localized text the page shows, so the assertions do not depend on the
    /// current culture.
    /// </summary>
    private string Text(string key) => Services.GetRequiredService<IStringLocalizer<Resources>>()[key];

    /// <summary>
    /// Keeps only the path of the navigation URI and drops the query; for example,
    /// ".../Forbidden?x=1" gives "/Forbidden".
    /// </summary>
    private string CurrentPath => new Uri(Services.GetRequiredService<NavigationManager>().Uri).AbsolutePath;

    /// <summary>
    /// Calling this with no arguments answers an empty instance list.
    /// </summary>
    private void AnswerInstances(params object[] instances) => Http.Answer(HttpMethod.Get, "/v1/Providers/Instances", Page(instances));

    /// <summary>
    /// Every offer built here shares OfferId, so the offers returned under either instance point at
    /// the same PATCH route.
    /// </summary>
    private static object Offer(string name, bool disabled = false) => new
    {
        id = OfferId, name, isDisabled = disabled, offerType = "License", billingType = "License", price = new { value = 9.5, currency = "EUR" }
    };

    [Fact]
    public void OffersListShowsAnInstancesOffersFiltersThemAndDisablesOne()
    {
        // Offer.Manage is needed here because the test disables an offer.
        SignIn("CSP", "Offer.View", "Offer.Manage");
        AnswerInstances(Microsoft, Generic);
        // The answer depends on the request. A providerInstanceId query value equal to the Generic
        // id gets "Cloud Backup", and any other query, including the first load, gets the
        // Microsoft offer.
        Http.Answer(HttpMethod.Get, "/v1/Offers", request => Json(HttpUtility.ParseQueryString(request.RequestUri.Query)["providerInstanceId"] == GenericId
            ? Page(Offer("Cloud Backup")) : Page(Offer("Microsoft 365 Business Basic"))));
        // The disable call is answered with 204 and no body.
        Http.Answer(HttpMethod.Patch, $"/v1/Offers/{OfferId}/enabled", _ => new HttpResponseMessage(HttpStatusCode.NoContent));

        var list = Render<List>();

        list.WaitForAssertion(() => Assert.Contains("Microsoft 365 Business Basic", list.Find("tbody").TextContent));
        // No disable button is shown for the Microsoft instance's offer. One only appears after
        // switching to the Generic instance.
        Assert.Empty(list.FindAll("tbody .btn-light-danger"));
        // Choosing the Generic instance makes the page request its offers again.
        list.Find("#offers-provider-instance").Change(GenericId);
        list.WaitForAssertion(() => Assert.Contains("Cloud Backup", list.Find("tbody").TextContent));
        // Unticks the License type. The last dropdown button then sends a new offers request.
        list.Find("#offer-type-License").Change(false);
        list.FindAll(".dropdown-menu button").Last().Click();
        // Expects offerTypes to hold exactly the three remaining types in this order, with License
        // gone.
        list.WaitForAssertion(() => Assert.Equal(["AzurePlan", "PerpetualSoftware", "SoftwareSubscription"],
            HttpUtility.ParseQueryString(Http.To("/v1/Offers").Last().Request.RequestUri.Query).GetValues("offerTypes")));

        // The danger button opens a confirmation modal, and the disable request is only sent once
        // the modal's primary button is clicked.
        list.Find("tbody .btn-light-danger").Click();
        list.Find(".modal .btn-primary").Click();

        list.WaitForAssertion(() => Assert.Contains(Text("OfferDisabledSuccessfully"), list.Markup));
        // The PATCH body must be exactly this JSON.
        Assert.Equal("{\"enabled\":false}", Http.To($"/v1/Offers/{OfferId}/enabled").Single().Body);
        // After success the same row shows the Disabled badge and offers an enable (success)
        // button, without any reload being asserted.
        Assert.Contains(Text("Disabled"), list.Find("tbody .badge").TextContent);
        Assert.Single(list.FindAll("tbody .btn-light-success"));
    }

    [Theory]
    [InlineData(HttpStatusCode.Accepted, "GeneratePriceListReportSuccess")]
    [InlineData(HttpStatusCode.BadRequest, "ErrorGeneratingPriceListReportFile")]
    public void PriceListReportAsksForTheMicrosoftInstancesReportInItsCountry(HttpStatusCode status, string message)
    {
        // With status Accepted the success message is expected; with BadRequest the error message
        // is expected and the correlation id is shown.
        SignIn("CSP", "Offer.View", "Reporting.View");
        // Generic is listed first, so the report has to pick the Microsoft instance rather than
        // the first one.
        AnswerInstances(Generic, Microsoft);
        Http.Answer(HttpMethod.Get, "/v1/Offers", Page());
        Http.Answer(HttpMethod.Post, "/v1/Offers/price-list-report", new { CorrelationId = "report-correlation" }, status);
        var list = Render<List>();
        // Waits until the page has made its first offers request before clicking anything.
        list.WaitForAssertion(() => Assert.NotNull(Http.To("/v1/Offers").FirstOrDefault().Request));

        // The toolbar button opens the report form, and submitting the form posts the report
        // request.
        list.Find(".card-toolbar button.btn-light-primary").Click();
        list.Find("form").Submit();

        list.WaitForAssertion(() => Assert.Contains(Text(message), list.Markup));
        var sent = JsonDocument.Parse(Http.To("/v1/Offers/price-list-report").Single().Body).RootElement;
        // Expects the Microsoft instance id, offer type License and market PT, in that property
        // order.
        Assert.Equal([MicrosoftId, "License", "PT"], new[] { "providerInstanceId", "offerType", "market" }.Select(p => sent.GetProperty(p).GetString()));
        Assert.Equal(status == HttpStatusCode.BadRequest, list.Markup.Contains("report-correlation"));
    }

    [Fact]
    public void PriceListReportOnAResellersOffersAsksForTheResellersInstance()
    {
        // The reseller's only providerResellers entry points at a second Microsoft-provider
        // instance with Country ES.
        const string ResellerId = "bf00f9c8-d8f1-4c3b-9963-14c817f4b2c9", SpainId = "5e0c1d2b-3a4f-4e5d-8c7b-6a5f4e3d2c1b";
        var spain = new
        {
            id = SpainId, alias = "Partner Center ES", instanceProviderId = "tenant-es", providerData = "{\"BillingCurrency\":\"EUR\",\"Country\":\"ES\"}",
            offerTypes = new[] { "License" }, supportedCountries = new[] { "ES" }, provider = new { id = "0c6bb1ba-6e3e-4a56-9b44-4b7f4b8a1d01", name = "Microsoft" }
        };
        SignIn("CSP", "Offer.View", "Reporting.View");
        // The PT instance is listed first, so the expected body can only come from the reseller's
        // own instance.
        AnswerInstances(Microsoft, spain);
        Http.Answer(HttpMethod.Get, $"/v1/Resellers/{ResellerId}", new { id = ResellerId, providerResellers = new[] { new { providerInstanceId = SpainId, status = "Success" } } });
        // The reseller context fetches this instance by id, so the route needs an answer.
        Http.Answer(HttpMethod.Get, $"/v1/Providers/Instances/{SpainId}", spain);
        Http.Answer(HttpMethod.Get, "/v1/Offers", Page());
        Http.Answer(HttpMethod.Post, "/v1/Offers/price-list-report", new { }, HttpStatusCode.Accepted);
        // Passing ResellerId renders the list in reseller context.
        var list = Render<List>(p => p.Add(x => x.ResellerId, ResellerId));
        list.WaitForAssertion(() => Assert.NotNull(Http.To("/v1/Offers").FirstOrDefault().Request));

        list.Find(".card-toolbar button.btn-light-primary").Click();
        list.Find("form").Submit();

        // Reseller context uses a different success message key from the plain report.
        list.WaitForAssertion(() => Assert.Contains(Text("GeneratePriceListReportSuccessThroughCustomerOrResellerContext"), list.Markup));
        var sent = JsonDocument.Parse(Http.To("/v1/Offers/price-list-report").Single().Body).RootElement;
        // Expects the Spanish instance, market ES and the reseller id, instead of the PT instance.
        Assert.Equal([SpainId, "ES", ResellerId], new[] { "providerInstanceId", "market", "resellerId" }.Select(p => sent.GetProperty(p).GetString()));
    }

    [Fact]
    public void PriceListReportWithoutAMicrosoftInstanceSaysSo()
    {
        SignIn("CSP", "Offer.View", "Reporting.View");
        // With only a Generic instance there is no Microsoft instance to report on. No POST answer
        // is registered because none is expected.
        AnswerInstances(Generic);
        Http.Answer(HttpMethod.Get, "/v1/Offers", Page());
        var list = Render<List>();
        list.WaitForAssertion(() => Assert.NotNull(Http.To("/v1/Offers").FirstOrDefault().Request));

        list.Find(".card-toolbar button.btn-light-primary").Click();

        list.WaitForAssertion(() => Assert.Contains(Text("PriceListReportNoProviderInstancesFound"), list.Markup));
        // The message replaces the form, so nothing can be submitted.
        Assert.Empty(list.FindAll("form"));
    }

    /// <summary>
    /// Shared setup for the create tests. It waits until the instance option "Backup (backup)"
    /// (alias, then instanceProviderId) has rendered, and only then selects Generic. The static
    /// OnChangeProviderInstance is called through InvokeAsync so it runs on the renderer's
    /// dispatcher, and Wait blocks until it finishes.
    /// </summary>
    private IRenderedComponent<CreateOffer> RenderCreateOfferForGenericInstance()
    {
        SignIn("CSP", "Offer.Manage");
        AnswerInstances(Microsoft, Generic);
        var page = Render<CreateOffer>();
        page.WaitForAssertion(() => Assert.Contains("Backup (backup)", page.Markup));
        page.InvokeAsync(() => CreateOffer.OnChangeProviderInstance(GenericId)).Wait();
        return page;
    }

    [Fact]
    public void CreateOfferPostsTheOfferEnteredToTheGenericInstance()
    {
        // Registered before the helper renders the page, so the POST already has an answer.
        Http.Answer(HttpMethod.Post, $"/v1/Providers/Instances/{GenericId}/offers", new { id = OfferId }, HttpStatusCode.Created);
        var page = RenderCreateOfferForGenericInstance();

        // Each field's element id is "offer-" followed by the key. For example, "cost-price"
        // targets #offer-cost-price.
        foreach (var (field, value) in new[] { ("name", "Cloud Backup 1 TB"), ("provider-offer-id", "BACKUP-1TB"), ("type", "License"),
            ("term", "P1Y"), ("billing-frequency", "Monthly"), ("cost-price", "50"), ("revenue-price", "70"), ("max-quantity", "10") })
        {
            page.Find($"#offer-{field}").Change(value);
        }
        page.Find("form").Submit();

        page.WaitForAssertion(() => Assert.Contains(Text("OfferCreatedSuccessfully"), page.Markup));
        var sent = JsonDocument.Parse(Http.To($"/v1/Providers/Instances/{GenericId}/offers").Single().Body).RootElement;
        Assert.Equal("Cloud Backup 1 TB", sent.GetProperty("name").GetString());
        Assert.Equal(10, sent.GetProperty("maxQuantity").GetInt32());
        // The first price must serialize exactly like this. The term and frequency sit in one
        // price object, the numbers are written as 50 and 70, and the currency is USD although no
        // currency field is filled in.
        Assert.Equal("{\"termDuration\":\"P1Y\",\"billingFrequencies\":[\"Monthly\"],\"costPrice\":{\"value\":50,\"currency\":\"USD\"},\"revenuePrice\":{\"value\":70,\"currency\":\"USD\"}}",
            sent.GetProperty("prices")[0].GetRawText());
    }

    [Fact]
    public void CreateOfferRefusesAnIncompleteOffer()
    {
        var page = RenderCreateOfferForGenericInstance();

        page.Find("#offer-name").Change("Cloud Backup 1 TB");
        page.Find("form").Submit();

        // Only the name is filled, so the ProviderOfferId validation message blocks the submit and
        // no POST is recorded.
        Assert.Contains("The ProviderOfferId field is required.", page.Markup);
        Assert.Empty(Http.To($"/v1/Providers/Instances/{GenericId}/offers"));
    }

    [Fact]
    public void ManageOfferSavesTheEditedOfferAndShowsTheApisError()
    {
        SignIn("CSP", "Offer.Manage");
        Http.Answer(HttpMethod.Get, $"/v1/Providers/Instances/{GenericId}", Generic);
        // The loaded offer has one monthly price with term P1M, which must survive the edit.
        Http.Answer(HttpMethod.Get, $"/v1/Offers/{OfferId}", new
        {
            id = OfferId, name = "Cloud Backup", providerOfferId = "BACKUP-100", offerType = "License", minQuantity = 1, maxQuantity = 5,
            prices = new[] { new { termDuration = "P1M", billingFrequencies = new[] { "Monthly" }, costPrice = new { value = 6.5, currency = "USD" }, revenuePrice = new { value = 9, currency = "USD" } } }
        });
        // The PUT is answered with 409 and a body carrying a correlation id, so the error path is
        // exercised.
        Http.Answer(HttpMethod.Put, $"/v1/Providers/Instances/{GenericId}/offers/{OfferId}",
            new { CorrelationId = "edit-correlation", Description = "Conflict" }, HttpStatusCode.Conflict);
        var page = Render<ManageOffer>(parameters => parameters.Add(p => p.ProviderInstanceId, Guid.Parse(GenericId)).Add(p => p.OfferId, Guid.Parse(OfferId)));
        // The form is ready once the provider offer id input holds the loaded value.
        page.WaitForAssertion(() => Assert.Equal("BACKUP-100", page.Find("#offer-provider-offer-id").GetAttribute("value")));

        page.Find("#offer-name").Change("Cloud Backup Plus");
        page.Find("form").Submit();

        page.WaitForAssertion(() => Assert.Contains("edit-correlation", page.Markup));
        Assert.Contains(Text("ErrorSavingOffer"), page.Markup);
        var sent = JsonDocument.Parse(Http.To($"/v1/Providers/Instances/{GenericId}/offers/{OfferId}").Single().Body).RootElement;
        // Expects the edited name together with the unchanged P1M term of the existing price.
        Assert.Equal(["Cloud Backup Plus", "P1M"], new[] { sent.GetProperty("name").GetString(), sent.GetProperty("prices")[0].GetProperty("termDuration").GetString() });
    }

    [Fact]
    public void ManageOfferOfAMicrosoftInstanceIsNotEditable()
    {
        SignIn("CSP", "Offer.Manage");
        Http.Answer(HttpMethod.Get, $"/v1/Providers/Instances/{MicrosoftId}", Microsoft);
        // For a Microsoft-provider instance, the page shows a not-editable message instead of a
        // form.
        Http.Answer(HttpMethod.Get, $"/v1/Offers/{OfferId}", new { id = OfferId, name = "Microsoft 365 Business Basic", offerType = "License" });

        var page = Render<ManageOffer>(parameters => parameters.Add(p => p.ProviderInstanceId, Guid.Parse(MicrosoftId)).Add(p => p.OfferId, Guid.Parse(OfferId)));

        page.WaitForAssertion(() => Assert.Contains(Text("ProviderInstanceOffersAreNotEditable"), page.Markup));
        Assert.Empty(page.FindAll("form"));
    }

    [Fact]
    public void CatalogueListsProvidersAndInstances()
    {
        SignIn("CSP", "Provider.View", "Provider.Create");
        // Providers are answered as a plain array, while instances use the paged envelope.
        Http.Answer(HttpMethod.Get, "/v1/Providers", new[] { new { id = Guid.NewGuid(), name = "Microsoft", description = "Partner Center" } });
        AnswerInstances(Microsoft, Generic);

        var page = Render<Catalogue>();

        // Expects the instance aliases in the order the answer lists them.
        page.WaitForAssertion(() => Assert.Equal(["Partner Center", "Backup"], page.FindAll("tbody tr td:first-child .text-dark").Select(c => c.TextContent)));
        Assert.Equal("Microsoft", page.Find(".card-strech .fs-3").TextContent);
    }

    [Theory]
    [InlineData(HttpStatusCode.NoContent, "SuccessMarketplaceProviders")]
    [InlineData(HttpStatusCode.BadRequest, "InvalidFormMessage")]
    public void CatalogueKeepsTheMarketplacePublishersChosen(HttpStatusCode status, string message)
    {
        SignIn("CSP", "Provider.View");
        var adobe = new { id = Guid.NewGuid(), publisherName = "Adobe" };
        var zoom = new { id = Guid.NewGuid(), publisherName = "Zoom" };
        Http.Answer(HttpMethod.Get, "/v1/Offers/marketplace-publishers", Page(adobe, zoom));
        Http.Answer(HttpMethod.Get, "/v1/Offers/marketplace-publishers/selected", Page(adobe));
        Http.Answer(HttpMethod.Put, "/v1/Offers/marketplace-publishers/selected", _ => new HttpResponseMessage(status));
        // Navigates before rendering so the page starts on the tab named in the query string.
        Services.GetRequiredService<NavigationManager>().NavigateTo("/Catalogue?tab=MicrosoftMarketplace");

        var page = Render<Catalogue>();
        // Expects Zoom before Adobe, which is not the order of the list answer.
        page.WaitForAssertion(() => Assert.Equal(["Zoom", "Adobe"], page.FindAll("tbody .text-gray-800").Select(c => c.TextContent)));
        // Ticks the first row's checkbox, which is Zoom given the order asserted above. The
        // secondary and then the primary button save the selection.
        page.Find("tbody input[type=checkbox]").Change(true);
        page.Find("button.btn-secondary").Click();
        page.Find("button.btn-primary").Click();

        page.WaitForAssertion(() => Assert.Contains(Text(message), page.Markup));
        // GET and PUT share this route, so the PUT is picked out by method. Its body must list
        // Adobe and then Zoom by id.
        Assert.Equal(new[] { adobe.id, zoom.id }, JsonDocument.Parse(Http.To("/v1/Offers/marketplace-publishers/selected")
            .Single(r => r.Request.Method == HttpMethod.Put).Body).RootElement.EnumerateArray().Select(p => p.GetProperty("id").GetGuid()));
    }

    [Theory]
    [InlineData(HttpStatusCode.Accepted, "SuccessUploadingPriceListFile")]
    [InlineData(HttpStatusCode.BadRequest, "ErrorUploadingPriceListFile")]
    public void UploadSendsTheChosenPriceListFile(HttpStatusCode status, string message)
    {
        SignIn("CSP", "Offer.Manage");
        // The upload page lists instances from this route.
        Http.Answer(HttpMethod.Get, "/v1/Providers/Instances/SupportLicenseLegacyOfferType", Page(Microsoft));
        Http.Answer(HttpMethod.Post, "/v1/Offers/price-list", new { CorrelationId = "upload-correlation" }, status);
        var page = Render<UploadLicenseLegacy>();
        // The currency input only appears once the instances have loaded.
        page.WaitForAssertion(() => Assert.Single(page.FindAll("input[placeholder='EUR, USD']")));

        // The lowercase, space-separated input is expected to arrive in the body as "EUR,USD".
        page.Find("input[placeholder='EUR, USD']").Change("eur, usd");
        page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("Sku;Price\nCFQ7TTC0LH18;5.60", "prices.csv"));
        page.Find("button.btn-primary").Click();

        page.WaitForAssertion(() => Assert.Contains(Text(message), page.Markup));
        var body = Http.To("/v1/Offers/price-list").Single().Body;
        // The multipart body must hold the file name and content, the currencies, the
        // LicenseLegacy type and the provider id.
        Assert.All(new[] { "filename=prices.csv", "CFQ7TTC0LH18;5.60", "EUR,USD", "LicenseLegacy", "0c6bb1ba-6e3e-4a56-9b44-4b7f4b8a1d01" }, part => Assert.Contains(part, body));
        Assert.Equal(status == HttpStatusCode.BadRequest, page.Markup.Contains("upload-correlation"));
    }

    [Theory]
    [InlineData(typeof(List), "Offer.Manage")]
    [InlineData(typeof(UploadLicenseLegacy), "Offer.View")]
    public void PagesLeadToForbiddenWithoutTheirPermission(Type page, string otherPermission)
    {
        // Each row grants a permission the page does not require, and the page is expected to
        // redirect to /Forbidden.
        SignIn("CSP", otherPermission);
        // Empty answers for the instance routes, so any loading the page does before redirecting
        // still gets a response.
        AnswerInstances();
        Http.Answer(HttpMethod.Get, "/v1/Providers/Instances/SupportLicenseLegacyOfferType", Page());

        // The page type is only known at run time, so it is rendered through a render-fragment
        // builder rather than the generic Render<T>.
        Render(builder => { builder.OpenComponent(0, page); builder.CloseComponent(); });

        Assert.Equal("/Forbidden", CurrentPath);
    }
}
