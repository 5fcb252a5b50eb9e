/*
 * Declares the contract for managing the link between the fitting software, a communication device
 * and the left and right hearing instruments. It exposes cached state per ear, such as the sides
 * that are detected, connected, lost, disconnected or low on battery, along with network addresses
 * and paired states. It also provides async operations to detect, connect, reconnect, disconnect,
 * boot and beep devices. Ear-specific results are EarSide values, so one property can describe no
 * ear, one ear or both. Some members take object parameters, which leaves type checking to the
 * implementation.
 */
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse3.DomainSupport.Interfaces;

namespace CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;

public interface IFittingAPIConnectionHandler
{
    CommunicationDeviceTypes CurrentCommunicationDevice { get; }

    /// <summary>
    /// The type is nullable, so null is a valid state that callers must handle before they use the
    /// value.
    /// </summary>
    CommunicationDeviceTypes? CommunicationDeviceBeforeWeblink { get; set; }
        
    bool IsCommunicationDeviceWireless { get; }

    /// <summary>
    /// Its handler takes the EarSide whose connection was lost, and any caller can assign it.
    /// </summary>
    ConnectionLostHandler ConnectionLostEventOverride { get; set; }
        
    ReceiverStatusChangedHandler ReceiverStatusLostEventOverride { get; set; }

    EarSide ConnectedSide { get; }

    EarSide DetectedSide { get; }

    EarSide LostConnectionSide { get; }

    EarSide DisconnectedSide { get; }

    EarSide LowBatterySide { get; }

    bool IsConnected { get; }

    /// <summary>
    /// The cached address, other address and paired state for each ear are read-only here, and this
    /// interface offers no setter for them.
    /// </summary>
    string LeftHINetworkAddressCached { get; }

    string LeftHIOtherNetworkAddressCached { get; }

    PairedState LeftHINetworkPairedStateCached { get; }

    string RightHINetworkAddressCached { get; }

    string RightHIOtherNetworkAddressCached { get; }

    PairedState RightHINetworkPairedStateCached { get; }

    string PeerId { get; }

    bool IsLaunchedFromEcc { get; }

    bool IsAnyConnectedDeviceInDFUMode { get; }

    bool IsCommunicationDeviceOpen { get; }

    /// <summary>
    /// Both flags have defaults: by default, devices that lost their connection are reconnected and
    /// other detected devices are not.
    /// </summary>
    Task<CommunicationStatusMessage> ReconnectAsync(bool reconnectConnectionLostDevices = true, bool reconnectAnyDetected = false);

    /// <summary>
    /// It shares its parameter list and defaults with DisconnectAsync. By default devices are
    /// cleared and rebooted, status is not notified, and the reboot is not awaited.
    /// </summary>
    Task DisconnectHearingInstrumentsAsync(EarSide side, bool clearDevices = true, bool notifyStatus = false, bool rebootDevices = true, bool awaitReboot = false);

    Task DisconnectAsync(EarSide side, bool clearDevices = true, bool notifyStatus = false, bool rebootDevices = true, bool awaitReboot = false);

    Task<IEnumerable<Product>> GetAllPricePointsForProduct(Product sourceProduct);

    Task<IEnumerable<Product>> GetIntersectedPricePointsForProducts(Product firstProduct, Product secondProduct);

    void UpdateTechnologyLevel(EarSide side, IProduct selectedProduct);

    void RejectCurrentRecieverData(EarSide side);

    void UpdateCanConnect();

    void VerifyConnectionState();

    Task<CommunicationStatusMessage> DetectHearingInstrumentsAsync();

    bool SetSelectedCommunicationDevice(CommunicationDeviceTypes communicationDevice);

    IDeviceInformation GetDeviceInformation(EarSide side);

    void SetSelectedDeviceForConnection(IDeviceInformation device, EarSide side);

    Task StopDetectionAsync();

    Task<bool> VerifyConnectingDevices();

    Task DisconnectCommunicationDevice();

    Task BeepAsync(IDeviceInformation deviceInfo);

