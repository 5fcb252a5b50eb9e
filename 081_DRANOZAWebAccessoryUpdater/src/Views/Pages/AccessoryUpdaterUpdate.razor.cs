/*
 * Page shown while accessories are being updated. When a HomeContext is cascaded, it marks home as
 * busy and re-renders on every UpdaterContext.UpdateStateChanged, unsubscribing in Dispose.
 * IsUpdating reads the context's current state. FindAccessories raises the state machine's action
 * through the injected provider. Exiting clears busy and returns to the updates page.
 */
using DRANOZA.Updates.FW.Services.Interfaces.AccessoryFWUpdater.Interfaces;
using DRANOZA.Web.AccessoryUpdater.Models;
using DRANOZA.Web.AccessoryUpdater.StateMachine;
using DRANOZA.Web.Invokers;
using DRANOZA.Web.Layouts;
using DRANOZA.Web.Layouts.Models;
using DRANOZA.Web.Localization.Resources;
using DRANOZA.Web.Machine;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Localization;
using CyveZo.XPlatform.Common;

namespace DRANOZA.Web.AccessoryUpdater.Views.Pages
{
    [Route("/updates/accessoryupdater/update")]
    [Layout(typeof(AccessoryUpdaterLayout))]
    public partial class AccessoryUpdaterUpdate : IDisposable
    {
        [CascadingParameter]
        public HomeContext HomeContext { get; set; }
        [CascadingParameter]
        public UpdaterContext UpdaterContext { get; set; }
        [CascadingParameter]
        public AccessoryUpdaterContext StateMachineUpdaterContext { get; set; }
        [Inject]
        public IStringLocalizer<FittingLanguage> Lang { get; set; }
        [Inject]
        public IContextProvider<AccessoryUpdaterContext> MachineContextProvider { get; set; }
        [Inject]
        public NavigationManager NavigationManager { get; set; }
        
        protected override void OnInitialized()
        {
            if (HomeContext is not null)
            {
                HomeContext.NotifyBusyChanged(true);
                UpdaterContext.UpdateStateChanged += OnUpdateStateChanged;

            }

        }

        /// <summary>
        /// The passed state is ignored, because IsUpdating reads the current state from the context
        /// instead.
        /// </summary>
        private void OnUpdateStateChanged(UpdateState updateState)
        {
            StateHasChanged();
        }

        private Task FindAccessories()
        {
            // The task is returned instead of awaited, so the caller observes its completion and
            // any exception.
            return MachineContextProvider.Context.RaiseActionPerformed();
        }

        private bool IsUpdating()
        {
            // True only in the Updating state. Every other state counts as not updating.
            return UpdaterContext.UpdateState == UpdateState.Updating;
        }

        private void OnExitAccessoryUpdater()
        {
            HomeContext.NotifyBusyChanged(false);
            NavigationManager.NavigateTo("/updates", forceLoad: false, replace: false);
        }

        public void Dispose()
        {
            // Mirrors the subscription made in OnInitialized.
            UpdaterContext.UpdateStateChanged -= OnUpdateStateChanged;
        }
    }
}
