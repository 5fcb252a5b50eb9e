/*
 * Lists the hearing devices found during a discovery scan, as single items or linked left/right
 * pairs, and hands chosen devices to the cascaded DetectionContext. After the first render it
 * picks a communication interface (the context's value, the stored preference or a default),
 * initializes the connection manager and calls Scan, which re-initializes the interface when
 * needed and then runs Detect alongside a minimum-duration timer. New devices go through
 * OnDeviceDetected into AddDeviceEntityToList, where a device may be auto-selected instead of
 * listed, or merged with its paired partner. _DetectionState, _ScanInProgress and _DiscoveredItems
 * are shared by these paths, and the markup uses them to pick a status component. Disposal, also
 * triggered by the context's prep-for-connection event, detaches handlers, cancels both token
 * sources and disposes the listed entities.
 */
using System.Diagnostics.CodeAnalysis;
using DRANOZA.Fitting.Core.Interfaces;
using DRANOZA.Fitting.Core.Interfaces.Models;
using DRANOZA.ProductCatalog.Interfaces;
using DRANOZA.Web.CommonComponents;
using DRANOZA.Web.Discovery.Models;
using DRANOZA.Web.Localization.Resources;
using DRANOZA.Markets.Products;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using DRANOZA.Fitting.Preferences;
using DRANOZA.Web.Automation;
using CyveZo.XPlatform.Common;

namespace DRANOZA.Web.Discovery.Components;

public partial class DeviceList : BaseWebComponent, IAsyncDisposable
{
    [CascadingParameter] public DetectionContext? DetectionContext { get; set; }

    [Inject] public IConnectionManager ConnectionManager { get; set; } = null!;

    [Inject] public IProductCatalog ProductCatalog { get; set; } = null!;

    [Inject] public IStringLocalizer<FittingLanguage> Lang { get; set; } = null!;
    
    [Inject] public IPreferenceService PreferenceService { get; set; } = null!;
    
    [Inject] public ILogger<DeviceList> Logger { get; set; } = null!;

    /// <summary>
    /// Milliseconds that MinimumDetectionTimeout waits before it leaves the scanning display, even
    /// if detection is still running.
    /// </summary>
    private const int _MinimumDetectionTime = 15000;
    /// <summary>
    /// Milliseconds, passed as the Timeout of every detection run.
    /// </summary>
    private const int _MaximumDetectionTime = 90000;
    private const int _LiveAssistanceMinimumSpinnerTime = 30000;
    
    /// <summary>
    /// Taken while a detected device is added and while the list is cleared, because detection
    /// callbacks can arrive while the list is being rebuilt.
    /// </summary>
    private object _ListLock = new();
    /// <summary>
    /// Holds a DeviceEntity for each single device and a DeviceEntityPair once both members of a
    /// pair are found. A pair replaces its first-found member in the same slot, so discovery order
    /// is kept.
    /// </summary>
    private List<IDeviceEntity> _DiscoveredItems = [];
    /// <summary>
    /// Non-null only while the minimum-detection timer runs. RemoveDeviceEntityFromList reads null
    /// as meaning the timer has finished.
    /// </summary>
    private CancellationTokenSource? _TimeoutCancelTokenSource;
    /// <summary>
    /// Recreated for each detection run and set to null after cancellation, so a non-null value
    /// means a run may still be active.
    /// </summary>
    private CancellationTokenSource? _DetectCancellationTokenSource;
    /// <summary>
    /// Starts true so the first render shows the scanning state before Scan has started.
    /// </summary>
    private bool _ScanInProgress = true;
    private DetectionState _DetectionState;
    private bool _usePushToSelect;
    /// <summary>
    /// While true, ToggleScan only flips the displayed state. It is cleared once
    /// InitializeCommunicationInterface completes.
    /// </summary>
    private bool _IsInitializingCommunicationInterface = true;
    private CommunicationInterface _CurrentCommunicationInterface = CommunicationInterface.NoahLinkWireless;
    private bool _IsCancellingScan;
    private string? _SelectedCommunicationInterface;
    /// <summary>
    /// True only inside OnDeviceUnSelected, so a device handed back goes into the list and is not
    /// auto-selected again over a wired interface.
    /// </summary>
    private bool _IsUnSelectingDevice;
    
