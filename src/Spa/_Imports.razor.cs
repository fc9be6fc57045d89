/*
 * Declares an empty component in the Spa namespace that adds no markup or behavior.
 */
using Microsoft.AspNetCore.Components;

namespace Spa;

public class _Imports : ComponentBase
{
}
