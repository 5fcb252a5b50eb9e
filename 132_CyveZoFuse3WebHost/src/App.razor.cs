/*
 * Root Blazor component that adjusts the JavaScript interop serializer when it initializes, and
 * then pushes a theme brand and a light color mode to JavaScript on its first render. Serializer
 * setup runs in OnInitialized, before any render. The two JS calls run only once, after the
 * component first reaches the page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using CyveZo.Fuse3.WebHost.Shared;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using CyveZo.XPlatform.Common;
namespace CyveZo.Fuse3.WebHost
{
    public partial class App
    {
        [Inject]
        public IJSRuntime JSRuntime { get; set; }
        protected override void OnInitialized()
        {
            ConfigureSerializerSettings();
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // If JSRuntime is null, a completed ValueTask is awaited and no call is made.
                // GetBrand currently yields Obrirex, so "Obrirex" is sent.
                await (JSRuntime?.InvokeVoidAsync("setThemeBrand",GetBrand().ToString() ?? "DRANOZA") ?? ValueTask.CompletedTask);
                await (JSRuntime?.InvokeVoidAsync("setColorMode","Light") ?? ValueTask.CompletedTask);
            }
            else
            {
               await Task.CompletedTask;
            }
        }
      private void ConfigureSerializerSettings()
        {
            // The options are reached through a non-public property of the runtime. If that
            // property or its value is absent, nothing is changed.
            var optionsType = JSRuntime.GetType().GetProperty("JsonSerializerOptions", BindingFlags.Instance | BindingFlags.NonPublic);
            if (optionsType != null)
            {
                var options = optionsType.GetValue(JSRuntime) as JsonSerializerOptions;
                if (options != null)
                {
                    // Options that are already in use are locked. The code clears the private
                    // _isReadOnly flag, sets NumberHandling so NaN and Infinity pass as named
                    // literals, and then locks the options again.
                    var field = options.GetType().GetField("_isReadOnly", BindingFlags.Instance | BindingFlags.NonPublic);
                    field?.SetValue(options, false);
                    options.NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals;
                    field?.SetValue(options, true);
                }
            }
        }
        private Brand GetBrand()
        {
            return Brand.Obrirex;
        }
    }
}
