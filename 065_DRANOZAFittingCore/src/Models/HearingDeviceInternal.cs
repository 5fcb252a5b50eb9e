/*
 * Presents a fitting-network node as a hearing device. The full constructor copies the serial
 * number, modification date, state, sides and receiver data from the node. It then matches the
 * product's current receiver by power and subscribes to the node's events. Each event handler
 * updates the inherited state and raises the matching base notification. Equality uses the node's
 * serial number and device name, Beep calls the supplied callback, and disposal clears that
 * callback before disposing the node.
 */
using DRANOZA.Fitting.Core.Interfaces.Models;
using DRANOZA.Fitting.DeviceAccess.Common;
using DRANOZA.Markets.Products;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.Common;
using HearingDevice = DRANOZA.Fitting.Core.Interfaces.Models.HearingDevice;
using HearingDeviceExtensions = DRANOZA.Fitting.Core.Interfaces.Models.HearingDeviceExtensions;

namespace DRANOZA.Fitting.Core.Models;

internal class HearingDeviceInternal : HearingDevice
{
    /// <summary>
    /// Beep callback supplied by the creator. It is null after the parameterless constructor and
    /// after disposal, and Beep then returns a completed task.
    /// </summary>
    private Func<FittingNetworkNode, Task>? _Beep;
    internal FittingNetworkNode? Node { get; set; }
    internal HearingInstrument? HearingInstrument { get; set; }

    /// <summary>
    /// Creates an empty node without copying any values or subscribing to its events, so no node
    /// change reaches this device.
    /// </summary>
    public HearingDeviceInternal()
    {
        Node = new FittingNetworkNode();
    }

    public HearingDeviceInternal(FittingNetworkNode node, Product product,
        Func<FittingNetworkNode, Task> beep)
    {
        Node = node;
        _Beep = beep;
        // Product is assigned before SetValuesFromNode because that step looks up the current
        // receiver in Product.Receivers.
        Product = product;
        SetValuesFromNode();
        SubscribeToEvents();
    }

    private void SubscribeToEvents()
    {
        Node.ModeChanged += OnModeChanged;
        Node.BatteryLevelChanged += OnBatteryLevelChanged;
        Node.ReceiverStatusChanged += OnReceiverStatusChanged;
        Node.SignalStrengthChanged += OnSignalStrengthChanged;
        Node.ButtonPressTimeChanged += OnButtonPushed;
        Node.CanAuthenticateChanged += OnCanAuthenticateChanged;
    }

    private void OnCanAuthenticateChanged(object? sender, FittingNetworkNode.CanAuthenticateChangedEventArgs e)
    {
        // The authentication flag overrides the mode-derived state: true gives
        // ReadyForContinueFitting, false gives Idle.
        DeviceState = e.CanAuthenticate ? DeviceState.ReadyForContinueFitting : DeviceState.Idle;
        NotifyDeviceStateChanged(DeviceState);
    }

    private void OnButtonPushed(object? sender, FittingNetworkNode.ButtonPressTimeChangedEventArgs e)
    {
        NotifyButtonPushed();
    }

    private void OnSignalStrengthChanged(object? sender, FittingNetworkNode.SignalStrengthChangedEventArgs e)
    {
        NotifySignalStrengthChanged((int)e
            .SignalStrength
            .NormalizedSignalStrength);
    }

    private void OnReceiverStatusChanged(object? sender, FittingNetworkNode.ReceiverStatusChangedEventArgs e)
    {
        // Receiver data exists only when the node needed a receiver at construction; otherwise the
        // event is ignored and no notification is raised.
        if (DetectableReceiverData == null) return;

        if (Node != null)
        {
            Side = Node.CurrentReceiverData?.Side.ToEarSide() ?? EarSide.None;

            DetectableReceiverData.CurrentReceiver = Node.CurrentReceiverData;
            DetectableReceiverData.ReceiverStatus = Node.ReceiverStatus;
        }

        SetInitialReceiverForFreshDevice();

        // Find yields null when no receiver's Power equals the current configuration, which clears
        // the product's current receiver.
        if (Product?.Receivers != null!)
        {
            var currentConfiguration = DetectableReceiverData.GetCurrentConfiguration();

            Product!.CurrentReceiver =
                Product.Receivers.Find(r => r is { Power: var power } && power == currentConfiguration);
        }

        NotifyReceiverStatusChanged(e.ReceiverStatus);
    }

    private void SetInitialReceiverForFreshDevice()
    {
        // A modification date equal to the Unix epoch marks a device never fitted, so its attached
        // valid receiver becomes the initial receiver.
        if (DateModified == HearingDeviceExtensions.UnixEpoch && DetectableReceiverData.IsValidReceiverAttached())
            DetectableReceiverData.InitialReceiver = Node?.CurrentReceiverData!;
    }

