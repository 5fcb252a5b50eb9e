/*
 * Wraps the device session for the fitting layer, covering initialization, communication-interface
 * setup, connection monitoring and device detection. Detected or connected network nodes are
 * turned into HearingDevice objects through GetHearingDevice. Nodes with no catalog match are
 * logged and skipped rather than passed on. Per-side monitor results from the session are
 * converted to MonitorConnectionResultStatus and forwarded to one stored callback, which
 * StartConnectionMonitor registers and StopConnectionMonitor detaches. Caller detection settings
 * are translated into the session's DetectionOptions before Detect runs.
 */
using DRANOZA.Fitting.Core.Interfaces;
using DRANOZA.Fitting.Core.Interfaces.Models;
using DRANOZA.Fitting.Core.Models;
using DRANOZA.Fitting.DeviceAccess;
using DRANOZA.Fitting.DeviceAccess.Common;
using DRANOZA.ProductCatalog.Interfaces;
using Microsoft.Extensions.Logging;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fitting;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;

namespace DRANOZA.Fitting.Core;

partial class ConnectionManager : IConnectionManager
{
    private readonly IDeviceSession _DeviceSession;
    private readonly IProductCatalog _ProductCatalog;
    private readonly ILogger<ConnectionManager> _Logger;

    /// <summary>
    /// Callback set by StartConnectionMonitor; whether it is non-null decides if
    /// StopConnectionMonitor detaches the event handler.
    /// </summary>
    private Action<MonitorConnectionResultStatus>? _MonitorConnectionStatusChanged;

    public ConnectionManager(
        IDeviceSession deviceFittingSession,
        IProductCatalog productCatalog,
        ILogger<ConnectionManager> logger)
    {
        _DeviceSession = deviceFittingSession;
        _ProductCatalog = productCatalog;
        _Logger = logger;
    }

    public Task Initialize()
    {
        return _DeviceSession.Initialize();
    }

    public void StopCommunicationDeviceMonitoring()
    {
        _DeviceSession.StopMonitoring();
    }

    public void StartConnectionMonitor(Action<MonitorConnectionResultStatus>? onMonitorConnectionStatusChanged)
    {
        // Monitoring starts even when no callback is given; in that case the event is never
        // subscribed, so status changes produce no notification here.
        _DeviceSession.StartConnectionMonitoring();

        if (onMonitorConnectionStatusChanged != null)
        {
            _DeviceSession.FittingSessionMonitorResultChanged += DeviceSession_FittingSessionMonitorResultChanged;
            _MonitorConnectionStatusChanged = onMonitorConnectionStatusChanged;
        }
    }

    public void StopConnectionMonitor()
    {
        // Detaches only when a callback was stored, mirroring the conditional subscription in
        // StartConnectionMonitor.
        if (_MonitorConnectionStatusChanged != null)
        {
            _DeviceSession.FittingSessionMonitorResultChanged -= DeviceSession_FittingSessionMonitorResultChanged;
        }

        _DeviceSession.StopConnectionMonitoring();
    }

    public Task DetectDevices(
        Func<HearingDevice, Task> onDeviceDetected,
        DeviceDetectionOptions options)
    {
        // The session calls this for each detected node. It logs the raw node and receiver data,
        // converts the node, and awaits the caller's handler only for nodes that match the
        // catalog.
        async Task detectHandler(FittingNetworkNode node)
        {
            // Null-conditional access lets this log run even for a null node, which the check
            // below then skips.
            _Logger.LogInformation(@$"DetectedDevice:: DeviceInfo device: {node} {Environment.NewLine}"
                                   + $"DateModified={node?.DateModified.DateTime} {Environment.NewLine}"
                                   + @$"FittedReceiverData:    Version={node?.FittedReceiverData?.RomVersion}, SerialNumber={node?.FittedReceiverData?.SerialNumber}, Side={node?.FittedReceiverData?.Side}, PowerLevel={node?.FittedReceiverData?.PowerLevel}, TubeLenght={node?.FittedReceiverData?.TubeLength} {Environment.NewLine}"
                                   + @$"CurrentReceiverData: Version={node?.CurrentReceiverData?.RomVersion}, SerialNumber={node?.CurrentReceiverData?.SerialNumber}, Side={node?.CurrentReceiverData?.Side}, PowerLevel={node?.CurrentReceiverData?.PowerLevel}, TubeLenght={node?.CurrentReceiverData?.TubeLength}");
            
            if (node != null)
            {
                // A null result means the node has no catalog match, so it is logged as a warning
                // instead of being reported to the caller.
                var hearingDevice = GetHearingDevice(node);
                if (hearingDevice is not null)
                {
                    _Logger.LogDebug($"Device detected: ProductId={hearingDevice.Product?.ProductId} CustomerCode={node.PrivateLabel} SerialNumber={hearingDevice.SerialNumber} Side={hearingDevice.Side} DeviceState{hearingDevice.DeviceState}");
                    await onDeviceDetected(hearingDevice!);
                }
                else
                {
                    _Logger.LogWarning($"Device detected but not found in product catalog: SerialNumber={node.SerialNumber} Side={node.Side} Mode={node.Mode} ProductId={node.DeviceId} CustomerCode={node.PrivateLabel}");
                }
            }
        }

        // Options are converted before Detect so the session receives its own option type,
        // including the expected nodes.
        var detectionOptions = GetDetectionOptions(options);

        return _DeviceSession.Detect(detectHandler, detectionOptions);
    }

