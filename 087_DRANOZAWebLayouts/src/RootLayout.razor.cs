/*
 * Renders the page body plus at most one dialog, hosted in a DynamicComponent and driven by the
 * dialog service's two request events. Each request first goes through PrepareDialog. It closes
 * any open dialog, stores the new type and parameters, re-renders, and waits in 100 ms steps until
 * OnAfterRender finds the captured instance is an IDialog or IMessageDialog. The handler then
 * awaits the dialog's Show and clears the type, which drops the dialog from the tree on the next
 * render. Message requests always use MessageDialog and return its result.
 */
namespace DRANOZA.Web.Layouts
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using DRANOZA.Web.Automation;
    using DRANOZA.Web.CommonComponents;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;

    public class RootLayout : LayoutComponentBase, IDisposable
    {
        /// <summary>
        /// While non-null, BuildRenderTree adds the dynamic dialog component.
        /// </summary>
        private Type _CurrentDialogType = null;

        private Dictionary<string, object> _DialogParameters = new Dictionary<string, object>();

        private DynamicComponent _CurrentDialog = null;
        /// <summary>
        /// Set after each render and reset at the start of PrepareDialog; the wait loop there ends
        /// only once it turns true.
        /// </summary>
        private bool _IsDialogRendered = false;

        [Inject]
        public IDialogService DialogService { get; set; }

        protected override void OnInitialized()
        {
            this.DialogService.DialogRequested += this.OnDialogRequested;
            this.DialogService.MessageRequested += this.OnMessageRequested;
        }

        protected override void OnAfterRender(bool firstRender)
        {
            // The reference capture fills _CurrentDialog during rendering, so its instance can be
            // checked here.
            _IsDialogRendered = _CurrentDialog?.Instance is IDialog || _CurrentDialog?.Instance is IMessageDialog;
        }

        private async Task OnDialogRequested(Type type, Dictionary<string, object> parameters)
        {
            await this.PrepareDialog(type, parameters);

            if (_CurrentDialog?.Instance is IDialog dialog)
            {
                await dialog.Show();
            }

            // Clearing the type removes the dialog on the next render. _CurrentDialog still holds
            // the last reference, which CloseExistingDialog checks on the next request.
            _CurrentDialogType = null;

            this.StateHasChanged();
        }

        private async Task<DialogResult> OnMessageRequested(Dictionary<string, object> parameters)
        {
            // Dictionary.Add throws when the key already exists, so callers must not pass their
            // own "Id".
            parameters.Add("Id", "generic-message-dialog");

            await this.PrepareDialog(typeof(MessageDialog), parameters);

            // Stays Dismissed when the rendered instance is not an IMessageDialog.
            DialogResult result = DialogResult.Dismissed;
            if (_CurrentDialog?.Instance is IMessageDialog dialog)
            {
                result = await dialog.Show();
            }

            _CurrentDialogType = null;

            this.StateHasChanged();

            return result;
        }

        private async Task PrepareDialog(Type dialogType, Dictionary<string, object> parameters)
        {
            // Reset before anything else so a true value left from the previous dialog cannot end
            // the wait loop early.
            _IsDialogRendered = false;

            await this.CloseExistingDialog();

            _CurrentDialogType = dialogType;

            _DialogParameters = parameters;

            this.StateHasChanged();

            // ConfigureAwait(true) resumes each step on the renderer's context, where
            // OnAfterRender updates the flag.
            while (!_IsDialogRendered)
            {
                await Task.Delay(100).ConfigureAwait(true);
            }
        }

        private async Task CloseExistingDialog()
        {
            if (_CurrentDialog?.Instance is IDialog dialog && dialog.IsOpen)
            {
                await dialog.Close();
            }
            else if (_CurrentDialog?.Instance is IMessageDialog messageDialog && messageDialog.IsOpen)
            {
                await messageDialog.Close();
            }

            // _DialogParameters is the dictionary the previous request passed in, so this empties
            // that caller's dictionary before the new one is stored.
            _DialogParameters.Clear();
        }

        public void Dispose()
        {
            this.DialogService.DialogRequested -= this.OnDialogRequested;
            this.DialogService.MessageRequested -= this.OnMessageRequested;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddContent(0, this.Body);

            if (_CurrentDialogType != null)
            {
                builder.OpenComponent<DynamicComponent>(1);
                builder.AddComponentParameter(2, nameof(DynamicComponent.Type), _CurrentDialogType);
                builder.AddComponentParameter(3, nameof(DynamicComponent.Parameters), _DialogParameters);
                // The capture stores the DynamicComponent after it renders; its Instance property
                // gives the dialog that is shown and closed.
                builder.AddComponentReferenceCapture(4, component => _CurrentDialog = (DynamicComponent)component);
                builder.CloseComponent();
            }
        }
    }
}
