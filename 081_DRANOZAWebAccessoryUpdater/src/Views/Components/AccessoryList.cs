/*
 * Lists the accessories found by the injected update manager and lets the user rescan. After the
 * first render the component initializes the manager and runs Scan. Scan clears the selection and
 * the list. It then sets the detection state from the communication device: missing, outdated, or
 * connected and ready to detect. Detected accessories come in through a manager event and are
 * appended under a lock. Rendering works on a copy of the list: an empty list shows a placeholder
 * chosen by the detection state, and otherwise the unselected items are shown. DisposeAsync
 * removes every subscription made in OnInitialized.
 */
using DRANOZA.Fitting.Core.Interfaces.Models;
using DRANOZA.Updates.FW.Services.Interfaces.AccessoryFWUpdater.Interfaces;
using DRANOZA.Updates.FW.Services.Interfaces.AccessoryFWUpdater.Models;
using DRANOZA.Web.AccessoryUpdater.Models;
using DRANOZA.Web.CommonComponents;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

using DRANOZA.Web.Localization.Resources;

namespace DRANOZA.Web.AccessoryUpdater.Views.Components
{
    public class AccessoryList : BaseWebComponent, IAsyncDisposable
    {

        #region Services

        /// <summary>
        /// Cascaded from an ancestor and dereferenced with ! in OnInitialized, so the component
        /// must sit under a provider of UpdaterContext.
        /// </summary>
        [CascadingParameter] public UpdaterContext? UpdateContext { get; set; }

        [Inject] public IAccessoryUpdateManager? AccessoryUpdateManager { get; set; }
        [Inject] public IStringLocalizer<FittingLanguage> Lang { get; set; }
        [Inject] public ILogger<AccessoryList> Logger { get; set; }

        #endregion

        #region Variables

        /// <summary>
        /// Written by OnAccessoryDetected and Scan and read by BuildRenderTree; every access goes
        /// through _ListLock.
        /// </summary>
        private List<AccessoryEntity> _DiscoveredItems = [];
        /// <summary>
        /// Starting at Scanning means the empty list shows ScanningMessage until the first Scan
        /// decides otherwise.
        /// </summary>
        private DetectionState _DetectionState = DetectionState.Scanning;
        private CommunicationInterface _CurrentCommunicationInterface = CommunicationInterface.NoahLinkWireless;

        /// <summary>
        /// Lock object used for every access to _DiscoveredItems.
        /// </summary>
        private object _ListLock = new();

        /// <summary>
        /// Starts true, so the rescan button stays disabled until the first Scan finishes; each
        /// Scan sets it true again while it runs.
        /// </summary>
        private bool _IsLoading = true;

        #endregion

        #region Methods

        /// <summary>
        /// Chooses the placeholder shown when the list is empty; Scanning and any state not listed
        /// fall back to ScanningMessage. For example, CommunicationDeviceNotFound gives
        /// MissingCommunicationDevice.
        /// </summary>
        private Type GetNoDevicesDetectionStateComponent()
        {

            return _DetectionState switch
            {
                DetectionState.CommunicationDeviceNotFound => typeof(MissingCommunicationDevice),
                DetectionState.OutdatedCommunicationDevice => typeof(OutdatedCommunicationDevice),
                DetectionState.EmptyList => typeof(EmptyDeviceList),
                _ => typeof(ScanningMessage),
            };

        }

        #endregion

        #region Lifecycle Methods

        /// <summary>
        /// Selection events only trigger a rerender, while manager events drive Scan and the list;
        /// DisposeAsync undoes all four subscriptions.
        /// </summary>
        protected override void OnInitialized()
        {
            UpdateContext!.AccessorySelected += OnAccessorySelected;
            UpdateContext.AccessoryUnSelected += OnAccessoryUnSelected;

            AccessoryUpdateManager!.CommunicationDeviceConnectionChanged += CommunicationDeviceConnectionChanged;
            AccessoryUpdateManager.AccessoryDetected += OnAccessoryDetected;
        }

