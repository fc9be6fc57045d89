/*
 * Tests for the invoices page, the report tabs with embedded Power BI reports, and the
 * generated-report downloads. The constructor clears a static report cache and answers the
 * provider-instance list, so every test starts from the same two instances. File downloads and
 * report embedding are checked through bUnit's JS interop records (triggerFileDownloadWithRename,
 * InitializePowerBIReport), and the reporting tests navigate to a ?tab= address before rendering
 * Reports so the page reads its tab from the query.
 */
using System.Net;
using System.Reflection;
using System.Web;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Spa.Pages.Invoices;
using Spa.Pages.Reports;
using Spa.ViewModels.Reports;

namespace Spa.Tests;

public class InvoicesReportsTests : PortalTestContext
{
    private const string MicrosoftId = "a048ab4f-f57a-4376-a1b1-fd63b1cb757b";
    private const string NewInvoice = "5d0c3a1e-7b2f-4f6a-9e1d-3c4b5a6f7e01";
    private const string InvoiceWithFile = "5d0c3a1e-7b2f-4f6a-9e1d-3c4b5a6f7e02";
    private const string PriceListReport = "64b5dfa8-b384-46e3-b011-6f96aec7e906";

    /// <summary>
    /// Runs before each test. GetField returns null if the cache field is renamed, so the
    /// null-forgiving chain would then throw a NullReferenceException instead of clearing anything.
    /// </summary>
    public InvoicesReportsTests()
    {
        // PowerBiReports keeps the reports it was given in a static cache; each test starts without one.
        ((IDictionary<string, PowerBIReport>)typeof(PowerBiReports).GetField("cachedPowerBIReports", BindingFlags.NonPublic | BindingFlags.Static)!
            .GetValue(null)!).Clear();
        // The instance whose id is MicrosoftId comes first and is the one the invoice select and
        // generated-report rows are expected to show.
        Http.Answer(HttpMethod.Get, "/v1/Providers/Instances", new
        {
            items = new[] { Instance(MicrosoftId, "Partner Center", "Microsoft"), Instance(Guid.NewGuid().ToString(), "Backup", "Generic") },
            totalCount = 2, totalPages = 1, paginationParameters = new { pageNumber = 1, pageSize = 25 }
        });
    }

    /// <summary>
    /// providerData is an empty JSON object, and no offer types or countries are given.
    /// </summary>
    private static object Instance(string id, string alias, string provider) =>
        new { id, alias, providerData = "{}", offerTypes = Array.Empty<string>(), supportedCountries = Array.Empty<string>(), provider = new { name = provider } };

    private string Text(string key) => Services.GetRequiredService<IStringLocalizer<Resources>>()[key];

    /// <summary>
    /// Sets the current address; Reports reads its tab from the query, so this must happen before
    /// Render or, when switching tabs, while the page is rendered.
    /// </summary>
    private void GoTo(string uri) => Services.GetRequiredService<NavigationManager>().NavigateTo(uri);

