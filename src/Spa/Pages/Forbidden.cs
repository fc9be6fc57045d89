/*
 * Renders the /Forbidden page inside the private layout: a subheader, then a flex container
 * holding an error component titled with the unauthorized-access resource string and set to
 * display a correlation id.
 */
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Spa.Pages
{
    [Layout(typeof(PrivateLayout))]
    [Route("/Forbidden")]
    public class Forbidden : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Subheader>(0);
            builder.CloseComponent();
            builder.AddMarkupContent(1, "\n");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "d-flex flex-column-fluid");
            // The error component is opened before the div is closed, so it renders as the div's
            // child, and CloseElement below closes the div.
            builder.OpenComponent<ErrorPageComponent>(4);
            builder.AddComponentParameter(5, "Title", Resources.UnauthorizedToAccessResource);
            builder.AddComponentParameter(6, "DisplayCorrelationId", true);
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
