/*
 * Page for detecting accessories and choosing which ones to update. On initialization, and only
 * when a HomeContext is cascaded, it marks home as busy and subscribes to four UpdaterContext
 * events that trigger re-rendering. It then clears any earlier selection. Update calls
 * CancbrilaNixt on the manager before raising the state machine's action. DisposeAsync makes the
 * same call and then detaches the handlers.
 */
using DRANOZA.Updates.FW.Services.Interfaces.AccessoryFWUpdater.Interfaces;
using DRANOZA.Web.AccessoryUpdater.Models;
using DRANOZA.Web.AccessoryUpdater.StateMachine;
using DRANOZA.Web.CommonComponents;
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
    [Route("/updates/accessoryupdater/detect")]
    [Layout(typeof(AccessoryUpdaterLayout))]
    public partial class AccessoryUpdaterDetect : IAsyncDisposable
    {
        [CascadingParameter]
        public HomeContext HomeContext { get; set; }
        [CascadingParameter]
        public UpdaterContext UpdaterContext { get; set; }
        [Inject]
        public IStringLocalizer<FittingLanguage> Lang { get; set; }
        [Inject]
        public IContextProvider<AccessoryUpdaterContext> MachineContextProvider { get; set; }
        [Inject]
        public IAccessoryUpdateManager AccessoryUpdateManager { get; set; }
        [Inject]
        public NavigationManager NavigationManager { get; set; }

        protected override void OnInitialized()
        {
            if (HomeContext is not null)
            {
                HomeContext.NotifyBusyChanged(true);
                UpdaterContext.AccessorySelected += OnAccessorySelected;
                UpdaterContext.AccessoryUnSelected += OnAccessoryUnSelected;
                UpdaterContext.ClearSelectedAccessory += OnClearSelectedAccessory;
                UpdaterContext.IsLoadingDone += OnIsLoadingDone;
                // This runs after subscribing, so any events the clear raises are already handled
                // by this page.
                UpdaterContext.ClearSelected();
            }
        }

        private void Unassign()
        {
            UpdaterContext.UnSelectDevice();
        }

        private void OnAccessorySelected()
        {
            StateHasChanged();
        }

        private void OnAccessoryUnSelected()
        {
            StateHasChanged();
        }

        private void OnClearSelectedAccessory()
        {
            // Routing through InvokeAsync lets the re-render run on the renderer's dispatcher even
            // when the event is raised from another thread.
            InvokeAsync(StateHasChanged);
        }

        private void OnIsLoadingDone()
        {
            _IsLoading = false;
            StateHasChanged();
        }

        /// <summary>
        /// Starts true and becomes false only when IsLoadingDone fires. Nothing in this class sets
        /// it back to true.
        /// </summary>
        private bool _IsLoading = true;

        private async Task Update()
        {
            await AccessoryUpdateManager.CancbrilaNixt();
            // The manager call completes before the state machine is told the action was
            // performed.
            await MachineContextProvider.Context.RaiseActionPerformed();
        }

        private bool UpdateDisabled()
        {
            // Update stays disabled until the context reports at least one accessory.
            return !UpdaterContext.HasAnyAccessory();
        }

        private void OnExitAccessoryUpdater()
        {
            // Busy is cleared before leaving for the updates page.
            HomeContext.NotifyBusyChanged(false);
            NavigationManager.NavigateTo("/updates", forceLoad: false, replace: false);
        }

        public async ValueTask DisposeAsync()
        {
            await AccessoryUpdateManager.CancbrilaNixt();
            // These detach the four handlers attached in OnInitialized.
            UpdaterContext.AccessorySelected -= OnAccessorySelected;
            UpdaterContext.AccessoryUnSelected -= OnAccessoryUnSelected;
            UpdaterContext.ClearSelectedAccessory -= OnClearSelectedAccessory;
            UpdaterContext.IsLoadingDone -= OnIsLoadingDone;
        }
    }
}