    /// <summary>
    /// Builds the status from the session's per-side result. A missing receiver status counts as
    /// not attached, and a missing battery level becomes -1; for example, BatteryLevel null with
    /// IsConnected true gives isDeviceConnected true and batteryLevel -1.
    /// </summary>
    private void DeviceSession_FittingSessionMonitorResultChanged(EarSide side, FittingSessionMonitorResultValue newValue)
    {
        if (_MonitorConnectionStatusChanged != null)
        {
            var result = new MonitorConnectionResultStatus(
                side,
                isDeviceConnected: newValue.IsConnected,
                isReceiverConnected: newValue.ReceiverParseResult?.Status?.IsReceiverAttached ?? false,
                isBatteryOK: newValue.IsBatteryOK,
                batteryLevel: newValue.BatteryLevel ?? -1);

            _MonitorConnectionStatusChanged(result);
        }
    }

    /// <summary>
    /// Maps caller options field by field. When ExpectedDevices is null, the session gets an empty
    /// list instead of null, and Retries becomes MultiDetectMaxRetryCount.
    /// </summary>
    private DetectionOptions GetDetectionOptions(DeviceDetectionOptions detectionOptions)
    {
        var detectOptions = new DetectionOptions
        {
            ExpectedNodes = detectionOptions.ExpectedDevices?.Select(ExpectedDeviceAsFittingNetworkNode).ToList() ?? new List<FittingNetworkNode>(),
            DetectTimeout = detectionOptions.Timeout,
            ExactDetect = detectionOptions.ExactDetect,
            MultiDetectMaxRetryCount = detectionOptions.Retries,
            CancellationToken = detectionOptions.CancellationToken
        };

        return detectOptions;
    }

    /// <summary>
    /// Builds a node carrying only the identifying fields of an expected device. DeviceIdentity and
    /// FittedReceiverData stay null when the source lacks them, and Side is converted with
    /// ToRatatoskSide.
    /// </summary>
    private FittingNetworkNode ExpectedDeviceAsFittingNetworkNode(ExpectedDevice source)
    {
        return new FittingNetworkNode
        {
            SerialNumber = source.SerialNumber,
            DeviceIdentity = source.DeviceIdentity != null ? new CyveZo.Ratatosk.BleDeviceIdentity(source.DeviceIdentity) : null,
            DeviceName = source.DeviceName,
            PrivateLabel = source.PrivateLabel,
            Side = source.Side.ToRatatoskSide(),
            FittedReceiverData = source.ReceiverData == null ? null : ReceiverData.FromBytes(source.ReceiverData, 2)
        };
    }

    private void FlexifyNode(FittingNetworkNode node, DRANOZA.Markets.Products.Product product, CyveZo.XPlatform.Common.StringVersion originalDeviceIdVersioning)
    {
        var deviceIdentity = new BleIdentifier(product.ProductId)
        {
            VersionTdiMajor = (byte)originalDeviceIdVersioning.Version.Major,
            VersionTdiMinor = (byte)originalDeviceIdVersioning.Version.Minor,
            VersionCdi = (byte)originalDeviceIdVersioning.Version.Build,
            VersionFdi = (byte)originalDeviceIdVersioning.Version.Revision
        };

        node.BleIdentifier = deviceIdentity;
        node.DeviceName = deviceIdentity.ToDeviceNameWithBrandAndVersionInfo();
    }

    public List<HearingDevice> GetConnectedHearingDevices()
    {
        var connectedNodes = _DeviceSession.GetConnectedNodes();

        var devices = new List<HearingDevice>();
        // Nodes that fail conversion are logged and left out, so the returned list can be shorter
        // than the session's connected nodes.
        foreach (var node in connectedNodes)
        {
            var device = GetHearingDevice(node);
            if (device != null)
            {
                // The side comes from the session's GetNodeSide, replacing any side the converted
                // device already carried.
                device.Side = _DeviceSession.GetNodeSide(node);
                devices.Add(device);
            }
            else
            {
                _Logger.LogWarning("Connected node could not be converted to HearingDevice: {SerialNumber} {Side}", node.SerialNumber, node.Side);
            }
        }

        return devices;
    }

    public Task<CommunicationInterface> InitializeCommunicationInterface(CommunicationInterface communicationInterface)
    {
        // You cannot connect to the CI on the main thread - it will dead-lock on iOS
        return Task.Run(async () =>
        {
            // The device is selected by its DeviceId before initialization. The value returned is
            // read back from the session afterwards, not copied from the argument.
            _DeviceSession.SetCommunicationDevice(communicationInterface.DeviceId);
            await _DeviceSession.InitializeCommunicationDevice();
            return await GetCurrentCommunicationInterface();
        });
    }

    /// <summary>
    /// Returns null when the session reports no current device id.
    /// </summary>
    public async Task<CommunicationInterface?> GetCurrentCommunicationInterface()
    {
        var deviceId = _DeviceSession.GetCurrentCommunicationDeviceId();
        if (string.IsNullOrEmpty(deviceId))
        {
            return null;
        }

        var communicationInterface = CommunicationInterface.FromDeviceId(deviceId);
        communicationInterface.IsConnected = _DeviceSession.IsCommunicationDeviceConnected();

        // Version, support and registration are queried only while the device is connected; a
        // disconnected interface keeps its defaults for these. IsVersionSupported is the negation
        // of ShouldUpdateCommunicationDevice.
        if (communicationInterface.IsConnected)
        {
            communicationInterface.Version = await _DeviceSession.GetCommunicationDeviceVersion();
            communicationInterface.IsVersionSupported = !(await _DeviceSession.ShouldUpdateCommunicationDevice());
            communicationInterface.IsRegistered = _DeviceSession.IsCommunicationDeviceRegistered();
        }

        return communicationInterface;
    }

    public Task ConnectDevices(List<HearingDevice> hearingDevices)
    {
        return Task.CompletedTask;
    }
}
