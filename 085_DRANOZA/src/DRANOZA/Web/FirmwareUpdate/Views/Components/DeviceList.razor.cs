/*
 * Renders a device picker for firmware update: a communication-interface selector, a scan button,
 * and a list of discovered hearing devices in which two devices paired to each other are merged
 * into one pair entry. After the first render it initializes the connection manager and runs Scan.
 * Scan re-initializes the selected interface when needed, starts a minimum-time wait, and starts
 * detection, whose callback feeds each new device through AddDeviceEntityToList. Some devices are
 * selected on the shared UpdateContext instead of being listed: devices whose serial numbers match
 * the context's expected devices, and devices found on a wired interface. The context's select and
 * unselect events take devices out of the list and put them back. Its prep-for-connection event
 * disposes the component. _DetectionState picks the placeholder shown for an empty list and
 * controls the spinner above a non-empty one.
 */
using CyveZo.XPlatform.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Resources = DRANOZA.Web.Localization.Resources.FittingLanguage;
using DRANOZA.Fitting.Core.Interfaces;
using DRANOZA.Fitting.Core.Interfaces.Models;
using DRANOZA.Fitting.Preferences;
using DRANOZA.Markets.Products;
using DRANOZA.ProductCatalog.Interfaces;
using DRANOZA.Web.Automation;
using DRANOZA.Web.CommonComponents;
using DRANOZA.Web.FirmwareUpdate.Models;
using DRANOZA.Web.FirmwareUpdate.Views.Components;
using DRANOZA.Web.Discovery.Components;
using Microsoft.AspNetCore.Components.Web;

namespace DRANOZA.Web.FirmwareUpdate.Views.Components;

public class DeviceList : BaseWebComponent, IAsyncDisposable
{
    /// <summary>
    /// Milliseconds for Task.Delay in MinimumDetectionTimeout; the scan button and interface
    /// selector stay disabled at least this long after a scan starts.
    /// </summary>
    private const int _MinimumDetectionTime = 15_000;
    /// <summary>
    /// Passed as the detection Timeout in GetDetectionOptions, together with one retry.
    /// </summary>
    private const int _MaximumDetectionTime = 90_000;
    private const int _LiveAssistanceMinimumSpinnerTime = 30_000;

    /// <summary>
    /// Event subscriptions in OnInitialized require this to be set before initialization.
    /// </summary>
    [CascadingParameter]
    public UpdateContext UpdateContext { get; set; } = null!;

    /// <summary>
    /// Non-null only while a minimum-time wait is pending; RemoveDeviceEntityFromList checks it
    /// before declaring the list empty.
    /// </summary>
    private CancellationTokenSource? _TimeoutCancelTokenSource = null;
    /// <summary>
    /// Belongs to the latest detection run; set in GetDetectionOptions and cleared by
    /// CancbrilaNixtion.
    /// </summary>
    private CancellationTokenSource? _DetectCancellationTokenSource = null;

    [Inject]
    public IConnectionManager ConnectionManager { get; set; } = default!;

    [Inject]
    public IProductCatalog ProductCatalog { get; set; } = default!;

    [Inject]
    public IStringLocalizer<Resources> Lang { get; set; } = default!;

    [Inject]
    public IPreferenceService PreferenceService { get; set; } = default!;

    /// <summary>
    /// Only OnDeviceDetected takes this lock around its add; other changes to _DiscoveredItems do
    /// not take it.
    /// </summary>
    private object _ListLock = new();
    /// <summary>
    /// Holds DeviceEntity for single devices and DeviceEntityPair for two devices paired to each
    /// other; a pair replaces its single entry at the same index, so the order stays stable.
    /// </summary>
    private List<IDeviceEntity> _DiscoveredItems = [];

    /// <summary>
    /// Starts true, so the selector and scan button are disabled until the first scan's minimum
    /// wait ends or the interface check fails.
    /// </summary>
    private bool _ScanInProgress = true;

    private string? _SelectedCommunicationInterface;
    /// <summary>
    /// Placeholder until IsValidCommunicationDevice or InializeCommunicationInterface replaces it
    /// with the manager's interface.
    /// </summary>
    private CommunicationInterface _CurrentCommunicationInterface = CommunicationInterface.NoahLinkWireless;
    private DetectionState _DetectionState;
    /// <summary>
    /// True only while OnDeviceUnSelected re-adds a device, so that AutoAssignWiredDevice lists it
    /// instead of selecting it again.
    /// </summary>
    private bool _IsUnSelectingDevice;

