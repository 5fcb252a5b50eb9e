/*
 * Attaches a browser tooltip to the target named by For through a JavaScript module. After each
 * render it asks the module whether the tooltip still exists. On the first render, or when it is
 * missing, it imports the module and initializes the tooltip again. Disposal removes the tooltip
 * and releases the module reference.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace DRANOZA.Web.CommonComponents
{
    public class Tooltip: ComponentBase, IAsyncDisposable
    {
        private IJSObjectReference? _ComponentsJs;

        [Parameter, EditorRequired]
        public string? For { get; set; }

        [Parameter, EditorRequired]
        public string? Title { get; set; }

        [Parameter]
        public Placement Placement { get; set; }

        [Inject]
        public IJSRuntime? JSRuntime { get; set; }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // On the first render no module is loaded yet, so hasTooltip is false without a JS
            // call.
            var hasTooltip = _ComponentsJs != null ? await _ComponentsJs.InvokeAsync<bool>("hasTooltip", For) : false;

            if (firstRender || !hasTooltip)
            {
                _ComponentsJs = await JSRuntime!.InvokeAsync<IJSObjectReference>(
                    "import", "./_content/DRANOZA.Web.CommonComponents/js/components.js");

                // The placement is sent as a lowercase string produced by GetPlacement.
                await _ComponentsJs.InvokeVoidAsync("initializeTooltip", For, Title, GetPlacement());
            }
        }

        /// <summary>
        /// Any unmapped Placement value falls back to "top".
        /// </summary>
        private string GetPlacement() => this.Placement switch
        {
            Placement.Top => "top",
            Placement.Right => "right",
            Placement.Bottom => "bottom",
            Placement.Left => "left",
            _ => "top"
        };

        public async ValueTask DisposeAsync()
        {
            if (_ComponentsJs != null)
            {
                try 
                { 
                    await _ComponentsJs.InvokeVoidAsync("disposeTooltip", For);
                } 
                catch (JSException)
                { 
                    /* Ignore - this can happen when the browser navigates away from the page directly */
                } 
                finally 
                { 
                    // This runs in finally, so the module reference is released even when
                    // disposeTooltip throws.
                    await _ComponentsJs.DisposeAsync();
                    GC.SuppressFinalize(this);
                }
            }
        }
    }
}
