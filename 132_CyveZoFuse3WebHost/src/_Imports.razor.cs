/*
 * An empty component base class that adds no members or behavior.
 */
#pragma warning disable S2933, S1144
using Microsoft.AspNetCore.Components;
using CyveZo.Fuse3.WebHost;

namespace CyveZo.Fuse3.WebHost
{
    public class _Imports : ComponentBase
    {
    }
}
#pragma warning restore S2933, S1144
