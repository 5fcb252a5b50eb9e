using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace DRANOZA.Web.CommonComponents;

/// <summary>
/// Renders a text with a line break for each of its newlines.
/// </summary>
public class MultilineString : ComponentBase
{
    [Parameter] public string Value { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var lines = (Value ?? string.Empty).ReplaceLineEndings("\n").Split('\n');
        for (int i = 0; i < lines.Length; i++)
        {
            if (i > 0)
            {
                builder.AddMarkupContent(0, "<br />");
            }
            builder.AddContent(1, lines[i]);
        }
    }
}
