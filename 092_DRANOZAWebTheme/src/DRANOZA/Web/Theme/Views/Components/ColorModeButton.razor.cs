/*
 * Shows and switches the page's color mode through JavaScript interop. Initialization fills a
 * fixed list of mode name and icon class pairs. After the first render, the current mode is read
 * from the script function getColorMode and matched case-insensitively against that list. Picking
 * an entry calls setColorMode with the lowercased name and stores the pair, which GetItemSelection
 * then uses to mark the active item.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace DRANOZA.Web.Theme.Views.Components
{
    public partial class ColorModeButton
    {
         [Inject] private IJSRuntime JSRuntime { get; set; }

        [Parameter]
        public string RootCSSClass { get; set; }

        [Parameter]
        public string ButtonCSSClass { get; set; }

        private List<KeyValuePair<string, string>> _ColorModeCollection;
        private KeyValuePair<string, string> _ColorMode;

        protected override Task OnInitializedAsync()
        {
            // Each pair is a mode name and the icon class shown for it.
            _ColorModeCollection =
            [
                new KeyValuePair<string, string>("Light","gn-sun-fill"),
                new KeyValuePair<string, string>("Dark","gn-moon-stars-fill"),
                new KeyValuePair<string, string>("Auto","gn-circle-half")
            ];

            return base.OnInitializedAsync();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender == true && JSRuntime != null)
            {
                var colorMode = await this.JSRuntime.InvokeAsync<string>("getColorMode");

                foreach (KeyValuePair<string, string> value in _ColorModeCollection)
                {
                    // If no name matches, for example when the script returns null, _ColorMode
                    // keeps its default pair with a null key and no item is marked active.
                    if (value.Key.Equals(colorMode, StringComparison.OrdinalIgnoreCase) == true)
                    {
                        _ColorMode = value;
                        break;
                    }
                }

                // The mode is only known after the first render, so a redraw is needed to show it.
                StateHasChanged();
            }

            await base.OnAfterRenderAsync(firstRender);
        }

        private async Task OnColorModeChanged(KeyValuePair<string, string> args)
        {
            await (JSRuntime?.InvokeVoidAsync("setColorMode", args.Key?.ToLower()) ?? ValueTask.CompletedTask);
            _ColorMode = args;
        }

        private string GetItemSelection(string value)
        {
            // A null key gives null, and ?? turns that into true, so nothing is active; a key of
            // "Dark" with value "dark" returns "active".
            if (!_ColorMode.Key?.Equals(value, StringComparison.OrdinalIgnoreCase) ?? true)
            {
                return string.Empty;
            }

            return "active";
        }
    }
}
