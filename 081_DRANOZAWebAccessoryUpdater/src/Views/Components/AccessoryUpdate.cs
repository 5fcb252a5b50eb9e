/*
 * Runs a firmware update on the accessory selected in the cascaded UpdaterContext and shows a
 * message for the result. On initialization it raises the critical-operation flag and sets the
 * state to Updating. The first render then awaits UpdateAccessory and maps the returned status
 * onto UpdateContext's update state. After that it clears the flag and rerenders. BuildRenderTree
 * chooses the message component from UpdateContext.UpdateState, so the view follows that shared
 * state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using DRANOZA.Web.CommonComponents;
using DRANOZA.Web.Interfaces;

using DRANOZA.Fitting.Core.Interfaces.Models;

using DRANOZA.Updates.FW.Services.Interfaces.AccessoryFWUpdater.Interfaces;
using DRANOZA.Updates.FW.Services.Interfaces.AccessoryFWUpdater.Models;

using DRANOZA.Web.AccessoryUpdater.Models;
using Microsoft.Extensions.Localization;

using DRANOZA.Web.Localization.Resources;

using Microsoft.Extensions.Logging;
namespace DRANOZA.Web.AccessoryUpdater.Views.Components
{
    public class AccessoryUpdate : BaseWebComponent
    {
        /// <summary>
        /// Dereferenced with ! in OnInitialized, so an ancestor must cascade an UpdaterContext.
        /// </summary>
        [CascadingParameter] public UpdaterContext? UpdateContext { get; set; }
        [Inject] public IAccessoryUpdateManager? AccessoryUpdateManager { get; set; }
        [Inject] public IStringLocalizer<FittingLanguage> Lang { get; set; }
        [Inject] public ILogger<AccessoryList> Logger { get; set; }

        [Inject] public ICriticalOperationsHandler CriticalOperationsHandler { get; set; }




        private List<AccessoryEntity> _DiscoveredItems = [];
        private CommunicationInterface _CurrentCommunicationInterface = CommunicationInterface.NoahLinkWireless;
        private object _ListLock = new();


        protected override void OnInitialized()
        {
            // Raised before the first render and cleared on the first render in both branches of
            // OnAfterRenderAsync.
            CriticalOperationsHandler.InvokeCriticalOperationStatusEvent(true);
            UpdateContext!.SetUpdateState(UpdateState.Updating);
        }

        /// <summary>
        /// Both failure states share UpdateErrorMessage, and any state not listed falls back to
        /// UpdateSuccessMessage. For example, CommandFailedNotPaired shows UpdateErrorMessage.
        /// </summary>
        private Type GetFirmwareResultStateComponent()
        {

            return UpdateContext!.UpdateState switch
            {
                UpdateState.Updating => typeof(UpdateFirmwareMessage),
                UpdateState.CommandFailedNotPaired => typeof(UpdateErrorMessage),
                UpdateState.CommandFailed => typeof(UpdateErrorMessage),
                UpdateState.Success => typeof(UpdateSuccessMessage),
                _ => typeof(UpdateSuccessMessage),
            };
        }


        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            AccessoryUpdateStatus result = AccessoryUpdateStatus.Success;

            // Without a selected device no update runs: the update is reported failed and the
            // critical flag raised in OnInitialized is cleared.
            if (UpdateContext?.SelectedAccessoryEntity?.AccessoryDevice is not null)
            {
                // The update runs only on the first render; the StateHasChanged below causes later
                // renders that skip this block.
                if (firstRender)
                {
                    // While this is awaited, the view keeps showing UpdateFirmwareMessage for the
                    // Updating state.
                    result = await AccessoryUpdateManager!.UpdateAccessory(UpdateContext.SelectedAccessoryEntity.AccessoryDevice);
                    if (result == AccessoryUpdateStatus.Success)
                    {
                        UpdateContext.SetUpdateState(UpdateState.Success);
                    }
                    else if (result == AccessoryUpdateStatus.CommandFailedNotPaired)
                    {
                        // CommandFailedNotPaired maps to the not-paired state; every other non-success
                        // status maps to the general CommandFailed.
                        UpdateContext.SetUpdateState(UpdateState.CommandFailedNotPaired);
                    }
                    else
                    {
                        UpdateContext.SetUpdateState(UpdateState.CommandFailed);
                    }
                    // The flag is cleared once the state is set, whatever status was returned.
                    CriticalOperationsHandler.InvokeCriticalOperationStatusEvent(false);
                    Logger.LogInformation("Update state: {UpdateState}", UpdateContext.UpdateState);
                    // OnAfterRenderAsync does not rerender by itself, so this call is needed to
                    // swap in the result message.
                    StateHasChanged();
                }
            }
            else
            {
                // The warning is logged on every render that takes this branch; the state changes
                // only on the first.
                Logger.LogWarning("UpdateContext, SelectedAccessoryEntity, or AccessoryDevice is null. Update operation skipped.");
                if (firstRender)
                {
                    UpdateContext!.SetUpdateState(UpdateState.CommandFailed);
                    CriticalOperationsHandler.InvokeCriticalOperationStatusEvent(false);
                    StateHasChanged();
                }
            }
        }

        /// <summary>
        /// Renders a header row and then the message component for the current update state.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column gap-3 " + CssClass);
            builder.AddMultipleAttributes(2, Attributes);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "rounded-4 bg-body d-flex justify-content-between align-items-center gap-3 p-3");
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "fw-bolder me-auto");
            builder.AddContent(7, Lang["11323"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "flex-fill overflow-y-auto");
            builder.OpenComponent<DynamicComponent>(10);
            // The type is recomputed on each render, so the message follows the latest
            // UpdateState.
            builder.AddComponentParameter(11, "Type", GetFirmwareResultStateComponent());
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

    }

}