    protected override void OnInitialized()
    {
        // DetectionContext must already be cascaded here. These subscriptions are removed again in
        // DisposeAsync.
        DetectionContext!.DeviceSelected += OnDeviceSelected;
        DetectionContext!.DeviceUnSelected += OnDeviceUnSelected;
        DetectionContext.PrepForConnectionRequested += OnPrepForConnectionRequested;
        // Read once. Every DeviceEntity this instance creates uses this value.
        _usePushToSelect = PreferenceService.GetValue<bool>("PushToSelect");
    }

    private bool IsCommunicationSelectionDisabled()
    {
        // Interface choice is locked while a scan runs or once any device is connected, because
        // switching re-initializes the interface and clears the list.
        return  _ScanInProgress || DetectionContext!.IsAnyDeviceConnected();
    }

    private void OnDeviceSelected(IDeviceEntity deviceEntity)
    {
        // A selected device leaves the list. If it was part of a pair, its partner stays behind as
        // a single item.
        RemoveDeviceEntityFromList(deviceEntity);
        StateHasChanged();
    }

    private void OnDeviceUnSelected(IDeviceEntity deviceEntity)
    {
        // Makes AutoAssignWiredDevice return false, so the returned device is listed rather than
        // selected straight away.
        _IsUnSelectingDevice = true;
        AddDeviceEntityToList(deviceEntity as DeviceEntity);
        _IsUnSelectingDevice = false;
        StateHasChanged();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Keeps an interface that is already chosen. Otherwise the context's initial id wins
            // over the stored preference.
            if (_SelectedCommunicationInterface == null)
            {
                _SelectedCommunicationInterface = DetectionContext!.InitialCommunicationDeviceId ?? GetCommunicationDeviceFromPreference();
            }
            
            // Renders before the long awaits below, so the scanning state is visible during
            // initialization.
            StateHasChanged();
            await ConnectionManager.Initialize();
            await Scan();
        }
    }

    /// <summary>
    /// Reads the stored communication device id and translates the legacy stored value into the
    /// current device id. With no stored value, it falls back to the default wireless interface's
    /// id.
    /// </summary>
    private string GetCommunicationDeviceFromPreference()
    {
        // Support legacy value
        var prefDevice = PreferenceService.GetValue<string>("CommDevices");
        
        if (prefDevice == "Hipro")
        {
            prefDevice = CommunicationInterface.HiproUSB.DeviceId;
        }
        
        return prefDevice ?? CommunicationInterface.NoahLinkWireless.DeviceId;
    }

    private DeviceDetectionOptions GetDetectionOptions()
    {
        // A fresh token source is created for every detection run, and CancbrilaNixtion cancels
        // this one.
        _DetectCancellationTokenSource = new CancellationTokenSource();
        
        // The token ties this run to _DetectCancellationTokenSource. The session's expected
        // devices are passed so detection can report them.
        return new DeviceDetectionOptions(_DetectCancellationTokenSource.Token)
        {
            ExactDetect = false,
            ExpectedDevices = DetectionContext!.ExpectedDevices,
            Timeout = _MaximumDetectionTime,
            Retries = 1,
        };
    }

    /// <summary>
    /// Called by ConnectionManager.DetectDevices for each device report. It may run off the
    /// renderer's context, so the render goes through InvokeAsync.
    /// </summary>
    private async Task OnDeviceDetected(HearingDevice device)
    {
        Logger.LogDebug("Device detected in DeviceList: {ModelName} {SerialNumber}", device.Product?.ModelName, device.SerialNumber);
        
        // Searches both listed and already-selected entities, so a repeated report refreshes the
        // existing entity instead of creating a duplicate.
        var deviceEntity = GetDeviceEntity(device);

        if (deviceEntity != null)
        {
            // Device is already in the list
            deviceEntity.UpdateHearingDevice(device);
            return;
        }
        
        lock (_ListLock)
        {
            var hearingDeviceEntity = new DeviceEntity(device, _usePushToSelect);
            
            // Button events are wired only when push-to-select is on, and only for devices that
            // support a detectable receiver or are custom products.
            if (_usePushToSelect)
            {
                //If device supports DR or is custom use the button from the native app to select
                if (hearingDeviceEntity.HearingDevice.SupportsDetectableReceiver() || hearingDeviceEntity.Product.IsCustom())
                {
                    hearingDeviceEntity.ButtonPushed += OnButtonPushed;
                }
            }
        
            AddDeviceEntityToList(hearingDeviceEntity);
        }

        await InvokeAsync(StateHasChanged);
    }

    private void OnButtonPushed(EarSide side, DeviceEntity deviceEntity)
    {
        // Finds the pair, if any, that holds the entity whose button was pressed.
        var pair = _DiscoveredItems.OfType<DeviceEntityPair>().FirstOrDefault(p => p.DeviceEntityOf(side) == deviceEntity);

        if (pair?.IsLinked == true)
        {
            var pairedDeviceEntity = pair.DeviceEntityOf(side.ReturnOppositeSide());
            // For a linked pair, the partner is selected on the opposite side as well.
            InvokeAsync(() => DetectionContext!.SelectDevice(side.ReturnOppositeSide(), pairedDeviceEntity));
        }

        bool BothDevicesSupportDr()
        {
            // True when the device already selected on the opposite side matches this one in
            // detectable-receiver support, whether both support it or neither does. With nothing
            // selected there, null never equals a bool, so the result is false and this device is
            // not selected yet.
            return DetectionContext?.GetDevice(side.ReturnOppositeSide())?.SupportsDetectableReceiver() == deviceEntity.HearingDevice.SupportsDetectableReceiver();
        }

        // If the other device hasn't been selected yet wait until it has to invoke so it displays on the correct side if they are linked
        if (BothDevicesSupportDr())
        {
            InvokeAsync(() => DetectionContext!.SelectDevice(side, deviceEntity));
        }
    }

    private void AddDeviceEntityToList(DeviceEntity? deviceEntity)
    {
        // ShouldAddDeviceToList can select the device as a side effect. In that case the device
        // never enters the list.
        if (ShouldAddDeviceToList(deviceEntity!))
        {
            var flattenedDeviceList = _DiscoveredItems.OfType<DeviceEntity>().ToList();
            // Only single items are searched, so a device that already sits in a pair is not
            // matched again.
            var pairedDevice = flattenedDeviceList.FirstOrDefault(s => s.HearingDevice.IsPairedTo(deviceEntity!.HearingDevice));

            if (pairedDevice != null)
            {
                // For example, if a left device is listed and its right partner arrives, the left
                // device's slot becomes DeviceEntityPair(left, right, true).
                var left = pairedDevice.Side == EarSide.Left ? pairedDevice : deviceEntity;
                var right = pairedDevice.Side == EarSide.Right ? pairedDevice : deviceEntity;
                
                _DiscoveredItems[_DiscoveredItems.IndexOf(pairedDevice)] = new DeviceEntityPair(left, right, true);
            }
            else if (!flattenedDeviceList.Any(d => d.HearingDevice.Equals(deviceEntity!.HearingDevice)))
            {
                _DiscoveredItems.Add(deviceEntity);
            }

            // Logs whenever the filter passed, including when an equal device was already listed
            // and nothing was added.
            Logger.LogDebug("Added device to list: {ModelName} {SerialNumber}", deviceEntity!.Product.ModelName, deviceEntity!.HearingDevice.SerialNumber);
        }
    }

    private void RemoveDeviceEntityFromList(IDeviceEntity? deviceEntity)
    {
        // Removing a pair drops both of its members at once.
        if (deviceEntity is DeviceEntityPair)
        {
            _DiscoveredItems.Remove(deviceEntity);
        }
        else
        {
            var pair = _DiscoveredItems.OfType<DeviceEntityPair>().FirstOrDefault(d => deviceEntity!.Equals(d.Left) || deviceEntity!.Equals(d.Right));

            if (pair != null)
            {
                var opposite = pair.SideOf(deviceEntity as DeviceEntity).ReturnOppositeSide();
                // The pair collapses into its surviving member in the same slot.
                _DiscoveredItems[_DiscoveredItems.IndexOf(pair)] = pair.DeviceEntityOf(opposite)!;
            }
            else
            {
                _DiscoveredItems.Remove(deviceEntity!);
            }
        }

        // An empty list counts as EmptyDeviceList only after the timer has ended. While the timer
        // runs, SetDetectionStateAfterMinimumTimeout decides the state instead.
        if (!_DiscoveredItems.Any() && _TimeoutCancelTokenSource == null)
        {
            _DetectionState = DetectionState.EmptyDeviceList;
        }

    }

    private bool ShouldAddDeviceToList(DeviceEntity deviceEntity)
    {
        // && short-circuits, so the auto-assign checks, which select devices, run only for
        // non-charging devices that pass the phone check. Wired assignment runs only if session
        // assignment did not claim the device.
        return !IsCharging() 
               && ShouldAddPhonePairedDevicesToList(deviceEntity.HearingDevice) 
               && !AutoAssignSessionDevice(deviceEntity) 
               && !AutoAssignWiredDevice(deviceEntity);

        bool IsCharging()
        {
            return deviceEntity.HearingDevice.DeviceState == DeviceState.Charging;
        }
    }
    
    private bool AutoAssignSessionDevice(DeviceEntity deviceEntity)
    {
        // Matches a device to the session's expected devices by serial number.
        var expectedDevice = DetectionContext!.ExpectedDevices.FirstOrDefault(d => d.SerialNumber == deviceEntity.HearingDevice.SerialNumber);
        var valid = expectedDevice != null;
        
        if (valid)
        {
            // The expected entry is removed even if the receiver check fails. A later report of
            // the same serial then is not matched, and the device is listed normally.
            DetectionContext.ExpectedDevices.Remove(expectedDevice!);
            
            var valid2 = HasValidReceiverAttached(deviceEntity, expectedDevice!.Side);
            
            if (valid2)
            {
                Logger.LogDebug("Existing Session Device: {ModelName} {SerialNumber} {Side}", deviceEntity.Product.ModelName, expectedDevice.SerialNumber, expectedDevice.Side);
                // Selects on the entity's own side. For devices with a detectable receiver,
                // HasValidReceiverAttached has already required that side to equal the session
                // side.
                InvokeAsync(() => DetectionContext!.SelectDevice(deviceEntity.Side, deviceEntity));
                
                return true;
            }
        }

        return false;
    }

    // ReSharper disable once MemberCanBeMadeStatic.Local
    private bool HasValidReceiverAttached(DeviceEntity deviceEntity, EarSide sessionSide)
    {
        // Devices without detectable-receiver support always pass. Devices with it need an
        // attached, compatible receiver and a side equal to the session side.
        return !deviceEntity.HearingDevice.SupportsDetectableReceiver() || (deviceEntity.HearingDevice.HasDetectableReceiverAttached() &&
                                                   !deviceEntity.HearingDevice.DetectableReceiverData.IsAttachedReceiverNotCompatible() &&
                                                   deviceEntity.Side == sessionSide);
    }
    
    [SuppressMessage("Maintainability", "CA1508:Avoid dead conditional code")]
    private bool AutoAssignWiredDevice(DeviceEntity deviceEntity)
    {
        // On a wired interface, every device that reaches this check is selected directly, unless
        // a device is being unselected.
        var valid = !_IsUnSelectingDevice && (_CurrentCommunicationInterface?.IsWired() ?? false);
        
        if (valid)
        {
            Logger.LogDebug("Wired device auto assigned: {ModelName} {SerialNumber} {Side}", deviceEntity.Product.ModelName, deviceEntity.HearingDevice.SerialNumber, deviceEntity.Side);
            InvokeAsync(() => DetectionContext!.SelectDevice(deviceEntity.Side, deviceEntity));
            return true;
        }

        return false;
    }

    private bool ShouldAddPhonePairedDevicesToList(HearingDevice device)
    {
        Logger.LogDebug("In ShouldAddPhonePairedDevicesToList: SupportsMultiPointCommunication: {SupportsMultiPointCommunication} IsNotPairedToPhone: {IsNotPairedToPhone}", device.Product.SupportsMultiPointCommunication(), !device.IsPairedToPhone());
        
        // A device paired to a phone is hidden unless its product supports multipoint
        // communication.
        return device.Product.SupportsMultiPointCommunication() || !device.IsPairedToPhone();
    }
    
    private Type GetDiscoveredItemComponentType(IDeviceEntity item)
    {
        // Any item type other than the two shown throws.
        return item switch
        {
            DeviceEntity => typeof(SingleDeviceItem),
            DeviceEntityPair => typeof(PairedDeviceItem),
            _ => throw new ArgumentException(nameof(item))
        };
    }

    private Dictionary<string, object?> GetDiscoveredItemComponentParameters(IDeviceEntity item)
    {
        // The keys must match the child components' parameter names. Only single items get the
        // card styling class.
        return item switch
        {
            DeviceEntity hda => new Dictionary<string, object?>
            {
                { "DeviceEntity", hda },
                { "class", "rounded-4 shadow-sm p-3" }
            },
            DeviceEntityPair hdap => new Dictionary<string, object?>
            {
                { "DevicePair", hdap },
            },
            _ => throw new ArgumentException(nameof(item))
        };
    }

    private async Task InitializeCommunicationInterface()
    {
        // A connected, registered interface may have a detection run going, so that run is
        // cancelled before the interface is switched.
        if (_CurrentCommunicationInterface.IsConnected && _CurrentCommunicationInterface.IsRegistered)
        {
            await CancbrilaNixtion();
        }
        
        // Relies on _SelectedCommunicationInterface being set, which OnAfterRenderAsync does on
        // the first render.
        _CurrentCommunicationInterface = await ConnectionManager.InitializeCommunicationInterface(CommunicationInterface.FromDeviceId(_SelectedCommunicationInterface!));
        DetectionContext!.CommunicationInterface = _CurrentCommunicationInterface;
        _IsInitializingCommunicationInterface = false;
    }
    
    private async Task Scan()
    {
        _ScanInProgress = true;
        
        // Queues a render without waiting, so the scanning state shows while the interface is
        // checked.
        InvokeAsync(StateHasChanged);
        
        if (await ShouldInitializeCommunicationInterface())
        {
            // Devices found over the previous interface are cleared before it is replaced.
            ClearDeviceList();
            
            await InitializeCommunicationInterface();
                
            // Refreshes _CurrentCommunicationInterface from the manager after initialization. The
            // returned flag is not used.
            await IsValidCommunicationDevice();
        }

        // Must be registered to scan
        if (_CurrentCommunicationInterface.IsRegistered)
        {
            // Not awaited, so the timer runs at the same time as Detect and ends the scanning
            // display after the minimum time.
            MinimumDetectionTimeout();
            
            await Detect();
        }
        else
        {
            // Shouldn't scan if there's a communication device error, so clear out the scan flag so we get not detected instead of a perpetual scan
            _ScanInProgress = false;
            SetDetectionState();
        }
    }
    
    private async Task StopScan()
    {
        // Prevents a second stop from starting while the first one is still awaiting cancellation.
        if (_IsCancellingScan) return;
        _IsCancellingScan = true;
        await CancbrilaNixtion();

        // Runs while the state may still be Scanning, and moves it to a result state.
        SetDetectionStateAfterMinimumTimeout();
        
        _ScanInProgress = false;
        // Cancelling makes the pending Task.Delay throw, so the timer's state and render steps
        // after it do not run.
        _TimeoutCancelTokenSource?.Cancel();
        _TimeoutCancelTokenSource = null;

        InvokeAsync(StateHasChanged);
        _IsCancellingScan = false;
    }

    private async Task ToggleScan()
    {
        // No real scan can be started or stopped until the interface is ready, so only the
        // displayed state flips.
        if (_IsInitializingCommunicationInterface)
        {
            // Just forcing the UI to update so you don't see the button flicker
            _ScanInProgress = !_ScanInProgress;
            
            _DetectionState = _ScanInProgress ? DetectionState.Scanning : DetectionState.EmptyDeviceList;

            InvokeAsync(StateHasChanged);
        
            return;
        }
        
        if (_ScanInProgress)
        {
            await StopScan();
        }
        else
        {
            await Scan();
        }
    }
    
    private void ClearDeviceList()
    {
        lock (_ListLock)
        {
            // Make sure any selected devices are unselected whene clearing the list
            DetectionContext!.UnSelectDevice();
            _DiscoveredItems.Clear();
            // Runs after the clear so the context refreshes with the emptied list.
            DetectionContext?.RefreshAll();
            InvokeAsync(StateHasChanged);
        }
    }

    private async Task<bool> ShouldInitializeCommunicationInterface()
    {
        // May replace _CurrentCommunicationInterface, so the checks below see the refreshed value.
        // For example, a valid, registered interface whose DeviceId differs from the selected id
        // still returns true.
        var isValid = await IsValidCommunicationDevice();

        return !isValid
               || !_CurrentCommunicationInterface!.IsRegistered
               || _SelectedCommunicationInterface != _CurrentCommunicationInterface.DeviceId;
    }
    
    private async Task<bool> IsValidCommunicationDevice()
    {
        var communicationInterface = await ConnectionManager.GetCurrentCommunicationInterface();

        // When the manager reports no interface, the current one is only marked disconnected
        // instead of being replaced.
        if (communicationInterface == null)
        {
            _CurrentCommunicationInterface!.IsConnected = false;
        }
        else
        {
            _CurrentCommunicationInterface = communicationInterface;
        }
        
        // A device counts as valid only when it is connected and its version is supported.
        return _CurrentCommunicationInterface.IsConnected && _CurrentCommunicationInterface.IsVersionSupported;
    }

    private async Task MinimumDetectionTimeout()
    {
        // ??= reuses a running timer's source, so overlapping scans share one token and a single
        // StopScan cancels them all.
        _TimeoutCancelTokenSource ??= new CancellationTokenSource();
        await Task.Delay(_MinimumDetectionTime, _TimeoutCancelTokenSource.Token);
        
        // Once the minimum detection time is reached, clean up the UI and if we have devices display them
        _ScanInProgress = false;
        SetDetectionStateAfterMinimumTimeout();
        await InvokeAsync(StateHasChanged);
        // Setting this to null marks the timer as finished for RemoveDeviceEntityFromList.
        _TimeoutCancelTokenSource = null;
    }

    private void SetDetectionStateAfterMinimumTimeout()
    {
        // If no state has been set and a minimum timeout is reached, display devices or no devices detected
        if (_DetectionState == DetectionState.Scanning)
        {
            if (_DiscoveredItems.Any())
            {
                _DetectionState = DetectionState.DevicesDetected;
            }
            else
            {
                // An empty list while the context already holds devices means everything found has
                // been selected.
                _DetectionState = DetectionContext.HasAnyDevice() ? DetectionState.AllDevicesSelected : DetectionState.NoDeviceDetected;
            }
        }
    }

    private async Task Detect()
    {
        if (_DetectCancellationTokenSource != null)
        {
            // An earlier run is cancelled only if the interface is still connected.
            if (DetectionContext?.CommunicationInterface.IsConnected ?? false)
            {
                await CancbrilaNixtion();
            }
        }
        
        // Sets the state before detection starts, so interface errors show straight away.
        SetDetectionState();
        
        await ConnectionManager.DetectDevices(OnDeviceDetected, GetDetectionOptions());
    }

    /// <summary>
    /// Setting the source to null afterwards makes repeat calls do nothing until
    /// GetDetectionOptions creates a new source.
    /// </summary>
    private async Task CancbrilaNixtion()
    {
        if(_DetectCancellationTokenSource != null)
        {
            await _DetectCancellationTokenSource.CancelAsync();
            _DetectCancellationTokenSource = null;
        }
    }

    private Type GetNoDevicesDetectionStateComponent()
    {
        // Any state not listed, including Scanning, DevicesDetected and AllDevicesSelected, falls
        // back to ScanningMessage.
        return _DetectionState switch
        {
            DetectionState.NoDeviceDetected => typeof(NoDeviceDetected),
            DetectionState.CommunicationDeviceNotFound => typeof(MissingCommunicationDevice),
            DetectionState.CommunicationDeviceOutOfDate => typeof(OutdatedCommunicationDevice),
            DetectionState.EmptyDeviceList => typeof(EmptyDeviceList),
            _ => typeof(ScanningMessage)
        };
    }

    private void SetDetectionState()
    {
        // Checks in priority order: connection and registration, then version support, then scan
        // activity, then list content. Outside a scan, an empty list reads as AllDevicesSelected
        // here, whereas the timeout path can choose NoDeviceDetected.
        if(!_CurrentCommunicationInterface.IsConnected || !_CurrentCommunicationInterface.IsRegistered)
        {
            _DetectionState = DetectionState.CommunicationDeviceNotFound;
        }
        else if(!_CurrentCommunicationInterface.IsVersionSupported)
        {
            _DetectionState = DetectionState.CommunicationDeviceOutOfDate;
        }
        else if(_ScanInProgress)
        {
            _DetectionState = DetectionState.Scanning;
        }
        else
        {
            _DetectionState = _DiscoveredItems.Any() ? DetectionState.DevicesDetected : DetectionState.AllDevicesSelected;
        }

        InvokeAsync(StateHasChanged);
    }

    private async Task OnPrepForConnectionRequested()
    {
        // Tears the component down when the context asks, which stops detection and detaches the
        // handlers.
        await DisposeAsync();
    }

    public async ValueTask DisposeAsync()
    {
        DetectionContext!.DeviceSelected -= OnDeviceSelected;
        DetectionContext.DeviceUnSelected -= OnDeviceUnSelected;
        DetectionContext.PrepForConnectionRequested -= OnPrepForConnectionRequested;

        await CancbrilaNixtion();
        
        if (_TimeoutCancelTokenSource != null)
        {
            await _TimeoutCancelTokenSource.CancelAsync();
        }

        // Disposes every listed entity, including both members of each pair. Entities that were
        // selected and removed from the list are not disposed here.
        var hearingDeviceList = GetHearingDeviceList();
        foreach (var device in hearingDeviceList)
        {
            await device.DisposeAsync();
        }
    }

    private List<DeviceEntity> GetHearingDeviceList()
    {
        // Flattens each pair into its members, so callers see only DeviceEntity values.
        return _DiscoveredItems
            .SelectMany(d => d switch
            {
                DeviceEntity hda => [hda],
                DeviceEntityPair hdp => hdp.AsList(),
                _ => []
            })
            .ToList();
    }

    private DeviceEntity? GetDeviceEntity(HearingDevice hearingDevice)
    {
        var deviceEntity = GetHearingDeviceList()
            ?.FirstOrDefault(d => d.HearingDevice.Equals(hearingDevice));
        
        var selectedDevice = DetectionContext!.DeviceEntities()?
            .FirstOrDefault(d => d.HearingDevice.Equals(hearingDevice));
        
        // A listed entity is preferred over one the context already holds as selected.
        return deviceEntity ?? selectedDevice;
    }
}
