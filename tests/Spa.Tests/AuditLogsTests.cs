/*
 * Tests the audit log pages with bUnit: the filters on the list page and the query string they
 * produce, the columns and filters that depend on the signed-in role, the heading that the changes
 * panel picks from the old values, new values and status, and the tree of differences built by
 * AuditLogHelper.CalculateChanges. RenderList signs in, answers the two requests the list makes
 * and renders it. Each list test then drives or reads the loaded markup, while the changes and
 * helper tests build their input from JSON through Values.
 */
using System.Text.Json;
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.ViewModels.AuditLogs;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Spa.Helpers;
using Spa.Models;
using Spa.Pages.AuditLogs;
using Resources = BaseRazorClassLibrary.Shared.ResourceFiles.Resources;

namespace Spa.Tests;

public class AuditLogsTests : PortalTestContext
{
    /// <summary>
    /// Looks up the localized text for a key, so assertions follow the resource files instead of
    /// hard-coded wording.
    /// </summary>
    private string T(string key) => Services.GetRequiredService<IStringLocalizer<Resources>>()[key].Value;

    /// <summary>
    /// Turns test JSON into the dictionary shape the view model holds; null stays null, so a side
    /// with no values can be tested.
    /// </summary>
    private static Dictionary<string, object> Values(string json) => json is null ? null : JsonSerializer.Deserialize<Dictionary<string, object>>(json);

    /// <summary>
    /// The role decides what the list shows. The helper waits until the single log row is in the
    /// table body, so every test starts from a loaded page.
    /// </summary>
    private IRenderedComponent<List> RenderList(string role)
    {
        SignIn(role, "AuditLogs.View");
        Http.Answer(HttpMethod.Get, "/v1/AuditLogs/operations", new[] { "CreateUser", "UpdateResellerAccountInfo" });
        Http.Answer(HttpMethod.Get, "/v1/AuditLogs", new
        {
            items = new[]
            {
                new
                {
                    // The old and new values differ in a top-level phone and a nested city, so
                    // expanding the row shows exactly two before and after pairs.
                    timestamp = "2025-01-10T09:15:00Z", operation = "UpdateResellerAccountInfo", status = "Succeded", origin = "Portal",
                    user = "Dana Distributor", reseller = "Fabrikam Solutions", customer = "Adatum", correlationId = Guid.NewGuid(),
                    oldValues = new { Phone = "+351 1", Address = new { City = "Lisboa" } }, newValues = new { Phone = "+351 2", Address = new { City = "Porto" } }
                }
            },
            totalCount = 1, totalPages = 1, paginationParameters = new { pageNumber = 1, pageSize = 10 }
        });
        var list = Render<List>();
        list.WaitForAssertion(() => Assert.Contains("Dana Distributor", list.Find("tbody").TextContent));
        return list;
    }

    [Fact]
    public void ListAppliesItsFiltersAndAChangeOpensIntoItsBeforeAndAfterValues()
    {
        var list = RenderList("CSP");

        // The first two small inputs are the reseller and customer text filters, as reseller=fabri
        // and customer=adatum in the expected query show.
        list.FindAll("input.form-control-sm")[0].Change("fabri");
        list.FindAll("input.form-control-sm")[1].Change("adatum");
        list.Find("select:not([multiple])").Change("Failed");
        List.AddSelectedValue("CreateUser");
        List.AddSelectedValue("UpdateResellerAccountInfo");
        List.SetRange(new DateTime(2025, 1, 1), new DateTime(2025, 1, 31, 23, 59, 59));
        list.Find("form button.btn-primary").Click();

        // Two requests: the first load and the search sent by the click.
        list.WaitForAssertion(() => Assert.Equal(2, Http.To("/v1/AuditLogs").Count()));
        // Unescaped so the pipe-joined operations compare as plain text. Dates go out with seven
        // fractional digits, and the parameters follow the order paging, dates, operations,
        // status, customer, reseller.
        Assert.Equal("?pageNumber=1&pageSize=10&startDate=2025-01-01T00:00:00.0000000&endDate=2025-01-31T23:59:59.0000000"
            + "&operations=CreateUser|UpdateResellerAccountInfo&status=Failed&customer=adatum&reseller=fabri",
            Uri.UnescapeDataString(Http.To("/v1/AuditLogs").Last().Request.RequestUri.Query));

        // Both sides hold values, so the heading is Edited, and the nested Address is flattened
        // into the same list after Phone.
        list.Find("tbody button[aria-expanded]").Click();
        Assert.Equal(T("Edited"), list.Find("h4.card-title").TextContent.Trim());
        Assert.Equal(["+351 1", "Lisboa"], list.FindAll(".audit-change-old").Select(e => e.TextContent));
        Assert.Equal(["+351 2", "Porto"], list.FindAll(".audit-change-new").Select(e => e.TextContent));
    }

