/*
 * Shows and switches the page's brand theme through JavaScript interop. Initialization builds a
 * list of brand name and icon class pairs and sorts it by name. After the first render,
 * getThemeBrand supplies the current brand, which is matched case-insensitively to pick the
 * selected pair. Picking an entry sends its name to setThemeBrand and stores it, and
 * GetItemSelection compares that stored name to mark the active item.
 */
using DRANOZA.Web.Theme.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using CyveZo.XPlatform.Common;

namespace DRANOZA.Web.Theme.Views.Components
{
    public partial class ThemeButton
    {
        [Inject] private IJSRuntime JSRuntime { get; set; }

        [Parameter]
        public string RootCSSClass { get; set; }

        [Parameter]
        public string ButtonCSSClass { get; set; }

        private List<KeyValuePair<string, string>> _ThemeCollection;
        private KeyValuePair<string, string> _Theme;

        protected override Task OnInitializedAsync()
        {
            // The first key is a literal and the others come from Brand values' ToString; several
            // brands share the gn-brand-gn icon class.
            _ThemeCollection =
            [
                new KeyValuePair<string, string>("DRANOZA", "gn-brand-gn"),
                new KeyValuePair<string, string>(Brand.Telriria.ToString(),"gn-brand-telriria"),
                new KeyValuePair<string, string>(Brand.Audio_Art.ToString(),"gn-brand-gn"),
                new KeyValuePair<string, string>(Brand.Prinovan.ToString(),"gn-brand-prinovan"),
                new KeyValuePair<string, string>(Brand.Obrirex.ToString(),"gn-brand-obrirex"),
                new KeyValuePair<string, string>(Brand.GartaVan.ToString(),"gn-brand-gartavan"),
                new KeyValuePair<string, string>(Brand.Besencon.ToString(),"gn-brand-gn"),
                new KeyValuePair<string, string>(Brand.Bellera.ToString(),"gn-brand-bellera"),
                new KeyValuePair<string, string>(Brand.TorviNor.ToString(),"gn-brand-torvinor"),
                new KeyValuePair<string, string>(Brand.Fenvora.ToString(),"gn-brand-fenvora"),
                new KeyValuePair<string, string>(Brand.Mitano.ToString(),"gn-brand-mitano"),
                new KeyValuePair<string, string>(Brand.GARRADEX.ToString(),"gn-brand-garradex"),
                new KeyValuePair<string, string>(Brand.Phonak.ToString(),"gn-brand-gn"),
                new KeyValuePair<string, string>(Brand.DorriDor.ToString(),"gn-brand-dorridor")
            ];

            // Keys are sorted with the default string comparer, so "Audio_Art" is listed before
            // "Bellera".
            _ThemeCollection = _ThemeCollection.OrderBy(p => p.Key).ToList();

            return base.OnInitializedAsync();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender && JSRuntime != null)
            {
                var theme = await this.JSRuntime.InvokeAsync<string>("getThemeBrand");
                // With no match, FirstOrDefault yields a default pair whose key is null, so no
                // item shows as active.
                _Theme = _ThemeCollection.FirstOrDefault(p => p.Key.Equals(theme, StringComparison.OrdinalIgnoreCase));
                StateHasChanged();
            }

            await base.OnAfterRenderAsync(firstRender);
        }

        private async Task OnThemeChanged(KeyValuePair<string, string> args)
        {
            // Unlike the color mode, the name is sent with its case unchanged; with no JS runtime,
            // only the local selection changes.
            await (JSRuntime?.InvokeVoidAsync("setThemeBrand", args.Key) ?? ValueTask.CompletedTask);
            _Theme = args;
        }

        private string GetItemSelection(string value)
        {
            // A null key makes ?? return true, giving an empty class; otherwise names are compared
            // ignoring case.
            if (!_Theme.Key?.Equals(value, StringComparison.OrdinalIgnoreCase) ?? true)
            {
                return string.Empty;
            }

            return "active";
        }
    }
}
