/*
 * A layout component whose render tree holds only the routed page body, with no surrounding
 * markup.
 */
#pragma warning disable S2933, S1144
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace CyveZo.Fuse3.WebHost.Shared
{
    public class MainLayout : LayoutComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddContent(0, Body);
        }
    }
}
#pragma warning restore S2933, S1144
