/*
 * Lays out the device discovery area as one horizontal flex row. The device list takes eight grid
 * columns and the selected-instruments panel takes four, growing to fill any space left over.
 */
using System.Collections.Generic;
using DRANOZA.Web.CommonComponents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace DRANOZA.Web.Discovery.Components;

public class DeviceDiscovery : BaseWebComponent
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // The fixed layout classes come first and the base component's CSS class is appended after
        // them. Any extra attributes passed to the base component are spread onto this wrapper
        // div.
        builder.AddAttribute(1, "class", "d-flex gap-3 " + base.CssClass);
        builder.AddMultipleAttributes(2, (IEnumerable<KeyValuePair<string, object>>)base.Attributes);
        builder.OpenComponent<DRANOZA.Web.Discovery.Components.DeviceList>(3);
        builder.AddComponentParameter(4, "class", "col-8");
        builder.CloseComponent();
        builder.AddMarkupContent(5, "\n    ");
        builder.OpenComponent<DRANOZA.Web.Discovery.Components.SelectedInstruments>(6);
        builder.AddComponentParameter(7, "class", "flex-fill col-4");
        builder.CloseComponent();
        builder.CloseElement();
    }
}
