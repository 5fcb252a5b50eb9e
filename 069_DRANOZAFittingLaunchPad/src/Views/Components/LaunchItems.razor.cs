/*
 * Renders each LaunchItem as a tile, in array order. A tile is a round button with an icon and an
 * optional badge, and a label below it. The button id comes from A.Id with the item's id and this
 * component's source path. The label's for attribute uses the same id, so clicking the title
 * triggers the button. An empty Items array renders only the empty wrapper div.
 */
using DRANOZA.Fitting.LaunchPad.Models;
using DRANOZA.Web.Automation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
namespace DRANOZA.Fitting.LaunchPad.Views.Components;

public class LaunchItems : ComponentBase
{
    const string ScopeAttribute = "b-n32byhg2rx";
    /// <summary>
    /// Passed to A.Id together with the element kind and item id. Changing it changes every
    /// generated button id.
    /// </summary>
    const string SourcePath = "/_/src/DRANOZA.Fitting.LaunchPad/Views/Components/LaunchItems.razor";

    [Parameter,EditorRequired]
    public LaunchItem[] Items { get; set; } = Array.Empty<LaunchItem>();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex m-auto justify-content-center align-items-center flex-wrap gap-3");
        builder.AddAttribute(2, ScopeAttribute);

        // Sequence numbers repeat on each iteration and no keys are set, so re-renders match tiles
        // by position, not by item.
        foreach (LaunchItem item in Items)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "d-flex flex-column align-items-center " + item.Css + " launch-item gap-3");
            builder.AddAttribute(5, ScopeAttribute);

            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "class", "btn btn-lg-round btn-secondary-light-white position-relative overflow-visible");
            builder.AddAttribute(8, "id", A.Id(Element.Button, item.Id, SourcePath));
            // With this component as receiver, Blazor re-renders the component after item.OnClick
            // finishes.
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, item.OnClick));
            builder.AddAttribute(10, ScopeAttribute);

            builder.OpenElement(11, "i");
            builder.AddAttribute(12, "class", item.Icon + " is-25 gn-square-icon");
            builder.AddAttribute(13, ScopeAttribute);
            builder.CloseElement();

            // A null or empty Badge omits the span entirely. For example, Badge "3" shows a red
            // circle containing 3.
            if (!string.IsNullOrEmpty(item.Badge))
            {
                builder.OpenElement(14, "span");
                builder.AddAttribute(15, "class", "badge bg-red-500 rounded-circle item-badge");
                builder.AddAttribute(16, ScopeAttribute);
                builder.AddContent(17, item.Badge);
                builder.CloseElement();
            }

            builder.CloseElement();
            // Emits a whitespace text node between the button and the label.
            builder.AddMarkupContent(18, "\n            ");

            builder.OpenElement(19, "label");
            // Must use exactly the same arguments as the button's id so the label stays linked to
            // its button.
            builder.AddAttribute(20, "for", A.Id(Element.Button, item.Id, SourcePath));
            builder.AddAttribute(21, "class", "btn-label text-center text-truncate mw-100");
            builder.AddAttribute(22, ScopeAttribute);
            builder.AddContent(23, item.Title);
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