    void SetCommunicationDeviceFromPreference();

    CommunicationDeviceTypes GetCommunicationDeviceType(string commId);

    string GetCommunicationDeviceTypeName(CommunicationDeviceTypes type);

    Task<bool> IsSelectedCommunicationDeviceAvailable();

    Task<bool> IsCommunicationDeviceAvailableAsync(CommunicationDeviceTypes communicationDevice);

    void ClearLostConnectionSide();

    /// <summary>
    /// This overload works from explicit device information and, by default, does not ignore the
    /// private label. The overload below takes an EarSide instead.
    /// </summary>
    IProduct GetProductFromDeviceInformation(IDeviceInformation deviceInformation, bool ignorePrivateLabel = false);

    Task SendRemoteData(string data);

    DetectableReceiverData GetDetectedReceiver(EarSide earSide);

    string GetCurrentCommunicationDeviceId();

    EarSide GetDetectedDeviceMajorVersionNotSupportedSide();

    Task<bool> IsCommunicationDeviceUpdateAvailable();

    void VerifyReceiversAfterReconnect();

    IDeviceInformation GetDeviceInfoFromActiveProduct(IActiveProduct product);

    void ClearDetectedDeviceInformation(EarSide side);

    EarSide GetConnectedDeviceInDFUModeSide();

    void AcceptReplacedReceiverData(EarSide side);

    Task InitializeWebLink();

    Task Boot(EarSide side);

    Task StopCommunicationDeviceActivity();

    void SaveCurrentItems(EarSide inDFUModeSide);

    void ClearDFUModeSide(EarSide inDFUModeSide);

    void RestoreCurrentItems();

    Task<CommunicationStatusMessage> ConnectHearingInstrumentsAsync();

    /// <summary>
    /// The three leading arguments are all EarSide, so passing them in the wrong order still
    /// compiles but acts on different ears. satisfyUseSessionSide defaults to None, and accessories
    /// are not force-reset by default.
    /// </summary>
    Task SetConnectedProductInformation(EarSide side, EarSide resetSide, EarSide readSide,
        EarSide satisfyUseSessionSide = EarSide.None, bool forceResetAccessories = false);

    Task<bool> StartProgramsPostConnect(EarSide side);

    Task SetSessionConnectionStatus(EarSide side);

    IProduct GetProductFromDeviceInformation(EarSide side);

    void SetPeerId(string peerId);

    /// <summary>
    /// When no side is given, this defaults to EarSide.Both.
    /// </summary>
    Task DefeatureAutoPhonePresetIfNeeded(EarSide side = EarSide.Both);

    void CacheHINetworkState(EarSide side);

    bool AnyReceiversStatusChanged();

    void SetCurrentProgramIndexPostConnect(EarSide side);

    CrosBiCrosModes GetConnectedDeviceCrosMode(EarSide side);

    void WriteStreamerNames();

    /// <summary>
    /// It returns a named tuple so callers can check the two conditions separately; for example,
    /// (true, false) means the dongle is reachable but its version is not valid for programming.
    /// </summary>
    Task<(bool IsFittingDongleAccesible, bool IsFittingDongleVersionValidForProgramming)> IsWirelessCommunicationDeviceVersionValid();

    /// <summary>
    /// It is overloaded to take either an ear side or explicit device information.
    /// </summary>
    bool IsFlexDevice(EarSide side);

    bool IsFlexDevice(IDeviceInformation deviceInfo);

    bool IsAnyConnectedFlexDevice();

    EarSide GetFlexDeviceSide();

    bool IsAlternatePricePointFlexDevice(EarSide side);
    bool IsPricePointMismatchForFlexDevice(EarSide side);
    /// <summary>
    /// All three parameters are typed object, so the compiler cannot check what is passed, and
    /// implementations must cast them.
    /// </summary>
    Task SetDeviceAccessValues(object deviceCommunicator, object leftNode, object rightNode);
    void SetFittingSession(object fittingSession);
    void SetTelririaValues(string peerId, bool isGenerated);
}