    /// <summary>
    /// Answers three invoices: one with no file, one with an available file and one still Pending.
    /// Their last cells are expected to read "Generate file", "Download" and nothing.
    /// </summary>
    private IRenderedComponent<Base> RenderInvoices()
    {
        SignIn("CSP", "Invoice.View");
        Http.Answer(HttpMethod.Get, "/v1/Invoices", new
        {
            items = new object[]
            {
                new { id = NewInvoice, type = "OneTime", invoiceDate = "2025-01-31T00:00:00Z", currency = "EUR", status = "Completed", subtotal = 257.0 },
                new { id = InvoiceWithFile, type = "OneTime", invoiceDate = "2025-02-28T00:00:00Z", currency = "EUR", status = "Completed", subtotal = 114.0,
                    lineItemsFile = new { status = "Available", fileFormat = "pt-PT" } },
                new { id = Guid.NewGuid(), type = "OneTime", invoiceDate = "2025-03-31T00:00:00Z", currency = "EUR", status = "Pending", subtotal = 145.6 },
            },
            totalCount = 3, totalPages = 1, paginationParameters = new { pageNumber = 1, pageSize = 10 }
        });
        var page = Render<Base>();
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll("tbody tr").Count));
        return page;
    }

    [Fact]
    public void InvoicesListsTheInstancesInvoicesAndAsksForTheChosenInvoicesFile()
    {
        Http.Answer(HttpMethod.Post, $"/v1/Invoices/{NewInvoice}/LineItemsFile", new { id = Guid.NewGuid() }, HttpStatusCode.Accepted);
        var page = RenderInvoices();
        // Each instance option is labeled as its alias followed by its provider name in
        // parentheses.
        Assert.Equal(["Partner Center (Microsoft)"], page.FindAll("select[title] option").Take(1).Select(o => o.TextContent));
        Assert.Equal([Text("Generate file"), Text("Download"), ""], page.FindAll("tbody tr td:last-child").Select(c => c.TextContent.Trim()));

        page.Find("select[title='" + Text("InvoiceTypes") + "']").Change("License");
        // Changing the invoice type issues a new list request whose type query value is the chosen
        // type.
        page.WaitForAssertion(() => Assert.Equal("License", HttpUtility.ParseQueryString(Http.To("/v1/Invoices").Last().Request.RequestUri.Query)["type"]));
        page.Find("tbody tr td:last-child button").Click();
        page.Find(".modal-body select").Change("pt-PT");
        // The generate request goes out as a POST whose fileFormat query value is the format
        // picked in the dialog.
        page.Find("form").Submit();

        var sent = Http.To($"/v1/Invoices/{NewInvoice}/LineItemsFile").Single().Request;
        Assert.Equal("pt-PT", HttpUtility.ParseQueryString(sent.RequestUri.Query)["fileFormat"]);
        // Three list requests in total: the first load, the type change and one more after the
        // file request.
        page.WaitForAssertion(() => Assert.Equal(3, Http.To("/v1/Invoices").Count()));
    }

    [Fact]
    public void InvoiceFileDownloadsUnderTheInvoicesName()
    {
        // The answer's location is an absolute address, but the file itself is answered and
        // fetched on the /v1/files path.
        Http.Answer(HttpMethod.Get, $"/v1/Invoices/{InvoiceWithFile}/LineItemsFile",
            new { status = "Available", fileFormat = "pt-PT", location = "https://files.test/v1/files/invoiceFiles/1" });
        Http.Answer(HttpMethod.Get, "/v1/files/invoiceFiles/1", _ => new HttpResponseMessage { Content = new StringContent("Customer;Offer") });
        var page = RenderInvoices();

        page.FindAll("tbody tr")[1].QuerySelector("button")!.Click();

        // The download name is built from the invoice type and invoice date with a .csv extension.
        page.WaitForAssertion(() => Assert.Equal("Invoice_OneTime_2025-02-28.csv", JSInterop.VerifyInvoke("triggerFileDownloadWithRename").Arguments[0]));
    }

    [Theory]
    [InlineData(0, "ErrorGeneratingInvoiceLineItemsFile")]
    [InlineData(1, "ErrorDownloadingInvoiceLineItemsFile")]
    public void InvoiceFileErrorIsShownWithTheApisCorrelationId(int row, string message)
    {
        // Row 0 is the invoice without a file (POST to generate it), and row 1 has an available
        // file (GET to download it); both get a 400 carrying a correlation id.
        var invoice = row == 0 ? NewInvoice : InvoiceWithFile;
        Http.Answer(row == 0 ? HttpMethod.Post : HttpMethod.Get, $"/v1/Invoices/{invoice}/LineItemsFile",
            new { CorrelationId = "invoice-correlation" }, HttpStatusCode.BadRequest);
        var page = RenderInvoices();

        page.FindAll("tbody tr")[row].QuerySelector("button")!.Click();
        // Generating opens a format dialog that has to be submitted before the POST is sent;
        // downloading needs no dialog.
        if (row == 0)
        {
            page.Find("form").Submit();
        }

        page.WaitForAssertion(() => Assert.Contains("invoice-correlation", page.Find(".swal2-html-container").TextContent));
        Assert.Contains(Text(message), page.Markup);
    }

    [Theory]
    [InlineData("business", "/v1/reports/business-report", "csp", true, 4)]
    [InlineData("business", "/v1/reports/business-report", "customer", false, 2)]
    [InlineData("azureplan", "/v1/reports/azure-plan-report", "customer", true, 2)]
    [InlineData("Subscriptions", "/v1/reports/current-subscriptions", "reseller", false, 4)]
    public void EachReportTabAsksForItsReportAndHandsItToTheEmbedding(string tab, string route, string role, bool showsPageTabs, int tabs)
    {
        SignIn(role, "Reporting.View");
        var reportId = Guid.NewGuid();
        Http.Answer(HttpMethod.Get, route, new
        {
            embedToken = "token-" + tab, embedTokenExpiration = DateTime.UtcNow.AddHours(1), embedUrl = "https://app.powerbi.test/embed", reportId, datasetId = "dataset"
        });
        GoTo($"/Reporting?tab={tab}");

        var page = Render<Reports>();

        page.WaitForAssertion(() => Assert.Equal(
            new object[] { "#reportContainer", "token-" + tab, "https://app.powerbi.test/embed", reportId, "dataset", showsPageTabs },
            JSInterop.VerifyInvoke("InitializePowerBIReport").Arguments));
        Assert.Equal(tabs, page.FindAll(".nav-tabs .nav-item").Count);
        Assert.Contains("active", page.FindAll(".nav-tabs a").Single(a => a.GetAttribute("href") == $"Reporting?tab={tab}").ClassName);
    }

    [Fact]
    public void PowerBiReportIsAskedForAgainOnlyOnceItsEmbedTokenExpired()
    {
        SignIn("csp", "Reporting.View");
        // Each answer is built when it is requested, so every fetch gets a fresh expiry two
        // seconds ahead.
        Http.Answer(HttpMethod.Get, "/v1/reports/business-report", _ => new HttpResponseMessage
        {
            Content = JsonContent(new { embedToken = "token", embedTokenExpiration = DateTime.UtcNow.AddSeconds(2), embedUrl = "u", reportId = Guid.NewGuid() })
        });
        // Disposing the components makes the next render a new component instance, so only the
        // static cache can prevent a second fetch.
        void RenderAndClose()
        {
            var page = Render<PowerBiReports>(parameters => parameters.Add(p => p.CurrentTab, "business"));
            page.WaitForAssertion(() => Assert.DoesNotContain("d-none", page.Find("#reportContainer").ClassName));
            DisposeComponentsAsync().Wait();
        }

        RenderAndClose();
        RenderAndClose();
        Assert.Single(Http.To("/v1/reports/business-report"));
        // Waiting just past the two-second expiry makes the cached token stale, so the third
        // render has to fetch again.
        Thread.Sleep(2100);
        RenderAndClose();

        Assert.Equal(2, Http.To("/v1/reports/business-report").Count());
        // The report is embedded on every render, including those served from the cache.
        Assert.Equal(3, JSInterop.Invocations["InitializePowerBIReport"].Count);
    }

    /// <summary>
    /// Fully qualified, because inside this class the bare name JsonContent refers to this method.
    /// </summary>
    private static HttpContent JsonContent(object value) => System.Net.Http.Json.JsonContent.Create(value);

    [Fact]
    public void ATabLinkSwitchesTheReportOnTheSamePage()
    {
        SignIn("csp", "Reporting.View");
        // Each route's token equals its tab name, so the token argument of the embed call shows
        // which report was embedded.
        foreach (var (tab, route) in new[] { ("business", "business-report"), ("azureplan", "azure-plan-report") })
        {
            Http.Answer(HttpMethod.Get, $"/v1/reports/{route}", new { embedToken = tab, embedTokenExpiration = DateTime.UtcNow.AddHours(1), embedUrl = "u", reportId = Guid.NewGuid() });
        }
        GoTo("/Reporting?tab=business");
        var page = Render<Reports>();
        page.WaitForAssertion(() => Assert.Equal("business", JSInterop.VerifyInvoke("InitializePowerBIReport").Arguments[1]));

        // Navigation alone, with the same rendered page, has to embed the other report and move
        // the active tab link.
        GoTo("/Reporting?tab=azureplan");

        page.WaitForAssertion(() => Assert.Equal("azureplan", JSInterop.Invocations["InitializePowerBIReport"].Last().Arguments[1]));
        Assert.Contains("active", page.FindAll(".nav-tabs a").Single(a => a.GetAttribute("href") == "Reporting?tab=azureplan").ClassName);
    }

    [Theory]
    [InlineData(HttpStatusCode.OK)]
    [InlineData(HttpStatusCode.NotFound)]
    public void GeneratedReportsListsTheReportFilesAndDownloadsOne(HttpStatusCode status)
    {
        SignIn("CSP", "Reporting.View");
        // The first report is Available, has a suffix and points at a known instance. The second
        // has no instance and is still Processing.
        Http.Answer(HttpMethod.Get, "/v1/reports/generated-reports", new
        {
            items = new object[]
            {
                new { id = PriceListReport, reportType = "PriceList", suffix = "License PT", providerInstanceId = MicrosoftId, lastUpdate = "2025-03-01T10:00:00Z",
                    status = "Available", fileLocation = "https://api.test/v1/files/reportFiles/1" },
                new { id = Guid.NewGuid(), reportType = "Alerts", lastUpdate = "2025-03-02T10:00:00Z", status = "Processing" },
            },
            totalCount = 2, totalPages = 1, paginationParameters = new { pageNumber = 1, pageSize = 10 }
        });
        // The details request gives the file name and location on OK; on NotFound it gives only a
        // correlation id.
        Http.Answer(HttpMethod.Get, $"/v1/reports/generated-reports/{PriceListReport}", status == HttpStatusCode.OK
            ? new { fileName = "PriceList_License_PT.csv", fileLocation = "https://api.test/v1/files/reportFiles/1" }
            : new { CorrelationId = "report-correlation" }, status);
        Http.Answer(HttpMethod.Get, "/v1/files/reportFiles/1", _ => new HttpResponseMessage { Content = new StringContent("Offer,Sku") });
        GoTo("/Reporting?tab=GeneratedReports");
        var page = Render<Reports>();
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr").Count));
        var rows = page.FindAll("tbody tr").Select(r => r.QuerySelectorAll("td").Select(c => c.TextContent.Trim()).ToArray()).ToList();
        // The report type's localized text and the suffix are joined with no space because the
        // cell's TextContent concatenates its parts; the instance column shows the instance alias.
        Assert.Equal([Text("PriceList") + "License PT", "Partner Center", "1 Mar 2025"], rows[0].Take(3));
        // A report without an instance shows "-", and the Processing report has no action in its
        // fifth cell, so the only button belongs to the first row.
        Assert.Equal([Text("Alerts"), "-", ""], new[] { rows[1][0], rows[1][1], rows[1][4] });

        page.Find("tbody button").Click();

        if (status == HttpStatusCode.OK)
        {
            page.WaitForAssertion(() => Assert.Equal("PriceList_License_PT.csv", JSInterop.VerifyInvoke("triggerFileDownloadWithRename").Arguments[0]));
        }
        else
        {
            page.WaitForAssertion(() => Assert.Contains("report-correlation", page.Markup));
            Assert.Contains(Text("ErrorDownloadingReportFile"), page.Markup);
        }
    }

    [Theory]
    [InlineData(typeof(Base), "Reporting.View")]
    [InlineData(typeof(GeneratedReports), "Invoice.View")]
    public void PagesLeadToForbiddenWithoutTheirPermission(Type page, string otherPermission)
    {
        SignIn("CSP", otherPermission);
        // Both list endpoints are answered with an empty page, so whichever component is rendered
        // gets a response while it loads.
        var empty = new { items = Array.Empty<object>(), totalCount = 0, totalPages = 0, paginationParameters = new { pageNumber = 1, pageSize = 10 } };
        Http.Answer(HttpMethod.Get, "/v1/Invoices", empty);
        Http.Answer(HttpMethod.Get, "/v1/reports/generated-reports", empty);

        // The component type is only known at runtime, so it is rendered through a render-tree
        // builder instead of Render<T>.
        Render(builder => { builder.OpenComponent(0, page); builder.CloseComponent(); });

        Assert.Equal("/Forbidden", new Uri(Services.GetRequiredService<NavigationManager>().Uri).AbsolutePath);
    }
}
