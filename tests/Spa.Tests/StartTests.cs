/*
 * Renders App at an unknown route and checks that the not-found text appears inside the layout's
 * .app-root and that branding is fetched exactly once.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace Spa.Tests;

public class StartTests : PortalTestContext
{
    [Fact]
    public void UnknownRouteShowsTheNotFoundPageInsideTheLayout()
    {
        Services.GetRequiredService<NavigationManager>().NavigateTo("/no-such-page");

        var app = Render<App>();

        app.WaitForAssertion(() => Assert.Contains("The page you are looking for was not found.", app.Markup));
        Assert.NotNull(app.Find(".app-root"));
        Assert.Single(Http.To("/v1/PortalAdministration/Branding"));
    }
}
