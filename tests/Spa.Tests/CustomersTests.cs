/*
 * Component tests for the customer pages: a sortable, searchable, paged list, a create form and a
 * provider-customer import wizard. Each test registers canned API answers through Http.Answer,
 * renders a page with bUnit, drives it through its DOM and then checks both the markup and the
 * requests recorded by Http.To. AnswerCreatePage must run before FillCreateForm, because the form
 * loads resellers, provider instances and country rules as soon as it renders. OpenImportDialog
 * likewise registers every import endpoint before rendering and then clicks through to the final
 * Import button.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Spa.Pages.Customers;

namespace Spa.Tests;

/// <summary>The customers list, creation and import pages.</summary>
public class CustomersTests : PortalTestContext
{
    /// <summary>
    /// Provider instance id shared by the create and import tests: the created customer's provider
    /// data is expected under this key, and the import routes are built from it.
    /// </summary>
    public const string InstanceId = "a048ab4f-f57a-4376-a1b1-fd63b1cb757b";

    /// <summary>
    /// providerData is itself a JSON string nested inside the JSON answer, and the instance offers
    /// one country, which matches the country the create form picks.
    /// </summary>
    public static readonly object MicrosoftInstance = new
    {
        id = InstanceId, alias = "Partner Center", instanceProviderId = "tenant-of-partner",
        providerData = "{\"TenantName\":\"contoso\",\"Tier\":\"Tier2\"}", offerTypes = new[] { "License" },
        supportedCountries = new[] { "PT" }, provider = new { name = "Microsoft" }
    };

    /// <summary>
    /// Wraps the items as a single page, the shape the paged endpoints are answered with.
    /// </summary>
    public static object Paged(params object[] items) => Pages(1, items);

    /// <summary>
    /// totalCount always equals the number of items, while totalPages is free; for example,
    /// Pages(2, x) reports one customer across two pages, so the list renders an enabled link to
    /// page 2.
    /// </summary>
    public static object Pages(int totalPages, params object[] items) =>
        new { items, totalCount = items.Length, totalPages, paginationParameters = new { pageNumber = 1, pageSize = 10 } };

    /// <summary>
    /// Looks up localized resource text so that assertions follow the resource files instead of
    /// hard-coded wording.
    /// </summary>
    public string T(string key) => Services.GetRequiredService<IStringLocalizer<Resources>>()[key];

    /// <summary>
    /// Registers every GET the create page issues; addressValid becomes the body of the
    /// address-validation answer, which lets a test make an otherwise complete form fail. The
    /// postal-code pattern accepts the zip that FillCreateForm types (four digits, a dash, three
    /// digits).
    /// </summary>
    private void AnswerCreatePage(bool addressValid = true)
    {
        SignIn("CSP", "Customer.Create");
        Http.Answer(HttpMethod.Get, "/v1/Resellers/all", Array.Empty<object>());
        Http.Answer(HttpMethod.Get, "/v1/Providers/Instances", Paged(MicrosoftInstance));
        Http.Answer(HttpMethod.Get, "/v1/Validations/CountryRules", new { defaultCulture = "pt-PT", postalCodeRegex = @"^\d{4}-\d{3}$" });
        Http.Answer(HttpMethod.Get, "/v1/Customers/validations/address", addressValid);
    }

    /// <summary>
    /// Fills every field by element id except those named in skipped, ticks the first checkbox,
    /// types a domain into the input group and submits. Passing "company-name" leaves the required
    /// name empty, and passing "" skips nothing, because no id is empty.
    /// </summary>
    private IRenderedComponent<Create> FillCreateForm(params string[] skipped)
    {
        var page = Render<Create>();
        // The inputs only exist after the page's loading finishes, so the wait must come before
        // the first Find.
        page.WaitForElement("#company-name");
        foreach (var (id, value) in new[] { ("company-name", "Coho Winery"), ("country", "PT"), ("address-line-1", "Rua das Flores 12"),
            ("city", "Porto"), ("state", "Porto"), ("zip-code", "4050-262"), ("first-name", "Ines"), ("last-name", "Rocha"),
            ("email", "ines@coho.example"), ("phone", "+351 222 000 111") }.Where(f => !skipped.Contains(f.Item1)))
        {
            page.Find($"#{id}").Change(value);
        }
        page.Find("input.form-check-input").Change(true);
        // This domain is what the posted provider customer data is later expected to carry.
        page.Find(".input-group input").Change("cohowinery");
        page.Find("form").Submit();
        return page;
    }

    [Fact]
    public void ListShowsTheCustomersTheApiReturnsAndSendsTheSearchSortAndPage()
    {
        SignIn("CSP", "Customer.View");
        Http.Answer(HttpMethod.Get, "/v1/Providers/Instances", Paged());
        // Two pages are reported so that a second page link exists; the second association has no
        // reseller, which the list shows with the localized "Direct" text after the reseller name.
        Http.Answer(HttpMethod.Get, "/v1/Customers", Pages(2, new
        {
            id = Guid.NewGuid(), companyName = "Adatum Corporation", internalIdentifier = "ADT-001",
            customerAssociations = new[] { new { resellerId = (Guid?)Guid.NewGuid(), name = "Fabrikam" }, new { resellerId = (Guid?)null, name = (string)null } }
        }));

        var list = Render<List>();
        list.WaitForAssertion(() => Assert.Contains("Adatum Corporation", list.Find("tbody").TextContent));
        Assert.Equal($"Fabrikam, {T("Direct")}", list.Find("tbody td span[title]").TextContent);
        // Waits until any recorded request to the customers endpoint carries the given query
        // fragment; earlier requests count too, so each fragment has to be specific to the action
        // just performed.
        void Sent(string part) => list.WaitForAssertion(() => Assert.Contains(Http.To("/v1/Customers"), r => r.Request.RequestUri.Query.Contains(part)));
        list.Find("input[type=text]").Input("tail");
        list.Find("input[type=text]").KeyDown("Enter");
        Sent("searchValue=tail&searchField=Company.Name");
        // One click on the sortable header is expected to request a descending sort on the company
        // name.
        list.WaitForAssertion(() => list.Find("th span[role=button]").Click());
        Sent("sortPropertyName=Company.Name&AscendingOrder=False");
        list.WaitForAssertion(() => list.FindAll(".page-item:not(.disabled) .page-link").Single(b => b.TextContent == "2").Click());
        // The page request keeps the search value typed earlier, so paging does not drop the
        // search.
        Sent("pageNumber=2&pageSize=10&showDeleted=False&searchValue=tail");
    }

    [Theory]
    [InlineData("CSP", true)]
    [InlineData("Reseller", false)]
    public void OnlyTheDistributorSeesRelationshipsAndMayDeleteACustomer(string role, bool distributor)
    {
        // Both roles hold the same permissions, so only the role decides whether the relationships
        // column and the delete action appear.
        SignIn(role, "Customer.View", "Customer.Manage");
        Http.Answer(HttpMethod.Get, "/v1/Providers/Instances", Paged());
        Http.Answer(HttpMethod.Get, "/v1/Customers", Paged(new { id = Guid.NewGuid(), companyName = "Adatum" }));

        var list = Render<List>();

        list.WaitForAssertion(() => Assert.Contains("Adatum", list.Find("tbody").TextContent));
        Assert.Equal(distributor, list.FindAll("th").Any(th => th.TextContent == T("Relationships")));
        Assert.Equal(distributor, list.FindAll(".menu-link").Any(a => a.TextContent == T("Delete")));
    }

    [Fact]
    public void CreatePostsTheCustomerThatWasEntered()
    {
        AnswerCreatePage();
        Http.Answer(HttpMethod.Post, "/v1/Customers", new { }, HttpStatusCode.Created);

        var page = FillCreateForm();

        // The POST is sent asynchronously after submit, so the test waits for it before reading
        // its recorded body.
        page.WaitForAssertion(() => Assert.Single(Http.To("/v1/Customers").Where(r => r.Request.Method == HttpMethod.Post)));
        var sent = JsonDocument.Parse(Http.To("/v1/Customers").Single(r => r.Request.Method == HttpMethod.Post).Body).RootElement;
        Assert.Equal("Coho Winery", sent.GetProperty("companyName").GetString());
        Assert.Equal("4050-262", sent.GetProperty("zip").GetString());
        // providerCustomers is keyed by instance id, and its providerCustomerData is a JSON
        // string, so the domain is checked as text inside it.
        Assert.Contains("\"Domain\":\"cohowinery\"", sent.GetProperty("providerCustomers").GetProperty(InstanceId).GetProperty("providerCustomerData").GetString());
        // The page holds several .swal2-container elements; after a created answer, the second one
        // (index 1) is expected to lose d-none.
        page.WaitForAssertion(() => Assert.DoesNotContain("d-none", page.FindAll(".swal2-container")[1].ClassName));
    }

    [Theory]
    [InlineData("company-name", true, "The CompanyName field is required.")]
    [InlineData("", false, "InvalidAddress")]
    public void CreateRefusesAnEmptyRequiredFieldOrAnAddressThatFailsValidation(string skipped, bool addressValid, string message)
    {
        // Row one leaves the company name empty with a valid address; row two fills everything but
        // has the address check return false.
        AnswerCreatePage(addressValid);

        var page = FillCreateForm(skipped);

        // The message must match the localized text, and its parent must not be hidden by d-none.
        page.WaitForAssertion(() => Assert.Contains(page.FindAll(".fv-help-block"),
            e => e.TextContent.Trim() == T(message) && !e.ParentElement.ClassList.Contains("d-none")));
        // A refused form shows the first dialog container, and no POST reaches the customers
        // endpoint.
        Assert.DoesNotContain("d-none", page.FindAll(".swal2-container")[0].ClassName);
        Assert.DoesNotContain(Http.To("/v1/Customers"), r => r.Request.Method == HttpMethod.Post);
    }

    [Fact]
    public void CreateShowsTheApisErrorDescription()
    {
        AnswerCreatePage();
        Http.Answer(HttpMethod.Post, "/v1/Customers",
            new { CorrelationId = "c-1", Description = "The domain cohowinery.onmicrosoft.com is already taken." }, HttpStatusCode.BadRequest);

        var page = FillCreateForm();

        // For a 400 answer, the API's Description text appears in the third dialog container
        // (index 2).
        page.WaitForAssertion(() => Assert.Contains("already taken", page.FindAll(".swal2-container")[2].TextContent));
        Assert.DoesNotContain("d-none", page.FindAll(".swal2-container")[2].ClassName);
    }

    /// <summary>
    /// Lists the instance's provider customers, selects the first row, presses Next, waits for that
    /// customer's subscriptions and then presses the last primary button whose text contains
    /// Import. importStatus and importAnswer set how the import POST is answered.
    /// </summary>
    private IRenderedComponent<Import> OpenImportDialog(HttpStatusCode importStatus, object importAnswer)
    {
        SignIn("CSP", "Customer.View");
        Http.Answer(HttpMethod.Get, "/v1/Providers/Instances", Paged(MicrosoftInstance));
        var customers = $"/v1/Providers/Instances/{InstanceId}/customers";
        Http.Answer(HttpMethod.Get, customers, Paged(new { id = "tenant-1", companyName = "Coho Winery", domain = "cohowinery.onmicrosoft.com" }));
        Http.Answer(HttpMethod.Get, $"{customers}/tenant-1/subscriptions", new[] { new { name = "Microsoft 365 Business Standard", term = "P1Y", quantity = 12 } });
        Http.Answer(HttpMethod.Post, $"{customers}/tenant-1/import", importAnswer, importStatus);

        var page = Render<Import>();
        page.WaitForAssertion(() => Assert.Contains("Coho Winery", page.Find("tbody").TextContent));
        page.Find("tbody button").Click();
        page.FindAll("button").Single(b => b.TextContent == T("Next")).Click();
        page.WaitForAssertion(() => Assert.Contains("Microsoft 365 Business Standard", page.Markup));
        // Last is used because more than one primary button may contain the Import text.
        page.FindAll("button.btn-primary").Last(b => b.TextContent.Contains(T("Import"))).Click();
        return page;
    }

    [Fact]
    public void ImportImportsTheChosenProviderCustomer()
    {
        // The OK answer's body is the new customer's id, which the page turns into a link to that
        // customer.
        var page = OpenImportDialog(HttpStatusCode.OK, "new-customer-id");

        page.WaitForAssertion(() => Assert.Single(page.FindAll("a[href='/Customers/new-customer-id']")));
        Assert.Single(Http.To($"/v1/Providers/Instances/{InstanceId}/customers/tenant-1/import"));
    }

    [Fact]
    public void ImportShowsTheErrorWithTheApisCorrelationId()
    {
        // A Conflict answer carries a description and a correlation id; the page is expected to
        // show the localized import error together with the id.
        var page = OpenImportDialog(HttpStatusCode.Conflict, new { CorrelationId = "c-9", Description = "Coho Winery is already a customer." });

        page.WaitForAssertion(() => Assert.Contains(T("ErrorImportingCustomer"), page.Markup));
        Assert.Contains("c-9", page.Markup);
    }
}
