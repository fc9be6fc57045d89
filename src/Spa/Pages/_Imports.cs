/*
 * Declares an empty component in Spa.Pages carrying the PrivateLayout layout attribute.
 */
using BaseRazorClassLibrary.Shared.Layouts;
using Microsoft.AspNetCore.Components;

namespace Spa.Pages
{
    [Layout(typeof(PrivateLayout))]
    public class _Imports : ComponentBase
    {
    }
}
