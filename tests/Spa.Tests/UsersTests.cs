/*
 * Exercises the users list page: adding a user, deleting one, and the toolbar and row actions that
 * each role and permission set allows. A users list held per test acts as the server's store; the
 * GET /v1/Users answer is a function that serializes that list on each request, so the POST and
 * DELETE handlers change what the next load shows. RenderList signs in, registers the group and
 * user answers, renders, and waits until the table shows exactly the stored emails in order. Each
 * test then checks both the markup and the requests recorded per path.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Bunit;
using Spa.Pages.Users;

namespace Spa.Tests;

public class UsersTests : PortalTestContext
{
    /// <summary>
    /// Static, so users built by the helper, the groups answer and the group checkbox id all share
    /// one group id within a test run.
    /// </summary>
    private static readonly Guid Administrators = Guid.NewGuid();
    /// <summary>
    /// An instance field, so each test starts from the same two users; index 1 is Rita, which the
    /// delete test relies on.
    /// </summary>
    private readonly List<Dictionary<string, object>> users = [User("Dana Distributor", "dana@contoso.example"), User("Rita Sales", "rita@contoso.example")];

    private static Dictionary<string, object> User(string fullName, string email) =>
        new() { ["id"] = Guid.NewGuid(), ["fullName"] = fullName, ["email"] = email, ["groups"] = new[] { new { id = Administrators, name = "Administrators" } } };

    private static HttpResponseMessage Json(object body, HttpStatusCode status = HttpStatusCode.OK) => new(status) { Content = JsonContent.Create(body) };

    private IRenderedComponent<List> RenderList(string role, params string[] permissions)
    {
        SignIn(role, permissions);
        Http.Answer(HttpMethod.Get, "/v1/Users/Groups", new[] { new { id = Administrators, name = "Administrators" } });
        // Answered through a function rather than a fixed body, so each fetch reflects the adds
        // and removals made by the other handlers.
        Http.Answer(HttpMethod.Get, "/v1/Users", _ => Json(new { items = users, totalCount = users.Count, totalPages = 1, paginationParameters = new { pageNumber = 1, pageSize = 10 } }));
        var list = Render<List>();
        // Waiting until the second column holds the emails in list order ensures the load has
        // finished before the caller clicks anything.
        list.WaitForAssertion(() => Assert.Equal(users.Select(u => u["email"]), list.FindAll("tbody tr td:nth-child(2)").Select(td => td.TextContent)));
        return list;
    }

    [Theory]
    [InlineData("eva@contoso.example", HttpStatusCode.Created, "eva@contoso.example")]
    [InlineData("", HttpStatusCode.Created, "The Email field is required.")]
    [InlineData("rita@contoso.example", HttpStatusCode.Conflict, "A user with the e-mail rita@contoso.example already exists.")]
    public void AddPostsTheNewUserAndShowsItOrTheRefusal(string email, HttpStatusCode status, string shown)
    {
        Http.Answer(HttpMethod.Post, "/v1/Users", request =>
        {
            // A refusal carries the expected text as its Description, so the page must show the
            // server's own message, such as the conflict text for Rita's address.
            if (status != HttpStatusCode.Created) return Json(new { CorrelationId = "c1", Description = shown }, status);
            users.Add(User("Eva Evans", email));
            return Json(users.Last(), status);
        });
        var list = RenderList("CSP", "User.View", "User.Create");

        // The primary button in the card toolbar opens the add form, and the id of the group
        // checkbox embeds the Administrators id.
        list.Find(".card-toolbar button.btn-primary[type=button]").Click();
        list.WaitForElement("#user-full-name").Change("Eva Evans");
        list.Find("#user-email").Change(email);
        list.Find($"#user-group-{Administrators}").Change(true);
        list.Find("#add-user-form").Submit();

        list.WaitForAssertion(() => Assert.Contains(shown, list.Markup));
        // Only POSTs are counted, because RenderList's GET is recorded under the same path. For
        // the row that expects the required-field message, the form must send nothing; otherwise
        // the body must match exactly, field order included.
        var sent = Http.To("/v1/Users").Where(s => s.Request.Method == HttpMethod.Post).ToList();
        Assert.Equal(email == "" ? 0 : 1, sent.Count);
        Assert.All(sent, s => Assert.Equal(
            $"{{\"id\":\"00000000-0000-0000-0000-000000000000\",\"fullName\":\"Eva Evans\",\"email\":\"{email}\",\"groups\":[{{\"id\":\"{Administrators}\",\"name\":\"Administrators\"}}]}}",
            s.Body));
    }

    [Fact]
    public void DeleteRemovesTheChosenUser()
    {
        var rita = users[1]["id"];
        Http.Answer(HttpMethod.Delete, $"/v1/Users/{rita}", _ =>
        {
            users.RemoveAt(1);
            return new HttpResponseMessage(HttpStatusCode.NoContent);
        });
        var list = RenderList("CSP", "User.View", "User.Manage");

        // The second row is Rita; its second menu link opens the delete modal, which the primary
        // button of the shown modal confirms.
        list.FindAll("tbody tr")[1].QuerySelectorAll("a.menu-link")[1].Click();
        list.Find(".modal.show button.btn-primary").Click();

        list.WaitForAssertion(() => Assert.Equal(["dana@contoso.example"], list.FindAll("tbody tr td:nth-child(2)").Select(td => td.TextContent)));
        // Exactly one request reached Rita's path, so the delete was sent once.
        Assert.Single(Http.To($"/v1/Users/{rita}"));
    }

    [Theory]
    [InlineData("CSP", false, "User.View", "User.Create", "User.Manage")]
    [InlineData("Reseller", true, "User.View")]
    public void ListAsksForTheUsersOfTheRolesContextAndOffersWhatThePermissionsAllow(string role, bool ofReseller, params string[] permissions)
    {
        var list = RenderList(role, permissions);

        // Single() also asserts that the list was fetched just once; only the Reseller role is
        // expected to add a resellerId query parameter.
        Assert.Equal(ofReseller, Http.To("/v1/Users").Single().Request.RequestUri.Query.Contains("resellerId="));
        // A missing permission must hide the toolbar or the action cells through the d-none class,
        // while they stay in the markup.
        Assert.Equal(!permissions.Contains("User.Create"), list.Find(".card-toolbar").ClassList.Contains("d-none"));
        Assert.All(list.FindAll("tbody td.text-end"), actions => Assert.Equal(!permissions.Contains("User.Manage"), actions.ClassList.Contains("d-none")));
    }
}
