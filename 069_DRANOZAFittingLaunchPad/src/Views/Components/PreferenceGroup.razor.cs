/*
 * Wraps a set of preference controls in a bordered fieldset whose legend shows GroupName, or
 * passes them straight through when no GroupId is given. Availability is looked up once in
 * OnInitialized through the injected preference configuration. BuildRenderTree then uses that
 * result to decide whether anything is rendered.
 */
using DRANOZA.Web.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace DRANOZA.Fitting.LaunchPad.Views.Components
{
    /// <summary>
    /// Component to split up group of preference settings and have a header.
    /// </summary>
    public class PreferenceGroup : ComponentBase
    {
        [Parameter]
        public string GroupName { get; set; }

        [Parameter]
        public string CssClass { get; set; }

        [Inject]
        public IPreferenceConfiguration PreferenceConfiguration { get; set; }

        [Parameter]
        public string GroupId { get; set; }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        public bool IsGroupAvailable { get; set; } = true;

        protected override void OnInitialized()
        {
            // Evaluated once per component instance, so a GroupId changed by a later parameter
            // update is not re-checked. An empty GroupId counts as available.
            IsGroupAvailable = !string.IsNullOrEmpty(GroupId) ? PreferenceConfiguration.IsPreferenceGroupAvailableAsync(GroupId) : true;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (string.IsNullOrEmpty(GroupId))
            {
                builder.AddContent(0, ChildContent);
                return;
            }

            // An unavailable group renders nothing at all, not even its ChildContent.
            if (IsGroupAvailable)
            {
                builder.OpenElement(1, "fieldset");
                // CssClass is appended after the base classes; a null value just leaves the
                // trailing space.
                builder.AddAttribute(2, "class", "border rounded-3 p-3 " + CssClass);
                builder.OpenElement(3, "legend");
                builder.AddAttribute(4, "class", "float-none mb-0 px-2 w-auto");
                builder.AddContent(5, GroupName);
                builder.CloseElement();
                builder.AddMarkupContent(6, "\n        ");
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "d-flex flex-column row-gap-3");
                builder.AddContent(9, ChildContent);
                builder.CloseElement();
                builder.CloseElement();
            }
        }
    }
}
