/*
 * Connects a fitting session to the left and right hearing instruments and keeps the session's
 * active products in step with the detected devices. The constructor takes the device-layer
 * services from DeviceManager and keeps them. Detected devices then flow through
 * DetectHearingInstrumentsAsync, ConnectHearingInstrumentsAsync and SetConnectedProductInformation
 * into the session, and ReconnectAsync reuses detection to find the same serial numbers again
 * after a loss. Shared state includes the per-side found flags and the serial-mismatch side, which
 * the reconnect detection callback fills; the cached network addresses; and a snapshot tuple that
 * SaveCurrentItems fills and RestoreCurrentItems empties around a DFU-mode clear. Device-monitor
 * and communication events are forwarded to the framework's EventHandler.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.DeviceAccessLayer;
using CyveZo.Fuse2.DeviceAccessLayer.Common;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingAPI.FittingHandlers.Support;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.HostData;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.XPlatform.RemoteCommunication.Contracts;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Helpers;
using SharedLib;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    /// Relies on Session, DeviceManager, EventHandler, HostHandler, AccessoriesHandler and
    /// FittingFramework, which are not declared in this class and so come through FittingAPIBase.
    /// The class owns event subscriptions on the device services from construction until Dispose,
    /// plus a second set of connection-monitor subscriptions that exist only while a connection is
    /// being made or held.
    /// </summary>
    internal class FittingAPIConnectionHandler : FittingAPIBase, IFittingAPIConnectionHandler
    {
        #region Private vars

        /// <summary>
        /// Compared as a System.Version, so this parses to Major 2, Minor 19. Components compare
        /// numerically, so a dongle reporting 2.9 counts as older (9 &lt; 19) and 2.20 counts as
        /// newer.
        /// </summary>
        private const string MINIMUM_NLW_VERSION = "2.19";

        private readonly IConfigMan _ConfigMan;
        private readonly ICyveZoLogger _Logger;

        /// <summary>
        /// Per-side flags for ReconnectAsync: true means that side needs no search, either because
        /// it was never lost or because Reconnect_DeviceDetectedAsync has since seen a device whose
        /// serial number matches the session's serial for that side.
        /// </summary>
        private bool _RightFound;
        private bool _LeftFound;
        private readonly IPreferenceService _PreferenceService;
        /// <summary>
        /// Collects sides where a wired detection reported a serial number different from the
        /// session's; it is reset to None at the start of every ReconnectAsync and read after
        /// detection finishes.
        /// </summary>
        private EarSide _SerialNumberMismatchSide;
        /// <summary>
        /// Snapshot taken by SaveCurrentItems and consumed by RestoreCurrentItems; entries for
        /// sides outside the saved DFU side stay null, and RestoreCurrentItems skips a side whose
        /// device information is null.
        /// </summary>
        private (IDeviceInformation leftDeviceInformation, IDeviceInformation rightDeviceInformation, IActiveProduct leftActiveProduct, IActiveProduct rightActiveProduct) _SavedItems;

        #endregion Private vars
        #region Public properties

        /// <summary>
        /// When set, MonitorLostConnectionEvent calls this delegate instead of raising the
        /// framework's connection-lost event; the connection-status-changed event is raised in both
        /// cases.
        /// </summary>
        public ConnectionLostHandler ConnectionLostEventOverride { get; set; }

        public ReceiverStatusChangedHandler ReceiverStatusLostEventOverride { get; set; }

        #endregion Public properties
        #region Private properties

        private IDeviceConnect DeviceConnect { get; set; }

        private IDeviceDetect DeviceDetect { get; set; }

        private IDevicePrograms DevicePrograms { get; set; }

        private IDeviceMonitor DeviceMonitor { get; set; }

        private IDeviceSession DeviceSession { get; set; }

        private IDeviceAccessories DeviceAccessories { get; set; }

        private IDeviceCommunication DeviceCommunication { get; set; }

        private IDevicePatientConsent DevicePatientConsent { get; set; }

        /// <summary>
        /// This and the similar handler properties below re-read FittingFramework on every access
        /// and use 'as', so they yield null when FittingFramework is null or when the member is not
        /// of the concrete handler type.
        /// </summary>
        private FittingAPIDfsCalibrationHandler DfsHandler
        {
            get
            {
                return FittingFramework?.DfsCalibration as FittingAPIDfsCalibrationHandler;
            }
        }

        private FittingAPISimulationHandler SimulationHandler
        {
            get { return FittingFramework?.Simulation as FittingAPISimulationHandler; }
        }

        private FittingAPISessionPropertiesHandler SessionsHandler
        {
            get { return FittingFramework?.SessionProperties as FittingAPISessionPropertiesHandler; }
        }

        private FittingAPIProgramsHandler ProgramsHandler
        {
            get { return FittingFramework?.Programs as FittingAPIProgramsHandler; }
        }

        private FittingAPIFeaturesHandler FeaturesHandler
        {
            // Unlike the neighbouring properties this uses a direct cast, so a Features object of
            // another type throws InvalidCastException instead of yielding null; a null
            // FittingFramework still yields null.
            get { return (FittingAPIFeaturesHandler)FittingFramework?.Features; }
        }

        private IFittingAPIConnectionValidation ConnectionValidation => FittingFramework?.ConnectionValidation;

        private FittingAPIEarToEarHandler EarToEarHandler
        {
            get { return FittingFramework?.EarToEar as FittingAPIEarToEarHandler; }
        }

        private FittingAPIDeviceReadHandler ReadHandler
        {
            get { return FittingFramework?.DeviceRead as FittingAPIDeviceReadHandler; }
        }

        private FittingAPISatisfyHandler SatisfyHandler
        {
            get { return FittingFramework?.Satisfy as FittingAPISatisfyHandler; }
        }

        private FittingAPIGainHandler GainHandler
        {
            get { return FittingFramework?.Gain as FittingAPIGainHandler; }
        }

        private FittingAPIFirmwareUpdateHandler FirmwareUpdateHandler
        {
            get { return FittingFramework?.FirmwareUpdateHandler as FittingAPIFirmwareUpdateHandler; }
        }

        private FittingAPILockUnlockHandler LockUnlockHandler
        {
            get { return FittingFramework?.LockUnlockHandler as FittingAPILockUnlockHandler; }
        }

        #endregion Private properties
        #region Public Properties

        public CommunicationDeviceTypes? CommunicationDeviceBeforeWeblink { get; set; }

        /// <summary>
        /// Before any device has been chosen (NotSet) the answer comes from the communication
        /// service itself; once a device is chosen, only OpenVocaWireless and IronWireless count as
        /// wireless.
        /// </summary>
        public bool IsCommunicationDeviceWireless
        {
            get
            {
                if (CurrentCommunicationDevice == CommunicationDeviceTypes.NotSet)
                {
                    return DeviceCommunication.IsWireless;
                }

                return CurrentCommunicationDevice == CommunicationDeviceTypes.OpenVocaWireless ||
                       CurrentCommunicationDevice == CommunicationDeviceTypes.IronWireless;
            }
        }

        public EarSide ConnectedSide { get { return DeviceConnect.ConnectedSide; } }

        public EarSide LostConnectionSide { get { return DeviceConnect.LostConnectionSide; } }

        public EarSide DisconnectedSide { get { return Session.GetDisconnectedSide(); } }

        public EarSide DetectedSide { get { return DeviceDetect.GetDetectedSide(); } }

        public EarSide LowBatterySide { get { return DeviceMonitor.LowBatterySide; } }

        /// <summary>
        /// True when at least one ear is connected, since ConnectedSide is None only when neither
        /// ear is.
        /// </summary>
        public bool IsConnected { get { return ConnectedSide != EarSide.None; } }

        /// <summary>
        /// The six cached network values are filled by CacheHINetworkState just before a connect or
        /// reconnect, from the detected device information; they become null, or Unassigned for the
        /// paired state, when no information exists for that side.
        /// </summary>
        public string LeftHINetworkAddressCached { get; private set; }

        public string LeftHIOtherNetworkAddressCached { get; private set; }

        public PairedState LeftHINetworkPairedStateCached { get; private set; }

        public string RightHINetworkAddressCached { get; private set; }

        public string RightHIOtherNetworkAddressCached { get; private set; }

        public PairedState RightHINetworkPairedStateCached { get; private set; }

        public bool FirmwareUpdateInProgress { get; set; }

        /// <summary>
        /// Starts as NotSet and changes through SetSelectedCommunicationDevice and
        /// SetDeviceAccessValues; IsCommunicationDeviceWireless and the dongle-version checks read
        /// it.
        /// </summary>
        public CommunicationDeviceTypes CurrentCommunicationDevice { get; private set; } = CommunicationDeviceTypes.NotSet;

        public string PeerId => DeviceCommunication.PeerId;

        public bool IsLaunchedFromEcc => DeviceCommunication.IsLaunchedFromEcc;

        public bool IsCommunicationDeviceOpen => DeviceCommunication.IsCommunicationDeviceOpen;

        #endregion Public Properties

        #region Constructor

        /// <summary>
        /// Takes each device service once from DeviceManager and subscribes to communication and
        /// monitor events that stay attached until Dispose. The lost-connection, battery, signal
        /// and receiver events are not attached here; AddConnectionMonitorEventHandlers attaches
        /// them for each connection attempt.
        /// </summary>
        internal FittingAPIConnectionHandler(FittingFrameWorkAPI fittingFrameworkAPI, IConfigMan configMan, ICyveZoLogger logger) : base(fittingFrameworkAPI)
        {
            DeviceConnect = DeviceManager.Get<IDeviceConnect>();
            DeviceDetect = DeviceManager.Get<IDeviceDetect>();
            DevicePrograms = DeviceManager.Get<IDevicePrograms>();
            DeviceMonitor = DeviceManager.Get<IDeviceMonitor>();
            DeviceSession = DeviceManager.Get<IDeviceSession>();
            DeviceAccessories = DeviceManager.Get<IDeviceAccessories>();
            DeviceCommunication = DeviceManager.Get<IDeviceCommunication>();
            DevicePatientConsent = DeviceManager.Get<IDevicePatientConsent>();
            _ConfigMan = configMan;
            _Logger = logger;
            _PreferenceService = configMan.PreferenceServiceNew;

            DeviceCommunication.CommunicationDeviceChanged += DeviceCommunication_CommunicationDeviceChanged;
            DeviceCommunication.DeviceDataReceived += DeviceCommunication_DeviceDataReceived;

            DeviceMonitor.CommunicationDeviceAdded += MonitorCommunicationDeviceAdded;
            DeviceMonitor.CommunicationDeviceRemoved += MonitorCommunicationDeviceRemoved;
            DeviceMonitor.UIStatusChangedEvent += MonitorUIStatusChangeEvent;
            DeviceMonitor.RemoteChannelStatusChangedEvent += MonitorRemoteChannelStatusChangedEvent;
            DeviceMonitor.TAWrappedActionEvent += MonitorTAWrappedActionEvent;
        }
        #endregion Constructor

        #region Public methods

        /// <summary>
        /// Order matters: the communication device is reselected from the stored preference first,
        /// then the open device is terminated, and only then does the base class reset its own
        /// state.
        /// </summary>
        public override async Task Reset()
        {
            SetCommunicationDeviceFromPreference();
            await DisconnectCommunicationDevice().ConfigureAwait(false);
            await base.Reset().ConfigureAwait(false);
        }

        /// <summary>
        /// Disconnects first and then, if a session flagged by IsTAInSession is active, sends the
        /// TerminateSession status text over the remote data channel so the remote end learns the
        /// session has ended.
        /// </summary>
        public async Task DisconnectHearingInstrumentsAsync(EarSide side, bool clearDevices = true, bool notifyStatus = false, bool rebootDevices = true, bool awaitReboot = false)
        {
            await DisconnectAsync(side, clearDevices, notifyStatus, rebootDevices, awaitReboot);

            //Should dettach event if TA is in session
            if (SessionsHandler.IsTAInSession)
            {
                await SendRemoteData(WeblinkStatus.TerminateSession.ToString());
            }
        }

        /// <summary>
        /// Get all prices of an instrument
        /// </summary>
        /// <param name="sourceProduct">sourceProduct</param>
        /// <returns></returns>
        public Task<IEnumerable<Product>> GetAllPricePointsForProduct(Product sourceProduct)
        {
            // Looks up every price-point variant sharing this product ID for the given customer
            // code; the lookup is synchronous and its result is only wrapped in a completed Task.
            int customerCode = sourceProduct.CustomerCode;
            string deviceID = sourceProduct.ProductID;
            var flexDevices = _ConfigMan.GetFlexDevicesForProductId(deviceID, customerCode);

            return Task.FromResult(flexDevices);
        }

        /// <summary>
        /// Find intersected prices of two instruments
        /// </summary>
        /// <param name="product1"></param>
        /// <param name="product2"></param>
        /// <returns></returns>
        public async Task<IEnumerable<Product>> GetIntersectedPricePointsForProducts(Product product1, Product product2)
        {
            // Combines the two lists: with both products the result is their intersection under
            // PricePointComparer (LINQ Intersect, deferred and without duplicates); with one
            // product it is that product's list alone; with neither the result is null.
            IEnumerable<Product> products1 = null;
            IEnumerable<Product> products2 = null;

            if (product1 != null)
            {
                products1 = await GetAllPricePointsForProduct(product1);
            }

            if (product2 != null)
            {
                products2 = await GetAllPricePointsForProduct(product2);
            }

            IEnumerable<Product> products = null;

            if (products1 != null && products2 != null)
            {
                PricePointComparer pricePointComparer = new PricePointComparer();
                products = products1.Intersect(products2, pricePointComparer);
            }
            else if (products1 != null)
            {
                products = products1;
            }
            else if (products2 != null)
            {
                products = products2;
            }

            return products;
        }

        /// <summary>
        /// Update instrument's PricePoint and TDIVersion...
        /// </summary>
        /// <param name="side">side</param>
        /// <param name="selectedProduct">selectedProduct</param>
        public void UpdateTechnologyLevel(EarSide side, IProduct selectedProduct)
        {
            if (selectedProduct != null)
            {
                var deviceNameVersion = DeviceDetect.GetDeviceInformation(side).DeviceName;
                var newIdentifier = new BleIdentifier(selectedProduct.ProductID)
                {
                    VersionTdiMajor = (byte)deviceNameVersion.Version.Major,
                    VersionTdiMinor = (byte)deviceNameVersion.Version.Minor,
                    VersionCdi = (byte)deviceNameVersion.Version.Build,
                    VersionFdi = (byte)deviceNameVersion.Version.Revision
                };

                DeviceDetect.UpdatePricePointForFlexDevice(side, newIdentifier.ToDeviceNameWithBrandAndVersionInfo());
            }
        }

        /// <summary>
        /// Returns true on every path. The service, the current value and the log change only when
        /// the device differs, but the changed event is raised on each call, including when the
        /// same device is set again.
        /// </summary>
        public bool SetSelectedCommunicationDevice(CommunicationDeviceTypes communicationDevice)
        {
            // Only update if something actually changed.
            if (CurrentCommunicationDevice != communicationDevice)
            {
                DeviceCommunication.SetDesiredCommunicationDevice(communicationDevice);
                CurrentCommunicationDevice = communicationDevice;
                _Logger.Log("Communication Device changed to " + communicationDevice.ToString(), Category.Info);

                // The only purpose of the following code is logging
                if (communicationDevice == CommunicationDeviceTypes.IronWireless ||
                    communicationDevice == CommunicationDeviceTypes.OpenVocaWireless)
                {
                    // Reads the dongle version only to log it; its result does not affect the
                    // selection made above.
                    FittingDongleVersionInfo fittingDongleVerInfo = DeviceCommunicationVersionHelper.GetFittingDongleVersion();

                    if (fittingDongleVerInfo.IsFittingDongleAccessible)
                    {
                        _Logger.Log($"Fitting Dongle Version: {fittingDongleVerInfo.Version}", Category.Debug);
                    }
                    else
                    {
                        _Logger.Log("Fitting Dongle is not accessible. " + fittingDongleVerInfo.ErrorMessage, Category.Warning);
                    }
                }
            }

            // Always raise the event in the end
            DeviceCommunication_CommunicationDeviceChanged(this, communicationDevice);

            return true;
        }

        public void SetCommunicationDeviceFromPreference()
        {
            // Stays NotSet if the preference lookup throws before a type is resolved. Nothing is
            // selected when no session exists, and any exception is logged and swallowed, so the
            // previously selected device remains current.
            var communicationDevice = CommunicationDeviceTypes.NotSet;

            try
            {
                if (FittingFramework.Session != null)
                {
                    // The stored preference holds a communication device ID, which the service
                    // maps to a device type before selection.
                    string communicationId = _PreferenceService.GetValue<string>("CommDevices");

                    communicationDevice = DeviceCommunication.GetDeviceType(communicationId);

                    SetSelectedCommunicationDevice(communicationDevice);
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        public Task DisconnectCommunicationDevice()
        {
            return DeviceCommunication.TerminateCommunicationDevice();
        }

        public CommunicationDeviceTypes GetCommunicationDeviceType(string commId)
        {
            return DeviceCommunication.GetDeviceType(commId);
        }

        public string GetCommunicationDeviceTypeName(CommunicationDeviceTypes type)
        {
            return DeviceCommunication.GetCommunicationDeviceTypeName(type);
        }

        /// <summary>
        /// Reports true only for an exact Success status; every other status from the verification
        /// means unavailable.
        /// </summary>
        public async Task<bool> IsSelectedCommunicationDeviceAvailable()
        {
            CommunicationStatusMessage connectionResult = CommunicationStatusMessage.Success;

            var status = await DeviceCommunication.VerifyDesiredCommunicationDeviceAsync().ConfigureAwait(false);

            connectionResult = status;

            return connectionResult == CommunicationStatusMessage.Success;
        }

        /// <summary>
        /// Both flags are false for non-wireless devices. Version validity also requires the dongle
        /// to be accessible, so an inaccessible dongle never counts as valid whatever version it
        /// reports; an accessible 2.20 dongle gives (true, true) and an accessible 2.18 one gives
        /// (true, false).
        /// </summary>
        public Task<(bool IsFittingDongleAccesible, bool IsFittingDongleVersionValidForProgramming)> IsWirelessCommunicationDeviceVersionValid()
        {
            bool isFittingDongleAccessible = false;
            bool isFittingDongleVersionValidForProgramming = false;

            if (CurrentCommunicationDevice == CommunicationDeviceTypes.OpenVocaWireless ||
                CurrentCommunicationDevice == CommunicationDeviceTypes.IronWireless)
            {
                var fittingDongleVerInfo = DeviceCommunicationVersionHelper.GetFittingDongleVersion();

                isFittingDongleAccessible = fittingDongleVerInfo.IsFittingDongleAccessible;
                isFittingDongleVersionValidForProgramming = fittingDongleVerInfo.IsFittingDongleAccessible && (fittingDongleVerInfo.Version >= new Version(MINIMUM_NLW_VERSION));
            }
            
            return Task.FromResult((isFittingDongleAccessible, isFittingDongleVersionValidForProgramming));
        }

        public bool IsFlexDevice(EarSide side)
        {
            return DeviceSession.IsFlexDevice(side);
        }

        public bool IsFlexDevice(IDeviceInformation deviceInfo)
        {
            return DeviceSession.IsFlexDevice(deviceInfo);
        }

        /// <summary>
        /// True when either ear's session device is a flex device.
        /// </summary>
        public bool IsAnyConnectedFlexDevice()
        {
            return DeviceSession.IsFlexDevice(EarSide.Left) || DeviceSession.IsFlexDevice(EarSide.Right);
        }

        /// <summary>
        /// Builds the result from each ear that is a flex device, so both flex ears give Both and
        /// no flex ear gives None.
        /// </summary>
        public EarSide GetFlexDeviceSide()
        {
            EarSide side = EarSide.None;
            side.IncludeIf(() => DeviceSession.IsFlexDevice(EarSide.Left), EarSide.Left);
            side.IncludeIf(() => DeviceSession.IsFlexDevice(EarSide.Right), EarSide.Right);

            return side;
        }

        public bool IsAlternatePricePointFlexDevice(EarSide side)
        {
            return DeviceSession.IsAlternatePricePointFlexDevice(side);
        }

        public bool IsPricePointMismatchForFlexDevice(EarSide side)
        {
            return DeviceSession.IsPricePointMismatchForFlexDevice(side);
        }

        public Task<bool> IsCommunicationDeviceAvailableAsync(CommunicationDeviceTypes communicationDevice)
        {
            return DeviceCommunication.IsCommunicationDeviceAvailableAsync(communicationDevice);
        }

        public Task SendRemoteData(string data)
        {
            return DeviceCommunication.SendDeviceData(data); 
        }

        public string GetCurrentCommunicationDeviceId()
        {
            return GetCommunicationDeviceTypeName(CurrentCommunicationDevice);
        }

        public Task<bool> IsCommunicationDeviceUpdateAvailable()
        {
            return DeviceCommunication.IsCommunicationDeviceUpdateAvailable();
        }

        public Task InitializeWebLink()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The previous device information is passed to detection as hints, right before left.
        /// OnDeviceDetected is attached only for the duration of this call and removed in finally
        /// even on failure; an exception is logged and reported as HwCommunicationErrorMessage.
        /// </summary>
        public async Task<CommunicationStatusMessage> DetectHearingInstrumentsAsync()
        {
            CommunicationStatusMessage result = CommunicationStatusMessage.Success;
            try
            {
                IDeviceInformation oldDeviceInfoLeft = GetDeviceInformationforSide(EarSide.Left);
                IDeviceInformation oldDeviceInfoRight = GetDeviceInformationforSide(EarSide.Right);

                DeviceDetect.DeviceDetected += OnDeviceDetected;

                int? commPortOverride = null;

                CommunicationStatusMessage detectionResult = await DeviceDetect.DetectDevicesAsync(oldDeviceInfoRight, oldDeviceInfoLeft, commPortOverride).ConfigureAwait(false);

                result = detectionResult;
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
                result = CommunicationStatusMessage.HwCommunicationErrorMessage;
            }
            finally
            {
                DeviceDetect.DeviceDetected -= OnDeviceDetected;
            }

            return result;
        }

        /// <summary>
        /// Prefers device information rebuilt from the session's active product and falls back to
        /// the host's existing session information for that side when the product yields none.
        /// </summary>
        private IDeviceInformation GetDeviceInformationforSide(EarSide side)
        {
            var product = Session.GetActiveProduct(side);
            return GetDeviceInfoFromActiveProduct(product)
                ?? HostHandler.GetExistingSessionInformation(side).DeviceInformation;
        }

        public async Task StopDetectionAsync()
        {
            if (DeviceDetect != null)
            {
                // Uses ConfigureAwait(true), so the continuation resumes on the captured context,
                // unlike most awaits in this class.
                await DeviceDetect.StopDetectionAsync().ConfigureAwait(true);
            }
        }

        public Task BeepAsync(IDeviceInformation deviceInfo)
        {
            Task result = Task.CompletedTask;
            if (DeviceDetect != null)
            {
                // Without a detection service the beep is skipped and a completed task is
                // returned.
                result = DeviceDetect.BeepAsync(deviceInfo);
            }
            return result;
        }

        public Task StopCommunicationDeviceActivity()
        {
            // After Dispose has cleared the communication service, this returns a completed task
            // instead of calling into it.
            return DeviceCommunication?.StopCommunicationDeviceActivity() ?? Task.CompletedTask;
        }

        /// <summary>
        /// Must be called before ClearDFUModeSide, which removes the very device information and
        /// active products saved here. Only sides inside inDFUModeSide are captured, so a Left-only
        /// call leaves the right entries null and RestoreCurrentItems will not touch the right ear.
        /// </summary>
        public void SaveCurrentItems(EarSide inDFUModeSide)
        {
            DeviceConnect.SaveCurrentItems(inDFUModeSide);

            IDeviceInformation leftSavedDeviceInfo = null;
            IDeviceInformation rightSavedDeviceInfo = null;
            IActiveProduct leftSavedActiveProduct = null;
            IActiveProduct rightSavedActiveProduct = null;

            if (inDFUModeSide.ContainsSide(EarSide.Left))
            {
                leftSavedDeviceInfo = DeviceDetect.LeftDeviceInformation;
                leftSavedActiveProduct = Session.LeftActiveProduct;
            }

            if (inDFUModeSide.ContainsSide(EarSide.Right))
            {
                rightSavedDeviceInfo = DeviceDetect.RightDeviceInformation;
                rightSavedActiveProduct = Session.RightActiveProduct;
            }

            _SavedItems = (leftSavedDeviceInfo, rightSavedDeviceInfo, leftSavedActiveProduct, rightSavedActiveProduct);
        }

        /// <summary>
        /// Clears the DFU side in the connection layer, the detected device information and the
        /// session's active products together, so all three agree that side is gone.
        /// </summary>
        public void ClearDFUModeSide(EarSide inDFUModeSide)
        {
            DeviceConnect.ClearDFUModeSide(inDFUModeSide);
            DeviceDetect.RemoveDeviceInformation(inDFUModeSide);
            Session.ClearActiveProducts(inDFUModeSide);
        }

        /// <summary>
        /// Restores the connection layer's saved state, then each side that has saved device
        /// information, and then clears the snapshot; a second call restores nothing from the
        /// tuple.
        /// </summary>
        public void RestoreCurrentItems()
        {
            DeviceConnect.RestoreCurrentItems();

            if (_SavedItems.leftDeviceInformation != null)
            {
                DeviceDetect.SetDeviceInformation(EarSide.Left, _SavedItems.leftDeviceInformation);
                Session.LeftActiveProduct = _SavedItems.leftActiveProduct;
            }

            if (_SavedItems.rightDeviceInformation != null)
            {
                DeviceDetect.SetDeviceInformation(EarSide.Right, _SavedItems.rightDeviceInformation);
                Session.RightActiveProduct = _SavedItems.rightActiveProduct;
            }

            _SavedItems = (null, null, null, null);
        }

        public IDeviceInformation GetDeviceInformation(EarSide side)
        {
            return DeviceDetect?.GetDeviceInformation(side);
        }

        /// <summary>
        /// Returns null when nothing is detected for the side; otherwise delegates to the
        /// IDeviceInformation overload below with the private label taken into account.
        /// </summary>
        public IProduct GetProductFromDeviceInformation(EarSide side)
        {
            IProduct product = null;
            var deviceInfo = GetDeviceInformation(side);
            if (deviceInfo != null)
            {
                product = GetProductFromDeviceInformation(deviceInfo);
            }
            return product;
        }

        public DetectableReceiverData GetDetectedReceiver(EarSide side)
        {
            return DeviceDetect?.GetDetectedReceiver(side);
        }

        public void SetSelectedDeviceForConnection(IDeviceInformation device, EarSide side)
        {
            if (device != null && DeviceDetect != null)
            {
                DeviceDetect.SetDeviceInformation(side, device);
            }
        }

        public void ClearDetectedDeviceInformation(EarSide side)
        {
            DeviceDetect?.RemoveDeviceInformation(side);
        }

        public EarSide GetConnectedDeviceInDFUModeSide()
        {
            return DeviceConnect.GetConnectedDeviceInDFUModeSide();
        }

        /// <summary>
        /// Reads the CROS mode from the side's info space and reports Off when no info-space
        /// storage exists for that side.
        /// </summary>
        public CrosBiCrosModes GetConnectedDeviceCrosMode(EarSide side)
        {
            IDeviceInfoSpace m_DeviceInfoSpace = DeviceManager.Get<IDeviceInfoSpace>();
            IInfoSpaceDataStorage infoSpaceData = m_DeviceInfoSpace.GetInfoSpaceDataStorage(side);
            
            if(infoSpaceData == null)
            {
                return CrosBiCrosModes.Off;
            }

            return infoSpaceData.CrosMode;
        }

        /// <summary>
        /// True when the connection layer reports any ear connected in DFU mode.
        /// </summary>
        public bool IsAnyConnectedDeviceInDFUMode
        {
            get
            {
                return GetConnectedDeviceInDFUModeSide() != EarSide.None;
            }
        }


        /// <summary>
        /// Rebuilds device information from a session product so it can serve as a detection hint.
        /// Only an ActiveProduct with a non-empty serial number qualifies; otherwise null is
        /// returned.
        /// </summary>
        public IDeviceInformation GetDeviceInfoFromActiveProduct(IActiveProduct product)
        {
            var activeProduct = product as ActiveProduct;
            FakeDeviceInformation deviceInformation = null;
            if (activeProduct != null && !(string.IsNullOrEmpty(activeProduct.SerialNumber)))
            {
                var pairedState = PairedState.Unassigned;
                // A non-null OtherNetworkAddress other than "0" means the product is paired, and
                // the partner is the opposite ear: a right-ear product becomes PairedState.Left,
                // and any other ear becomes PairedState.Right.
                if (activeProduct.OtherNetworkAddress != null && activeProduct.OtherNetworkAddress != "0")
                {
                    pairedState = (activeProduct.EarSide == EarSide.Right) ? PairedState.Left : PairedState.Right;
                }

                deviceInformation = new FakeDeviceInformation
                {
                    DeviceName = new StringVersion(activeProduct.DeviceIDWithVersion),
                    SerialNumber = activeProduct.SerialNumber,
                    NetworkAddress = activeProduct.NetworkAddress,
                    OtherNetworkAddress = activeProduct.OtherNetworkAddress,
                    ConnectedSide = activeProduct.EarSide,
                    OptionsForDevice = (int)(activeProduct.ProductStore?.AvailableOptions ?? 0),
                    PrivateLabel = activeProduct.PrivateLabel,
                    CurrentConfiguration = activeProduct.CurrentConfig,
                    NetworkPairedState = pairedState,
                    BleDeviceIdentity = activeProduct.BleDeviceIdentity,
                    IsDetectableReceiverSupported = activeProduct.IsDetectableReceiverSupported,
                    AuthenticationToken = activeProduct.ConnectionAuthenticationToken //Capture authentication token from fresh instrument
                };
            }
            return deviceInformation;
        }

        public Task<bool> VerifyConnectingDevices()
        {
            return DeviceDetect.VerifyConnectingDevices();
        }

        /// <summary>
        /// Resolves the catalogue product from the device name and private label, then copies the
        /// device's configuration and option bits onto it.
        /// </summary>
        public IProduct GetProductFromDeviceInformation(IDeviceInformation deviceInformation, bool ignorePrivateLabel = false)
        {
            IProduct product = null;
            if (deviceInformation != null)
            {
                product = _ConfigMan.GetProduct(deviceInformation.DeviceName.Name, deviceInformation.PrivateLabel, ignorePrivateLabel);
                if (product != null)
                {
                    product.CurrentDeviceConfig = deviceInformation.CurrentConfiguration;
                    product.OptionsOnDevice = deviceInformation.OptionsForDevice;
                    // A non-wireless product whose option bits lack value 8 is limited to one
                    // program: options 12 keep the catalogue count because 12 & 8 is 8, while
                    // options 4 give 4 & 8 = 0 and MaxProgramCount 1.
                    if(!product.IsWireless && (product.OptionsOnDevice & 8) <= 0)
                    {
                        product.MaxProgramCount = 1;
                    }
                }
            }
            return product;
        }

        public EarSide GetDetectedDeviceMajorVersionNotSupportedSide()
        {
            return DeviceDetect.GetDetectedDeviceMajorVersionNotSupportedSide();
        }

        /// <summary>
        /// Collects each ear whose detected product has the same ProductID as the session's product
        /// for that ear; ConnectHearingInstrumentsAsync passes this to ConnectAsync.
        /// </summary>
        private EarSide GetSameProductAsSessionSide()
        {
            EarSide earSide = EarSide.None;
            earSide.IncludeIf(() => DetectedProductSameAsSession(EarSide.Left), EarSide.Left);
            earSide.IncludeIf(() => DetectedProductSameAsSession(EarSide.Right), EarSide.Right);
            return earSide;
        }

        /// <summary>
        /// An ear with no session product always counts as different.
        /// </summary>
        private bool DetectedProductSameAsSession(EarSide side)
        {
            var result = false;
            var currentSessionProduct = SessionsHandler.GetCurrentSessionProduct(side);
            if (currentSessionProduct != null)
            {
                var detectedProduct = GetProductFromDeviceInformation(side);
                result = detectedProduct?.ProductID == currentSessionProduct.ProductID;
            }

            return result;
        }

        /// <summary>
        /// Connects the ears that are detected but not yet connected and then loads per-device
        /// session data. Any exception becomes DeviceNotConnected after logging.
        /// </summary>
        public async Task<CommunicationStatusMessage> ConnectHearingInstrumentsAsync()
        {
            CommunicationStatusMessage result = CommunicationStatusMessage.Success;
            EarSide tempSide = EarSide.None;

            try
            {
                // Removes the already connected ears from the detected ears, so if Left is
                // connected and Both are detected, only Right is worked on below.
                tempSide = DeviceDetect.GetDetectedSide().ReturnExcluding(DeviceConnect.ConnectedSide);

                EarSide binauralOnlySide = EarSide.None;
                // When the remaining side is still binaural while one ear is already connected,
                // only the part not yet connected is used for the network-state cache.
                if (tempSide.IsBinaural() && DeviceConnect.ConnectedSide.IsMonaural())
                {
                    binauralOnlySide = tempSide.ReturnExcluding(DeviceConnect.ConnectedSide);
                }

                // Authentication tokens, cached network state and monitor handlers are all
                // prepared before ConnectAsync, so the connection layer already has the tokens and
                // any lost-connection event during connect is forwarded.
                SetDeviceConnectionAuthenticationTokens(tempSide);
                EarSide cacheTempSide = (binauralOnlySide == EarSide.None) ? tempSide : binauralOnlySide;
                CacheHINetworkState(cacheTempSide);
                AddConnectionMonitorEventHandlers();

                result = await DeviceConnect.ConnectAsync(EarSide.None, EarSide.None, GetSameProductAsSessionSide()).ConfigureAwait(false);

                if (result == CommunicationStatusMessage.Success)
                {
                    // The firmware version is recorded even when a device comes up in DFU mode;
                    // every step inside the following block is skipped for DFU devices.
                    await FirmwareUpdateHandler.SetDeviceFirmwareVersion(tempSide).ConfigureAwait(false);

                    if (!IsAnyConnectedDeviceInDFUMode)
                    {
                        await SaveDeviceFittingBlocks().ConfigureAwait(false);

                        // After the fitting blocks are saved, the session switches to programming
                        // mode and reads consent, PIN code and trial period from the newly
                        // connected ears; lock count and trial-saved date are read only when
                        // lock/unlock is supported.
                        Session.Mode = FittingMode.ProgrammingMode;
                        InitializePatientConsentData(tempSide);
                        InitializeSessionPinCode(tempSide);
                        InitializeSessionPinCodeTrialPeriod(tempSide);
                        if (LockUnlockHandler.IsLockUnlockSupported)
                        {
                            InitializeSessionLockCount(tempSide);
                            InitializePinCodeTrialSaved(tempSide);
                        }

                        // The fitting type is taken from the devices only when both ears are
                        // connected and both match the session's products.
                        if (tempSide.IsBinaural() && DetectedProductSameAsSession(EarSide.Left) && DetectedProductSameAsSession(EarSide.Right))
                        {
                            InitializeSessionFittingType();
                        }

                        // A device can drop out during the steps above; this final check turns
                        // that into DeviceNotConnected even though ConnectAsync succeeded.
                        if (!DeviceConnect.IsConnected())
                        {
                            result = CommunicationStatusMessage.DeviceNotConnected;
                        }
                    }
                }
                else
                {
                    // On a failed connect, monitoring stops for both ears and the per-connection
                    // handlers are removed so no stale lost-connection events are forwarded.
                    DeviceMonitor.Stop(EarSide.Both);
                    ClearConnectionMonitorEventHandlers();
                }
            }
            catch (Exception ex)
            {
                result = CommunicationStatusMessage.DeviceNotConnected;
                CyveZoLogger.Instance.LogException(ex);
            }

            return result;
        }

        /// <summary>
        /// Copies connected device state into the session after a connect or reconnect. side is the
        /// ear being processed, initialFitSide the ears getting a first fit, and readSide the ears
        /// being read from devices. Status changes here skip events; the connection events are
        /// raised once at the end if a device is still connected, otherwise the side is
        /// disconnected.
        /// </summary>
        public async Task SetConnectedProductInformation(EarSide side, EarSide initialFitSide, EarSide readSide, EarSide satisfyUseSessionSide = EarSide.None, bool forceResetAccessories = false)
        {
            var connectedSideTemp = DeviceConnect.ConnectedSide;
            // For a single connected ear this is the other ear, which is marked as connection-lost
            // in the session.
            var lostConnectionSide = DeviceConnect.ConnectedSide.ReturnOppositeSide();

            if (connectedSideTemp != EarSide.None)
            {
                SetActiveProductConnectionStatus(connectedSideTemp, ActiveProductState.Connected, true);
            }

            if (lostConnectionSide != EarSide.None)
            {
                SetActiveProductConnectionStatus(lostConnectionSide, ActiveProductState.ConnectionLost, true);
            }

            // Device ADL data is read when the requested side contains the side the validation
            // reports as having the same serial number, or when it is a read side not flagged as a
            // different device.
            bool readDeviceAdl = (side.ContainsSide(ConnectionValidation.SerialNumberExistsAndSameSide()) || (readSide.ContainsSide(side) && !IsDifferentDeviceForSide(readSide)));

            if (connectedSideTemp.ContainsSide(EarSide.Left))
            {
                SetActiveProductFromDeviceInformation(EarSide.Left);
                SetHearingInstrumentStatus(EarSide.Left);
                if (SatisfyHandler.IsSatisfyEnabled(EarSide.Left))
                {
                    await SatisfyHandler.RefreshGainsAsync(EarSide.Left, DeviceConnect.IsConnected(EarSide.Left), satisfyUseSessionSide);
                }

                bool isLeftFreshInstrument = ConnectionValidation.IsFreshInstrumentOnSide(EarSide.Left);
                if (!initialFitSide.ContainsSide(EarSide.Left) && !isLeftFreshInstrument)
                {
                    SetAccelerometerOptions(EarSide.Left);
                }

                // Calibration and spec file switching runs only on a plain connect, with neither
                // initial fit nor device read in progress.
                if (initialFitSide == EarSide.None && readSide == EarSide.None)
                {
                    SwitchCalibrationAndTechSpecFile(EarSide.Left);
                }

                await SetSessionAdlData(EarSide.Left, initialFitSide, readDeviceAdl).ConfigureAwait(false);
            }

            if (connectedSideTemp.ContainsSide(EarSide.Right))
            {
                SetActiveProductFromDeviceInformation(EarSide.Right);                
                SetHearingInstrumentStatus(EarSide.Right);
                if (SatisfyHandler.IsSatisfyEnabled(EarSide.Right))
                {
                    await SatisfyHandler.RefreshGainsAsync(EarSide.Right, DeviceConnect.IsConnected(EarSide.Right), satisfyUseSessionSide);
                }

                bool isRightFreshInstrument = ConnectionValidation.IsFreshInstrumentOnSide(EarSide.Right);
                if (!initialFitSide.ContainsSide(EarSide.Right) && !isRightFreshInstrument)
                {
                    SetAccelerometerOptions(EarSide.Right);
                }

                if (initialFitSide == EarSide.None && readSide == EarSide.None)
                {
                    SwitchCalibrationAndTechSpecFile(EarSide.Right);
                }

                await SetSessionAdlData(EarSide.Right, initialFitSide, readDeviceAdl).ConfigureAwait(false);
            }

            // Product-level fixes follow the per-ear steps: bimodal validation, CDI name, firmware
            // version and major-version feature filtering, then binaural reconciliation and
            // binaural-only environment sync.
            ValidateDedicatedBimodal();

            UpdateCDIOfActiveProduct(side);
            UpdateFirmwareVersionOfActiveProduct(side);
            FilterFeaturesByMajorVersion(side);

            await SimulationHandler.ReconcileBinauralData(initialFitSide, true);
            await SynchronizeBinauralOnlyEnvironments(side);

            // Session tokens, restrictions, accessories, options and ear-to-ear handling all need
            // a normally running device, so ears in DFU mode skip this whole block.
            if (!IsAnyConnectedDeviceInDFUMode)
            {
                await SetSessionConnectionAuthenticationTokensAsync(side);
                await SetSessionAuthenticationTokenKeyInformationAsync(side);

                // Restrictions are applied only when nothing is being read from the devices.
                if (readSide == EarSide.None)
                {
                    await SessionsHandler.ApplyTsgRestrictions();
                }

                // Have to check accessories as soon as we know which side we are connecting to 
                // because we need to set the AccessoriesFittingStatus on ConnectedSides.
                AccessoriesHandler.CheckResetAccessories(initialFitSide, forceResetAccessories);

                // ResetAccessories relies on the status set by CheckResetAccessories just above;
                // the status is set back to NotSet after this block, so it only applies to this
                // call.
                await ResetAccessories(initialFitSide).ConfigureAwait(false);
                await EvaluateDefeaturedAccessories().ConfigureAwait(false);

                if (AccessoriesHandler.SessionAccessoriesStatus == AccessoriesStatus.TransferFromSession)
                {
                    await AccessoriesHandler.WriteAccessories();
                }

                await EvaluateConnectedDeviceOptions(side);

                if (Session.IsBinaural)
                {
                    // Chooses the single ear whose programs drive the sync: a monaural initial-fit
                    // side first, else a monaural requested side, else None. With no initial fit
                    // and side Left, Left is used.
                    EarSide monauralSideToSyncPrograms = initialFitSide.IsMonaural() ? initialFitSide : side.IsMonaural() ? side : EarSide.None;
                    if (monauralSideToSyncPrograms.IsMonaural())
                    {
                        await ProgramsHandler.SynchronizeBinauralSessionPrograms(monauralSideToSyncPrograms, ProgramMismatchStates.Connect).ConfigureAwait(false);
                    }

                    // Ear-to-ear handling applies only when both products are wireless and have
                    // product stores. If either store lacks support it is turned off and removed
                    // from the device session; otherwise it is turned on for a first fit or
                    // initial fit when it is off.
                    if (Session.RightActiveProduct.ProductStore != null
                        && Session.LeftActiveProduct.ProductStore != null
                        && Session.RightActiveProduct.IsWireless 
                        && Session.LeftActiveProduct.IsWireless) 
                    { 
                        if (!Session.RightActiveProduct.ProductStore.IsE2ESupported || !Session.LeftActiveProduct.ProductStore.IsE2ESupported)
                        {
                            await EarToEarHandler.DisableE2E();
                            DeviceSession?.RemoveE2E();
                        }
                        else
                        {
                            if (!Session.IsEarToEarEnabled
                                && (SessionsHandler.IsFirstFit(EarSide.Both) || initialFitSide != EarSide.None))
                            {
                                await EarToEarHandler.EnableE2E();
                                await EarToEarHandler.UpdateBinauralSessionBinauralFeatures();
                            }
                            else if(side.IsMonaural()
                                    && initialFitSide == EarSide.None
                                    && readSide == EarSide.None
                                    && Session.IsEarToEarEnabled)
                            {
                                //when a monaural side is read with E2E on, we need to sync soft switching names
                                EarToEarHandler.SynchronizeSoftSwitchingNames(side.ReturnOppositeSide());
                            }
                        }
                    }
                }
            }

            // Firmware and serial checks run for every connect, including DFU connections.
            VerifyFirmwareVersionAndSerialNumber(side);

            AccessoriesHandler.SessionAccessoriesStatus = AccessoriesStatus.NotSet;

            if (initialFitSide != EarSide.None)
            {
                // Only an initial fit turns ADL on; a plain reconnect leaves the mode read from
                // the device.
                TurnOnADL();
            }

            SetBimodalPairingState();

            if (DeviceConnect.IsConnected())
            {
                // Streamer names come from the session only when the requested side equals the
                // satisfy session side and no read is in progress; otherwise they are read from
                // the device.
                SetStreamerNamesToSession(initialFitSide, side == satisfyUseSessionSide && readSide == EarSide.None);

                if (initialFitSide != EarSide.None)
                {
                    AccessoriesHandler.ResetNewBleAutoStreamingToDefaultIfNeeded();
                }

                await DefeatureAutoPhonePresetIfNeeded();
                
                EventHandler.RaiseConnectionEstablishedEvent(this, side);
                EventHandler.RaiseConnectionStatusChangedEvent(this, side);
            }
            else
            {
                // Nothing is connected any more, so the side is disconnected in the connection
                // layer and the per-connection monitor handlers are removed.
                await DeviceConnect.DisconnectAsync(side);
                ClearConnectionMonitorEventHandlers();
            }
        }

        /// <summary>
        /// Runs only for binaural sessions; a validation failure is logged as an error and
        /// swallowed so connection continues.
        /// </summary>
        private void ValidateDedicatedBimodal()
        {
            if (Session.IsBinaural)
            {
                try
                {
                    ConnectionValidation.ValidateDedicatedBimodal();
                }
                catch (Exception e)
                {
                    _Logger.Log(e.Message, Category.Error);
                }
            }
        }

        private bool IsDifferentDeviceForSide(EarSide side)
        {
            return SessionsHandler.GetInstrumentConnectionStatus(side).HasFlag(InstrumentConnectionStatus.DeviceDifferentMismatch);
        }

        public void WriteStreamerNames()
        {
            WriteStreamerDeviceNames();
        }

        /// <summary>
        /// For two connected ears, a fresh instrument on either ear makes both ears be treated as
        /// fresh.
        /// </summary>
        internal void SetStreamerNamesToSession(EarSide initialFitSide, bool readingFromSession)
        {
            if (ConnectedSide.IsBinaural())
            {
                var isFreshInstrument = ConnectionValidation.IsFreshInstrumentOnSide(EarSide.Left) || ConnectionValidation.IsFreshInstrumentOnSide(EarSide.Right);
                SetStreamerNamesToSession(EarSide.Left, initialFitSide, isFreshInstrument, readingFromSession);
                SetStreamerNamesToSession(EarSide.Right, initialFitSide, isFreshInstrument, readingFromSession);
            }
            else
            {
                var isFreshInstrument = ConnectionValidation.IsFreshInstrumentOnSide(ConnectedSide);
                SetStreamerNamesToSession(ConnectedSide, initialFitSide, isFreshInstrument, readingFromSession);
            }
        }

        /// <summary>
        /// Decides which streamer names the session keeps for one ear; a binaural side is ignored.
        /// Nothing changes for a fresh instrument that is also flagged as another device.
        /// </summary>
        private void SetStreamerNamesToSession(EarSide side, EarSide initialFitSide, bool isFreshInstrument, bool readingFromSession)
        {
            if (side.IsBinaural())
            {
                return;
            }
            var activeProduct = Session.GetActiveProduct(side) as ActiveProduct;
            if (activeProduct != null)
            {
                var isOtherDevice = SessionsHandler.GetInstrumentConnectionStatus(side).HasFlag(InstrumentConnectionStatus.OtherDevice);
                if (!isOtherDevice || !isFreshInstrument)
                {
                    string[] currentDeviceNames = readingFromSession ? activeProduct.GetStreamersNames() : DeviceSession.GetStreamerDeviceNames(side);
                    string[] validNames = null;
                    bool isDifferentDevice = SessionsHandler.GetInstrumentConnectionStatus(side).HasFlag(InstrumentConnectionStatus.DeviceDifferentMismatch);

                    if (currentDeviceNames != null)
                    {
                        // An initial fit on a non-fresh device gets the default names. Otherwise
                        // the current names are validated and written back to the device only when
                        // validation changed them.
                        if (initialFitSide != EarSide.None && !isFreshInstrument)
                        {
                            validNames = ConnectionValidation.GetDefaultStreamerNames();
                        }
                        else
                        {
                            validNames = ConnectionValidation.ValidateStreamerNames(currentDeviceNames);
                            if (!currentDeviceNames.SequenceEqual(validNames))
                            {
                                DeviceSession.WriteStreamerDeviceNames(side, validNames);
                            }
                        }
                    }
                    else if(isOtherDevice && isDifferentDevice)
                    {
                        validNames = ConnectionValidation.GetDefaultStreamerNames();
                    }

                    activeProduct.SetStreamersNameArray(validNames);
                }
            }
        }

        /// <summary>
        /// Only a binaural session connecting a single ear needs binaural-only environments
        /// synchronized.
        /// </summary>
        private async Task SynchronizeBinauralOnlyEnvironments(EarSide side)
        {
            if (!Session.IsBinaural || !side.IsMonaural())
            {
                return;
            }
            await ProgramsHandler.SynchronizeBinauralOnlyEnvironments(side);
        }

        /// <summary>
        /// Copies identity fields from the detected device into the session product. The flex flag
        /// is recomputed from the ear and product store, unlike SetActiveProductDeviceInformation,
        /// which copies it from the device information.
        /// </summary>
        private void SetActiveProductFromDeviceInformation(EarSide side)
        {
            if (side.ContainsSide(side))
            {
                var deviceInformation = DeviceDetect.GetDeviceInformation(side);
                var activeProduct = SessionsHandler.GetActiveProduct(side);
                if (activeProduct != null)
                {
                    activeProduct.SerialNumber = deviceInformation.SerialNumber;
                    activeProduct.IsFlexDevice = SessionsHandler.IsFlexDevice(activeProduct.EarSide, activeProduct.ProductStore);
                    activeProduct.NetworkAddress = deviceInformation.NetworkAddress;
                    activeProduct.OtherNetworkAddress = deviceInformation.OtherNetworkAddress;
                    activeProduct.PrivateLabel = deviceInformation.PrivateLabel;
                    activeProduct.DeviceIDWithVersion = deviceInformation.DeviceName.ToString();
                    activeProduct.Options = deviceInformation.OptionsForDevice;
                    activeProduct.BleDeviceIdentity = deviceInformation.BleDeviceIdentity;
                }
            }
        }

        private void SetAccelerometerOptions(EarSide side)
        {
            FeaturesHandler.SetAccelerometerOptions(side);
        }

        /// <summary>
        /// A device modification date equal to DateTimeOffset.MinValue marks a fresh instrument;
        /// any other date clears that status.
        /// </summary>
        private void SetHearingInstrumentStatus(EarSide side)
        {
            var dateModified = DeviceSession.GetDateModified(side);
            if (dateModified == DateTimeOffset.MinValue)
            {
                SessionsHandler.SetInstrumentStatus(side, InstrumentStatus.FreshInstrument);
            }
            else
            {
                SessionsHandler.ClearInstrumentStatus(side, InstrumentStatus.FreshInstrument);
            }
        }

        /// <summary>
        /// Binaural sessions turn bimodal pairing off. Otherwise the left ear is used if connected,
        /// else the right, and the session value is settled before it is written to the device.
        /// </summary>
        private void SetBimodalPairingState()
        {
            if (Session.IsBinaural)
            {
                DisableBimodalForBinaural();
            }
            else
            {
                var side = Session.GetConnectedSide().ContainsSide(EarSide.Left) ? EarSide.Left : EarSide.Right;
                SetBimodalInSession(side);
                SetBimodalOnDevice(side);
            }
        }

        /// <summary>
        /// Both session products are set to false, but the device write happens only for ears that
        /// are currently connected.
        /// </summary>
        private void DisableBimodalForBinaural()
        {
            if (!Session.IsBinaural || Session.GetActiveProduct(EarSide.Left) == null || Session.GetActiveProduct(EarSide.Right) == null)
            {
                return;
            }
            Session.GetActiveProduct(EarSide.Left).BimodalPairingEnabled = false;
            if (Session.GetConnectedSide().ContainsSide(EarSide.Left))
            {
                _Logger.Log($"Bimodal:: Binaural Fitting DisableBimodalPairing  - {EarSide.Left} ", Category.Info);
                DeviceSession.DisableBimodalPairing(EarSide.Left);
            }

            Session.GetActiveProduct(EarSide.Right).BimodalPairingEnabled = false;
            if (Session.GetConnectedSide().ContainsSide(EarSide.Right))
            {
                _Logger.Log($"Bimodal:: Binaural Fitting DisableBimodalPairing - {EarSide.Right}", Category.Info);
                DeviceSession.DisableBimodalPairing(EarSide.Right);
            }
        }

        /// <summary>
        /// Works only for a monaural ear in a non-binaural session with a product store, and only
        /// when CanSetFromDevice allows reading the device.
        /// </summary>
        private void SetBimodalInSession(EarSide side)
        {
            if (!side.IsMonaural() || Session.IsBinaural || Session.GetActiveProduct(side)?.ProductStore == null)
            {
                return;
            }
            var activeProduct = Session.GetActiveProduct(side);

            if (CanSetFromDevice(side))
            {
                // A supporting product gets true whether or not the device reports pairing (device
                // off gives the supported default, device on is copied), while a non-supporting
                // product copies the device value.
                if (activeProduct.ProductStore.IsBimodalPairingSupported && !DeviceSession.GetBimodalPairing(side))
                {
                    _Logger.Log($"Bimodal:: SetBimodalInSession - {side} set to default", Category.Info);
                    activeProduct.BimodalPairingEnabled = activeProduct.ProductStore.IsBimodalPairingSupported;
                }
                else
                {
                    activeProduct.BimodalPairingEnabled = DeviceSession.GetBimodalPairing(side);
                    _Logger.Log($"Bimodal:: SetBimodalInSession - {side} set from device to {activeProduct.BimodalPairingEnabled}", Category.Info);
                }
            }
        }

        /// <summary>
        /// Reading from the device requires a connected, non-fresh ear outside auto-fit whose
        /// connection status is None or includes SameDevice.
        /// </summary>
        private bool CanSetFromDevice(EarSide side)
        {
            return ConnectedSide.ContainsSide(side) && !SessionsHandler.IsInAutoFit && !ConnectionValidation.IsFreshInstrumentOnSide(side)
                   && (SessionsHandler.GetInstrumentConnectionStatus(side) == InstrumentConnectionStatus.None
                       || SessionsHandler.GetInstrumentConnectionStatus(side).HasFlag(InstrumentConnectionStatus.SameDevice));
        }

        private void SetBimodalOnDevice(EarSide side)
        {
            if(!side.IsMonaural() || Session.GetActiveProduct(side)?.ProductStore == null)
            {
                return;
            }

            if (Session.GetConnectedSide().ContainsSide(side))
            {
                // Requires BimodalPairingEnabled to hold a value for the side; reading Value of an
                // empty nullable throws InvalidOperationException.
                var state = (side == EarSide.Left) ? Session.LeftActiveProduct.BimodalPairingEnabled.Value : Session.RightActiveProduct.BimodalPairingEnabled.Value;
                _Logger.Log($"Bimodal:: SetBimodalOnDevice {side} Side BimodalPairingEnabled={state}", Category.Info);

                if (state)
                {
                    DeviceSession.EnableBimodalPairing(side);
                }
                else
                {
                    DeviceSession.DisableBimodalPairing(side);
                }
            }
        }

        public Task DefeatureAutoPhonePresetIfNeeded(EarSide side = EarSide.Both)
        {
            // Runs on the thread pool, so the returned task completes after the device calls; each
            // ear is checked separately.
            return Task.Run(() =>
            {
                if (side.ContainsSide(EarSide.Left)
                    && IsAutoPhoneDefeatured(EarSide.Left))
                {
                    DeviceSession.DefeatureAutoPhone(EarSide.Left);
                }

                if (side.ContainsSide(EarSide.Right)
                    && IsAutoPhoneDefeatured(EarSide.Right))
                {
                    DeviceSession.DefeatureAutoPhone(EarSide.Right);
                }
            });
        }

        private bool IsAutoPhoneDefeatured(EarSide side)
        {
            var activeProduct = Session.GetActiveProduct(side);
            // Auto-phone is defeatured for a wireless product whose store does not support it and
            // whose algorithm package is at or above Dooku2.
            return activeProduct?.ProductStore != null
                   && !activeProduct.ProductStore.IsAutoPhoneSupported
                   && activeProduct.ProductStore.IsWireless
                   && activeProduct.ProductStore.AlgoPackage >= AlgoPackage.Dooku2;
        }

        /// <summary>
        /// Recurses once for each ear when given both; for a single ear it stores the detected
        /// receiver's tube length as text in the session.
        /// </summary>
        private void SetActiveProductTubeFeature(EarSide side)
        {
            if (side.IsBinaural())
            {
                SetActiveProductTubeFeature(EarSide.Left);
                SetActiveProductTubeFeature(EarSide.Right);
            }
            else if (side.IsMonaural())
            {
                var receiverData = GetDetectedReceiver(side);
                if (receiverData?.CurrentReceiverData != null)
                {
                    var tubeValue = receiverData.CurrentReceiverData.TubeLength.ToString();
                    SessionsHandler.SetActiveProductTubeValue(side, tubeValue);
                }
            }
        }

        private void InitializePatientConsentData(EarSide side)
        {
            DevicePatientConsent.ReadConsentData(side);
        }

        private void InitializeSessionPinCode(EarSide side)
        {
            if (side.ContainsSide(EarSide.Left))
            {
                IDeviceInfoSpace m_DeviceInfoSpace = DeviceManager.Get<IDeviceInfoSpace>();
                IInfoSpaceDataStorage infoSpaceData = m_DeviceInfoSpace.GetInfoSpaceDataStorage(EarSide.Left);
                // Without info-space storage the PIN code becomes 0; the trial period below
                // likewise becomes 0.
                Session.PinCodeLeft = infoSpaceData != null ? infoSpaceData.PinCode : (short)0;
            }
            if (side.ContainsSide(EarSide.Right))
            {

                IDeviceInfoSpace m_DeviceInfoSpace = DeviceManager.Get<IDeviceInfoSpace>();
                IInfoSpaceDataStorage infoSpaceData = m_DeviceInfoSpace.GetInfoSpaceDataStorage(EarSide.Right);
                Session.PinCodeRight = infoSpaceData != null ? infoSpaceData.PinCode : (short)0;
            }
        }

        private void InitializeSessionPinCodeTrialPeriod(EarSide side)
        {
            if (side.ContainsSide(EarSide.Left))
            {
                IDeviceInfoSpace m_DeviceInfoSpace = DeviceManager.Get<IDeviceInfoSpace>();
                IInfoSpaceDataStorage infoSpaceData = m_DeviceInfoSpace.GetInfoSpaceDataStorage(EarSide.Left);
                Session.PinCodeTrialPeriodLeft = infoSpaceData != null ? infoSpaceData.PinCodePeriod : (byte)0;
            }
            if (side.ContainsSide(EarSide.Right))
            {

                IDeviceInfoSpace m_DeviceInfoSpace = DeviceManager.Get<IDeviceInfoSpace>();
                IInfoSpaceDataStorage infoSpaceData = m_DeviceInfoSpace.GetInfoSpaceDataStorage(EarSide.Right);
                Session.PinCodeTrialPeriodRight = infoSpaceData != null ? infoSpaceData.PinCodePeriod : (byte)0;
            }
        }

        private void InitializeSessionLockCount(EarSide side)
        {
            if (side.ContainsSide(EarSide.Left))
            {
                IDeviceInfoSpace m_DeviceInfoSpace = DeviceManager.Get<IDeviceInfoSpace>();
                IInfoSpaceDataStorage infoSpaceData = m_DeviceInfoSpace.GetInfoSpaceDataStorage(EarSide.Left);

                // Unlike the PIN code, a missing info-space storage leaves the existing session
                // lock count unchanged; the trial-saved date below behaves the same way.
                if (infoSpaceData != null)
                {
                    Session.LockCountLeft = infoSpaceData.LockCount;
                }
            }
            if (side.ContainsSide(EarSide.Right))
            {
                IDeviceInfoSpace m_DeviceInfoSpace = DeviceManager.Get<IDeviceInfoSpace>();
                IInfoSpaceDataStorage infoSpaceData = m_DeviceInfoSpace.GetInfoSpaceDataStorage(EarSide.Right);
                if (infoSpaceData != null)
                {
                    Session.LockCountRight = infoSpaceData.LockCount;
                }
            }
        }

        private void InitializePinCodeTrialSaved(EarSide side)
        {
            if (side.ContainsSide(EarSide.Left))
            {
                IDeviceInfoSpace m_DeviceInfoSpace = DeviceManager.Get<IDeviceInfoSpace>();
                IInfoSpaceDataStorage infoSpaceData = m_DeviceInfoSpace.GetInfoSpaceDataStorage(EarSide.Left);
                if (infoSpaceData != null)
                {
                    Session.PinCodeTrialSavedDateLeft = infoSpaceData.PinCodeTrialSavedDate;
                }
            }
            if (side.ContainsSide(EarSide.Right))
            {
                IDeviceInfoSpace m_DeviceInfoSpace = DeviceManager.Get<IDeviceInfoSpace>();
                IInfoSpaceDataStorage infoSpaceData = m_DeviceInfoSpace.GetInfoSpaceDataStorage(EarSide.Right);
                if (infoSpaceData != null)
                {
                    Session.PinCodeTrialSavedDateRight = infoSpaceData.PinCodeTrialSavedDate;
                }
            }
        }

        private void InitializeSessionFittingType()
        {
            IDeviceInfoSpace m_DeviceInfoSpace = DeviceManager.Get<IDeviceInfoSpace>();
            IInfoSpaceDataStorage infoSpaceDataLeft = m_DeviceInfoSpace.GetInfoSpaceDataStorage(EarSide.Left);
            IInfoSpaceDataStorage infoSpaceDataRight = m_DeviceInfoSpace.GetInfoSpaceDataStorage(EarSide.Right);

            // The session fitting type changes only when both ears' info spaces exist and agree.
            // If both ears are fresh and the session type is still Undefined, the session value
            // stays as it is; in every other case the right ear's value is copied.
            if (infoSpaceDataLeft != null && infoSpaceDataRight != null && infoSpaceDataLeft.FittingType == infoSpaceDataRight.FittingType)
            {
                var isFreshLeft = ConnectionValidation.IsFreshInstrumentOnSide(EarSide.Left);
                var isFreshRight = ConnectionValidation.IsFreshInstrumentOnSide(EarSide.Right);

                var isFreshInstrument = isFreshLeft && isFreshRight;
                if (!isFreshInstrument || Session.FittingType != FittingTypes.Undefined)
                {
                    Session.FittingType = infoSpaceDataRight.FittingType;
                }
            }
        }

        /// <summary>
        /// In a binaural session converted from monaural, both ears are reset when either ear is
        /// flagged NotRead, and none otherwise; any other session passes resetSide through.
        /// </summary>
        private EarSide GetAdlResetSideForBinaural(EarSide side, EarSide resetSide)
        {
            var resetSideLocal = EarSide.None;
            if (Session.IsBinaural && Session.IsMonauralToBinaural)
            {
                var statusRight = SessionsHandler.GetInstrumentConnectionStatus(EarSide.Right);
                var statusLeft = SessionsHandler.GetInstrumentConnectionStatus(EarSide.Left);

                if (statusRight.HasFlag(InstrumentConnectionStatus.NotRead)
                    || statusLeft.HasFlag(InstrumentConnectionStatus.NotRead))
                {
                    resetSideLocal = EarSide.Both;
                }
            }
            else
            {
                resetSideLocal = resetSide;
            }

            return resetSideLocal;
        }

        /// <summary>
        /// Ears without an ADL object are skipped.
        /// </summary>
        private void TurnOnADL()
        {
            var adlLeft = FittingFramework.ADL.GetADL(EarSide.Left);
            var adlRight = FittingFramework.ADL.GetADL(EarSide.Right);

            if (adlLeft != null)
            {
                adlLeft.Mode = ADLMode.On;
            }
            if (adlRight != null)
            {
                adlRight.Mode = ADLMode.On;
            }
        }

        /// <summary>
        /// On success the ears are muted, marked connected with events raised, and accessories are
        /// reset when a reset side was cached earlier. On failure the connection layer records the
        /// loss and the lost ears are marked in the session.
        /// </summary>
        private async Task ReConnectFinal(EarSide side, CommunicationStatusMessage result)
        {
            if (result == CommunicationStatusMessage.Success)
            {
                await MutePostConnect(side).ConfigureAwait(false);

                SetActiveProductConnectionStatus(ConnectedSide, ActiveProductState.Connected, false);
                if (SessionsHandler.CachedResetAccessoriesSide != EarSide.None)
                {
                    await ResetAccessories(EarSide.Both).ConfigureAwait(true);
                }
            }
            else
            {
                await DeviceConnect.LoseConnection(side);
                SetActiveProductConnectionStatus(LostConnectionSide, ActiveProductState.ConnectionLost, false);
            }
        }

        /// <summary>
        /// Checks both ears and reports whether either changed, without raising anything.
        /// </summary>
        public bool AnyReceiversStatusChanged()
        {
            EarSide statusChangedSide = IsReceiverStatusChanged(EarSide.Right);
            statusChangedSide.Include(IsReceiverStatusChanged(EarSide.Left));
            return statusChangedSide != EarSide.None;
        }

        /// <summary>
        /// Same check as AnyReceiversStatusChanged, but it raises the monitor's receiver-status
        /// event for the combined changed ears.
        /// </summary>
        public void VerifyReceiversAfterReconnect()
        {
            EarSide statusChangedSide = IsReceiverStatusChanged(EarSide.Right);
            statusChangedSide.Include(IsReceiverStatusChanged(EarSide.Left));
            
            if(statusChangedSide != EarSide.None)
            {
                DeviceMonitor.RaiseReceiverStatusChangedEvent(statusChangedSide);
            }
        }

        /// <summary>
        /// Only a connected ear whose product supports detectable receivers is checked. Missing
        /// receiver data counts as changed, because both null checks fall to the changed branch.
        /// </summary>
        private EarSide IsReceiverStatusChanged(EarSide receiverSide)
        {
            var resultSide = EarSide.None;
            var receiverSideProduct = Session.GetActiveProduct(receiverSide);

            var receiverSideInformation = DeviceDetect.GetDeviceInformation(receiverSide)?.ReceiverData;
            if (ConnectedSide.ContainsSide(receiverSide) && receiverSideProduct != null && receiverSideProduct.IsDetectableReceiverSupported)
            {
                if(receiverSideInformation?.IsValidReceiverAttached() != true || (receiverSideInformation?.IsReceiverChanged() ?? true))
                {
                    resultSide = receiverSide;
                }
            }

            return resultSide;
        }

        /// <summary>
        /// Looks for the instruments whose serial numbers match the session and reconnects them.
        /// With reconnectConnectionLostDevices the ears in LostConnectionSide are searched;
        /// otherwise any ear not connected but holding both a session product and detected
        /// information is searched.
        /// </summary>
        public async Task<CommunicationStatusMessage> ReconnectAsync(bool reconnectConnectionLostDevices = true, bool reconnectAnyDetected = false)
        {
            CommunicationStatusMessage connectionResult = CommunicationStatusMessage.DeviceNotConnected;
            EarSide side = EarSide.None;
            EarSide resultSide = EarSide.None;

            // Cleared here so that mismatches from an earlier attempt cannot affect this one.
            _SerialNumberMismatchSide = EarSide.None;

            if (reconnectConnectionLostDevices)
            {
                _RightFound = !LostConnectionSide.ContainsSide(EarSide.Right);
                _LeftFound = !LostConnectionSide.ContainsSide(EarSide.Left);
                side = LostConnectionSide;
            }
            else
            {
                // An ear needs no search if it is connected, has no session product or has no
                // detected information. With Left connected and Right holding both a product and
                // detected information, only Right is searched.
                _RightFound = ConnectedSide.ContainsSide(EarSide.Right) || Session.RightActiveProduct == null || DeviceDetect.RightDeviceInformation == null;
                if (!_RightFound)
                {
                    side.Include(EarSide.Right);
                }
                _LeftFound = ConnectedSide.ContainsSide(EarSide.Left) || Session.LeftActiveProduct == null || DeviceDetect.LeftDeviceInformation == null;
                if (!_LeftFound)
                {
                    side.Include(EarSide.Left);
                }
            }

            // Nothing to search: returns DeviceNotConnected without detecting or touching
            // connection state.
            if (side == EarSide.None)
            {
                return connectionResult;
            }

            try
            {
                DeviceDetect.DeviceDetected += Reconnect_DeviceDetected;

                // The previous device information is passed as detection hints; with
                // reconnectAnyDetected both ears' hints are passed even for ears not being
                // searched.
                IDeviceInformation right = (side.ContainsSide(EarSide.Right) || reconnectAnyDetected) ? DeviceDetect.RightDeviceInformation : null;
                IDeviceInformation left = (side.ContainsSide(EarSide.Left) || reconnectAnyDetected) ? DeviceDetect.LeftDeviceInformation : null;

                try
                {
                    // Reads the retry count and timeout from this assembly's .dll.config file; a
                    // missing file section or key leaves the defaults below.
                    Configuration configuration = GetDllConfiguration();
                    AppSettingsSection appSettings = configuration?.AppSettings;

                    int numberOfRetries = 0;
                    // A missing or unparsable retry setting leaves numberOfRetries at 0, because
                    // TryParse sets the output to 0 on failure.
                    int.TryParse(appSettings?.Settings["MultiDetectMaxRetryCount"]?.Value?.ToString(), out numberOfRetries);
                    int timeOutInMilliseconds;
                    // The Duration setting is parsed with invariant culture; if it is missing or
                    // invalid, the timeout is 30000 ms (30 seconds).
                    if (!Int32.TryParse(appSettings?.Settings["Duration"]?.Value?.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out timeOutInMilliseconds))
                    {
                        timeOutInMilliseconds = 30000;
                    }

                    connectionResult = await DeviceDetect.DetectDevicesAsync(right, left, timeOutInMilliseconds, false, true, numberOfRetries).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    CyveZoLogger.Instance.LogException(ex);
                    // The exception is rethrown after logging, and the outer catch turns it into
                    // DeviceNotConnected; the finally detaches the detection callback first.
                    throw;
                }
                finally
                {
                    DeviceDetect.DeviceDetected -= Reconnect_DeviceDetected;
                }

                // In a binaural session with reconnectAnyDetected, the side to connect is rebuilt
                // from what detection actually found, so only Right found gives Right and both
                // found gives Both.
                if (reconnectAnyDetected && SessionsHandler.IsBinaural)
                {
                    side = EarSide.None;
                    if(_RightFound)
                    {
                        side = EarSide.Right;
                    }
                    if(_LeftFound)
                    {
                        side.Include(EarSide.Left);
                    }
                    resultSide = side;
                }
                else
                {
                    // Because && binds tighter than ||, the first condition means both ears were
                    // lost and at least one is still undetected; each of the three cases ends the
                    // attempt as DeviceNotConnected.
                    if (LostConnectionSide == EarSide.Both && (DeviceDetect.LeftDeviceInformation == null || DeviceDetect.RightDeviceInformation == null)
                        || (LostConnectionSide == EarSide.Left && DeviceDetect.LeftDeviceInformation == null)
                        || (LostConnectionSide == EarSide.Right && DeviceDetect.RightDeviceInformation == null)
                        )
                    {
                        connectionResult = CommunicationStatusMessage.DeviceNotConnected;
                        return connectionResult;
                    }

                    // An ear still not found by serial number but holding detected information
                    // means detection reported some other device there, which also ends the
                    // attempt.
                    if ((!_LeftFound && DeviceDetect.LeftDeviceInformation != null) || (!_RightFound && DeviceDetect.RightDeviceInformation != null))
                    {
                        connectionResult = CommunicationStatusMessage.DeviceNotConnected;
                        return connectionResult;
                    }

                    // A lost ear that is now in its charger is not reconnected; clearing the side
                    // leads to the GainsSelectionOutOfSync result below.
                    if (LostConnectionSide == EarSide.Both)
                    {
                        if(DeviceDetect.RightDeviceInformation.IsDeviceCharging || DeviceDetect.LeftDeviceInformation.IsDeviceCharging)
                        {
                            side = EarSide.None;
                        }
                    }
                    else if (LostConnectionSide == EarSide.Left)
                    {
                        if (DeviceDetect.LeftDeviceInformation.IsDeviceCharging == true)
                        {
                            side = EarSide.None;
                        }
                    }
                    else if (LostConnectionSide == EarSide.Right)
                    {
                        if (DeviceDetect.RightDeviceInformation.IsDeviceCharging == true)
                        {
                            side = EarSide.None;
                        }
                    }
                    
                    if(side == EarSide.None)
                    {
                        connectionResult = CommunicationStatusMessage.GainsSelectionOutOfSync;
                        return connectionResult;
                    }                
                }

                // When an ear was not found, any recorded wired serial mismatch (Left, Right or
                // Both) replaces the detection result with HiSerialNumberMismatchMessage.
                if (!_RightFound || !_LeftFound)
                {
                    switch (_SerialNumberMismatchSide)
                    {
                        case EarSide.Right:
                        case EarSide.Left:
                        case EarSide.Both:
                            connectionResult = CommunicationStatusMessage.HiSerialNumberMismatchMessage;
                            break;

                        default:
                            break;
                    }
                }

                if (connectionResult != CommunicationStatusMessage.Success)
                {
                    return connectionResult;
                }

                // A configuration difference stops the reconnect only when a mismatched ear uses a
                // product without detectable receiver support.
                EarSide sideConfigMissmatch = CheckDeviceConfigurationMissmatch(side);
                if (sideConfigMissmatch != EarSide.None && DoesSideContainRegularReceiver(sideConfigMissmatch))
                {
                    _Logger.Log($"Reconnect - Configuration Missmatch for {sideConfigMissmatch}", Category.Debug);
                    connectionResult = CommunicationStatusMessage.SelectedHIsConfigurationsDoNotMatch;
                    return connectionResult;
                }
                // Tokens are set for both ears whatever side is reconnected; each token is still
                // used only when that ear's detected serial matches the session.
                SetDeviceConnectionAuthenticationTokens(EarSide.Both);
                CacheHINetworkState(side);
                AccessoriesHandler.CheckResetAccessories(EarSide.None, false);

                connectionResult = await DeviceConnect.ConnectAsync(EarSide.None, side, side).ConfigureAwait(false);

                // Flex-device price points are re-applied from the session product after
                // ConnectAsync, whatever its result.
                RestorePricePointChanges(EarSide.Both);
                if (reconnectConnectionLostDevices)
                {
                    AccessoriesHandler.UnpairBleAfterReconnectionIfNeeded();
                }
                await AccessoriesHandler.RefreshAccessories().ConfigureAwait(false);
                _Logger.Log($"ConnectedDevice: DeviceConnect.ConnectAsync result={connectionResult}", Category.Info);
                // Any non-success connect result is reported to the caller as DeviceNotConnected.
                if (connectionResult != CommunicationStatusMessage.Success)
                {
                    return CommunicationStatusMessage.DeviceNotConnected;
                }

                if (connectionResult == CommunicationStatusMessage.Success)
                {
                    await FirmwareUpdateHandler.SetDeviceFirmwareVersion(side).ConfigureAwait(false);

                    UpdateCDIOfActiveProduct(side);
                    UpdateFirmwareVersionOfActiveProduct(side);
                    FilterFeaturesByMajorVersion(side);
                }

                if (!IsAnyConnectedDeviceInDFUMode)
                {
                    // Programs restart with the session's current program indices on all connected
                    // ears, and presets are marked offline whether or not the start succeeded.
                    bool programsStarted = await DevicePrograms.StartProgramsAsync(ConnectedSide, CurrentRightProgramIndex, CurrentLeftProgramIndex).ConfigureAwait(false);

                    connectionResult = programsStarted ? CommunicationStatusMessage.Success : CommunicationStatusMessage.DeviceNotConnected;

                    DevicePrograms.MarkProgramsPresetModeOffline(ConnectedSide);
                }

                if (connectionResult != CommunicationStatusMessage.Success)
                {
                    return connectionResult;
                }

                // Monitoring restarts only after the devices are connected and programs are
                // running.
                DeviceMonitor.Start();
            }
            catch (Exception ex)
            {
                connectionResult = CommunicationStatusMessage.DeviceNotConnected;
                CyveZoLogger.Instance.LogException(ex);
            }
            finally
            {
                // Runs for every path inside the try, including early returns and exceptions, so
                // mute or lost-connection handling always matches the final result. A value
                // already returned inside the try is fixed before this block runs, so the DFU
                // override below only changes the result reaching the last return.
                await ReConnectFinal(side, connectionResult).ConfigureAwait(false);

                if (IsAnyConnectedDeviceInDFUMode)
                {
                    _Logger.Log($"ConnectedDevice: {GetConnectedDeviceInDFUModeSide()} Device is connected in DFU mode", Category.Info);
                    connectionResult = CommunicationStatusMessage.DeviceConnectedInDFUMode;
                }
            }
            return connectionResult;
        }

        /// <summary>
        /// notifyStatus marks the ears as connection-lost and, since events are not skipped, raises
        /// the status events.
        /// </summary>
        public async Task DisconnectAsync(EarSide side, bool clearDevices = true, bool notifyStatus = false, bool rebootDevices = true, bool awaitReboot = false)
        {
            await DeviceConnect.DisconnectAsync(side, clearDevices, rebootDevices, awaitReboot).ConfigureAwait(false);
            if (notifyStatus)
            {
                SetActiveProductConnectionStatus(side, ActiveProductState.ConnectionLost);
            }
        }

        public Task Boot(EarSide side)
        {
            return DeviceConnect.Boot(side);
        }

        /// <summary>
        /// Right is handled before Left; ears without detected receiver data are skipped.
        /// </summary>
        public void RejectCurrentRecieverData(EarSide sideToReject)
        {
            foreach (EarSide side in new EarSide[] { EarSide.Right, EarSide.Left })
            {
                if (sideToReject.ContainsSide(side))
                {
                    var receiverData = GetDetectedReceiver(side);
                    if (receiverData != null)
                    {
                        receiverData.RejectCurrentReceiverData();
                    }
                }
            }
        }

        public void UpdateCanConnect()
        {
            SessionsHandler.UpdateCanConnect(true);
        }

        public void VerifyConnectionState() { }

        public void ClearLostConnectionSide()
        {
            DeviceConnect?.ClearLostConnectionSide();
        }

        public void SetPeerId(string peerId)
        {
        }
        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Collects each ear whose connection status shows both OtherDevice and SessionTransfer,
        /// meaning a session is being moved onto another instrument.
        /// </summary>
        private EarSide TransferSessionToInstrumentSide()
        {
            EarSide side = EarSide.None;
            if (IsTransferringSessionToInstrumentSide(EarSide.Right))
            {
                side.Include(EarSide.Right);
            }
            if (IsTransferringSessionToInstrumentSide(EarSide.Left))
            {
                side.Include(EarSide.Left);
            }
            return side;
        }

        private bool IsTransferringSessionToInstrumentSide(EarSide side)
        {
            bool retVal = false;
            // Without the sessions handler, or for a non-monaural side, the answer is false.
            if (SessionsHandler != null && side.IsMonaural())
            {
                InstrumentConnectionStatus status = SessionsHandler.GetInstrumentConnectionStatus(side);
                retVal = status.HasFlag(InstrumentConnectionStatus.OtherDevice) &&
                 status.HasFlag(InstrumentConnectionStatus.SessionTransfer);
            }
            return retVal;
        }

        /// <summary>
        /// Snapshot of each requested ear's network addresses and paired state, taken from
        /// detection before connecting.
        /// </summary>
        public void CacheHINetworkState(EarSide side)
        {
            if (side.ContainsSide(EarSide.Left))
            {
                var leftHiData = DeviceDetect.GetDeviceInformation(EarSide.Left);
                LeftHINetworkAddressCached = leftHiData?.NetworkAddress;
                LeftHIOtherNetworkAddressCached = leftHiData?.OtherNetworkAddress;
                LeftHINetworkPairedStateCached = leftHiData?.NetworkPairedState ?? PairedState.Unassigned;
            }
            if (side.ContainsSide(EarSide.Right))
            {
                var rightHiData = DeviceDetect?.GetDeviceInformation(EarSide.Right);
                RightHINetworkAddressCached = rightHiData?.NetworkAddress;
                RightHIOtherNetworkAddressCached = rightHiData?.OtherNetworkAddress;
                RightHINetworkPairedStateCached = rightHiData?.NetworkPairedState ?? PairedState.Unassigned;
            }
        }

        /// <summary>
        /// Both is split into Right then Left. Only a detected flex device is changed: the session
        /// product's price point is written back through UpdateTechnologyLevel, and a missing
        /// product store makes that a no-op.
        /// </summary>
        private void RestorePricePointChanges(EarSide side = EarSide.Both)
        {
            if (side == EarSide.None)
            {
                return;
            }

            if (side == EarSide.Both)
            {
                RestorePricePointChanges(EarSide.Right);
                RestorePricePointChanges(EarSide.Left);
                return;
            }

            var deviceInformation = GetDeviceInformation(side);

            if (side.IsMonaural() && (deviceInformation?.IsFlexDevice ?? false))
            {
                var activeProduct = Session.GetActiveProduct(side);
                UpdateTechnologyLevel(side, activeProduct?.ProductStore);
            }                   
        }

        /// <summary>
        /// Options are evaluated left before right, each awaited in turn.
        /// </summary>
        private async Task EvaluateConnectedDeviceOptions(EarSide side)
        {            
            if (side.ContainsSide(EarSide.Left))
            {
                await FittingFramework.Features.EvaluateActiveProductOptions(EarSide.Left);
            }
            if (side.ContainsSide(EarSide.Right))
            {
                await FittingFramework.Features.EvaluateActiveProductOptions(EarSide.Right);
            }
        }

        /// <summary>
        /// Fitting blocks are created on the device for each connected ear, right first, each
        /// awaited before the next.
        /// </summary>
        private async Task SaveDeviceFittingBlocks()
        {
            if (DeviceConnect.ConnectedSide.ContainsSide(EarSide.Right))
            {
                await DeviceSession.CreateFittingBlock(EarSide.Right, false).ConfigureAwait(false);
            }
            if (DeviceConnect.ConnectedSide.ContainsSide(EarSide.Left))
            {
                await DeviceSession.CreateFittingBlock(EarSide.Left, false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Only wireless-capable sessions handle accessories. The second condition reads
        /// ResetAccessories, or a reset side with any status other than KeepAccessoriesAsIs,
        /// because &amp;&amp; binds tighter than ||.
        /// </summary>
        private async Task ResetAccessories(EarSide resetSide)
        {
            if (SessionsHandler.IsWirelessSupported)
            {
                if (AccessoriesHandler.SessionAccessoriesStatus == AccessoriesStatus.TransferFromSession)
                {
                    // For two connected ears the left ear's status stands for the session;
                    // accessories are unpaired only when that ear is both another device and a
                    // different device.
                    var side = (ConnectedSide.IsBinaural()) ? EarSide.Left : ConnectedSide;
                    var statusSide = SessionsHandler.GetInstrumentConnectionStatus(side);
                    bool transferSessionAccessories = statusSide.HasFlag(InstrumentConnectionStatus.OtherDevice) && statusSide.HasFlag(InstrumentConnectionStatus.DeviceDifferentMismatch);

                    if (transferSessionAccessories)
                    {
                        AccessoriesHandler.UnpairAccessoriesIfNeeded();
                    }

                    if (ConnectedSide is not EarSide.None && SessionsHandler.IsOneSideConnectedOneSideSimulated())
                    {
                        await AccessoriesHandler.RefreshAccessories().ConfigureAwait(true);
                    }
                }
                else if (AccessoriesHandler.SessionAccessoriesStatus == AccessoriesStatus.ResetAccessories ||
                    resetSide != EarSide.None && AccessoriesHandler.SessionAccessoriesStatus != AccessoriesStatus.KeepAccessoriesAsIs)
                {
                    await AccessoriesHandler.ResetAccessories().ConfigureAwait(true);

                    // The reset side is cached so ReConnectFinal can repeat the reset after a
                    // later reconnect.
                    SessionsHandler.CachedResetAccessoriesSide = resetSide;
                }
                else
                {
                    // With no transfer or reset, accessories are loaded from the fitting block and
                    // refreshed when any ear is connected.
                    await AccessoriesHandler.GetAccessoriesFromFittingBlock().ConfigureAwait(true);
                    if (ConnectedSide is not EarSide.None)
                    {
                        await AccessoriesHandler.RefreshAccessories().ConfigureAwait(true);
                    }
                }
            }
        }

        /// <summary>
        /// Program index 1 is the post-connect default; an ear already on 1 is not set again.
        /// </summary>
        public void SetCurrentProgramIndexPostConnect(EarSide side)
        {
            if (side.ContainsSide(EarSide.Right) && CurrentRightProgramIndex != 1)
            {
                SetCurrentProgramIndex(EarSide.Right, 1);
            }

            if (side.ContainsSide(EarSide.Left) && CurrentLeftProgramIndex != 1)
            {
                SetCurrentProgramIndex(EarSide.Left, 1);
            }
        }

        /// <summary>
        /// Programs restart only on ears running a DFS program, so with none running the result is
        /// true without a restart. Muting depends on success, while presets are marked offline in
        /// every case.
        /// </summary>
        public async Task<bool> StartProgramsPostConnect(EarSide side)
        {
            bool success = true;

            var dfsRunningSide = DevicePrograms.GetDFSProgramRunningSide();
            if (!dfsRunningSide.IsNoEars())
            {
                success = await DevicePrograms.StartProgramsAsync(dfsRunningSide, CurrentRightProgramIndex, CurrentLeftProgramIndex);
            }

            if (success)
            {
                await MutePostConnect(side).ConfigureAwait(false);
            }
            DevicePrograms.MarkProgramsPresetModeOffline(side);

            return success;
        }

        /// <summary>
        /// A connected ear is marked connected without events; any other ear is marked lost with
        /// events and then disconnected in the connection layer.
        /// </summary>
        public async Task SetSessionConnectionStatus(EarSide side)
        {
            if (DeviceConnect.ConnectedSide.ContainsSide(side))
            {
                SetActiveProductConnectionStatus(side, ActiveProductState.Connected, true);
            }
            else
            {
                SetActiveProductConnectionStatus(side, ActiveProductState.ConnectionLost, false);
                await DeviceConnect.DisconnectAsync(side);
            }
        }

        /// <summary>
        /// Writes the session's streamer names to each connected ear.
        /// </summary>
        private void WriteStreamerDeviceNames()
        {
            if (ConnectedSide.IsBinaural())
            {
                WriteStreamerNamesMonauralSide(EarSide.Left);
                WriteStreamerNamesMonauralSide(EarSide.Right);
            }
            else
            {
                WriteStreamerNamesMonauralSide(Session.GetConnectedSide());
            }
        }

        private void WriteStreamerNamesMonauralSide(EarSide side)
        {
            var activeProduct = Session.GetActiveProduct(side) as ActiveProduct;
            if (activeProduct != null)
            {
                string[] currentDeviceNames = activeProduct.GetStreamersNames();
                DeviceSession.WriteStreamerDeviceNames(side, currentDeviceNames);
            }
        }

        private async Task MutePostConnect(EarSide side)
        {
            if (!IsAnyConnectedDeviceInDFUMode)
            {
                // Dooku (ME) devices always start is mute mode - don't need to application mute
                if (side.ContainsSide(EarSide.Left) && DeviceSession.IsDooku1OrLater(EarSide.Left))
                {
                     DevicePrograms.SetMuted(side, false);
                }

                if (side.ContainsSide(EarSide.Right) && DeviceSession.IsDooku1OrLater(EarSide.Right))
                {
                    DevicePrograms.SetMuted(side, false);
                }

                // Sets the muted state on the device for the whole requested side after the
                // per-ear adjustments above.
                await DeviceSession.SetMutedStateAsync(side, true, false).ConfigureAwait(true);
            }
        }

        private async Task EvaluateDefeaturedAccessories()
        {
            // Unsupported accessories are disabled for every communication device except
            // IronWireless.
            if (CurrentCommunicationDevice != CommunicationDeviceTypes.IronWireless)
            {
                await AccessoriesHandler.DisableUnsupportedAccessories(EarSide.Both).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Fetches the current authentication token from each wireless ear's device and stores it
        /// on the session product, right before left.
        /// </summary>
        private async Task SetSessionConnectionAuthenticationTokensAsync(EarSide side)
        {
            if (side.ContainsSide(EarSide.Right) && Session.RightActiveProduct != null && Session.RightActiveProduct.IsWireless)
            {
                var ap = Session.RightActiveProduct;
                ap.ConnectionAuthenticationToken = await DeviceConnect.GetAuthenticationTokenAsync(EarSide.Right).ConfigureAwait(false);
            }
            if (side.ContainsSide(EarSide.Left) && Session.LeftActiveProduct != null && Session.LeftActiveProduct.IsWireless)
            {
                var ap = Session.LeftActiveProduct;
                ap.ConnectionAuthenticationToken = await DeviceConnect.GetAuthenticationTokenAsync(EarSide.Left).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Hands each ear's stored authentication token to the connection layer, taken from the
        /// session product or else from the host's session information. The token is passed only
        /// when the detected serial number equals the session serial; otherwise null is passed so a
        /// mismatched device gets no stored token.
        /// </summary>
        private void SetDeviceConnectionAuthenticationTokens(EarSide side)
        {
            if (side.ContainsSide(EarSide.Right))
            {
                var authenticationTokenRight = this.Session?.RightActiveProduct?.ConnectionAuthenticationToken
                                               ?? HostHandler.RightSessionInformation.DeviceInformation?.AuthenticationToken;
                var serialNumberRight = SessionsHandler.GetSerialNumber(EarSide.Right);
                if (DeviceDetect.RightDeviceInformation?.SerialNumber == serialNumberRight)
                {
                    DeviceConnect.SetAuthenticationToken(EarSide.Right, authenticationTokenRight);
                }
                else
                {
                    DeviceConnect.SetAuthenticationToken(EarSide.Right, null);
                }
            }
            if (side.ContainsSide(EarSide.Left))
            {
                var authenticationTokenLeft = this.Session?.LeftActiveProduct?.ConnectionAuthenticationToken
                                              ?? HostHandler.LeftSessionInformation.DeviceInformation?.AuthenticationToken;
                var serialNumberLeft = SessionsHandler.GetSerialNumber(EarSide.Left);
                if (DeviceDetect.LeftDeviceInformation?.SerialNumber == serialNumberLeft)
                {
                    DeviceConnect.SetAuthenticationToken(EarSide.Left, authenticationTokenLeft);
                }
                else
                {
                    DeviceConnect.SetAuthenticationToken(EarSide.Left, null);
                }
            }
        }

        private bool ShouldRemoveStreamerPrograms()
        {
            bool remove = false;
            // True when either existing session product is non-wireless.
            if ((Session.LeftActiveProduct != null && !Session.LeftActiveProduct.IsWireless) || (Session.RightActiveProduct != null && !Session.RightActiveProduct.IsWireless))
            {
                remove = true;
            }

            return remove;
        }

        /// <summary>
        /// Changes state only if some requested ear's product has a state other than the new one.
        /// In a binaural session, an ear in DFU, ConnectedDFU or ConnectionLost is rewritten as
        /// ConnectedDFU when the other ear is Connected and as DFU otherwise, so a lost left ear
        /// beside a connected right ear becomes ConnectedDFU.
        /// </summary>
        private void SetActiveProductConnectionStatus(EarSide side, ActiveProductState state, bool skipEvent = false)
        {
            if (IsStateChanged(side, state))
            {
                if (side.ContainsSide(EarSide.Right))
                {
                    if (Session.RightActiveProduct != null)
                    {
                        Session.RightActiveProduct.SetConnectionStatus(state);
                    }
                }

                if (side.ContainsSide(EarSide.Left))
                {
                    if (Session.LeftActiveProduct != null)
                    {
                        Session.LeftActiveProduct.SetConnectionStatus(state);
                    }
                }

                if (Session.IsBinaural)
                {
                    if (Session.LeftActiveProduct.State == ActiveProductState.DFU || Session.LeftActiveProduct.State == ActiveProductState.ConnectedDFU || Session.LeftActiveProduct.State == ActiveProductState.ConnectionLost)
                    {
                        if (Session.RightActiveProduct.State == ActiveProductState.Connected)
                        {
                            Session.LeftActiveProduct.SetConnectionStatus(ActiveProductState.ConnectedDFU);
                        }
                        else
                        {
                            Session.LeftActiveProduct.SetConnectionStatus(ActiveProductState.DFU);
                        }
                    }
                    if (Session.RightActiveProduct.State == ActiveProductState.DFU || Session.RightActiveProduct.State == ActiveProductState.ConnectedDFU || Session.RightActiveProduct.State == ActiveProductState.ConnectionLost)
                    {
                        if (Session.LeftActiveProduct.State == ActiveProductState.Connected)
                        {
                            Session.RightActiveProduct.SetConnectionStatus(ActiveProductState.ConnectedDFU);
                        }
                        else
                        {
                            Session.RightActiveProduct.SetConnectionStatus(ActiveProductState.DFU);
                        }
                    }
                }

                // Connect and read availability are refreshed after every state change, before any
                // event is raised.
                UpdateCanConnect();
                SessionsHandler.UpdateCanReadDevice();

                if (!skipEvent)
                {
                    if (state == ActiveProductState.Connected)
                    {
                        EventHandler.RaiseConnectionEstablishedEvent(this, side);
                    }
                    EventHandler.RaiseConnectionStatusChangedEvent(this, side);
                }
            }
        }

        /// <summary>
        /// Ears with no session product are ignored, so a side whose products are all missing
        /// reports no change and SetActiveProductConnectionStatus does nothing.
        /// </summary>
        private bool IsStateChanged(EarSide side, ActiveProductState state)
        {
            bool isChanged = false;
            if (side.ContainsSide(EarSide.Right))
            {
                if (Session.RightActiveProduct != null)
                {
                    isChanged |= (state != Session.RightActiveProduct.State);
                }
            }

            if (side.ContainsSide(EarSide.Left))
            {
                if (Session.LeftActiveProduct != null)
                {
                    isChanged |= (state != Session.LeftActiveProduct.State);
                }
            }
            return isChanged;
        }

        /// <summary>
        /// Copies identity fields from the given device information, including its own flex flag,
        /// onto a monaural ear's session product.
        /// </summary>
        private void SetActiveProductDeviceInformation(EarSide side, IDeviceInformation deviceInfo)
        {
            if (side.IsMonaural())
            {
                var activeProduct = Session.GetActiveProduct(side) as ActiveProduct;
                if (activeProduct != null)
                {
                    activeProduct.SerialNumber = deviceInfo.SerialNumber;
                    activeProduct.IsFlexDevice = deviceInfo.IsFlexDevice;
                    activeProduct.NetworkAddress = deviceInfo.NetworkAddress;
                    activeProduct.OtherNetworkAddress = deviceInfo.OtherNetworkAddress;
                    activeProduct.PrivateLabel = deviceInfo.PrivateLabel;
                    activeProduct.DeviceIDWithVersion = deviceInfo.DeviceName.ToString();
                    activeProduct.Options = deviceInfo.OptionsForDevice;
                    activeProduct.BleDeviceIdentity = deviceInfo.BleDeviceIdentity;
                }
            }
        }

        /// <summary>
        /// Runs the per-ear update for right then left.
        /// </summary>
        private void SetSessionDeviceInformation()
        {
            SetSessionDeviceInformation(EarSide.Right);
            SetSessionDeviceInformation(EarSide.Left);
        }

        private void SetSessionDeviceInformation(EarSide side)
        {
            if (side.IsMonaural())
            {
                var deviceInformation = DeviceDetect.GetDeviceInformation(side);
                if (deviceInformation != null)
                {
                    // Set active product serial number and network address.
                    SetActiveProductDeviceInformation(side, deviceInformation);

                    var dateModified = DeviceSession.GetDateModified(side);
                    if (dateModified == DateTimeOffset.MinValue)
                    {
                        SessionsHandler.SetInstrumentStatus(side, InstrumentStatus.FreshInstrument);
                    }
                    else
                    {
                        SessionsHandler.ClearInstrumentStatus(side, InstrumentStatus.FreshInstrument);
                    }
                }
            }
        }

        /// <summary>
        /// For each wireless ear whose detected serial matches the session, the fitting session
        /// token is read and stored. A failure is swallowed only when the product's algorithm
        /// package name is "D1", and then the product's session key is left unchanged. Any other
        /// failure is rethrown, so the left ear is not processed after a right-ear failure.
        /// </summary>
        private async Task SetSessionAuthenticationTokenKeyInformationAsync(EarSide side)
        {
            _Logger.Log("SetSessionAuthenticationTokenKeyInformation started", Category.Debug);
            bool isBD1error = false;

            if (side.ContainsSide(EarSide.Right) && CanSetAuthenticationToken(EarSide.Right))
            {
                IActiveProduct tempAP = Session.RightActiveProduct;
                
                try
                {
                    Session.RightSessionAuthenticationKey = await DeviceConnect.GetFittingSessionTokenAsync(EarSide.Right).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    CyveZoLogger.Instance.LogException(ex);
                    isBD1error = tempAP.ProductStore.AlgoPackageName == "D1";
                    _Logger.Log("        Is Dooku device: " + isBD1error.ToString(), Category.Debug);
                    if (!isBD1error)
                    {
                        throw;
                    }
                }
                if (!isBD1error)
                {
                    tempAP.FittingSessionKey = Session.RightSessionAuthenticationKey?.ToString();
                    _Logger.Log($"Session.RightSessionAuthenticationKey is set to {((Session.RightSessionAuthenticationKey == null) ? "null" : "a value")}", Category.Debug);
                }
            }
            if (side.ContainsSide(EarSide.Left) && CanSetAuthenticationToken(EarSide.Left))
            {
                // The flag is cleared so a swallowed right-ear failure does not skip storing the
                // left key.
                isBD1error = false;
                IActiveProduct tempAP = Session.LeftActiveProduct;
                
                try
                {
                    Session.LeftSessionAuthenticationKey = await DeviceConnect.GetFittingSessionTokenAsync(EarSide.Left).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    CyveZoLogger.Instance.LogException(ex);
                    isBD1error = tempAP.ProductStore.AlgoPackageName == "D1";
                    _Logger.Log("          Is Dooku device: " + isBD1error.ToString(), Category.Debug);
                    if (!isBD1error)
                    {
                        throw;
                    }
                }

                if (!isBD1error)
                {
                    tempAP.FittingSessionKey = Session.LeftSessionAuthenticationKey?.ToString();
                    _Logger.Log($"Session.LeftSessionAuthenticationKey is set to {((Session.LeftSessionAuthenticationKey == null) ? "null" : "a value")}", Category.Debug);
                }
            }
            _Logger.Log("SetSessionAuthenticationTokenKeyInformation ended", Category.Debug);
        }

        /// <summary>
        /// Fills session ADLs from host data, creating missing ones and marking them Host-sourced.
        /// The change event still reports HI as its source.
        /// </summary>
        internal void SetSessionAdlDataFromHost(EarSide side)
        {
            if (side.ContainsSide(EarSide.Right))
            {
                if (Session.RightADL == null)
                {
                    Session.RightADL = new ADL(EarSide.Right);
                }
                SetADLDataToSessionFromHost(Session.RightADL as ADL, EarSide.Right);
            }

            if (side.ContainsSide(EarSide.Left))
            {
                if (Session.LeftADL == null)
                {
                    Session.LeftADL = new ADL(EarSide.Left);
                }
                SetADLDataToSessionFromHost(Session.LeftADL as ADL, EarSide.Left);
            }

            var adlEventArgs = new ADLEventArgs
            {
                Side = side,
                Source = ADLSourceType.HI
            };

            EventHandler.RaiseADLChanged(this, adlEventArgs);
        }

        private void SetADLDataToSessionFromHost(ADL adl, EarSide side)
        {
            if (adl != null)
            {
                adl.SourceType = ADLSourceType.Host;
                SetPlatform(adl);
                SetProgramsAndObservations(side);
            }
        }

        /// <summary>
        /// Resets the device ADL first when a reset side is given and no ear is in DFU mode. An
        /// existing session ADL is kept only when device data will be read; otherwise a fresh ADL
        /// replaces it.
        /// </summary>
        internal async Task SetSessionAdlData(EarSide side, EarSide resetAdlSide = EarSide.None, bool readDeviceAdl = false)
        {
            bool isInDfuMode = IsAnyConnectedDeviceInDFUMode;
            _Logger.Log($"Connection Handler - SetSessionAdlData in DFU Mode {isInDfuMode}", Category.Debug);
            if (resetAdlSide != EarSide.None && !isInDfuMode)
            {
                await DeviceSession.ResetAdl(resetAdlSide, false).ConfigureAwait(false);
            }
            // With one ear connected and one simulated, the simulated ear's ADL is replaced and
            // excluded below; the comparison is against the whole requested side, so side Right
            // with Right simulated skips the right ear.
            EarSide simulatedSideIfOneConnected = (SessionsHandler.IsOneSideConnectedOneSideSimulated()) ? SessionsHandler.GetSimulatedSide() : EarSide.None;

            if (SessionsHandler.IsOneSideConnectedOneSideSimulated())
            {
                ResetAdlSimulatedSide(simulatedSideIfOneConnected);
            }
            
            if (side.ContainsSide(EarSide.Right) && side != simulatedSideIfOneConnected)
            {
                if (Session.RightADL == null || !readDeviceAdl)
                {
                    Session.RightADL = new ADL(EarSide.Right);
                }
                SetADLDataToSession(Session.RightADL as ADL, EarSide.Right, resetAdlSide, readDeviceAdl);
            }

            if (side.ContainsSide(EarSide.Left) && side != simulatedSideIfOneConnected)
            {
                if (Session.LeftADL == null || !readDeviceAdl)
                {
                    Session.LeftADL = new ADL(EarSide.Left);
                }
                SetADLDataToSession(Session.LeftADL as ADL, EarSide.Left, resetAdlSide, readDeviceAdl);
            }

            var adlEventArgs = new ADLEventArgs
            {
                Side = side,
                Source = ADLSourceType.HI
            };

            EventHandler.RaiseADLChanged(this, adlEventArgs);
        }

        /// <summary>
        /// Gives the simulated ear a new empty ADL in the session, chosen by the new ADL's side.
        /// </summary>
        private void ResetAdlSimulatedSide(EarSide simulatedSideIfOneConnected)
        {
            if (simulatedSideIfOneConnected.IsMonaural())
            {
                IADL currentADL = simulatedSideIfOneConnected == EarSide.Left ? Session.LeftADL : Session.RightADL;
                currentADL = new ADL(simulatedSideIfOneConnected);
                if (currentADL.Side == EarSide.Left)
                {
                    Session.LeftADL = currentADL;
                }
                else
                {
                    Session.RightADL = currentADL;
                }
            }
        }

        /// <summary>
        /// Marks the ADL as device-sourced, sets its algorithm package, optionally loads device
        /// values, then recalculates programs and observations for the ear.
        /// </summary>
        private void SetADLDataToSession(ADL adl, EarSide side, EarSide resetAdlSide = EarSide.None, bool readDeviceAdl = false)
        {
            if (adl != null)
            {
                adl.SourceType = ADLSourceType.HI;
                SetPlatform(adl);
                if (readDeviceAdl)
                {
                    SetADLFromDevice(adl, resetAdlSide, side);
                }
                SetProgramsAndObservations(side);
            }
        }

        private void SetProgramsAndObservations(EarSide side)
        {
            Session.SetProgramsForADL(side);
            Session.CalculateObservations();
        }

        private void SetPlatform(ADL adl)
        {
            // The right product is used when Right or Both is connected, the left only when just
            // Left is connected; with nothing connected the ADL's algorithm package is left
            // unchanged.
            IProduct product = ConnectedSide == EarSide.Right || ConnectedSide == EarSide.Both ? Session.RightActiveProduct?.ProductStore : ConnectedSide == EarSide.Left ? Session.LeftActiveProduct?.ProductStore : null;
            if (product != null)
            {
                adl.AlgoPackage = product.AlgoPackage;
            }
        }

        private void SetADLFromDevice(ADL adl, EarSide resetAdlSide, EarSide side)
        {
            // A connected ear takes reset date and mode from its info space and keeps current
            // values if there is none; an unconnected ear gets MinValue and Off.
            if (ConnectedSide.ContainsSide(side))
            {
                IDeviceInfoSpace m_DeviceInfoSpace = DeviceManager?.Get<IDeviceInfoSpace>();
                IInfoSpaceDataStorage infoSpaceData = m_DeviceInfoSpace?.GetInfoSpaceDataStorage(side);
                if (infoSpaceData != null)
                {
                    adl.ResetDate = infoSpaceData.ADLResetDate.LocalDateTime;
                    adl.Mode = (ADLMode)(int)infoSpaceData.ADLState;
                }
            }
            else
            {
                adl.ResetDate = DateTimeOffset.MinValue.LocalDateTime;
                adl.Mode = ADLMode.Off;
            }

            // Raw data is loaded as Base64 only for an active ADL on an ear not being reset; an
            // Off or reset ADL gets empty raw data and keeps its old load date.
            if (adl.Mode != ADLMode.Off && !resetAdlSide.ContainsSide(side))
            {
                byte[] rawAdlData = DeviceSession.GetRawAdlData(side);
                if (rawAdlData != null)
                {
                    adl.RawData = Convert.ToBase64String(rawAdlData);
                }

                adl.LastLoadDate = DateTime.Now;
            }
            else
            {
                adl.RawData = string.Empty;
            }
        }

        /// <summary>
        /// True only for a single ear with a wireless session product whose serial number equals
        /// the detected device's.
        /// </summary>
        private bool CanSetAuthenticationToken(EarSide side)
        {
            bool result = false;

            if (side.IsMonaural())
            {
                var deviceInfo = DeviceDetect.GetDeviceInformation(side);
                var activeProduct = Session.GetActiveProduct(side) as ActiveProduct;

                result = activeProduct != null && activeProduct.IsWireless && deviceInfo != null
                         && deviceInfo.SerialNumber == activeProduct.SerialNumber;
            }

            return result;
        }

        /// <summary>
        /// Maps a failure to a message: a consent timeout becomes ConsentReadTimedOutMessage. On
        /// wireless links, a phone-paired device gives BondingIssue before a timed-out device gives
        /// ConsentReadTimedOutMessage, and everything else stays DeviceNotConnected.
        /// </summary>
        private CommunicationStatusMessage GetConnectionErrorCommunicationMessage(CommunicationStatusMessage message = CommunicationStatusMessage.DeviceNotConnected)
        {
            CommunicationStatusMessage result = CommunicationStatusMessage.DeviceNotConnected;

            if (message == CommunicationStatusMessage.ConsentTimedOutMessage)
            {
                result = CommunicationStatusMessage.ConsentReadTimedOutMessage;
            }
            else
            {
                if (DeviceCommunication.IsWireless)
                {
                    var rightDevice = GetDeviceInformation(EarSide.Right);
                    var leftDevice = GetDeviceInformation(EarSide.Left);

                    if ((rightDevice != null && rightDevice.IsPhonePairedNotConnectible) || (leftDevice != null && leftDevice.IsPhonePairedNotConnectible))
                    {
                        result = CommunicationStatusMessage.BondingIssue;
                    }
                    else if ((rightDevice != null && rightDevice.IsTimedOutNotConnectible) || (leftDevice != null && leftDevice.IsTimedOutNotConnectible))
                    {
                        result = CommunicationStatusMessage.ConsentReadTimedOutMessage;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Collects ears whose detected configuration differs from the session's; ears with no
        /// detected information never count as mismatched.
        /// </summary>
        private EarSide CheckDeviceConfigurationMissmatch(EarSide side)
        {
            var sideMissmatch = EarSide.None;

            if (side != EarSide.None)
            {
                if (side.ContainsSide(EarSide.Right))
                {
                    var right = DeviceDetect.GetDeviceInformation(EarSide.Right);
                    if (right != null && right.CurrentConfiguration != SessionsHandler.GetCurrentDeviceConfiguration(EarSide.Right))
                    {
                        sideMissmatch.Include(EarSide.Right);
                    }
                }
                if (side.ContainsSide(EarSide.Left))
                {
                    var left = DeviceDetect.GetDeviceInformation(EarSide.Left);
                    if (left != null && left.CurrentConfiguration != SessionsHandler.GetCurrentDeviceConfiguration(EarSide.Left))
                    {
                        sideMissmatch.Include(EarSide.Left);
                    }
                }
            }

            return sideMissmatch;
        }

        /// <summary>
        /// True when a given ear's session product does not support detectable receivers; a session
        /// product must exist for every ear in the side.
        /// </summary>
        private bool DoesSideContainRegularReceiver(EarSide side)
        {
            return ((side.ContainsSide(EarSide.Right) && !this.Session.RightActiveProduct.IsDetectableReceiverSupported) ||
               (side.ContainsSide(EarSide.Left) && !this.Session.LeftActiveProduct.IsDetectableReceiverSupported));
        }

        /// <summary>
        /// Builds the config path from the calling assembly's name plus ".dll.config".
        /// GetCallingAssembly resolves to the assembly of the method that called this one.
        /// </summary>
        private Configuration GetDllConfiguration()
        {
            var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = Assembly.GetCallingAssembly().GetName().Name + ".dll.config" };
            var configuration = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
            return configuration;
        }

        /// <summary>
        /// Applies only to a single ear whose product is a custom device at algorithm package
        /// Dooku2 or later. With the Allison option the calibration name comes from
        /// SimulationHandler and the alternate spec file is used; otherwise it comes from the
        /// device configuration map.
        /// </summary>
        private void SwitchCalibrationAndTechSpecFile(EarSide side)
        {
            if (!side.IsMonaural())
            {
                return;
            }
            IActiveProduct product = Session.GetActiveProduct(side);
            if(product?.ProductStore?.IsCustomDevice() != true || product.ProductStore.AlgoPackage < AlgoPackage.Dooku2)
            {
                return;
            }

            string deviceCalibrationName;
            if (product.HasDeviceOption(DeviceOptions.Allison))
            {
                deviceCalibrationName = SimulationHandler.SwitchCalibrationPowerLevel(product.ProductStore.CurrentDeviceConfig);
                SessionsHandler.SwitchSpecFile(product, true);
            }
            else
            {
                deviceCalibrationName = DeviceSession.DeviceConfigurationMap[product.ProductStore.CurrentDeviceConfig];
                SessionsHandler.SwitchSpecFile(product, false);
            }
            // The calibration name is written to the main program's DeviceCalibrationSetup
            // property; a missing program or property skips the write.
            var setupProperty = DevicePrograms.GetMainProgram(side)?.GetProperty("DeviceCalibrationSetup");
            setupProperty?.Set(deviceCalibrationName);
        }

        private void UpdateCDIOfActiveProduct(EarSide side)
        {
            if (side == EarSide.None)
            {
                return;
            }
            // Both is split into Left then Right, and None does nothing.
            if (side == EarSide.Both)
            {
                UpdateCDIOfActiveProduct(EarSide.Left);
                UpdateCDIOfActiveProduct(EarSide.Right);
                return;
            }

            var product = Session.GetActiveProduct(side) as ActiveProduct;
            if (product != null)
            {
                var deviceInformation = DeviceDetect.GetDeviceInformation(side);
                // The CDI is chosen by the detected major version, 0 when nothing is detected; if
                // no CDI exists for that major version, the lowest-major CDI is used and a warning
                // is logged.
                var majorVersion = deviceInformation?.DeviceName.Version.Major ?? 0;
                var latestCdiVersion = product.ProductStore.GetLatestCDIForMajorVersion(majorVersion);
                if (latestCdiVersion == null)
                {
                    _Logger.Log($"CDI:: CDI for {side} instrument {product.Name} with major version={majorVersion} not found", Category.Warning);
                    latestCdiVersion = product.ProductStore.GetLowestMajorVersionCDI();
                }

                _Logger.Log($"CDI:: Update CDI for {side} instrument {product.Name}: {latestCdiVersion}", Category.Info);
                product.CurrentCDIName = latestCdiVersion.ToString();
            }
        }

        private void UpdateFirmwareVersionOfActiveProduct(EarSide side)
        {
            if (side == EarSide.None)
            {
                return;
            }
            if (side == EarSide.Both)
            {
                UpdateFirmwareVersionOfActiveProduct(EarSide.Left);
                UpdateFirmwareVersionOfActiveProduct(EarSide.Right);
                return;
            }

            var product = Session.GetActiveProduct(side) as ActiveProduct;
            if (product != null)
            {
                // Null when no firmware handler or version is available.
                product.FirmwareVersion = FirmwareUpdateHandler?.GetDeviceFirmwareVersion(side)?.ToString();
            }
        }

        private void VerifyFirmwareVersionAndSerialNumber(EarSide side)
        {
            SessionsHandler.VerifyFirmwareVersionAndSerialNumber(side);
        }

        private void FilterFeaturesByMajorVersion(EarSide side)
        {
            SessionsHandler.FilterFeaturesByMajorVersion(side);
        }

        /// <summary>
        /// Event handlers must return void; exceptions are caught inside the awaited method, so
        /// none escape this wrapper.
        /// </summary>
        private async void Reconnect_DeviceDetected(object sender, IDeviceInformation deviceInfo)
        {
            await Reconnect_DeviceDetectedAsync(deviceInfo);
        }

        /// <summary>
        /// Matches each detected device to an unfound ear by serial number. Over wireless, the
        /// device's reported ear is ignored, so a device can be assigned to whichever ear's serial
        /// it matches.
        /// </summary>
        private async Task Reconnect_DeviceDetectedAsync(IDeviceInformation deviceInfo)
        {
            try
            {
                var isWireless = DeviceCommunication.IsWireless;
                if (!_RightFound)
                {
                    if (isWireless || deviceInfo.ConnectedSide == EarSide.Right)
                    {
                        if (SessionsHandler.GetSerialNumber(EarSide.Right) == deviceInfo.SerialNumber)
                        {
                            _RightFound = true;
                            DeviceDetect.SetDeviceInformation(EarSide.Right, deviceInfo);
                        }
                    }

                    // Only wired detections on the same ear with a different serial are recorded
                    // as mismatches; wireless detections never are.
                    if (!isWireless && deviceInfo.ConnectedSide == EarSide.Right && SessionsHandler.GetSerialNumber(EarSide.Right) != deviceInfo.SerialNumber)
                    {
                        _SerialNumberMismatchSide.Include(EarSide.Right);
                    }
                }

                if (!_LeftFound)
                {
                    if (isWireless || deviceInfo.ConnectedSide == EarSide.Left)
                    {
                        if (SessionsHandler.GetSerialNumber(EarSide.Left) == deviceInfo.SerialNumber)
                        {
                            _LeftFound = true;
                            DeviceDetect.SetDeviceInformation(EarSide.Left, deviceInfo);
                        }
                    }

                    if (!isWireless && deviceInfo.ConnectedSide == EarSide.Left && SessionsHandler.GetSerialNumber(EarSide.Left) != deviceInfo.SerialNumber)
                    {
                        _SerialNumberMismatchSide.Include(EarSide.Left);
                    }
                }

                // Over wireless, detection stops early once both ears are found; wired detection
                // runs to its own end.
                if (_RightFound && _LeftFound && isWireless)
                {
                    await StopDetectionAsync().ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        /// <summary>
        /// Removing a handler that is not attached does nothing, so this is safe to call
        /// repeatedly.
        /// </summary>
        private void ClearConnectionMonitorEventHandlers()
        {
            if (DeviceMonitor != null)
            {
                DeviceMonitor.LostConnectionEvent -= MonitorLostConnectionEvent;
                DeviceMonitor.HearingInstrumentInChargerEvent -= DeviceMonitor_HearingInstrumentInChargerEvent;
                DeviceMonitor.SignalStrengthChangedEvent -= MonitorSignalStrengthChangedEvent;
                DeviceMonitor.BatteryLevelChangedEvent -= MonitorBatteryLevelChangedEvent;
                DeviceMonitor.LowBatteryEvent -= MonitorLowBatteryEvent;
                DeviceMonitor.ReceiverStatusChangedEvent -= MonitorLostReceiverStatusEvent;
            }
        }

        private void MonitorCommunicationDeviceAdded(object sender, string communicationDeviceName)
        {
            EventHandler.RaiseCommunicationDeviceAdded(this, communicationDeviceName);
        }

        private void MonitorCommunicationDeviceRemoved(object sender, string communicationDeviceName)
        {
            EventHandler.RaiseCommunicationDeviceRemoved(this, communicationDeviceName);
        }

        private void AddConnectionMonitorEventHandlers()
        {
            // Clears first so repeated connects do not attach each handler twice.
            ClearConnectionMonitorEventHandlers();
            DeviceMonitor.LostConnectionEvent += MonitorLostConnectionEvent;
            DeviceMonitor.HearingInstrumentInChargerEvent += DeviceMonitor_HearingInstrumentInChargerEvent;
            DeviceMonitor.SignalStrengthChangedEvent += MonitorSignalStrengthChangedEvent;
            DeviceMonitor.BatteryLevelChangedEvent += MonitorBatteryLevelChangedEvent;
            DeviceMonitor.LowBatteryEvent += MonitorLowBatteryEvent;
            DeviceMonitor.ReceiverStatusChangedEvent += MonitorLostReceiverStatusEvent;
        }

        private void MonitorUIStatusChangeEvent(object sender, bool isLocked)
        {
            EventHandler.RaiseUIStatusChanged(this, isLocked);
        }

        private void MonitorTAWrappedActionEvent(object sender, bool isLocked)
        {
            EventHandler.RaiseTAWrappedAction(this, isLocked);
        }

        private void MonitorRemoteChannelStatusChangedEvent(object sender, RemoteChannelStatus status)
        {
            EventHandler.RaiseRemoteChannelStatusChanged(this, status);
        }

        private void MonitorLostReceiverStatusEvent(object sender, EarSide side)
        {
            EventHandler.RaiseReceiverStatusChangedEvent(this, side);
        }

        private void MonitorLostConnectionEvent(object sender, EarSide side)
        {
            // The session is marked lost, with events, before the override or default lost event
            // is raised.
            SetActiveProductConnectionStatus(side, ActiveProductState.ConnectionLost);

            var connectionLostEvent = ConnectionLostEventOverride;
            if (connectionLostEvent != null)
            {
                connectionLostEvent(side);
            }
            else
            {
                EventHandler.RaiseConnectionLostEvent(this, side);
            }
            EventHandler.RaiseConnectionStatusChangedEvent(this, side);
        }

        private void DeviceMonitor_HearingInstrumentInChargerEvent(object sender, EarSide side)
        {
            EventHandler.RaiseHearingInstrumentInChargerEvent(this, side);
        }

        private void MonitorLowBatteryEvent(object sender, EarSide side)
        {
            EventHandler.RaiseLowBatteryEvent(this, side);
        }

        private void MonitorSignalStrengthChangedEvent(object sender, SignalStrengthEventArgs e)
        {
            EventHandler.RaiseSignalStrengthChanged(this, e);
        }

        private void MonitorBatteryLevelChangedEvent(object sender, BatteryLevelEventArgs e)
        {
            EventHandler.RaiseBatteryLevelChangedEvent(this, e);
        }

        private void OnDeviceDetected(object sender, IDeviceInformation e)
        {
            // Wraps the detected device information in EventArgs for the framework event.
            EventHandler.RaiseDeviceDetectedEvent(this, new EventArgs<IDeviceInformation>(e));
        }

        private void DeviceCommunication_CommunicationDeviceChanged(object sender, CommunicationDeviceTypes e)
        {            
            // The original sender is passed through, not this handler.
            EventHandler.RaiseCommunicationDeviceChanged(sender, e);
        }

        private void DeviceCommunication_DeviceDataReceived(object sender, object e)
        {
            // A payload of another type arrives as null event arguments.
            EventHandler.RaiseDeviceDataReceived(sender, e as DataReceivedEventArgs);
        }

        /// <summary>
        /// Detaches the long-lived subscriptions and the connection monitor handlers, then clears
        /// the services. Later calls that use null-conditional access then do nothing, while calls
        /// that use a service directly would fail.
        /// </summary>
        public override void Dispose()
        {
            if (DeviceCommunication != null)
            {            
                DeviceCommunication.CommunicationDeviceChanged -= DeviceCommunication_CommunicationDeviceChanged;
            }

            DeviceMonitor.CommunicationDeviceAdded -= MonitorCommunicationDeviceAdded;
            DeviceMonitor.CommunicationDeviceRemoved -= MonitorCommunicationDeviceRemoved;
            ClearConnectionMonitorEventHandlers();
            if (DeviceMonitor != null)
            {
                DeviceMonitor.UIStatusChangedEvent -=  MonitorUIStatusChangeEvent;
                DeviceMonitor.RemoteChannelStatusChangedEvent -= MonitorRemoteChannelStatusChangedEvent;
                DeviceMonitor.TAWrappedActionEvent -= MonitorTAWrappedActionEvent;
            }
            DeviceConnect = null;
            DeviceDetect = null;
            DevicePrograms = null;
            DeviceMonitor = null;
            DeviceSession = null;
            DeviceAccessories = null;
            DeviceCommunication = null;
            base.Dispose();
        }

        /// <summary>
        /// Works for a single ear with current receiver data: accepts it on the device and stores
        /// its tube length as text in the session.
        /// </summary>
        public void AcceptReplacedReceiverData(EarSide side)
        {
            if (side.IsMonaural())
            {
                var deviceReceiverInformation = GetDeviceInformation(side)?.ReceiverData;
                if (deviceReceiverInformation?.CurrentReceiverData != null)
                {
                    deviceReceiverInformation.AcceptReceiverData();
                    var tubeValue = deviceReceiverInformation.CurrentReceiverData.TubeLength.ToString();
                    SessionsHandler.SetActiveProductTubeValue(side, tubeValue);
                }
            }
        }

        /// <summary>
        /// Reads DeviceId from the communicator by reflection (null if absent) and sets the current
        /// device directly, without the changed event raised by SetSelectedCommunicationDevice.
        /// Access values are forwarded only when DeviceManager is the concrete DeviceManager type.
        /// </summary>
        public async Task SetDeviceAccessValues(object deviceCommunicator, object leftNode, object rightNode)
        {
            DeviceCommunication.UpdateCommunicationDeviceMonitor();

            var deviceId = deviceCommunicator.GetType().GetProperty("DeviceId")?.GetValue(deviceCommunicator)?.ToString();
            CurrentCommunicationDevice = DeviceManager.Get<IDeviceCommunication>().GetDeviceType(deviceId);

            await ((DeviceManager as DeviceManager)?.SetDeviceAccessValues(deviceCommunicator, leftNode, rightNode) ?? Task.CompletedTask);
        }

        public void SetFittingSession(object fittingSession)
        {
            (DeviceManager as DeviceManager)?.SetFittingSession(fittingSession);
        }

        /// <summary>
        /// Forwarded only when DeviceManager is the concrete DeviceManager type; otherwise nothing
        /// happens.
        /// </summary>
        public void SetTelririaValues(string peerId, bool isGenerated)
        {
            var rsd = DeviceManager as DeviceManager;
            rsd?.SetTelririaValues(peerId, isGenerated);
        }
        
        private void LogFittingDongleVersion(Task<FittingDongleVersionInfo> versionTask)
        {
            // Result blocks until the task completes and rethrows a task failure wrapped in
            // AggregateException.
            FittingDongleVersionInfo fittingDongleVerInfo = versionTask.Result;

            if (fittingDongleVerInfo.IsFittingDongleAccessible)
            {
                _Logger.Log($"Fitting Dongle Version: {fittingDongleVerInfo.Version}", Category.Debug);
            }
            else
            {
                _Logger.Log(fittingDongleVerInfo.ErrorMessage, Category.Warning);
            }
        }
        #endregion Private methods
    }
}
