/*
 * Base Blazor component that captures unmatched attributes and moves any "class" attribute into
 * CssClass, so derived components read their classes from one property.
 */
namespace DRANOZA.Web.CommonComponents
{
    using Microsoft.AspNetCore.Components;

    public abstract class BaseWebComponent : ComponentBase {
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; } = null!;

        [Parameter] public string CssClass { get; set; } = string.Empty;


        /// <inheritdoc />
        protected override void OnParametersSet()
        {
            base.OnParametersSet();
            if (this.Attributes != null && this.Attributes.TryGetValue("class", out object? value))
            {
                this.CssClass = value == null ? string.Empty : value.ToString() ?? string.Empty;
            }

            // Removing "class" keeps it out of the remaining attributes. Without a "class"
            // attribute, CssClass keeps its passed value.
            this.Attributes?.Remove("class");
        }
    }
}