    private void OnBatteryLevelChanged(object? sender, FittingNetworkNode.BatteryLevelChangedEventArgs e)
    {
        // A missing battery level is reported as the default value of its type.
        NotifyBatteryLevelChanged(e.BatteryLevel.GetValueOrDefault());
    }

    private void OnModeChanged(object? sender,
        FittingNetworkNode.ModeChangedEventArgs e)
    {
        DeviceState = e.Mode.ToDeviceState();
        NotifyDeviceStateChanged(DeviceState);
    }

    public override bool IsPairedTo(HearingDevice hearingDevice)
    {
        var isPaired = false;
        // Pairing must hold both ways: each node's own proximity address equals the other node's
        // OtherAddress. Devices of any other type are never paired.
        if (hearingDevice is HearingDeviceInternal hearingDeviceInternal)
            isPaired = Node.OwnProximityAddress.Equals(hearingDeviceInternal.Node.OtherAddress) &&
                       Node.OtherAddress.Equals(hearingDeviceInternal.Node.OwnProximityAddress);
        return isPaired;
    }

    private void SetValuesFromNode()
    {
        SerialNumber = Node.SerialNumber;
        DateModified = Node.DateModified;
        DeviceState = Node.Mode.ToDeviceState();
        IsSettingsTransferRequired = GetIsSettingsTransferRequired(Node);

        // A null flag takes the else branch, like false.
        if (Node.ShouldHaveReceiverAttached == true)
        {
            Side = Node.CurrentReceiverData?.Side.ToEarSide() ?? EarSide.None;
            FittedSide = Node.FittedReceiverData?.Side.ToEarSide() ?? EarSide.None;


            // The fitted receiver data seeds InitialReceiver, which
            // SetInitialReceiverForFreshDevice may replace for a fresh device.
            DetectableReceiverData = new DetectableReceiverData
            {
                CurrentReceiver = Node.CurrentReceiverData!,
                InitialReceiver = Node.FittedReceiverData!,
                ReceiverStatus = Node.ReceiverStatus,
            };
            SetInitialReceiverForFreshDevice();

            if (Product is not null)
                Product.CurrentReceiver =
                    Product.Receivers
                        .Find(r => r.Power ==
                                   DetectableReceiverData.GetCurrentConfiguration());
        }
        else
        {
            // Without a receiver, the current side comes from detection and the fitted side from
            // the node's stored side. The product receiver is then matched against
            // DeviceConfiguration.
            Side = Node.DetectedSide.ToEarSide();
            FittedSide = Node.Side.ToEarSide();
            if (Product is not null)
                Product.CurrentReceiver =
                    Product.Receivers
                        .Find(r => r.Power == Node.DeviceConfiguration);
        }

        PopulateProperties();
    }

    private void PopulateProperties()
    {
        // Maps each property label to a node predicate. A label is added only when its predicate
        // holds, so a flex device gains "Flex".
        Dictionary<string, Func<FittingNetworkNode, bool>> describedProperties =
            new() { { "Flex", node => node.IsFlexDevice } };
        Properties.AddRange(describedProperties.Where(p => p.Value(Node)).Select(p => p.Key));
    }

    private bool GetIsSettingsTransferRequired(FittingNetworkNode? node)
    {
        // Either version missing means no transfer.
        if (node?.FittingBlockVersion == null
            || node.BleIdentifier == null)
            return false;

        // For example, fitting block major 2 against TDI major 3 gives true, while equal majors
        // give false.
        bool isSettingsTransferRequired =
            node.FittingBlockVersion?.Major < node.BleIdentifier?.VersionTdiMajor;
        return isSettingsTransferRequired;
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as HearingDeviceInternal);
    }

    public override Task Beep()
    {
        return _Beep?.Invoke(Node!) ?? Task.CompletedTask;
    }

    public bool Equals(HearingDeviceInternal? other)
    {
        // Identity depends only on the node's serial number and device name, matching GetHashCode.
        return other?.Node?.SerialNumber == Node?.SerialNumber
               && other?.Node?.DeviceName == Node?.DeviceName;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Node?.SerialNumber, Node?.DeviceName);
    }

    public static bool operator ==(HearingDeviceInternal? left, HearingDeviceInternal? right)
    {
        // A null left side equals only a null right side.
        return left?.Equals(right) ?? right is null;
    }

    public static bool operator !=(HearingDeviceInternal? left, HearingDeviceInternal? right)
    {
        return !(left == right);
    }

    public override async ValueTask DisposeAsync()
    {
        // The base is disposed first. Clearing the callback then makes any later Beep a no-op
        // before the node is disposed.
        await base.DisposeAsync();
        _Beep = null;
        Node!.Dispose();
        GC.SuppressFinalize(this);
    }
}