    protected override void OnInitialized()
    {
        // These three handlers are removed again at the start of DisposeAsync.
        UpdateContext.DeviceSelected += OnDeviceSelected;
        UpdateContext.DeviceUnSelected += OnDeviceUnSelected;
        UpdateContext.PrepForConnectionRequested += OnPrepForConnectionRequested;
    }

    private bool IsCommunicationSelectionDisabled()
    {
        // Interface changes are blocked while a scan runs or while the context reports any
        // connected device.
        return _ScanInProgress || UpdateContext.IsAnyDeviceConnected();
    }

    /// <summary>
    /// Removes device from list when it's going to be used.
    /// </summary>
    /// <param name="deviceEntity"></param>
    private void OnDeviceSelected(IDeviceEntity deviceEntity)
    {
        RemoveDeviceEntityFromList(deviceEntity);
        StateHasChanged();
    }

    /// <summary>
    /// Adds device to list if no longer used.
    /// </summary>
    /// <param name="deviceEntity"></param>
    private void OnDeviceUnSelected(IDeviceEntity deviceEntity)
    {
        // The flag brackets the add, so it applies only to this one device.
        _IsUnSelectingDevice = true;
        AddDeviceEntityToList(deviceEntity as DeviceEntity);
        _IsUnSelectingDevice = false;
        StateHasChanged();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // ??= keeps an interface already chosen; otherwise the context's initial device id
            // wins over the stored preference.
            _SelectedCommunicationInterface ??= UpdateContext.InitialCommunicationDeviceId
                ?? GetCommunicationDeviceFromPreference();

            // Renders the chosen interface in the selector before the awaits below.
            StateHasChanged();

            // The manager is initialized before Scan queries its current interface.
            await ConnectionManager.Initialize();
            await Scan();
        }
    }

    private string GetCommunicationDeviceFromPreference()
    {
        // One literal value is translated to a CommunicationInterface device id. Any other
        // non-null value is used as a device id as it is. A missing value falls back to the same
        // default as _CurrentCommunicationInterface.
        var deviceId = PreferenceService.GetValue<string>("CommDevices");
        if (deviceId == "Hipro")
        {
            deviceId = CommunicationInterface.HiproUSB.DeviceId;
        }

        return deviceId ?? CommunicationInterface.NoahLinkWireless.DeviceId;
    }

    private DeviceDetectionOptions GetDetectionOptions()
    {
        // Each detection run gets a fresh token source, replacing the previous one, so
        // CancbrilaNixtion always stops the latest run.
        _DetectCancellationTokenSource = new CancellationTokenSource();
        // Non-exact detection, with the session's expected devices passed along.
        var retVal = new DeviceDetectionOptions(_DetectCancellationTokenSource.Token)
        {
            ExactDetect = false,
            ExpectedDevices = UpdateContext.ExpectedDevices,
            Timeout = _MaximumDetectionTime,
            Retries = 1,
        };

        return retVal;
    }

    private async Task OnDeviceDetected(HearingDevice device)
    {
        // Skips devices already listed, including both halves of pairs, and devices already held
        // by UpdateContext, using HearingDevice equality; a device reported twice is added once.
        if (!GetHearingDeviceList().Union(UpdateContext.Devices()).Contains(device))
        {
            lock (_ListLock)
            {
                var deviceEntity = new DeviceEntity(device);
                AddDeviceEntityToList(deviceEntity);
            }

            // Re-renders through the component's dispatcher, because this runs as the detection
            // callback.
            await InvokeAsync(StateHasChanged);
        }
    }

    private void OnButtonPushed(EarSide side, DeviceEntity deviceEntity)
    {
        // Finds the pair whose entry on the pushed side is this entity.
        var item = _DiscoveredItems.OfType<DeviceEntityPair>().FirstOrDefault(p => p.DeviceEntityOf(side) == deviceEntity);
        // For a linked pair, the partner on the opposite side is selected as well.
        if (item?.IsLinked == true)
        {
            var pairedDeviceEntity = item.DeviceEntityOf(side.ReturnOppositeSide());

            _ = InvokeAsync(() => UpdateContext!.SelectDevice(side.ReturnOppositeSide(), pairedDeviceEntity));
        }

        // Selects the pushed device when the other side is empty or both sides agree on
        // SupportsDetectableReceiver; for example, if the other side supports it and this device
        // does not, nothing is selected.
        if (UpdateContext?.GetDevice(side.ReturnOppositeSide()) == null
            || UpdateContext?.GetDevice(side.ReturnOppositeSide())?.SupportsDetectableReceiver() == deviceEntity.HearingDevice.SupportsDetectableReceiver())
        {
            _ = InvokeAsync(() => UpdateContext!.SelectDevice(side, deviceEntity));
        }
    }

    private void AddDeviceEntityToList(DeviceEntity? deviceEntity)
    {
        // ShouldAddDeviceToList can select the device on the context as a side effect; it returns
        // false in that case, so the device is not also listed.
        if (ShouldAddDeviceToList(deviceEntity!))
        {
            var list = _DiscoveredItems.OfType<DeviceEntity>().ToList();
            // Pairing is checked only against single entries, so a device never joins an existing
            // pair.
            var pairedDeviceEntity = list.FirstOrDefault(s => s.HearingDevice.IsPairedTo(deviceEntity!.HearingDevice));

            if (pairedDeviceEntity is not null)
            {
                // The existing entry's side decides its slot and the new device takes the other
                // one; for example, an existing Left entry gives left = existing and right = new.
                var left = pairedDeviceEntity.Side == EarSide.Left ? pairedDeviceEntity : deviceEntity;
                var right = pairedDeviceEntity.Side == EarSide.Right ? pairedDeviceEntity : deviceEntity;

                // The new pair replaces the existing entry in place and is marked linked.
                _DiscoveredItems[_DiscoveredItems.IndexOf(pairedDeviceEntity)] = new DeviceEntityPair(left!, right!, true);
            }
            else if (!list.Any(d => d.HearingDevice.Equals(deviceEntity!.HearingDevice)))
            {
                // An unpaired device is appended only if no single entry holds an equal
                // HearingDevice.
                _DiscoveredItems.Add(deviceEntity!);
            }
        }
    }

    private void RemoveDeviceEntityFromList(IDeviceEntity deviceEntity)
    {
        // A pair is removed whole.
        if (deviceEntity is DeviceEntityPair)
        {
            _DiscoveredItems.Remove(deviceEntity);
        }
        else
        {
            // Looks for a pair that contains the single device being removed.
            var pair = _DiscoveredItems.OfType<DeviceEntityPair>().FirstOrDefault(d => deviceEntity.Equals(d.Left) || deviceEntity.Equals(d.Right));
            if (pair is not null)
            {
                var oppositeSide = pair.SideOf(deviceEntity as DeviceEntity).ReturnOppositeSide();
                // The pair collapses to its remaining partner at the same index; removing the Left
                // of a pair leaves its Right as a single entry.
                _DiscoveredItems[_DiscoveredItems.IndexOf(pair)] = pair.DeviceEntityOf(oppositeSide);
            }
            else
            {
                // Has no effect if the entity is not listed.
                _DiscoveredItems.Remove(deviceEntity);
            }
        }

        // While a minimum-time wait is pending, SetDetectionStateAfterMinimumTimeout decides the
        // state instead.
        if (_DiscoveredItems.Any() is false && _TimeoutCancelTokenSource is null)
        {
            _DetectionState = DetectionState.EmptyDeviceList;
        }
    }

    private bool ShouldAddDeviceToList(DeviceEntity deviceEntity)
    {
        // Devices paired to a phone without multipoint support fail here.
        var returnValue = ShouldAddPhonePairedDevicesToList(deviceEntity.HearingDevice);

        // A device excluded by the phone-pairing check is neither auto-assigned nor listed; otherwise
        // the session and wired auto-assign checks decide whether the device is listed.
        returnValue = returnValue && !AutoAssignSessionDevice(deviceEntity) && !AutoAssignWiredDevice(deviceEntity);

        return returnValue;
    }

    /// <summary>
    /// If side/device info specified in session, auto selects and removes it from the list
    /// </summary>
    private bool AutoAssignSessionDevice(DeviceEntity deviceEntity)
    {
        // Session devices are matched by serial number only.
        var device = UpdateContext.ExpectedDevices.FirstOrDefault(d => d.SerialNumber == deviceEntity.HearingDevice.SerialNumber);

        if (device is not null)
        {
            // The match is consumed even if the receiver check fails, so this serial number is not
            // auto-assigned by this method again.
            UpdateContext.ExpectedDevices.Remove(device);

            if (HasValidReceiverAttached(deviceEntity, device.Side))
            {
                // Selects the device for its detected side; the session side is used only in the
                // receiver check.
                _ = InvokeAsync(() => UpdateContext.SelectDevice(deviceEntity.Side, deviceEntity));

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True for a device without detectable-receiver support. Otherwise the device needs an
    /// attached, compatible receiver and a detected side equal to the session side. Because
    /// &amp;&amp; binds tighter than ||, the side check applies only to receiver-capable devices.
    /// </summary>
    private bool HasValidReceiverAttached(DeviceEntity deviceEntity, EarSide sessionSide) =>
        deviceEntity.HearingDevice.SupportsDetectableReceiver() is false
        || deviceEntity.HearingDevice.HasDetectableReceiverAttached()
        && deviceEntity.HearingDevice.DetectableReceiverData.IsAttachedReceiverNotCompatible() is false
        && deviceEntity.Side == sessionSide;

    /// <summary>
    /// If communication interface is wired, auto selects and removes it from the list.
    /// </summary>
    private bool AutoAssignWiredDevice(DeviceEntity deviceEntity)
    {
        // On a wired interface every detected device is selected for its own side and never
        // listed; a device the user unselects is listed instead.
        if (!_IsUnSelectingDevice && (_CurrentCommunicationInterface?.IsWired() ?? false))
        {
            _ = InvokeAsync(() => UpdateContext.SelectDevice(deviceEntity.Side, deviceEntity));

            return true;
        }

        return false;
    }

    /// <summary>
    /// Lists a device if its product supports multipoint communication or it is not paired to a
    /// phone.
    /// </summary>
    private bool ShouldAddPhonePairedDevicesToList(HearingDevice device) => device.Product.SupportsMultiPointCommunication() || device.IsPairedToPhone() is false;
    private Type GetDiscoveredItemComponentType(IDeviceEntity item)
    {
        // Maps list entries to their item component; any other IDeviceEntity type throws.
        return item switch
        {
            DeviceEntity => typeof(SingleDeviceItem),
            DeviceEntityPair => typeof(PairedDeviceItem),
            _ => throw new ArgumentException(nameof(item)),
        };
    }

    /// <summary>
    /// DynamicComponent matches these keys to parameter names, so they must match the target
    /// components; only single entries get the extra class.
    /// </summary>
    private Dictionary<string, object?> GetDiscoveredItemComponentParameters(IDeviceEntity item)
    {
        return item switch
        {
            DeviceEntity deviceEntity => new Dictionary<string, object?>()
            {
                { "DeviceEntity", deviceEntity },
                { "class", "rounded-4 shadow-sm p-3" },
            },
            DeviceEntityPair deviceEntityPair => new Dictionary<string, object?>()
            {
                { "DevicePair", deviceEntityPair },
            },
            _ => throw new ArgumentException(nameof(item)),
        };
    }

    private async Task InializeCommunicationInterface()
    {
        // A running detection is cancelled before the interface is replaced.
        if (_CurrentCommunicationInterface.IsConnected)
        {
            await CancbrilaNixtion();
        }

        // The result is stored on the context too, so Detect can check its IsConnected.
        _CurrentCommunicationInterface = await ConnectionManager!.InitializeCommunicationInterface(CommunicationInterface.FromDeviceId(_SelectedCommunicationInterface!));
        UpdateContext.CommunicationInterface = _CurrentCommunicationInterface;
    }

    private async Task Scan()
    {
        // Disables the controls and renders before the awaits below.
        _ScanInProgress = true;
        _ = InvokeAsync(StateHasChanged);

        // Both this check and the one below refresh _CurrentCommunicationInterface from the
        // manager, so the second check sees the interface after re-initialization.
        if (await ShouldInializeCommunicationInterface())
        {
            await InializeCommunicationInterface();
        }

        if (await IsValidCommunicationDevice())
        {
            // Not awaited: the minimum wait runs alongside detection and re-enables the controls
            // when it ends.
            _ = MinimumDetectionTimeout();

            await Detect();
        }
        else
        {
            // Without a usable interface the controls are re-enabled and the state shows a missing
            // or out-of-date interface.
            _ScanInProgress = false;
            SetDetectionState();
        }
    }

    private async Task<bool> ShouldInializeCommunicationInterface()
    {
        var isValid = await IsValidCommunicationDevice();

        // Re-initialize when the current interface is unusable or the user selected a different
        // id.
        return !isValid || _SelectedCommunicationInterface! != _CurrentCommunicationInterface.DeviceId;
    }

    private async Task<bool> IsValidCommunicationDevice()
    {
        // A null result keeps the old object but marks it disconnected; otherwise the manager's
        // interface replaces the local one.
        var communicationInterface = await ConnectionManager!.GetCurrentCommunicationInterface();
        if (communicationInterface is null)
        {
            _CurrentCommunicationInterface.IsConnected = false;
        }
        else
        {
            _CurrentCommunicationInterface = communicationInterface;
        }

        return this._CurrentCommunicationInterface.IsConnected && this._CurrentCommunicationInterface.IsVersionSupported;
    }

    private async Task MinimumDetectionTimeout()
    {
        // ??= reuses a source that is still set, so DisposeAsync can cancel a wait already in
        // progress.
        _TimeoutCancelTokenSource ??= new CancellationTokenSource();

        // Cancellation makes Task.Delay throw, so the steps below do not run.
        await Task.Delay(_MinimumDetectionTime, _TimeoutCancelTokenSource.Token);

        _ScanInProgress = false;

        SetDetectionStateAfterMinimumTimeout();

        await InvokeAsync(StateHasChanged);

        // Cleared so that RemoveDeviceEntityFromList may again set EmptyDeviceList.
        _TimeoutCancelTokenSource = null;
    }

    private void SetDetectionStateAfterMinimumTimeout()
    {
        // Only a Scanning state is resolved here; error states set by SetDetectionState stay as
        // they are.
        if (_DetectionState == DetectionState.Scanning)
        {
            if (_DiscoveredItems.Any())
            {
                _DetectionState = DetectionState.DevicesDetected;
            }
            else
            {
                // With an empty list, EmptyDeviceList is used when the context already has a
                // device, otherwise NoDeviceDetected.
                _DetectionState = UpdateContext.HasAnyDevice() ? DetectionState.EmptyDeviceList : DetectionState.NoDeviceDetected;
            }
        }
    }

    private async Task Detect()
    {
        // Cancels a previous run only if it has a token source and the context's interface is
        // connected.
        if (_DetectCancellationTokenSource is not null && UpdateContext?.CommunicationInterface.IsConnected == true)
        {
            await CancbrilaNixtion();
        }

        SetDetectionState();

        // OnDeviceDetected is the per-device callback, and the fresh options carry the token that
        // CancbrilaNixtion cancels.
        await ConnectionManager?.DetectDevices(OnDeviceDetected, GetDetectionOptions())!;
    }

    private async Task CancbrilaNixtion()
    {
        if (_DetectCancellationTokenSource != null)
        {
            await _DetectCancellationTokenSource.CancelAsync();
            // Cleared so Detect and DisposeAsync see no run to cancel.
            _DetectCancellationTokenSource = null;
        }
    }

    private Type? GetNoDevicesDetectionStateComponent()
    {
        // Scanning, DevicesDetected and CommunicationDeviceOutOfDate all fall through to
        // ScanningMessage.
        return _DetectionState switch
        {
            DetectionState.NoDeviceDetected => typeof(NoDeviceDetected),
            DetectionState.CommunicationDeviceNotFound => typeof(MissingCommunicationDevice),
            DetectionState.EmptyDeviceList => typeof(EmptyDeviceList),
            _ => typeof(ScanningMessage),
        };
    }

    private void SetDetectionState()
    {
        // A missing interface takes priority over an unsupported version.
        if (_CurrentCommunicationInterface.IsConnected is false)
        {
            _DetectionState = DetectionState.CommunicationDeviceNotFound;
        }
        else if (_CurrentCommunicationInterface.IsVersionSupported is false)
        {
            _DetectionState = DetectionState.CommunicationDeviceOutOfDate;
        }
        else
        {
            _DetectionState = DetectionState.Scanning;
        }

        _ = InvokeAsync(StateHasChanged);
    }

    private async Task OnPrepForConnectionRequested()
    {
        // Reacts to the context's prep-for-connection event by stopping detection and disposing
        // listed devices.
        await DisposeAsync();
    }

    public async ValueTask DisposeAsync()
    {
        // Handlers are removed first, so no context event re-enters during teardown.
        UpdateContext.DeviceSelected -= OnDeviceSelected;
        UpdateContext.DeviceUnSelected -= OnDeviceUnSelected;
        UpdateContext.PrepForConnectionRequested -= OnPrepForConnectionRequested;

        await CancbrilaNixtion();

        if (_TimeoutCancelTokenSource is not null)
        {
            await _TimeoutCancelTokenSource.CancelAsync();
        }

        // Only devices still listed are disposed; devices removed from the list, such as selected
        // ones, are not disposed here.
        var deviceList = GetHearingDeviceList();

        foreach (var device in deviceList)
        {
            await device.DisposeAsync();
        }
    }

    private List<HearingDevice> GetHearingDeviceList()
    {
        // Flattens pairs into both of their devices.
        return _DiscoveredItems.SelectMany(d => d switch
        {
            DeviceEntity deviceEntity => [deviceEntity.HearingDevice],
            DeviceEntityPair deviceEntityPair => deviceEntityPair.AsList().Select(x => x.HearingDevice),
            _ => Array.Empty<HearingDevice>(),
        }).ToList();
    }

    /// <summary>
    /// Sequence numbers are fixed per call site so Blazor's diff can match frames; loop iterations
    /// reuse the same numbers.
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
        builder.AddContent(7, Lang["11345"].Value);
        builder.CloseElement();

        builder.OpenElement(9, "select");
        builder.AddAttribute(10, "class", "form-select w-25");
        builder.AddAttribute(11, "disabled", IsCommunicationSelectionDisabled());
        builder.AddAttribute(12, "value", BindConverter.FormatValue(_SelectedCommunicationInterface));
        // The binder writes the chosen id on change; it takes effect only on the next Scan,
        // through the id comparison in ShouldInializeCommunicationInterface.
        builder.AddAttribute(13, "onchange", EventCallback.Factory.CreateBinder(this, value => _SelectedCommunicationInterface = value, _SelectedCommunicationInterface));
        builder.SetUpdatesAttributeName("value");
        // Only interfaces the context allows are offered, labelled through
        // Constants.InterfaceNames.
        foreach (var communicationInterface in UpdateContext.AllowedCommunicationInterfaces)
        {
            builder.OpenElement(14, "option");
            builder.AddAttribute(15, "id", A.Id(Element.Option, communicationInterface.DeviceId, "/_/src/DRANOZA.Web.FirmwareUpdate/Views/Components/DeviceList.razor"));
            builder.AddAttribute(16, "value", communicationInterface.DeviceId);
            builder.AddContent(17, Lang[Constants.InterfaceNames[communicationInterface.DeviceId]].Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(20, "button");
        builder.AddAttribute(21, "class", "btn btn-sm btn-tertiary-dark");
        builder.AddAttribute(22, "disabled", _ScanInProgress);
        // Clicking runs a full Scan, including interface re-initialization if the selection
        // changed.
        builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Scan));
        builder.AddContent(24, Lang["11346"].Value);
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "flex-fill overflow-y-auto");
        // An empty list shows a placeholder component chosen from _DetectionState.
        if (!_DiscoveredItems.Any())
        {
            builder.OpenComponent<DynamicComponent>(28);
            builder.AddComponentParameter(29, "Type", GetNoDevicesDetectionStateComponent());
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "d-flex flex-column gap-3 flex-fill");
            // The spinner shows until the minimum wait moves Scanning to DevicesDetected.
            if (_DetectionState == DetectionState.Scanning)
            {
                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "d-flex gap-2 align-items-center");
                builder.AddMarkupContent(34, "<div class=\"spinner-border text-blue-400 spinner-border-sm\" role=\"status\"><span class=\"visually-hidden\">Loading...</span></div>");
                builder.OpenElement(35, "span");
                builder.AddContent(36, Lang["11348"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }

            // Each entry renders its type-specific component with its parameter dictionary.
            for (var i = 0; i < _DiscoveredItems.Count; i++)
            {
                builder.OpenComponent<DynamicComponent>(37);
                builder.AddComponentParameter(38, "Type", GetDiscoveredItemComponentType(_DiscoveredItems[i]));
                builder.AddComponentParameter(39, "Parameters", (IDictionary<string, object?>)GetDiscoveredItemComponentParameters(_DiscoveredItems[i]));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        builder.CloseElement();

        builder.CloseElement();
    }
}
