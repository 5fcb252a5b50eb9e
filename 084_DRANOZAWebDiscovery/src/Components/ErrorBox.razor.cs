using DRANOZA.Web.Automation;
using DRANOZA.Web.CommonComponents;
using DRANOZA.Web.Discovery.Models;
using DRANOZA.Web.Localization.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using CyveZo.XPlatform.Common;
using System.Text;

namespace DRANOZA.Web.Discovery.Components
{
    /// <summary>
    /// Provides a dedicated widget for displaying a single error.
    /// </summary>
    public partial class ErrorBox : BaseWebComponent
    {
        //---------------------------------------------------------------------
        // Constants
        //---------------------------------------------------------------------
        private string _JsFile = $"./_content/{typeof(ErrorBox).Assembly.GetName().Name}/Components/{nameof(ErrorBox)}.razor.js";

        //---------------------------------------------------------------------
        // Variables declaration (Private)
        //---------------------------------------------------------------------
        private int _LineCount;
        /// <summary>
        /// Loaded once on first render. Stays null when JSRuntime is not injected, and then line
        /// counting is skipped.
        /// </summary>
        private IJSObjectReference? _ErrorBoxJs;
        /// <summary>
        /// Compared by reference in OnParametersSet. A new DeviceError instance with the same
        /// content still counts as a change.
        /// </summary>
        private DeviceError? _PreviousDeviceError;
        /// <summary>
        /// Set in OnParametersSet and consumed in OnAfterRenderAsync, because measuring lines needs
        /// the rendered element.
        /// </summary>
        private bool _ErrorChanged;
        /// <summary>
        /// Starts collapsed. SetupTruncateValues sets it back to collapsed for every new error, so
        /// a previous expand does not carry over.
        /// </summary>
        private bool _ShowFewer = true;

        //---------------------------------------------------------------------
        // Properties declaration (Public)
        //---------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the JSRuntime service. This service is automatically initialized and injected by the Blazor framework.
        /// </summary>
        /// <remarks>The JSRuntime service provides the ability to execute JavaScript from .NET in a Blazor WebAssembly application.</remarks>
        [Inject]
        public IJSRuntime? JSRuntime { get; set; }

        /// <summary>
        /// Gets or sets the component's localizer for the fitting language resource.
        /// </summary>
        /// <remarks>
        /// This property is automatically initialized and injected by the Blazor framework.
        /// </remarks>
        [Inject]
        public IStringLocalizer<FittingLanguage> Lang { get; set; } = null!;

        /// <summary>
        /// Gets or sets the device error information. This parameter is used to specify the details of an error that occurred on a device.
        /// </summary>
        [Parameter]
        public DeviceError DeviceError { get; set; } = null!;

        //---------------------------------------------------------------------
        // Private methods
        //---------------------------------------------------------------------
        private string GetErrorStateClass() => DeviceError.IsFatal ? "error-state" : "warning-state";

        private string IconClass
        {
            get
            {
                if (DeviceError.IsFatal)
                    return "gn-no-signal-outline-icon text-danger";
                else
                    return "gn-information-circle-outline-icon text-warning";
            }
        }

        private string SideLabel() => DeviceError.Side switch
        {
            EarSide.Left => Lang["2245"],
            EarSide.Right => Lang["2244"],
            _ => string.Empty
        };

        //---------------------------------------------------------------------
        // Overrides
        //---------------------------------------------------------------------
        /// <inheritdoc />
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                if (JSRuntime != null)
                {
                    IJSObjectReference jsObject = await JSRuntime.InvokeAsync<IJSObjectReference>("import", _JsFile);
                    _ErrorBoxJs = jsObject;
                }
            }

            // This runs after the import so that on the first render the module is already
            // available when the lines are counted.
            if (_ErrorChanged)
            {
                await SetupTruncateValues();
                // Cleared after measuring so that the StateHasChanged inside SetupTruncateValues
                // does not trigger another measurement on the next render.
                _ErrorChanged = false;
            }
        }

        private string GetMessage()
        {
            StringBuilder messageBuilder = new StringBuilder();

            if (!String.IsNullOrEmpty(DeviceError.TitleId))
                messageBuilder.Append(Lang[DeviceError.TitleId]);

            // The separator goes in only when both parts are present. A title "T" with a message
            // "M" gives "T: M", and a title alone gives just "T".
            if (!String.IsNullOrEmpty(DeviceError.TitleId) && !String.IsNullOrEmpty(DeviceError.MessageId))
                messageBuilder.Append(": ");

            if (!String.IsNullOrEmpty(DeviceError.MessageId))
                messageBuilder.Append(Lang[DeviceError.MessageId]);

            return messageBuilder.ToString();
        }

        /// <inheritdoc/>
        protected override void OnParametersSet()
        {
            base.OnParametersSet();
            if (DeviceError != _PreviousDeviceError)
            {
                _PreviousDeviceError = DeviceError;
                _ErrorChanged = true;
            }
        }

        private async Task SetupTruncateValues()
        {
            _ShowFewer = true;
            if (_ErrorBoxJs != null)
            {
                string errorMessageId = A.Id(Element.ErrorBoxes, "error-message");
                // The count decides whether the show more/fewer button appears. It is only shown
                // for more than two lines.
                _LineCount = await _ErrorBoxJs.InvokeAsync<int>("countLines", errorMessageId, GetMessage());
                // A re-render is needed because _LineCount changes after rendering has finished.
                await InvokeAsync(() => StateHasChanged());
            }
        }

        private string GetTitle()
        {
            string title = DeviceError.Side switch
            {
                EarSide.Left => Lang["3761"],
                EarSide.Right => Lang["3760"],
                _ => string.Empty
            };
            // Unlike GetMessage, only a null TitleId is excluded here. An empty TitleId is still
            // passed to the localizer.
            return DeviceError.TitleId == null ? title : $"{title}: {Lang[DeviceError.TitleId]}";
        }

        private void ToggleShowFewer() => _ShowFewer = !_ShowFewer;
    }
}
