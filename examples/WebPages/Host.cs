using CyveZo.Fuse3.WebHost;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

/// <summary>
/// The page the browser loads: the web view's host page (132's index.html) with the Razor App as
/// its interactive root.
/// </summary>
public class Host : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<!DOCTYPE html><html><head><meta charset=\"utf-8\" /><base href=\"/\" />"
            + "<link href=\"_content/CyveZo.Fuse3.WebHost/bootstrap/css/bootstrap.min.css\" rel=\"stylesheet\" /></head><body>");
        builder.OpenComponent<App>(1);
        builder.AddComponentRenderMode(RenderMode.InteractiveServer);
        builder.CloseComponent();
        builder.AddMarkupContent(2, "<script>window.setThemeBrand = brand => document.documentElement.dataset.brand = brand;"
            + "window.setColorMode = mode => document.documentElement.dataset.colorMode = mode;"
            + "window.getThemeBrand = () => document.documentElement.dataset.brand;"
            + "window.getColorMode = () => document.documentElement.dataset.colorMode;</script>"
            + "<script src=\"_content/CyveZo.Fuse3.WebHost/bootstrap/js/bootstrap.bundle.min.js\"></script>"
            + "<script src=\"_framework/blazor.web.js\"></script></body></html>");
    }
}
