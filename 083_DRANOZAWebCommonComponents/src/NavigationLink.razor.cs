using DRANOZA.Web.CommonComponents.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace DRANOZA.Web.CommonComponents
{
    /// <summary>
    /// One entry of a Navigation or TabNavigation, given by its parameters or by a NavigationItem.
    /// With PathSyncEnabled it is also active while the current page is its Path or below it
    /// (with AbsolutePathSync only on its Path itself).
    /// </summary>
    public class NavigationLink : BaseWebComponent, IDisposable
    {
        [Parameter]
        public NavigationItem? Item { get; set; }

        [Parameter]
        public string? Id { get; set; }

        [Parameter]
        public string? Label { get; set; }

        [Parameter]
        public string? LabelCss { get; set; }

        [Parameter]
        public string? IconName { get; set; }

        [Parameter]
        public string? IconCss { get; set; } = "fs-4";

        [Parameter]
        public string? Path { get; set; }

        [Parameter]
        public Action? Action { get; set; }

        [Parameter]
        public bool IsActive { get; set; }

        [Parameter]
        public bool? ShowIndicator { get; set; } = false;

        [Parameter]
        public bool Disabled { get; set; }

        [Parameter]
        public bool IsVisible { get; set; } = true;

        [Parameter]
        public bool PathSyncEnabled { get; set; } = true;

        [Parameter]
        public bool AbsolutePathSync { get; set; }

        [Inject]
        public NavigationManager NavigationManager { get; set; } = null!;

        protected override void OnInitialized()
        {
            NavigationManager.LocationChanged += OnLocationChanged;
        }

        protected override void OnParametersSet()
        {
            base.OnParametersSet();

            if (Item != null)
            {
                CssClass = Item.CssClass ?? CssClass;
                Id = Item.Id;
                IsActive = Item.IsActive;
                Label = Item.Label;
                LabelCss = Item.LabelCss;
                IconName = Item.IconName;
                IconCss = Item.IconCss;
                Path = Item.Path;
                Action = Item.Action;
                ShowIndicator = Item.ShowIndicator;
            }
        }

        private bool IsPathActive()
        {
            if (!PathSyncEnabled || string.IsNullOrEmpty(Path))
            {
                return false;
            }

            string current = "/" + NavigationManager.ToBaseRelativePath(NavigationManager.Uri).Split('?', '#')[0].TrimEnd('/');
            string path = Path.TrimEnd('/');

            return AbsolutePathSync
                ? string.Equals(current, path, StringComparison.OrdinalIgnoreCase)
                : current.StartsWith(path, StringComparison.OrdinalIgnoreCase)
                  && (current.Length == path.Length || current[path.Length] == '/');
        }

        private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
        {
            InvokeAsync(StateHasChanged);
        }

        public void Dispose()
        {
            NavigationManager.LocationChanged -= OnLocationChanged;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!IsVisible)
            {
                return;
            }

            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "class", $"nav-item {CssClass}");
            builder.AddMultipleAttributes(2, Attributes);

            builder.OpenElement(3, "a");
            builder.AddAttribute(4, "class", $"nav-link d-flex align-items-center gap-2 {(IsActive || IsPathActive() ? "active" : string.Empty)} {(Disabled ? "disabled" : string.Empty)}");
            builder.AddAttribute(5, "id", Id);
            builder.AddAttribute(6, "aria-disabled", Disabled);
            if (!string.IsNullOrEmpty(Path))
            {
                builder.AddAttribute(7, "href", Path);
            }
            if (Action != null && !Disabled)
            {
                builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Action));
            }

            if (!string.IsNullOrEmpty(IconName))
            {
                builder.OpenElement(9, "i");
                builder.AddAttribute(10, "class", $"{IconName} {IconCss}");
                builder.CloseElement();
            }

            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", LabelCss);
            builder.AddContent(13, Label);
            builder.CloseElement();

            if (ShowIndicator == true)
            {
                builder.AddMarkupContent(14, "<span class=\"nav-indicator rounded-circle bg-danger\"></span>");
            }

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