        /// <summary>
        /// Running this after the first render lets the ScanningMessage placeholder appear before
        /// the manager is initialized and scanned.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await AccessoryUpdateManager!.Initialize();
                await Scan();
            }
        }

        /// <summary>
        /// Reset available accessory list to redetect.
        /// </summary>
        private void CommunicationDeviceConnectionChanged(object? sender, bool e)
        {
            // The handler is synchronous, so the Scan task is discarded and the handler returns
            // before the rescan completes.
            _ = Scan();
        }

        private void OnAccessoryDetected(object? sender, AccessoryDevice accessory)
        {
            Logger!.LogDebug("AccessoryEntity detected in AccessoryList: {AccessoryType} {SerialNumber} {CurrentVersion}", accessory.AccessoryType, accessory.SerialNumber, accessory.CurrentVersion);

            var item = new AccessoryEntity(accessory);

            // The rerender below goes through InvokeAsync, so the add is locked against the copy
            // taken in BuildRenderTree.
            lock (_ListLock)
            {
                _DiscoveredItems!.Add(item);
            }

            // InvokeAsync dispatches StateHasChanged to the renderer's context; the returned task
            // is not awaited.
            _ = InvokeAsync(() => StateHasChanged());
        }

        private async Task Scan()
        {
            _IsLoading = true;
            // The selection is cleared before the list is emptied, so no selection is left
            // pointing at an entity that is no longer listed.
            UpdateContext!.ClearSelected();

            lock (_ListLock)
            {
                _DiscoveredItems!.Clear();
            }
            // Awaited after the list is cleared and before the connection check; DisposeAsync
            // makes the same call.
            await AccessoryUpdateManager!.CancbrilaNixt();

            // Worked case: connected but outdated gives OutdatedCommunicationDevice and starts no
            // detection; not connected gives CommunicationDeviceNotFound.
            if (AccessoryUpdateManager!.IsCommunicationDeviceConnected())
            {

                if (await AccessoryUpdateManager.ShouldUpdateCommunicationDevice())
                {
                    _DetectionState = DetectionState.OutdatedCommunicationDevice;
                }
                else
                {
                    _DetectionState = DetectionState.Scanning;
                    // Accessories found by detection reach the list through OnAccessoryDetected,
                    // not through this call's result.
                    await AccessoryUpdateManager.StartDetect();
                }

            }
            else
            {
                _DetectionState = DetectionState.CommunicationDeviceNotFound;
            }
            // Clearing _IsLoading re-enables the rescan button. The rerender goes through
            // InvokeAsync because Scan can also start from the connection-change event.
            _IsLoading = false;
            await InvokeAsync(() => StateHasChanged());
            UpdateContext.SetIsLoadingDone();

        }

        /// <summary>
        /// Selected entities are filtered out of the rendered list, so a selection change needs a
        /// rerender.
        /// </summary>
        private void OnAccessorySelected()
        {
            StateHasChanged();
        }

        private void OnAccessoryUnSelected()
        {
            StateHasChanged();
        }

        /// <summary>
        /// The manager call is awaited before the handlers are removed, so events raised until then
        /// still reach this component.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            await AccessoryUpdateManager!.CancbrilaNixt();

            UpdateContext!.AccessorySelected -= OnAccessorySelected;
            UpdateContext.AccessoryUnSelected -= OnAccessoryUnSelected;

            AccessoryUpdateManager.CommunicationDeviceConnectionChanged -= CommunicationDeviceConnectionChanged;
            AccessoryUpdateManager.AccessoryDetected -= OnAccessoryDetected;
        }
        #endregion

        #region Rendering

        /// <summary>
        /// Renders a header row with a rescan button above either the state placeholder or the
        /// accessory list.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column gap-3 " + CssClass);
            builder.AddMultipleAttributes(2, Attributes);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "rounded-4 bg-body d-flex justify-content-between align-items-center gap-3 p-3 w-99");
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "fw-bolder me-auto");
            builder.AddContent(7, Lang["11323"].Value);
            builder.CloseElement();
            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "class", "btn btn-sm btn-tertiary-dark");
            // EventCallback with this as receiver rerenders the component after the Scan task
            // completes.
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Scan));
            // Disabled while _IsLoading is true, so the button cannot start another Scan during a
            // running one.
            builder.AddAttribute(11, "disabled", _IsLoading);
            builder.AddContent(12, Lang["11346"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "flex-fill h-80");
            List<AccessoryEntity> items;
            lock (_ListLock)
            {
                // The copy is taken under the lock, so the enumeration below is not affected by
                // adds from OnAccessoryDetected.
                items = _DiscoveredItems.ToList();
            }
            if (!items.Any())
            {
                builder.OpenComponent<DynamicComponent>(15);
                builder.AddComponentParameter(16, "Type", GetNoDevicesDetectionStateComponent());
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "d-flex flex-column gap-3 flex-fill h-100");
                // The spinner header appears only while detection is still Scanning and at least
                // one item has already been found.
                if (_DetectionState == DetectionState.Scanning)
                {
                    builder.OpenElement(19, "div");
                    builder.AddAttribute(20, "class", "d-flex gap-2 align-items-center w-99");
                    builder.AddMarkupContent(21, "<div class=\"spinner-border text-blue-400 spinner-border-sm\" role=\"status\"><span class=\"visually-hidden\">Loading...</span></div>");
                    builder.OpenElement(22, "span");
                    builder.AddAttribute(23, "class", "fw-bolder");
                    builder.AddContent(24, Lang["11054"].Value);
                    builder.CloseElement();
                    builder.OpenElement(25, "div");
                    builder.AddAttribute(26, "class", "gap-2 d-flex align-items-center p-2 ms-auto");
                    builder.AddMarkupContent(27, "<i class=\"gn-information-circle-outline-icon is-30\"></i>");
                    builder.OpenElement(28, "span");
                    builder.AddContent(29, Lang["11324"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "d-flex flex-column gap-3 overflow-y-auto flex-fill");
                // Selected entities are omitted here; the selection events rerender this list.
                foreach (var entity in items.Where(s => !s.IsSelected))
                {
                    builder.OpenComponent<AccessoryItem>(32);
                    builder.AddComponentParameter(33, "AccessoryEntity", entity);
                    builder.CloseComponent();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        #endregion
    }
}
