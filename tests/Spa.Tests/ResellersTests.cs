/*
 * Drives the reseller pages with bUnit against scripted API routes. The tests cover an unknown
 * reseller, the paged and searchable list, the create form, the detail tabs, account editing,
 * adding a provider instance, editing margins and the custom-domain settings. Static objects build
 * the reseller, instance and relationship JSON the pages load, and AnswerReseller registers the
 * GET routes the detail pages read. Dialog outcomes are checked through Shown, which looks for
 * text in a visible alert or modal. Expected texts go through T, which returns the key itself when
 * no resource matches, so API descriptions and plain data can be passed where a key is expected.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.ViewModels.Resellers;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Spa.Pages.Resellers;
using Spa.Pages.Resellers.Partials;
using Spa.ViewModels.Providers;
using Resources = BaseRazorClassLibrary.Shared.ResourceFiles.Resources;

namespace Spa.Tests;

public class ResellersTests : PortalTestContext
{
    /// <summary>
    /// InstanceId ties Instance, Relationship and the instance routes to one instance.
    /// </summary>
    private const string ResellerId = "bf00f9c8-d8f1-4c3b-9963-14c817f4b2c9";
    private const string InstanceId = "79f7d7a6-768e-4f7a-ad98-2bc1af1e3bf3";

    /// <summary>
    /// Empty providerData and "None" as the only supported country, with a Generic provider and an
    /// empty imageUrl.
    /// </summary>
    private static readonly object Instance = new
    {
        id = InstanceId, alias = "Managed Backup", instanceProviderId = "backup", providerData = "{}", offerTypes = new[] { "License" },
        supportedCountries = new[] { "None" }, provider = new { id = Guid.NewGuid(), name = "Generic", imageUrl = "" }
    };

    /// <summary>
    /// Its id is generated once, when the class is initialized. Only the create tests answer this
    /// instance.
    /// </summary>
    private static readonly object MicrosoftInstance = new
    {
        id = Guid.NewGuid(), alias = "Partner Center", instanceProviderId = "tenant", providerData = "{\"Tier\":\"Direct\"}", offerTypes = new[] { "AzurePlan" },
        supportedCountries = new[] { "PT" }, provider = new { id = Guid.NewGuid(), name = "Microsoft", imageUrl = "" }
    };

    /// <summary>
    /// The relationship the detail pages render: Success status and a Markup margin of 10, with no
    /// per-offer-type margins.
    /// </summary>
    private static readonly object Relationship = new
    {
        providerInstanceId = InstanceId, status = "Success", priceMargin = new { marginRule = "Markup", value = 10 }, offerTypeMargins = new { }
    };

    /// <summary>
    /// The same paged envelope as the offer tests use, with totalCount following the item count.
    /// </summary>
    private static object Page(params object[] items) =>
        new { items, totalCount = items.Length, totalPages = 1, paginationParameters = new { pageNumber = 1, pageSize = 25 } };

    /// <summary>
    /// With no relationships passed, providerResellers serializes as an empty array.
    /// </summary>
    private static object Reseller(params object[] providerResellers) => new
    {
        id = ResellerId, companyName = "Fabrikam Solutions", country = "PT", addressLine1 = "Rua Augusta 100", city = "Lisboa",
        state = "Lisboa", zipCode = "1100-053", firstName = "Rui", lastName = "Reseller", email = "rui@fabrikam.example",
        phone = "+351210000001", providerResellers
    };

    /// <summary>
    /// .Value gives the plain string. A key with no resource entry comes back as the key itself.
    /// </summary>
    private string T(string key) => Services.GetRequiredService<IStringLocalizer<Resources>>()[key].Value;

    private static JsonElement Body((HttpRequestMessage Request, string Body) sent) => JsonDocument.Parse(sent.Body).RootElement;

    /// <summary>
    /// A dialog counts as shown when it is a swal2 container or an open modal, lacks d-none and
    /// contains the text. Hidden containers left in the markup are ignored.
    /// </summary>
    private static bool Shown<T>(IRenderedComponent<T> page, string text) where T : IComponent => page.FindAll(".swal2-container, .modal.show")
        .Any(dialog => !dialog.ClassList.Contains("d-none") && dialog.TextContent.Contains(text));

    /// <summary>
    /// The reseller by id, its instance by id and the instance list are the GET routes the detail
    /// and add-instance pages load.
    /// </summary>
    private void AnswerReseller(params object[] providerResellers)
    {
        Http.Answer(HttpMethod.Get, $"/v1/Resellers/{ResellerId}", Reseller(providerResellers));
        Http.Answer(HttpMethod.Get, $"/v1/Providers/Instances/{InstanceId}", Instance);
        Http.Answer(HttpMethod.Get, "/v1/Providers/Instances", Page(Instance));
    }

    [Fact]
    public void AnUnknownResellerLeadsToTheNotFoundPage()
    {
        SignIn("CSP", "Reseller.View");
        // A 200 whose body is JSON null is treated as no reseller, and Base redirects to
        // PageNotFound.
        Http.Answer(HttpMethod.Get, $"/v1/Resellers/{ResellerId}", _ => new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("null") });

        Render<Base>(parameters => parameters.Add(p => p.Id, ResellerId));

        Assert.EndsWith("/PageNotFound", Services.GetRequiredService<NavigationManager>().Uri);
    }

    [Fact]
    public void ListShowsAndPagesResellersAndSendsTheSearch()
    {
        SignIn("CSP", "Reseller.View");
        Http.Answer(HttpMethod.Get, "/v1/Providers/Instances", Page());
        // The row echoes the first query parameter, so its text shows which page was requested:
        // "?pageNumber=1&..." split on & yields "?pageNumber=1". With 11 items at 10 a page, a
        // second page link exists.
        Http.Answer(HttpMethod.Get, "/v1/Resellers", request => new HttpResponseMessage(HttpStatusCode.OK)
        {
            Content = JsonContent.Create(new
            {
                items = new[] { new { id = Guid.NewGuid(), companyName = "Reseller on " + request.RequestUri.Query.Split('&')[0], customDomain = new { customDomain = "portal.example" } } },
                totalCount = 11, totalPages = 2, paginationParameters = new { pageNumber = 1, pageSize = 10 }
            })
        });

        var list = Render<List>();
        list.WaitForAssertion(() => Assert.Contains("Reseller on ?pageNumber=1", list.Find("tbody").TextContent));
        Assert.Contains("portal.example", list.Find("tbody").TextContent);

        // Single also fails if more than one link reads "2".
        list.FindAll(".page-link").Single(button => button.TextContent == "2").Click();
        list.WaitForAssertion(() => Assert.Contains("Reseller on ?pageNumber=2", list.Find("tbody").TextContent));

        // The search is typed and sent with Enter. The next request must carry the value together
        // with Company.Name as the field.
        list.Find("input.form-control").Input("north");
        list.Find("input.form-control").KeyDown("Enter");
        list.WaitForAssertion(() => Assert.Contains("searchValue=north&searchField=Company.Name", Http.To("/v1/Resellers").Last().Request.RequestUri.Query));
    }

    /// <summary>
    /// The shared create flow signs in and answers the instance list with the Microsoft instance
    /// and empty country rules. It then toggles the input.w-45px control, picks country PT, fills
    /// the form and submits. Callers register the POST answer and check the outcome.
    /// </summary>
    private IRenderedComponent<Create> RenderCreate(string companyName)
    {
        SignIn("CSP", "Reseller.Create");
        Http.Answer(HttpMethod.Get, "/v1/Providers/Instances", Page(MicrosoftInstance));
        Http.Answer(HttpMethod.Get, "/v1/Validations/CountryRules", new { });
        var create = Render<Create>();
        // Waiting on that control holds the fills below until the form has rendered.
        create.WaitForElement("input.w-45px");
        create.Find("input.w-45px").Change(true);
        create.Find("select.fw-bold").Change("PT");
        // Fields are filled by position among the form-control inputs. The two empty strings leave
        // the second and fourth inputs blank, and adding or reordering inputs shifts every value
        // after that point.
        string[] fields = [companyName, "", "Rua Augusta 1", "", "Lisboa", "Lisboa", "1100-053", "Ana", "Lima", "ana@contoso.example", "+351210000000"];
        for (var i = 0; i < fields.Length; i++)
        {
            create.FindAll("input.form-control")[i].Change(fields[i]);
        }
        // The rule and value chosen here become the relationship's priceMargin, Markup 10.
        create.Find("select:not(.fw-bold)").Change("Markup");
        create.Find("input[type=number]").Change("10");
        create.Find("form").Submit();
        return create;
    }

    [Fact]
    public void CreatePostsTheResellerEntered()
    {
        Http.Answer(HttpMethod.Post, "/v1/Resellers", new { }, HttpStatusCode.Created);

        var create = RenderCreate("Contoso Partners");

        create.WaitForAssertion(() => Assert.True(Shown(create, T("ResellerCreationSubmitted"))));
        // Assert.Single fails unless exactly one POST was sent.
        var body = Body(Assert.Single(Http.To("/v1/Resellers")));
        Assert.Equal(["Contoso Partners", "PT", "ana@contoso.example"], new[] { "companyName", "country", "email" }.Select(p => body.GetProperty(p).GetString()));
        var relationship = Assert.Single(body.GetProperty("providerResellers").EnumerateArray());
        // Compared as raw JSON: the Markup rule and the value 10 chosen in the form.
        Assert.Equal("{\"marginRule\":\"Markup\",\"value\":10}", relationship.GetProperty("priceMargin").GetRawText());
    }

    [Theory]
    [InlineData("", null)]
    [InlineData("Ltd", "The company name 'Ltd' is not allowed.")]
    public void CreateRefusesAnEmptyOrARestrictedName(string companyName, string apiError)
    {
        // Both cases share a 400 answer. With an empty name, client validation blocks the POST, so
        // only the restricted name reaches the API and gets its description shown.
        Http.Answer(HttpMethod.Post, "/v1/Resellers", new { CorrelationId = "c1", Description = apiError }, HttpStatusCode.BadRequest);

        var create = RenderCreate(companyName);

        // When apiError is null, the generic invalid-form message is expected instead.
        create.WaitForAssertion(() => Assert.True(Shown(create, apiError ?? T("InvalidFormMessage"))));
        // An empty name sends no POST, while a restricted name sends one.
        Assert.Equal(apiError is null ? 0 : 1, Http.To("/v1/Resellers").Count());
        Assert.Equal(apiError is null, create.Markup.Contains("The CompanyName field is required."));
    }

    [Theory]
    [InlineData("Account", "Rua Augusta 100")]
    [InlineData("Users", "rui@fabrikam.example")]
    [InlineData("Administration", "CustomDomain")]
    public void DetailsTabOpensWithTheResellersData(string tab, string shown)
    {
        SignIn("CSP", "Reseller.View", "Reseller.Manage", "User.View");
        AnswerReseller(Relationship);
        Http.Answer(HttpMethod.Get, "/v1/Users/Groups", Array.Empty<object>());
        Http.Answer(HttpMethod.Get, "/v1/Users", Page(new { id = Guid.NewGuid(), fullName = "Rui Reseller", email = "rui@fabrikam.example", groups = Array.Empty<object>() }));
        // Navigating first makes Base render with the tab already in its URI.
        Services.GetRequiredService<NavigationManager>().NavigateTo($"/Resellers/{ResellerId}/{tab}");

        var page = Render<Base>(parameters => parameters.Add(p => p.Id, ResellerId));

        // For data values such as the address, no resource key matches, so T returns the raw text
        // and the check looks for it.
        page.WaitForAssertion(() => Assert.Contains(T(shown), page.Markup));
        Assert.Contains("Fabrikam Solutions", page.Markup);
        // Every users request made by the tabs must be scoped to this reseller.
        Assert.All(Http.To("/v1/Users"), sent => Assert.Contains($"resellerId={ResellerId}", sent.Request.RequestUri.Query));
    }

    [Fact]
    public void AdministrationShowsTheResellersEmailDigest()
    {
        SignIn("CSP", "Reseller.View", "EmailDigests.Manage");
        AnswerReseller(Relationship);
        // Only the notification heading and a single digest request carrying the reseller id are
        // checked.
        Http.Answer(HttpMethod.Get, "/v1/email-digests", new { subject = "Renewals", recipients = "rui@fabrikam.example", isActive = true });
        Services.GetRequiredService<NavigationManager>().NavigateTo($"/Resellers/{ResellerId}/Administration");

        var page = Render<Base>(parameters => parameters.Add(p => p.Id, ResellerId));

        page.WaitForAssertion(() => Assert.Contains(T("EmailNotifications"), page.Markup));
        Assert.Contains($"resellerId={ResellerId}", Assert.Single(Http.To("/v1/email-digests")).Request.RequestUri.Query);
    }

    [Fact]
    public void AccountEditSavesTheChangedCompany()
    {
        SignIn("CSP", "Reseller.View", "Reseller.Manage");
        AnswerReseller(Relationship);
        Http.Answer(HttpMethod.Patch, $"/v1/Resellers/{ResellerId}/account-info", new { });
        Services.GetRequiredService<NavigationManager>().NavigateTo($"/Resellers/{ResellerId}/Account");
        var page = Render<Base>(parameters => parameters.Add(p => p.Id, ResellerId));

        // Opens the edit modal, changes its first input, which the PATCH check shows is the
        // company name, and submits.
        page.WaitForElement("button.btn-sm.btn-primary").Click();
        page.Find(".modal-content input.form-control").Change("Fabrikam Group");
        page.Find(".modal-content form").Submit();

        page.WaitForAssertion(() => Assert.True(Shown(page, T("SuccessEditingResellerAccountInfo"))));
        Assert.Equal("Fabrikam Group", Body(Assert.Single(Http.To($"/v1/Resellers/{ResellerId}/account-info"))).GetProperty("companyName").GetString());
        // The GET still returns the old name, so the new name on the card comes from the page
        // updating its own data after the PATCH.
        Assert.Contains("Fabrikam Group", page.Find(".card-body").TextContent);
    }

    /// <summary>
    /// Without a margin the form stays invalid and nothing is posted. A 409 shows the API's
    /// description, which T returns unchanged.
    /// </summary>
    [Theory]
    [InlineData(true, HttpStatusCode.OK, "ProviderAdditionSubmittedSuccessfully")]
    [InlineData(false, HttpStatusCode.OK, "InvalidFormMessage")]
    [InlineData(true, HttpStatusCode.Conflict, "The reseller already has this provider instance.")]
    public void AddProviderInstancePostsTheRelationshipEntered(bool fillMargin, HttpStatusCode status, string message)
    {
        SignIn("CSP", "Reseller.Manage");
        AnswerReseller();
        Http.Answer(HttpMethod.Post, $"/v1/Resellers/{ResellerId}/providers-instances", new { CorrelationId = "c1", Description = message }, status);
        var page = Render<AddProviderInstance>(parameters => parameters.Add(p => p.ResellerId, ResellerId).Add(p => p.ProviderInstanceId, InstanceId));

        if (fillMargin)
        {
            page.WaitForElement("select").Change("Markup");
            page.Find("input[type=number]").Change("12");
        }
        // When no margin was chosen, this click only runs validation.
        page.WaitForElement("button.btn-primary.fw-bolder").Click();

        page.WaitForAssertion(() => Assert.True(Shown(page, T(message))));
        var sent = Http.To($"/v1/Resellers/{ResellerId}/providers-instances").ToList();
        Assert.Equal(fillMargin ? 1 : 0, sent.Count);
        // Passes trivially when nothing was sent. Otherwise the single POST's priceMargin.value
        // must be 12.
        Assert.All(sent, s => Assert.Equal(12, Body(s).GetProperty("priceMargin").GetProperty("value").GetDecimal()));
    }

    [Theory]
    [InlineData("Markup", "12", true)]
    [InlineData("Margin", "150", false)]
    public void MarginsSaveOnlyAValidMargin(string rule, string value, bool saved)
    {
        SignIn("CSP", "Reseller.View", "Reseller.Manage");
        var route = $"/v1/Resellers/{ResellerId}/providers-instances/{InstanceId}/margins";
        Http.Answer(HttpMethod.Patch, route, new { });
        // The component gets its relationship and instance as parameters, so no GET routes are
        // needed. The starting margin is Markup 10.
        var relationship = new ProviderReseller(Guid.Parse(InstanceId)) { Status = EntityStatus.Success, PriceMargin = new PriceMargin(MarginRule.Markup, 10) };
        var instance = new ProviderInstanceViewModel { Id = relationship.ProviderInstanceId, OfferTypes = [OfferType.License], Provider = new() { Name = "Generic" } };
        var margins = Render<PriceMargins>(parameters => parameters
            .Add(p => p.ProviderReseller, relationship).Add(p => p.ProviderInstance, instance).Add(p => p.ResellerId, Guid.Parse(ResellerId)));

        // The rule and value inputs exist only after the editor is opened.
        margins.WaitForElement("button.btn-primary").Click();
        margins.Find("#margin-rule").Change(rule);
        margins.Find("#margin-value").Change(value);
        margins.Find("form").Submit();

        // Markup 12 reaches the PATCH, while Margin 150 is rejected on the client and nothing is
        // sent.
        Assert.Equal(saved, Http.To(route).Any());
        if (saved)
        {
            // The body nests the new margin under "margin".
            Assert.Equal("{\"marginRule\":\"Markup\",\"value\":12}", Body(Http.To(route).Single()).GetProperty("margin").GetRawText());
            margins.WaitForAssertion(() => Assert.True(Shown(margins, T("SuccessEditingMargins"))));
        }
        else
        {
            // The rejected case shows InvalidMarginValue under the field.
            Assert.Contains(T("InvalidMarginValue"), margins.Find(".validation-message").TextContent);
        }
    }

    [Fact]
    public void PortalSettingsRegistersOnlyAValidDomain()
    {
        SignIn("CSP", "Reseller.Manage");
        Http.Answer(HttpMethod.Post, $"/v1/Resellers/{ResellerId}/custom-domain", new { });
        var settings = Render<PortalSettings>(parameters => parameters.Add(p => p.Reseller, new ResellerViewModel { Id = Guid.Parse(ResellerId) }));

        // "nodot" has no dot and shows no success hint, while the mixed-case domain below shows
        // one.
        settings.WaitForElement("input.form-control").Change("nodot");
        Assert.Empty(settings.FindAll(".fv-help-block.text-success"));
        settings.Find("input.form-control").Change("Portal.Contoso.example");
        Assert.Single(settings.FindAll(".fv-help-block.text-success"));
        settings.Find("button[type=submit]").Click();

        settings.WaitForAssertion(() => Assert.True(Shown(settings, T("SuccessRegisteringCustomDomain"))));
        var body = Body(Assert.Single(Http.To($"/v1/Resellers/{ResellerId}/custom-domain")));
        // The mixed-case entry arrives lower-cased in the POST body.
        Assert.Equal("portal.contoso.example", body.GetProperty("customDomain").GetString());
    }

    [Fact]
    public void PortalSettingsShowsTheDnsRecordsToCreateAndAsksToValidateTheDomain()
    {
        SignIn("CSP", "Reseller.Manage");
        Http.Answer(HttpMethod.Get, $"/v1/Resellers/{ResellerId}/custom-domain/dns-records",
            new[] { new { type = "CNAME", name = "portal.fabrikam.example", value = "portal.cloudcockpit.example" } });
        Http.Answer(HttpMethod.Post, $"/v1/Resellers/{ResellerId}/custom-domain/validate", new { });
        // For a domain awaiting user input, the page shows the DNS records to create and disables
        // the domain input.
        var reseller = new ResellerViewModel
        {
            Id = Guid.Parse(ResellerId),
            CustomDomain = new CustomDomainViewModel { CustomDomain = "portal.fabrikam.example", Status = CustomDomainStatus.AwaitingUserInput }
        };
        var settings = Render<PortalSettings>(parameters => parameters.Add(p => p.Reseller, reseller));

        // Each record's type, name and value appear as table cells in that order.
        settings.WaitForAssertion(() => Assert.Equal(["CNAME", "portal.fabrikam.example", "portal.cloudcockpit.example"], settings.FindAll("tbody td").Select(td => td.TextContent)));
        Assert.True(settings.Find("input.form-control").HasAttribute("disabled"));
        // In this state the submit button posts to the validate route rather than registering a
        // domain.
        settings.Find("button[type=submit]").Click();

        settings.WaitForAssertion(() => Assert.Single(Http.To($"/v1/Resellers/{ResellerId}/custom-domain/validate")));
        Assert.True(Shown(settings, T("SuccessValidatingCustomDomain")));
    }
}