    [Theory]
    [InlineData("CSP", true)]
    [InlineData("Reseller", false)]
    public void OnlyTheDistributorSeesAndFiltersByReseller(string role, bool seesReseller)
    {
        var list = RenderList(role);

        // The reseller shows in three places (column header, cell text and filter label), and all
        // three follow the role.
        Assert.Equal(seesReseller, list.FindAll("thead th").Any(th => th.TextContent == T("Reseller")));
        Assert.Equal(seesReseller, list.Find("tbody").TextContent.Contains("Fabrikam Solutions"));
        Assert.Equal(seesReseller, list.FindAll("form label").Any(label => label.TextContent == T("Reseller")));
    }

    [Theory]
    [InlineData(null, "{\"A\":1}", "Succeded", "Added", "A:")]
    [InlineData("{\"A\":1}", "{\"A\":2}", "Succeded", "Edited", "A:")]
    [InlineData("{\"A\":1}", null, "Succeded", "Deleted", "A:")]
    [InlineData(null, null, "Failed", "NoChanges", "Message: The e-mail is taken.")]
    public void ChangesTellWhatWasDoneFromTheValuesAndStatus(string oldValues, string newValues, string status, string action, string shown)
    {
        var changes = Render<Changes>(parameters => parameters.Add(p => p.AuditLog, new AuditLogViewModel
        {
            Status = AuditLogStatus.FromName(status), OldValues = Values(oldValues), NewValues = Values(newValues),
            Message = "The e-mail is taken.", CorrelationId = Guid.NewGuid()
        }));

        // Case table: only new values gives Added, both gives Edited, only old gives Deleted, and
        // neither with a failed status gives NoChanges plus the message.
        Assert.Equal(T(action), changes.Find("h4").TextContent.Trim());
        Assert.Contains(shown, changes.Find(".row").TextContent);
    }

    [Theory]
    [InlineData("{\"CompanyName\":\"A\",\"B\":{\"C\":\"x\"}}", "{\"CompanyName\":\"Z\",\"B\":{\"C\":\"y\"}}", "{Company Name:A>Z,B{C:x>y}}")]
    [InlineData("{\"L\":[1]}", "{\"L\":[1,2]}", "{L[Element 1:1>1,Element 2:>2]}")]
    [InlineData("{\"S\":{\"Name\":\"Active\"}}", "{\"S\":{\"Name\":\"Suspended\"}}", "{S:Active>Suspended}")]
    [InlineData("{\"D\":\"{\\\"X\\\":1}\"}", "{\"D\":\"{\\\"X\\\":2}\"}", "{D{X:1>2}}")]
    [InlineData("{\"A\":\"x\"}", "{\"A\":{\"B\":1}}", "{A:x>{\n  \"B\": 1\n}}")]
    [InlineData("{\"A\":1}", "{\"A\":1.5}", "{A:1>1.5}")]
    [InlineData("{\"A\":null}", "{\"A\":{\"B\":1}}", "{A{B:>1}}")]
    public void HelperComparesObjectsArraysAndPrimitives(string oldValues, string newValues, string expected)
    {
        // Writes the change tree as Name[...] for arrays, Name{...} for objects and Name:old>new
        // for values; the root has no name, so results start with "{". The rows show a camel-case
        // name split into words, array items named Element n with an empty side when absent, an
        // object with only Name reduced to that value, JSON held in a string expanded, a value
        // replaced by an object shown as indented JSON, and a null replaced by an object expanded.
        static string Describe(AuditLogChange change) => change switch
        {
            AuditLogArray array => $"{array.Name}[{string.Join(",", array.Children.Select(Describe))}]",
            AuditLogObject obj => $"{obj.Name}{{{string.Join(",", obj.Children.Select(Describe))}}}",
            AuditLogPrimitive primitive => $"{primitive.Name}:{primitive.PreviousValue}>{primitive.NewValue}",
            _ => null,
        };

        Assert.Equal(expected, Describe(AuditLogHelper.CalculateChanges(Values(oldValues), Values(newValues))));
    }
}
