/*
 * Links the fitting framework to a patient host. On load it reads the patient, audiograms, notes
 * and a stored FittingDataFactory from the IHost and rebuilds per-ear state from that factory. On
 * save it serializes the session's active products and extra data into a new factory for
 * Host.Save. Per-ear stored state lives in two ExistingSessionInformation objects that the load,
 * CanLoadFromHost, save and getter methods all read and write. LoadFromHost must run first: it
 * snapshots notes, audiograms and real-ear curves, then starts LoadHostSessionData in the
 * background, and LoadFittingDataToSession later applies the stored products with undo/redo
 * suspended. For an INoahHost, host events are forwarded and the switch-patient and disconnect
 * callbacks block on an AutoResetEvent until a Signal method supplies the answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingAPI.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.HostData;
using CyveZo.Fuse2.HostData.FittingDataSerialization;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse2.UndoRedoService.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Analytics;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.XPlatform.HardwareExtensions;
using CyveZo.XPlatform.Helpers;


namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
   /// <summary>
   /// Several bodies run inside Task.Run or on host callback threads, so the session, the two
   /// ExistingSessionInformation objects and the baseline fields below can be touched from more
   /// than one thread.
   /// </summary>
   internal class FittingAPIHostHandler : FittingAPIBase, IFittingAPIHostHandler
    {
        #region Constants

        /// <summary>
        /// Appended to a flex device's model name in SaveToHost, so a model name M is sent to the
        /// host as "M (FLEX)".
        /// </summary>
        private const string _FlexString = " (FLEX)";
        #endregion

        #region Private Fields

        /// <summary>
        /// Shared by both INoahHost callbacks: each callback blocks on WaitOne until
        /// SignalNoahSwitchPatientAccepted or SignalNoahDisconnectAccepted calls Set. Because it
        /// auto-resets, one Set releases one waiter. A Set with no waiter stays pending, so the
        /// next WaitOne returns at once.
        /// </summary>
        private readonly AutoResetEvent _Waiter = new AutoResetEvent(false);
        /// <summary>
        /// Read once in the constructor; when it is null, the Suspend and Resume calls in
        /// LoadFittingDataToSession are skipped.
        /// </summary>
        private readonly IUndoRedoService _UndoRedoService;
        private readonly DRANOZA.Fitting.Preferences.IPreferenceService _PreferenceService;
        /// <summary>
        /// Baselines for IsHostDirty: these four hold the values last read from or written to the
        /// host by LoadFromHost and SaveToHost, and the session's current values are compared
        /// against them.
        /// </summary>
        private string _HostSessionNotes = string.Empty;
        private string _HostSessionNotesSubject = string.Empty;
        private string _HostPatientNote = string.Empty;
        /// <summary>
        /// Starts at DateTime.MinValue rather than null, so before any load a patient NextVisitDate
        /// that is set already counts as a change in IsHostDirty.
        /// </summary>
        private DateTime? _HostNextVisitDate = DateTime.MinValue;
        private IHost _Host;
        /// <summary>
        /// Set only by IsHostAvailable; once InitializeHost has succeeded, the host is not
        /// initialized again.
        /// </summary>
        private bool _IsInitialized;

        /// <summary>
        /// Written by a Signal method on one thread and read by the blocked callback on another
        /// after _Waiter releases it; volatile keeps the waiting thread from reading a stale cached
        /// value.
        /// </summary>
        private volatile bool _IsSwitchPatientAccepted;
        private volatile bool _IsDisconnectAccepted;

        /// <summary>
        /// Snapshot of the four real-ear curves taken in LoadFromHost, in the order RECDLeft,
        /// RECDRight, REUGLeft, REUGRight. UpdateAnyMissingRemSide indexes it by that order, so the
        /// two must stay in step.
        /// </summary>
        private List<RealEarMeasurementData> _CopyOfRem;

        /// <summary>
        /// The sides are fixed here; most code picks one of the two by comparing with EarSide.Left
        /// and treats any other side as right.
        /// </summary>
        private readonly ExistingSessionInformation _LeftSessionInformation = new ExistingSessionInformation { Side = EarSide.Left };
        private readonly ExistingSessionInformation _RightSessionInformation = new ExistingSessionInformation { Side = EarSide.Right };
        #endregion

        #region AppCoordinator stuff

        /// <summary>
        /// The same instance is passed to DataStructureHelper in the constructor, so audiogram work
        /// done by either goes through one helper.
        /// </summary>
        private HostAudiogramHelper HostAudiogramHelper { get; set; }

        private XmlHostDataStructureHelper DataStructureHelper { get; set; }
        #endregion

        #region Private Properties




        private IDeviceSession DeviceSession { get; set; }
        private IDeviceConnect DeviceConnect { get; set; }
        #endregion

        #region Public Properties

        public IHost Host
        {
            get => _Host;
            set => _Host = value;
        }

        #endregion
        #region Internal property required by FittingAPIConnection
        /// <summary>
        /// These resolve through FittingFramework on every access. The as casts give null when
        /// FittingFramework is null or the handler is of another type, and only some call sites
        /// guard against that with ?.
        /// </summary>
        private IFittingAPISimulationHandler SimulationHandler => FittingFramework?.Simulation;
        private FittingAPISessionPropertiesHandler SessionHandler => FittingFramework?.SessionProperties as FittingAPISessionPropertiesHandler;
        private FittingAPIFittingRuleHandler FittingRuleHandler => FittingFramework?.FittingRuleHandler as FittingAPIFittingRuleHandler;
        private FittingAPIPhysicalPropertiesHandler PhysicalPropertyHandler => FittingFramework?.PhysicalPropertiesHandler as FittingAPIPhysicalPropertiesHandler;
        private FittingAPIConnectionHandler ConnectionHandler => FittingFramework?.Connection as FittingAPIConnectionHandler;
        private FittingAPISpeechInNoiseConverterHandler SpeechInNoiseHandler => FittingFramework?.SpeechInNoiseConverterHandler as FittingAPISpeechInNoiseConverterHandler;
        #endregion

        #region Timestamp Properties

        /// <summary>
        /// Three of the timestamps forward to the session, while TimestampHostData is kept on this
        /// handler; SaveToHost writes both this one and Session.TimestampHostData so they agree
        /// after a save.
        /// </summary>
        public DateTimeOffset? TimestampHIDataLeft { get => Session.TimestampHIDataLeft; set => Session.TimestampHIDataLeft = value; }
        public DateTimeOffset? TimestampHIDataRight { get => Session.TimestampHIDataRight; set => Session.TimestampHIDataRight = value; }
        public DateTimeOffset? TimestampHostData { get; set; }
        public DateTimeOffset? TimestampSave { get => Session.TimestampSave; set => Session.TimestampSave = value; }
        #endregion

        #region Fitting Data

        /// <summary>
        /// Each read calls Host.HasValidFittingSession again; with no host it yields an already
        /// completed false task.
        /// </summary>
        public Task<bool> HasFittingData => Host?.HasValidFittingSession() ?? Task.FromResult(false);

        /// <summary>
        /// True when either stored side's product is legacy, even if the other side holds a
        /// non-legacy product.
        /// </summary>
        public bool HasLegacyFittingData => RightSessionInformation.Product != null && RightSessionInformation.Product.IsLegacy ||
                                            LeftSessionInformation.Product != null && LeftSessionInformation.Product.IsLegacy;

        #endregion


        /// <summary>
        /// Caches a successful initialization. A failed InitializeHost leaves _IsInitialized false
        /// so the next call retries, and with no host the result is false.
        /// </summary>
        public async Task<bool> IsHostAvailable()
        {
            if (Host is not null && _IsInitialized) return true;

            var initHost = await (Host?.InitializeHost() ?? Task.FromResult(false));

            _IsInitialized = initHost;
            return initHost;
        }

        public IExistingSessionInformation LeftSessionInformation => _LeftSessionInformation;

        public IExistingSessionInformation RightSessionInformation => _RightSessionInformation;

        /// <summary>
        /// IsHostLoading is true only during the main body of LoadFromHost and is also cleared in
        /// ProcessSessionFittingDataFactory. IsHostLoaded becomes true only when the background
        /// LoadHostSessionData finishes, which can be well after LoadFromHost returns.
        /// </summary>
        public bool IsHostLoading { get; internal set; }

        public bool IsHostLoaded { get; internal set; }

        /// <summary>
        /// These expose the host copies built by LoadAudiograms or set by SaveToHost, not
        /// necessarily the working session audiograms.
        /// </summary>
        public IAudiogram AudiogramLeft => Session.HostLeftAudiogram;

        public IAudiogram AudiogramRight => Session.HostRightAudiogram;

        public IProgram LeftDummyProgram { get; set; }

        public IProgram RightDummyProgram { get; set; }

        public bool HasCloudSession => Session.HasCloudSession();


        #region Constructor

        /// <summary>
        /// Resolves the device session and connect services and builds the XML helper from them.
        /// Event and callback wiring is left to Initialize, so Initialize must be called before
        /// INoahHost events or callbacks reach this handler.
        /// </summary>
        internal FittingAPIHostHandler(IHost host,
            DRANOZA.Fitting.Preferences.IPreferenceService preferenceService,
            FittingFrameWorkAPI fittingFrameworkAPI
        )
            : base(fittingFrameworkAPI)
        {

            Host = host;
            _PreferenceService = preferenceService;
            // The device services are fetched once here and reused for the handler's lifetime.
            DeviceSession = DeviceManager.Get<IDeviceSession>();
            DeviceConnect = DeviceManager.Get<IDeviceConnect>();
            HostAudiogramHelper = new HostAudiogramHelper();
            // The helper receives the same preference service, device session and audiogram helper
            // as this handler.
            DataStructureHelper = new XmlHostDataStructureHelper(fittingFrameworkAPI, DeviceSession, HostAudiogramHelper, preferenceService);
            _UndoRedoService = FittingFramework?.UndoRedoService;
        }
        #endregion

        #region Implicit interface implementation
        #region IFittingAPIHostHandler

        public override void Initialize()
        {
            // The base initialization runs first, then host events and callbacks are wired. Each
            // extra call to Initialize adds another subscription to the same host events.
            base.Initialize();

            SetupNoahEvents();
            SetupNoahCallback();
        }

        /// <summary>
        /// Gets the current patient's ID.
        /// Depending on the Host this can be various places. In Noah4, 
        /// it will be the Id field. In Diolog it will be Patient Info from Selected Patient
        /// </summary>
        /// <returns>The Patient Id</returns>
        public Task<long> GetCurrentPatientId() => Host.GetCurrentPatientId();

        /// <summary>
        /// Never throws: a missing host yields false, and any exception from the host is logged and
        /// turned into false.
        /// </summary>
        public async Task<bool> SelectTransparently(long patientId, long sessionId, Guid? guid, DateTimeOffset? sessionDateTime)
        {
            var result = false;
            try
            {
                var res = await (_Host?.SelectTransparently(patientId, sessionId, guid, sessionDateTime) ?? Task.FromResult(false));
                result = res;
            }
            catch (Exception e)
            {
                CyveZoLogger.Instance.LogException(e);
                result = false;
            }
            return result;
        }

        #region LoadFittingDataToSession

        /// <summary>
        /// Applies the stored data in Session.FittingDataFactory to the live session. side limits
        /// which ears' stored products are deserialized; the other three sides are passed on to the
        /// Others processing and to InitializeSessionFromActiveProducts. The result is Success
        /// unless the simulation initialization returns otherwise or a step throws, in which case
        /// the exception is logged and Failure is returned.
        /// </summary>
        public async Task<CommunicationStatusMessage> LoadFittingDataToSession(EarSide side = EarSide.Both,
            EarSide satisfyUseSessionSide = EarSide.None, EarSide useInstrumentAudiogramSide = EarSide.None,
            EarSide useSessionAudiogramSide = EarSide.None)
        {
            var result = CommunicationStatusMessage.Success;

            // Runs on a thread-pool thread via Task.Run; it shares state with the caller only
            // through the session and the captured result variable.
            async Task DoWerk()
            {
                // Note that we wrap the whole thing in one big try/catch so we
                // don't attempt to do half the steps necessary to get things updated

                if (Session?.Patient != null)
                {
                    // Cloud product info is cleared before anything is loaded, so values held from
                    // earlier do not carry into this load.
                    Session.Patient.CloudProductInfoRight = null;
                    Session.Patient.CloudProductInfoLeft = null;
                }

                // Fitting rules are reinitialized before any stored product is deserialized or
                // applied.
                FittingRuleHandler.Initialize();

                // The new-format path runs only when the factory is a FittingDataFactory and at
                // least one stored side has a non-legacy product. Otherwise only legacy audiograms
                // and the host timestamp are read.
                var factory = Session.FittingDataFactory as FittingDataFactory;
                if (factory != null &&
                    (RightSessionInformation.Product != null && !RightSessionInformation.Product.IsLegacy ||
                     LeftSessionInformation.Product != null && !LeftSessionInformation.Product.IsLegacy))
                {
                    ActiveProduct apLeft = null, apRight = null;
                    // A side is deserialized only when side includes it and the factory holds an
                    // XML element for it, so apRight and apLeft stay null for other sides.
                    if (side.ContainsSide(EarSide.Right) && factory.RightProductElement != null)
                    {
                        apRight = factory.RightProductElement.FromXElement<ActiveProduct>();

                        //Add using features serialization data
                        var ventValue = apRight.VentFeatureValue;
                        PhysicalPropertyHandler?.UpdateVentFeatureValueAttributes(ventValue);

                        //Update the Activeproduct with current data obtained via device connect. This is mandatory for new noah-connected patients.
                        UpdateInformationFromConnectedProduct(apRight, Session.RightActiveProduct as ActiveProduct);

                        // The CROS/BiCROS mode comes from the Others block, not from the product
                        // XML; factory.FittingData must be non-null here or this line throws, and
                        // the outer catch then reports Failure.
                        apRight.CrosBiCrosMode = factory.FittingData.Others.RightCrosBiCrosMode;
                    }

                    if (side.ContainsSide(EarSide.Left) && factory.LeftProductElement != null)
                    {
                        apLeft = factory.LeftProductElement.FromXElement<ActiveProduct>();

                        //Add using features serialization data
                        var ventValue = apLeft.VentFeatureValue;
                        PhysicalPropertyHandler?.UpdateVentFeatureValueAttributes(ventValue);

                        //Update the Activeproduct with current data obtained via device connect. This is mandatory for new noah-connected patients.
                        UpdateInformationFromConnectedProduct(apLeft, Session.LeftActiveProduct as ActiveProduct);

                        apLeft.CrosBiCrosMode = factory.FittingData.Others.LeftCrosBiCrosMode;
                    }

                    // Pairs the two stored states. When one side is Disconnected and the other was
                    // marked Connecting by UpdateInformationFromConnectedProduct, the disconnected
                    // side is set to Connected. For example right Disconnected with left
                    // Connecting sets right to Connected; both Disconnected, or both Connecting,
                    // are left unchanged.
                    if (apLeft != null && apRight != null)
                    {
                        if (apRight.State == ActiveProductState.Disconnected && apLeft.State == ActiveProductState.Connecting)
                        {
                            apRight.SetConnectionStatus(ActiveProductState.Connected);
                        }
                        else if (apRight.State == ActiveProductState.Connecting && apLeft.State == ActiveProductState.Disconnected)
                        {
                            apLeft.SetConnectionStatus(ActiveProductState.Connected);
                        }
                        apLeft.CrosBiCrosMode = factory.FittingData.Others.LeftCrosBiCrosMode;
                        apRight.CrosBiCrosMode = factory.FittingData.Others.RightCrosBiCrosMode;
                    }

                    // Existing active products for the requested sides are cleared before
                    // InitializeSessionFromActiveProducts installs the stored ones below.
                    Session.ClearActiveProducts(side, false);

                    // Others is processed before the active products are initialized, passing on
                    // which sides should take the instrument or the session audiogram.
                    if (factory.FittingData != null)
                    {
                        await DataStructureHelper.ProcessOthersElement(factory.FittingData.Others, useInstrumentAudiogramSide, useSessionAudiogramSide);
                        DataStructureHelper.ProcessQuestions(factory.FittingData.Questions);
                    }

                    // The initialization task is stored on the simulation handler first, so it can
                    // also be awaited through SimulationHandler. It is awaited here only after the
                    // CROS transmitter sides are set.
                    SimulationHandler.ActiveProductsInitialized = SimulationHandler.InitializeSessionFromActiveProducts(apRight, apLeft, satisfyUseSessionSide);

                    // For CrossCore fittings, each side whose stored mode is Transmitter is made
                    // the transmitter. If both are stored as Transmitter, SetTxSide is called for
                    // right and then left.
                    if (Session.FittingType == FittingTypes.CrossCore)
                    {
                        if (RightSessionInformation?.CrosBiCrosMode == CrosBiCrosModes.Transmitter)
                            await (FittingFramework.CrosBiCrosHandler?.SetTxSide(EarSide.Right, true) ?? Task.CompletedTask);
                        if (LeftSessionInformation?.CrosBiCrosMode == CrosBiCrosModes.Transmitter)
                            await (FittingFramework.CrosBiCrosHandler?.SetTxSide(EarSide.Left, true) ?? Task.CompletedTask);
                    }

                    // dboSessionReadTask is the same task just stored on SimulationHandler.
                    var dboSessionReadTask = SimulationHandler.ActiveProductsInitialized;

                    // This await yields the overall result of the load, replacing the initial
                    // Success.
                    result = await dboSessionReadTask;

                    // side2 starts as None, and IncludeIf is given Left when apLeft exists and
                    // Right when apRight exists, so it records which sides were actually
                    // deserialized.
                    var side2 = EarSide.None;
                    EarSideExtentions.IncludeIf(ref side2, () => apLeft != null, EarSide.Left);
                    EarSideExtentions.IncludeIf(ref side2, () => apRight != null, EarSide.Right);

                    // Ensure receiver data will be correctly set when status changed from undefined (=true in DeviceSession/Device_Receiver_detection_available)
                    if ((ConnectionHandler.ConnectedSide.ReturnOppositeSide()).ReturnIntersecting(side2) != 0)
                    {
                        // Receiver data is restored only when the side returned by
                        // ReturnOppositeSide for the connected side intersects side2 with a
                        // non-zero result.
                        await SetReceiverDataFromOthers(factory.FittingData.Others, side2);
                    }

                    // When the session is binaural but ear-to-ear is not available, E2E properties
                    // are switched off on each side that has device information.
                    if (BinauralWithE2EOff())
                    {
                        DisableE2EProperties();
                    }
                }
                else
                {
                    // Legacy path: no product is installed. Only the legacy audiograms in Others
                    // are loaded for each legacy side, and the in-situ flags decide how each one
                    // is treated.
                    bool insituUsedLeft = false;
                    bool insituUsedRight = false;
                    if (factory != null && factory.FittingData != null && factory.FittingData.Others != null)
                    {
                        // The in-situ flags are read only when factory, FittingData and Others all
                        // exist; otherwise both stay false.
                        insituUsedLeft = DataStructureHelper.IsInsituUsedInHostSession(factory.FittingData.Others.InSituSettings, EarSide.Left);
                        insituUsedRight = DataStructureHelper.IsInsituUsedInHostSession(factory.FittingData.Others.InSituSettings, EarSide.Right);
                    }

                    if (factory != null && factory.FittingData != null)
                    {
                        // Only legacy sides whose factory has an Others block get their legacy
                        // audiogram loaded.
                        if (RightSessionInformation.Product != null && RightSessionInformation.Product.IsLegacy && factory.FittingData.Others != null)
                        {
                            ProcessLegacyOtherAudiogram(EarSide.Right, factory, insituUsedRight);
                        }

                        if (LeftSessionInformation.Product != null && LeftSessionInformation.Product.IsLegacy && factory.FittingData.Others != null)
                        {
                            ProcessLegacyOtherAudiogram(EarSide.Left, factory, insituUsedLeft);
                        }
                    }

                    // The host timestamp travels as a question with ID HostFittingTimestamp; when
                    // it is missing, Session.TimestampHostData keeps its previous value.
                    var questionTimeStampForHostFitting = (factory?.FittingData?.Questions?.Question?.FirstOrDefault(q => q.ID == "HostFittingTimestamp"));
                    if (questionTimeStampForHostFitting != null)
                    {
                        Session.TimestampHostData = DataStructureHelper.ExtractTimestampHostData(questionTimeStampForHostFitting);
                    }
                }

                // Runs on both paths. A pending remote service request is launched, missing
                // real-ear curves are restored, ADL data is set for both sides, and connecting is
                // enabled.
                if (SessionHandler?.GetRemoteServiceRequestModel() != null)
                {
                    SessionHandler.LaunchRemoteServiceRequest(SessionHandler.GetRemoteServiceRequestModel());
                }

                // Depends on _CopyOfRem from LoadFromHost. If LoadFromHost has not run, the
                // snapshot is null, this call throws and the load reports Failure.
                UpdateAnyMissingRemSide();
                SetSessionAdl();
                SessionHandler.UpdateCanConnect(true);
            }
            try
            {
                // Undo/redo recording is suspended for the whole load so the session changes made
                // while loading are not recorded. Resume in finally runs even when the load fails.
                _UndoRedoService?.Suspend(true);

                // ConfigureAwait(false) lets the rest of this method, including Resume, continue
                // on a pool thread rather than on the caller's context.
                await Task.Run(DoWerk).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                CyveZoLogger.Instance.LogException(e);
                result = CommunicationStatusMessage.Failure;
            }
            finally
            {
                _UndoRedoService?.Resume();
            }
            return result;
        }

        /// <summary>
        /// Device information is checked per side, so a monaural session only disables the side
        /// that has a device.
        /// </summary>
        private void DisableE2EProperties()
        {
            var deviceInformationLeft = (FittingFramework as IFittingFrameWorkAPI).Connection.GetDeviceInformation(EarSide.Left);
            var deviceInformationRight = (FittingFramework as IFittingFrameWorkAPI).Connection.GetDeviceInformation(EarSide.Right);

            if (deviceInformationLeft != null) DeviceSession.DisableE2EProperties(EarSide.Left);
            if (deviceInformationRight != null) DeviceSession.DisableE2EProperties(EarSide.Right);
        }

        private bool BinauralWithE2EOff()
        {
            return SessionHandler.IsBinaural && !SessionHandler.IsEarToEarAvailable;
        }

        /// <summary>
        /// Both sides are always requested; the calls are skipped when the connection handler is
        /// not a FittingAPIConnectionHandler.
        /// </summary>
        private void SetSessionAdl()
        {
            (FittingFramework.Connection as FittingAPIConnectionHandler)?.SetSessionAdlDataFromHost(EarSide.Left);
            (FittingFramework.Connection as FittingAPIConnectionHandler)?.SetSessionAdlDataFromHost(EarSide.Right);
        }

        /// <summary>
        /// Copies stored receiver data onto the live device information for a side only when side
        /// includes it, its device supports a detectable receiver and no valid receiver is
        /// currently attached; otherwise the device keeps what it has.
        /// </summary>
        private async Task SetReceiverDataFromOthers(Others others, EarSide side)
        {
            var deviceInformationLeft = (FittingFramework as IFittingFrameWorkAPI).Connection.GetDeviceInformation(EarSide.Left);
            var deviceInformationRight = (FittingFramework as IFittingFrameWorkAPI).Connection.GetDeviceInformation(EarSide.Right);

            if (deviceInformationLeft != null &&
                deviceInformationLeft.IsDetectableReceiverSupported &&
                side.ContainsSide(EarSide.Left))
            {
                if (!(deviceInformationLeft.ReceiverData?.IsValidReceiverAttached() ?? false))
                {
                    // The live ReceiverStatus is kept across the replacement, so the stored data
                    // supplies the receiver description while the status still comes from the
                    // device. If the stored data is null, the device's receiver data becomes null
                    // and null is passed to SetDetectableReceiverData.
                    var receiverStatus = deviceInformationLeft.ReceiverData?.ReceiverStatus;
                    deviceInformationLeft.ReceiverData = others.LeftReceiverData;
                    if (deviceInformationLeft.ReceiverData != null) deviceInformationLeft.ReceiverData.ReceiverStatus = receiverStatus;
                    deviceInformationLeft.ReceiverData?.AcceptReceiverData();

                    await DeviceSession.SetDetectableReceiverData(EarSide.Left, deviceInformationLeft.ReceiverData?.CurrentReceiverData);
                }
            }

            if (deviceInformationRight != null &&
                deviceInformationRight.IsDetectableReceiverSupported &&
                side.ContainsSide(EarSide.Right))
            {
                if (!(deviceInformationRight.ReceiverData?.IsValidReceiverAttached() ?? false))
                {
                    var receiverStatus = deviceInformationRight.ReceiverData?.ReceiverStatus;
                    deviceInformationRight.ReceiverData = others.RightReceiverData;
                    if (deviceInformationRight.ReceiverData != null) deviceInformationRight.ReceiverData.ReceiverStatus = receiverStatus;
                    deviceInformationRight.ReceiverData?.AcceptReceiverData();

                    await DeviceSession.SetDetectableReceiverData(EarSide.Right, deviceInformationRight.ReceiverData?.CurrentReceiverData);
                }
            }
        }

        /// <summary>
        /// Acts only when the stored product was saved as Disconnected and the same side's session
        /// product is connected. Identity and connection fields are then copied from the live
        /// product and the stored one is marked Connecting, which the pairing step in
        /// LoadFittingDataToSession reads.
        /// </summary>
        private void UpdateInformationFromConnectedProduct(ActiveProduct aptoLoad, ActiveProduct apInSession)
        {
            if (aptoLoad != null && aptoLoad.State == ActiveProductState.Disconnected && apInSession != null && apInSession.IsConnected)
            {
                aptoLoad.Accessories = apInSession.Accessories;
                aptoLoad.SerialNumber = apInSession.SerialNumber;
                aptoLoad.IsFlexDevice = apInSession.IsFlexDevice;
                aptoLoad.FirmwareVersion = apInSession.FirmwareVersion;
                aptoLoad.CurrentCDIName = apInSession.CurrentCDIName;
                aptoLoad.ConnectionAuthenticationToken = apInSession.ConnectionAuthenticationToken;
                aptoLoad.NetworkAddress = apInSession.NetworkAddress;
                aptoLoad.OtherNetworkAddress = apInSession.OtherNetworkAddress;
                aptoLoad.BleDeviceIdentity = apInSession.BleDeviceIdentity;
                aptoLoad.SourceDFS = apInSession.SourceDFS;
                aptoLoad.SetConnectionStatus(ActiveProductState.Connecting);
            }
        }

        /// <summary>
        /// Nothing happens when the factory holds no legacy audiogram for the side.
        /// </summary>
        private void ProcessLegacyOtherAudiogram(EarSide side, FittingDataFactory factory, bool isInsituUsed)
        {
            if (factory is null) return;
            var legacyAudiogram = factory.GetLegacyAudiogramForSide(side);
            if (legacyAudiogram != null) HostAudiogramHelper.LoadOthersAudiogramsToSessionLegacy(Session, side, legacyAudiogram, isInsituUsed);
        }

        /// <summary>
        /// Loads an older session by id: the id is converted to a local DateTimeOffset that selects
        /// the factory in Host.LoadFittingDataFactory. If no factory comes back, the result stays
        /// Failure and the session is untouched. Otherwise the factory replaces the session's,
        /// audiograms are reloaded and the full default load is applied.
        /// </summary>
        public async Task<CommunicationStatusMessage> LoadFittingDataToSession(uint sessionId)
        {
            var result = CommunicationStatusMessage.Failure;

            async Task DoWerk()
            {
                var dateTime = Convert.ToUInt32(sessionId).ToDateTimeOffset().ToLocalTime();
                var factory = await Host.LoadFittingDataFactory(dateTime);
                if (factory is not null)
                {
                    // The pending remote service request is cleared before the load below, which
                    // launches any request still pending.
                    SessionHandler.ClearRemoteServiceRequest();
                    Session.FittingDataFactory = factory;
                    await LoadAudiograms();
                    result = await LoadFittingDataToSession();
                }
            }

            // This overload has no catch of its own, so an exception from the host or from
            // LoadAudiograms reaches the caller through this await.
            await Task.Run(DoWerk).ConfigureAwait(false);
            return result;
        }
        #endregion

        #region LoadFromHost

        /// <summary>
        /// Per-ear decision. Returns HasDataToLoad when stored data can be applied directly,
        /// SessionMismatch when the user must choose, and NoDataToLoad when there is nothing usable.
        /// EarSide.Both or None always returns HasDataToLoad, because only monaural sides are evaluated.
        /// </summary>
        private async Task<HostLoadData> CanLoadFromHost(EarSide side)
        {
            // Decision order: with no stored product, the result is SessionMismatch when a session
            // product exists and NoDataToLoad otherwise. A legacy stored product gives
            // NoDataToLoad. A non-legacy one is compared with the session product first by ID and
            // customer code, then by device configuration.
            HostLoadData result = HostLoadData.HasDataToLoad;

            if (side.IsMonaural())
            {
                // The stored product comes from the session information filled while loading or
                // saving; the session product comes from the live session.
                var productInDB = side == EarSide.Right ? RightSessionInformation.Product : LeftSessionInformation.Product;
                var ap = Session.GetActiveProduct(side) as ActiveProduct; //Fuse2.Domain.ActiveProduct
                if (productInDB != null)
                {
                    if (!productInDB.IsLegacy)
                    {
                        if (ap == null)
                        {
                            result = HostLoadData.SessionMismatch;
                        }
                        else if (productInDB.ProductID != ap.ProductStore.ProductID || productInDB.CustomerCode != ap.ProductStore.CustomerCode)
                        {
                            // If the products are not identical by ID and CustomerCode, we still load data if they are "back compatible".
                            // That means we are able to load a flex device fitting data into some other device with the same price point.
                            // This is only possible with flex devices
                            var result1 = await ConnectionHandler.GetIntersectedPricePointsForProducts(ap.ProductStore as Product, productInDB as Product);

                            // The intersection is turned into an array once, so Any and Contains
                            // do not enumerate it twice. Data is loadable only if the stored
                            // product is among the shared price points and the session product is
                            // a flex device; any other ID or customer-code difference is a
                            // mismatch.
                            var pricePointIntersections = result1 as Product[] ?? result1.ToArray();
                            // We only rule the products as "Load-Compatible", if the host product is part of the back compatible products. 
                            var isBackwardCompatible = pricePointIntersections.Any() && pricePointIntersections.Contains(productInDB as Product) && SessionHandler.IsFlexDevice(ap.EarSide, ap.ProductStore);
                            if (isBackwardCompatible)
                            {
                                result = HostLoadData.HasDataToLoad;
                            }
                            else
                            {
                                result = HostLoadData.SessionMismatch;
                            }
                        }
                        else if (productInDB.CurrentDeviceConfig != ap.ProductStore.CurrentDeviceConfig && ap.IsConnected)
                        {
                            // The same product with a different device configuration on a
                            // connected device discards the stored data; if the device is not
                            // connected, the result stays HasDataToLoad.
                            result = HostLoadData.NoDataToLoad;
                        }
                    }
                    else // We do not support legacy hearing instrument product importing into the API 
                    {
                        result = HostLoadData.NoDataToLoad;
                    }
                }
                else if (ap != null)
                {
                    result = HostLoadData.SessionMismatch;
                }
                else
                {
                    result = HostLoadData.NoDataToLoad;
                }
            }
            return result;
        }

        /// <summary>
        /// Only Left or Right can give true; it reports stored non-legacy data without comparing it
        /// to the session.
        /// </summary>
        private bool HasFittingDataToLoad(EarSide side)
        {
            bool result = false;
            if (side.IsMonaural())
            {
                var productInDB = side == EarSide.Right ? RightSessionInformation.Product : LeftSessionInformation.Product;
                result = productInDB != null && !productInDB.IsLegacy; // We do not support legacy hearing instrument product importing into the API         
            }
            return result;
        }

        /// <summary>
        /// Determines if we are able to load fitting data from Host
        /// </summary>
        /// <returns></returns>
        public async Task<HostLoadData> CanLoadFromHost()
        {
            // Combines both ears. Example: stored data only for the left ear, a matching left
            // session product and no right product. hasFittingdataLeft is true and
            // hasFittingdataRight false; canLoadLeft is HasDataToLoad and canLoadRight
            // NoDataToLoad, so the first two checks leave HasDataToLoad. With no SessionMismatch
            // and a monaural session, the last branch checks the left ear again and returns
            // HasDataToLoad.
            HostLoadData result = HostLoadData.HasDataToLoad;

            // Without a valid host session there is nothing to compare, so the per-ear checks are
            // skipped.
            if (!await HasFittingData)
            {
                return result = HostLoadData.NoDataToLoad;
            }
            
            var hasFittingdataLeft = HasFittingDataToLoad(EarSide.Left);
            var hasFittingdataRight = HasFittingDataToLoad(EarSide.Right);
            // Both per-ear decisions are computed up front and reused by the scenario checks
            // below.
            var canLoadLeft = await CanLoadFromHost(EarSide.Left);
            var canLoadRight = await CanLoadFromHost(EarSide.Right);

            if (!(hasFittingdataLeft || hasFittingdataRight))
            {
                result = HostLoadData.NoDataToLoad;
            }
            //Scenario: Bi (Different HAs on each side) or E2EON
            else if (canLoadLeft == HostLoadData.HasDataToLoad && canLoadRight == HostLoadData.HasDataToLoad)
            {
                var apLeft = Session.GetActiveProduct(EarSide.Left) as ActiveProduct; //Fuse2.Domain.ActiveProduct
                var apRight = Session.GetActiveProduct(EarSide.Right) as ActiveProduct; //Fuse2.Domain.ActiveProduct
                // Both ears could load their own data, but the stored pair is only applied when
                // the session has a product on both ears.
                if (apLeft == null || apRight == null)
                {
                    result = HostLoadData.SessionMismatch;
                }
            }

            // Any non-HasDataToLoad result from the steps above is final.
            if (result != HostLoadData.HasDataToLoad)
            {
                return result;
            }
            //Scenario: Monaural
            if (canLoadLeft == HostLoadData.SessionMismatch || canLoadRight == HostLoadData.SessionMismatch)
            {
                // If both ears report SessionMismatch, the result is SessionMismatch. If only one does, the result
                // is still SessionMismatch.
                if (canLoadLeft == canLoadRight)
                {
                    result = canLoadLeft;
                }
                else
                {
                    result = HostLoadData.SessionMismatch;
                }
            }
            //Scenario: Bi with missing Data on the other side
            else if (hasFittingdataLeft != hasFittingdataRight && Session.IsBinaural)
            {
                // A binaural session whose stored data covers only one ear cannot be loaded as it
                // is.
                result = HostLoadData.SessionMismatch;
            }
            else
            {
                // Defaults to NoDataToLoad, and each ear's own check replaces that value. An ear is
                // considered only when it has an active product or the opposite ear is the
                // connected one. Once the left ear yields SessionMismatch, the right ear is not checked.
                result = HostLoadData.NoDataToLoad;
                var connectedSide = DeviceConnect.ConnectedSide;
                if (hasFittingdataLeft &&
                    ((Session.GetActiveProduct(EarSide.Left) != null) || connectedSide == EarSide.Right))
                {
                    result = await CanLoadFromHost(EarSide.Left);
                }

                if (result != HostLoadData.SessionMismatch &&
                    hasFittingdataRight &&
                    ((Session.GetActiveProduct(EarSide.Right) != null) || connectedSide == EarSide.Left))
                {
                    result = await CanLoadFromHost(EarSide.Right);
                }
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Loads the patient and host data in a fixed order. Success means the patient, audiograms,
        /// notes and factory were read; the factory itself is processed in the background
        /// afterwards. HostPatientLoaded is raised in finally, even when the host is unavailable or
        /// a step throws.
        /// </summary>
        public async Task<CommunicationStatusMessage> LoadFromHost()
        {
            var result = CommunicationStatusMessage.Failure;
            // Cleared at the start, so the load reads as incomplete until the background
            // processing finishes.
            IsHostLoaded = false;

            try
            {
                var initHost = await IsHostAvailable();
                if (initHost)
                {
                    // The loading flag and the start event are set only after the host is
                    // available; a missing host goes straight to finally.
                    IsHostLoading = true;
                    EventHandler.RaiseHostLoadStarted(this, new EventArgs());

                    Session.Patient = await Host.LoadPatient();
                    // The continuation runs once the LoadPreferences background task completes,
                    // possibly after this method returns; it needs that task because the
                    // experience level is read from the preference service.
                    JALLERIXBackgroundService.GetTask("LoadPreferences").ContinueWith(t =>
                    {
                        SetDefaultPatientRemoteFittingStatus();
                        SetPatientExperienceLevel();
                        Session.InitializeIsPediatric();
                    });
                    // The analytics client id is the patient's Guid, so it changes with each
                    // patient.
                    CyveZoAnalytics.Instance.SetClientId(Session.Patient.Guid.ToString());
                    await LoadAudiograms(Session.Patient);

                    // The real-ear curves are cloned before the factory is processed, so
                    // UpdateAnyMissingRemSide can later put back any curve that a load left empty.
                    _CopyOfRem = new List<RealEarMeasurementData>
                    {
                        Utils.Clone(Session.RECDLeft) as RealEarMeasurementData,
                        Utils.Clone(Session.RECDRight) as RealEarMeasurementData,
                        Utils.Clone(Session.REUGLeft) as RealEarMeasurementData,
                        Utils.Clone(Session.REUGRight) as RealEarMeasurementData
                    };

                    // Each value is written to the session and kept as the IsHostDirty baseline in
                    // one assignment.
                    _HostSessionNotes = Session.Notes = Host.SessionNotesContent;
                    _HostSessionNotesSubject = Session.NotesSubject = Host.SessionNotesSubject;

                    // A null patient leaves both baselines null.
                    _HostNextVisitDate = Session.Patient?.NextVisitDate;
                    _HostPatientNote = Session.Patient?.Note;

                    // The session factory is replaced here; LoadHostSessionData and
                    // LoadFittingDataToSession read it from the session.
                    Session.FittingDataFactory = await Host.LoadFittingDataFactory();

                    // Fire and forget!
                    _ = LoadHostSessionData();
                    result = CommunicationStatusMessage.Success;
                }
            }
            catch (Exception e)
            {
                CyveZoLogger.Instance.LogException(e);
                result = CommunicationStatusMessage.Failure;
            }
            finally
            {
                IsHostLoading = false;
                EventHandler.RaiseHostPatientLoaded(this, null);
            }
            return result;
        }

        /// <summary>
        /// Processes the factory once the framework and session are ready. Whatever happens,
        /// finally selects program index 1 on each side that has an active product, raises
        /// HostLoadCompleted and only then sets IsHostLoaded.
        /// </summary>
        private async Task LoadHostSessionData()
        {
            try
            {
                // These tasks must complete in this order before proceeding with LoadHostSessionData

                CyveZoLogger.Instance.Log("LoadHostSessionData before HandleFrameworkInitialization");

                // Both named tasks are awaited in sequence; if either faults, the steps below are
                // skipped but the finally block still runs.
                await JALLERIXBackgroundService.GetTask("HandleFrameworkInitialization");
                await JALLERIXBackgroundService.GetTask("InitializeSessionTask");

                CyveZoLogger.Instance.Log("LoadHostSessionData after InitializeSessionTask");

                // Non-factory data from Others is restored before the factory's products are
                // processed.
                await ProcessSessionNonFittingDataFactory();
                CyveZoLogger.Instance.Log("ProcessSessionNonFittingDataFactory completed");

                ProcessSessionFittingDataFactory();
                CyveZoLogger.Instance.Log("ProcessSessionFittingDataFactory completed");

                if (Host is INoahHost noahHost)
                {
                    // Real-ear data is loaded only for an INoahHost; other hosts keep the curves
                    // already in the session.
                    var rems = await noahHost.LoadRealEarMeasurementData();
                    CyveZoLogger.Instance.Log("LoadRealEarMeasurementData completed");
                    Session.SetRealEarMeasurementData(rems);
                    CyveZoLogger.Instance.Log("SetRealEarMeasurementData completed");
                }

                // The timestamp is read after the factory processing, so
                // SetDefaultCommunicationDeviceSelection, called during that processing, still
                // sees the previous TimestampHostData.
                LoadTimestampHostData();
                CyveZoLogger.Instance.Log("LoadTimestampHostData completed");

                ProcessSpeechInNoise();
                CyveZoLogger.Instance.Log("ProcessSpeechInNoise completed");

                // CROS transmitter selection runs last, after the factory processing has filled in
                // the stored fitting types.
                await ProcessCrosIfNeeded();

                CyveZoLogger.Instance.Log("LoadHostSessionData after ProcessCrosIfNeeded");
            }
            finally
            {
                // Program index 1 is selected per side only when that side has an active product.
                if (Session.LeftActiveProduct != null)
                {
                    // "monaural" product in the left side
                    SetCurrentProgramIndex(EarSide.Left, 1);
                    CyveZoLogger.Instance.Log("SetCurrentProgramIndex Left completed");
                }

                if (Session.RightActiveProduct != null)
                {
                    // "monaural" product in the right side
                    SetCurrentProgramIndex(EarSide.Right, 1);
                    CyveZoLogger.Instance.Log("SetCurrentProgramIndex Right completed");
                }

                EventHandler.RaiseHostLoadCompleted(this, null);
                IsHostLoaded = true;
                CyveZoLogger.Instance.Log("RaiseHostLoadCompleted");
            }
        }

        /// <summary>
        /// Acts only when both stored sides have products and a CrossCore fitting type. Left is
        /// checked first, so if both are stored as Transmitter the left becomes the transmitter; if
        /// neither is, EarSide.None is passed.
        /// </summary>
        private async Task ProcessCrosIfNeeded()
        {
            if (LeftSessionInformation.Product is not null && LeftSessionInformation.FittingType == FittingTypes.CrossCore &&
                RightSessionInformation.Product is not null && RightSessionInformation.FittingType == FittingTypes.CrossCore)
            {
                var sideWithTxSet = LeftSessionInformation.CrosBiCrosMode == CrosBiCrosModes.Transmitter
                    ? EarSide.Left
                    : RightSessionInformation.CrosBiCrosMode == CrosBiCrosModes.Transmitter ? EarSide.Right : EarSide.None;

                await CrosBiCrosHandler.SetTxSide(sideWithTxSet, false, false);
            }
        }


        /// <summary>
        /// Each permission starts true only when its remote service is enabled and its
        /// initial-status setting allows it.
        /// </summary>
        private void SetDefaultPatientRemoteFittingStatus()
        {
            Session.Patient.AllowRemoteFineTuning = FittingFramework.SessionProperties.IsRftServiceEnabled() && FittingFramework.SessionProperties.PatientFineTuneInitialStatus();
            Session.Patient.AllowRemoteFirmwareUpdate = FittingFramework.SessionProperties.IsRfuServiceEnabled() && FittingFramework.SessionProperties.PatientFirmwareUpdateInitialStatus();
        }

        /// <summary>
        /// When the HostFittingTimestamp question is present, the chained assignment sets
        /// TimestampHostData and, through the TimestampSave property, Session.TimestampSave to the
        /// same value.
        /// </summary>
        private void LoadTimestampHostData()
        {
            var factory = this.Session.FittingDataFactory as CyveZo.Fuse2.HostData.FittingDataFactory;
            CyveZo.Fuse2.HostData.FittingDataSerialization.Question questionTimeStampForHostFitting =
                (factory?.FittingData?.Questions?.Question?.FirstOrDefault(q => q.ID == "HostFittingTimestamp"));
            if (questionTimeStampForHostFitting is not null)
            {
                TimestampSave = TimestampHostData = DataStructureHelper.ExtractTimestampHostData(questionTimeStampForHostFitting);
            }
        }

        /// <summary>
        /// Each session curve with no measured points is refilled from the LoadFromHost snapshot,
        /// and curves that were loaded are left alone. If every snapshot entry is null, nothing is
        /// copied.
        /// </summary>
        private void UpdateAnyMissingRemSide()
        {
            if (_CopyOfRem.Any(x => x is not null))
            {
                if (!Session.RECDLeft.Measured.CurvePoints.Any())
                {
                    Session.RECDLeft.CopyFrom(_CopyOfRem[0]);
                }
                if (!Session.RECDRight.Measured.CurvePoints.Any())
                {
                    Session.RECDRight.CopyFrom(_CopyOfRem[1]);
                }
                if (!Session.REUGLeft.Measured.CurvePoints.Any())
                {
                    Session.REUGLeft.CopyFrom(_CopyOfRem[2]);
                }
                if (!Session.REUGRight.Measured.CurvePoints.Any())
                {
                    Session.REUGRight.CopyFrom(_CopyOfRem[3]);
                }
            }
        }
        #endregion

        #region Audiogram Methods

        /// <summary>
        /// For each side, the fetched audiogram replaces the session audiogram only when
        /// HasAudiogram accepts it. The host copy is then a separate Audiogram instance filled
        /// through CopyAudiogramValues.
        /// </summary>
        public async Task LoadAudiograms(IPatient patient = null, bool loadMostRecent = false)
        {
            // Right is fetched before left. With loadMostRecent false, an existing session
            // audiogram is matched by creation date instead of taking the first one the host
            // returns for that side.
            var rightAudiogram = await LoadHostAudiogram(EarSide.Right, patient, loadMostRecent);
            var leftAudiogram = await LoadHostAudiogram(EarSide.Left, patient, loadMostRecent);

            var hasRightAudiogram = AudiogramHelpers.HasAudiogram(rightAudiogram, false);
            var hasLeftAudiogram = AudiogramHelpers.HasAudiogram(leftAudiogram, false);
            if (hasRightAudiogram)
            {
                Session.RightAudiogram = rightAudiogram;
                // The creation date is carried over, so LoadHostAudiogram can later find the same
                // audiogram by date.
                Session.HostRightAudiogram = new Audiogram(EarSide.Right, rightAudiogram.CreationDate);
                Session.HostRightAudiogram.CopyAudiogramValues(rightAudiogram as Audiogram);
                Session.HostRightAudiogram.UsingInSituCurves = rightAudiogram.UsingInSituCurves;
            }

            if (hasLeftAudiogram)
            {
                Session.LeftAudiogram = leftAudiogram;
                Session.HostLeftAudiogram = new Audiogram(EarSide.Left, leftAudiogram.CreationDate);
                Session.HostLeftAudiogram.CopyAudiogramValues(leftAudiogram as Audiogram);
                Session.HostLeftAudiogram.UsingInSituCurves = leftAudiogram.UsingInSituCurves;
            }

            // The full list of host audiograms is reloaded after both sides, whether or not either
            // side changed.
            Session.HostSessionAudiograms = await Host.LoadHostAudiograms(patient);
        }

        /// <summary>
        /// With no session audiogram for the side, or with loadMostRecent set, the first host
        /// audiogram for that side is taken. Otherwise the host audiogram sets are searched for one
        /// whose entry for the side has the session audiogram's CreationDate. The result is null
        /// when none matches or the host returns null.
        /// </summary>
        private async Task<IAudiogram> LoadHostAudiogram(EarSide side, IPatient patient, bool loadMostRecent)
        {
            var currentSessionAudiogram = side == EarSide.Right ? Session.RightAudiogram : Session.LeftAudiogram;
            IAudiogram result = null;

            if (currentSessionAudiogram == null || loadMostRecent)
            {
                var audiograms = await Host.LoadAudiograms(patient);
                result = audiograms?.FirstOrDefault(audiogram => audiogram.Side == side);
            }
            else
            {
                // Sets without a key for the side are skipped before the date comparison.
                result = (await Host.LoadHostAudiograms(patient))?.Where(a => a.ContainsKey(side) && a[side].CreationDate == currentSessionAudiogram.CreationDate)
                    .Select(a => a[side]).FirstOrDefault();
            }
            return result;
        }
        #endregion

        public void SetTimeStampSave()
        {
            // UtcNow gives an offset of zero, and the property passes the value on to
            // Session.TimestampSave.
            TimestampSave = DateTimeOffset.UtcNow;
        }

        /// <summary>
        /// Returns the shared host timestamp only for a single side that has a stored product;
        /// Both, None, or a side with no stored product gives null.
        /// </summary>
        internal DateTimeOffset? GetHostTimeStamp(EarSide side)
        {
            DateTimeOffset? result = null;

            if (side == EarSide.Left && LeftSessionInformation.Product is not null)
            {
                result = TimestampHostData;
            }

            if (side == EarSide.Right && RightSessionInformation.Product is not null)
            {
                result = TimestampHostData;
            }
            return result;
        }

        /// <summary>
        /// Runs the save on a pool thread. With setTimeStamp false, the previous TimestampSave is
        /// reused; it must already be set, because Host.Save reads its Value and a null throws and
        /// gives Failure. With isLegacy true, the existing factory is sent unchanged instead of a
        /// freshly prepared one.
        /// </summary>
        public Task<CommunicationStatusMessage> SaveToHost(bool isCloudSession, bool isLegacy = false, bool setTimeStamp = true, string fastviewReportName = "")
        {

            async Task<CommunicationStatusMessage> PerformSave()
            {
                // The invariant culture is used for the whole save and the caller's culture is
                // restored before returning, so formatting done while saving does not follow the
                // user's locale.
                var culture = CultureInfo.CurrentCulture;
                CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
                CommunicationStatusMessage result = CommunicationStatusMessage.Failure;
                try
                {
                    if (setTimeStamp) SetTimeStampSave();
                    // Both copies of the host timestamp take the save timestamp before the host is
                    // checked, so they change even if the save then fails.
                    TimestampHostData = TimestampSave;
                    Session.TimestampHostData = TimestampSave;

                    var initHost = await IsHostAvailable();
                    if (initHost)
                    {
                        if (!isLegacy) // Only the new way will generate and set a new fitting data factory
                        {
                            Session.FittingDataFactory = PrepareSession(isCloudSession);
                        }

                        // A side without an active product sends a null model name to the host.
                        var apRight = Session.GetActiveProduct(EarSide.Right) as ActiveProduct; 
                        var apLeft = Session.GetActiveProduct(EarSide.Left) as ActiveProduct; 

                        string leftModelName = apLeft?.ProductStore?.ModelName;
                        string rightModelName = apRight?.ProductStore?.ModelName;

                        // Flex devices get the suffix on their model name, one side at a time.
                        if (apRight?.IsFlexDevice ?? false)
                        {
                            rightModelName = apRight?.ProductStore?.ModelName + _FlexString;
                        }
                        if (apLeft?.IsFlexDevice ?? false)
                        {
                            leftModelName = apLeft?.ProductStore?.ModelName + _FlexString;
                        }


                        // A session with IsTAInSession set is saved as LiveAssist even if
                        // IsRFTInSession is also set; with neither, it is InOffice. The same type
                        // is passed for both ears.
                        var hostSaveType = HostSaveType.InOffice;

                        if (Session.IsTAInSession)
                        {
                            hostSaveType = HostSaveType.LiveAssist;
                        }
                        else if (Session.IsRFTInSession)
                        {
                            hostSaveType = HostSaveType.RemoteFineTuning;
                        }

                        // After a successful host save, the baselines, host audiograms and
                        // per-side stored information are refreshed from what was just saved. A
                        // false return leaves all of them as they were, and the result stays
                        // Failure.
                        if (await Host.Save(Session.Patient, Session.FittingDataFactory, Session.LeftAudiogram, Session.RightAudiogram,
                                leftModelName, rightModelName, hostSaveType, hostSaveType, Session.NotesSubject,
                                Session.Notes, Session.Patient.Note, Session.TimestampSave.Value, fastviewReportName))
                        {
                            // Clears the metadata folder and gets ready to reload factory  
                            Session.FittingDataFactory?.Refresh();

                            // Determine whether it could be a fresh patient. Ideally this should be part of patient response.
                            Session.Patient.IsFreshCloudPatient = string.IsNullOrWhiteSpace(Session.Patient.PatientCloudId);

                            // Update session audigrams from host
                            Session.HostRightAudiogram = Session.RightAudiogram;
                            // After a save, the host audiograms refer to the same objects as the
                            // saved session audiograms, unlike LoadAudiograms, which builds
                            // separate instances.
                            Session.HostLeftAudiogram = Session.LeftAudiogram;
                            Session.HostSessionAudiograms = await Host.LoadHostAudiograms(Session.Patient);

                            // Set session notes
                            _HostSessionNotes = Session.Notes;
                            // The notes and patient values just saved become the new IsHostDirty
                            // baselines, so the session reads as clean right after a save.
                            _HostSessionNotesSubject = Session.NotesSubject;
                            _HostNextVisitDate = Session.Patient?.NextVisitDate;
                            _HostPatientNote = Session.Patient?.Note;

                            // Update SessionInformation after saving
                            if (apLeft != null)
                            {
                                // Stored information is rebuilt only for sides whose product is
                                // found in the configuration database.
                                var leftDbProduct = Session.ConfigMan.GetProduct(apLeft.ID, apLeft.PrivateLabel, false);
                                if (leftDbProduct != null)
                                {
                                    SetExistingSessionInformation(apLeft, leftDbProduct, Session.FittingType);
                                }
                            }

                            if (apRight != null)
                            {
                                var rightDbProduct = Session.ConfigMan.GetProduct(apRight.ID, apRight.PrivateLabel, false);
                                if (rightDbProduct != null)
                                {
                                    SetExistingSessionInformation(apRight, rightDbProduct, Session.FittingType);
                                }
                            }

                            // The dump is optional, and any failure in it is ignored, so it does
                            // not change the save result.
                            try
                            {
                                // The folder of the last session uploaded is saved to documents as a development aid.
                                await SaveFittingDataToFile();
                            }
                            catch { }

                            result = CommunicationStatusMessage.Success;
                        }
                    }
                }
                catch (Exception ex)
                {
                    CyveZoLogger.Instance.LogException(ex);
                    result = CommunicationStatusMessage.Failure;
                }

                // The patient is reloaded from the host after every attempt, successful or not;
                // the returned patient is not stored.
                await Host.LoadPatient();

                if (!String.IsNullOrEmpty(fastviewReportName))
                {
                    // A report file passed in is deleted after each attempt.
                    CleanupReportFile(fastviewReportName);
                }

                // Reset to original formatting
                CultureInfo.CurrentCulture = culture;
                return result;
            }
            return Task.Run(PerformSave);
        }

        public async Task TerminateHost()
        {
            if (await IsHostAvailable())
            {
                await Host.TerminateHost();
            }
        }

        /// <summary>
        /// Builds a new FittingDataFactory from the live session and, as a side effect, rewrites
        /// both ExistingSessionInformation objects. Both products are cleared first, so a side with
        /// no active product ends up with no stored product and GetFittedSide no longer reports it.
        /// </summary>
        internal IFittingDataFactory PrepareSession(bool isCloudSession)
        {
            var factory = new FittingDataFactory();

            #region Prepare for DFS / Others

            XElement rightProductElement = null, leftProductElement = null, othersElement = null, questionsElement = null;

            _LeftSessionInformation.Product = null;
            _RightSessionInformation.Product = null;

            // For each side, the product is serialized to XML, and the stored information takes
            // the product, the session's fitting type and its CROS mode.
            if (Session.LeftActiveProduct != null)
            {
                // RFT features are serialized into the product before it is turned into XML.
                Session.LeftActiveProduct.SerializeRftFeatures();
                leftProductElement = Session.LeftActiveProduct.ToXElement<ActiveProduct>();
                _LeftSessionInformation.Product = Session.LeftActiveProduct.ProductStore;
                _LeftSessionInformation.FittingType = Session.FittingType;
                _LeftSessionInformation.CrosBiCrosMode = Session.LeftActiveProduct.CrosBiCrosMode;

                // The serial number should be the same regardless
                factory.LeftProductSerialNumber = Session.LeftActiveProduct.SerialNumber;
            }

            if (Session.RightActiveProduct != null)
            {
                Session.RightActiveProduct.SerializeRftFeatures();
                rightProductElement = Session.RightActiveProduct.ToXElement<ActiveProduct>();
                _RightSessionInformation.Product = Session.RightActiveProduct.ProductStore;
                _RightSessionInformation.FittingType = Session.FittingType;
                _RightSessionInformation.CrosBiCrosMode = Session.RightActiveProduct.CrosBiCrosMode;

                // The serial number should be the same regardless
                factory.RightProductSerialNumber = Session.RightActiveProduct.SerialNumber;
            }

            // Others and questions are built by the helper; a null from either leaves that element
            // out of the factory.
            var others = DataStructureHelper.CreateOthersElement(isCloudSession);
            if (others != null)
            {
                try
                {
                    othersElement = others.ToXElement<Others>();
                }
                catch (Exception)
                {
                    throw;
                }
            }

            // Questions are created for the string service's current culture id.
            var questions = DataStructureHelper.CreateQuestions(Session.ConfigMan.StrServiceManager.GetCurrentCultureID());
            if (questions != null)
            {
                questionsElement = questions.ToXElement<Questions>();
            }

            // Elements left null above are passed as null, so a monaural session serializes only
            // one product element.
            factory.Serialize(
                leftProductElement: leftProductElement,
                rightProductElement: rightProductElement,
                othersElement: othersElement,
                questionaire: questionsElement);
            #endregion

            return factory;
        }

        public IExistingSessionInformation GetExistingSessionInformation(EarSide side)
        {
            // Any side other than Left, including Both and None, returns the right information.
            return side == EarSide.Left ? (IExistingSessionInformation)_LeftSessionInformation : _RightSessionInformation;
        }

        /// <summary>
        /// If the host sets a flag indicating he can accept switching
        /// to a new patient this method is called to signal that back to the
        /// Noah
        /// </summary>
        /// <param name="isAccepted"></param>
        public Task SignalNoahSwitchPatientAccepted(bool isAccepted)
        {
            // The flag is written before Set, so the released callback reads the new answer.
            _IsSwitchPatientAccepted = isAccepted;
            _Waiter.Set();
            return Task.CompletedTask;
        }

        /// <summary>
        /// If the host sets a flag indicating he can accept disconnecting
        /// this method is called to signal that back to the
        /// Noah
        /// </summary>
        /// <param name="isAccepted"></param>
        public Task SignalNoahDisconnectAccepted(bool isAccepted)
        {
            // Shares _Waiter with the switch-patient signal, so this Set releases whichever
            // callback is waiting.
            _IsDisconnectAccepted = isAccepted;
            _Waiter.Set();
            return Task.CompletedTask;
        }

        public override Task Reset()
        {
            // Only the stored products are cleared here before the base reset; device information
            // and CROS data stay in the session information objects.
            _LeftSessionInformation.Product = null;
            _RightSessionInformation.Product = null;

            return base.Reset();
        }

        /// <summary>
        /// Test to see if the patient's session has been modified
        /// </summary>
        /// <returns>True if the session is "dirty".</returns>
        public bool IsHostDirty()
        {
            // Compares against the baselines from the last load or save. A null session value
            // never counts as dirty: Notes of null against a baseline of "x" gives false, while
            // Notes "abc" against a baseline of "x" gives true.
            if (Session == null)
            {
                return false;
            }
            if (Session.Notes != null && Session.Notes != _HostSessionNotes)
            {
                return true;
            }
            if (Session.NotesSubject != null && Session.NotesSubject != _HostSessionNotesSubject)
            {
                return true;
            }

            if (Session.Patient?.Note != null)
            {
                if (Session.Patient?.Note != _HostPatientNote)
                {
                    return true;
                }
            }

            // A set NextVisitDate also counts as dirty before anything has been loaded, because
            // the baseline starts at DateTime.MinValue.
            if (Session.Patient?.NextVisitDate != null &&
                 Session.Patient?.NextVisitDate != _HostNextVisitDate)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets fitting type Undefined and CROS mode Off for each side that side includes; the
        /// stored product is left as it is.
        /// </summary>
        private void ResetCrosInfo(EarSide side)
        {
            if (side.ContainsSide(EarSide.Right) && _RightSessionInformation != null)
            {
                _RightSessionInformation.FittingType = FittingTypes.Undefined;
                _RightSessionInformation.CrosBiCrosMode = CrosBiCrosModes.Off;
            }

            if (side.ContainsSide(EarSide.Left) && _LeftSessionInformation != null)
            {
                _LeftSessionInformation.FittingType = FittingTypes.Undefined;
                _LeftSessionInformation.CrosBiCrosMode = CrosBiCrosModes.Off;
            }
        }

        /// <summary>
        /// Exceptions thrown by subscribers are logged here instead of reaching the caller.
        /// </summary>
        public void NotifyHostDataChanged()
        {
            try
            {
                EventHandler.RaiseHostDataChangeRequested(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        /// <summary>
        /// Re-fetches host audiograms with loadMostRecent set and re-runs fitting for each side
        /// that has an active product. For a patient of type PatientType.Noah, the in-situ curves
        /// of the current session audiograms are first copied aside, because the reload replaces
        /// those audiograms, and then written back onto the reloaded ones.
        /// </summary>
        public async Task ReloadAudiogramFromNoahAsync()
        {
            // This line is a fix for DFO with europe locale merged in  by the QA 
            // There use a synchornous call and blocks noah to proceed
            // which resulted in a never ending loop for us. So here we kick of this easy/dirty
            // fix. 
            var currentCulture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

            try
            {
                IAudiogram rightAudiogram = null;
                IAudiogram leftAudiogram = null;

                // The snapshot is taken only for that patient type and only from audiograms that
                // are concrete Audiogram instances.
                var isNoahPatient = Session?.Patient?.PatientType == PatientType.Noah;
                if (SessionHandler != null && isNoahPatient)
                {
                    if (SessionHandler.RightAudiogram is Audiogram rightSessionAudiogram)
                    {
                        // A separate Audiogram is built from the current values, so the reload
                        // below does not replace the snapshot.
                        rightAudiogram = new Audiogram(EarSide.Right, rightSessionAudiogram.CreationDate);
                        rightAudiogram.CopyAudiogramValues(rightSessionAudiogram);
                        rightAudiogram.UsingInSituCurves = rightSessionAudiogram.UsingInSituCurves;
                    }

                    if (SessionHandler.LeftAudiogram is Audiogram leftSessionAudiogram)
                    {
                        leftAudiogram = new Audiogram(EarSide.Left, leftSessionAudiogram.CreationDate);
                        leftAudiogram.CopyAudiogramValues(leftSessionAudiogram);
                        leftAudiogram.UsingInSituCurves = leftSessionAudiogram.UsingInSituCurves;
                    }
                }

                // loadMostRecent makes each side take the first host audiogram instead of matching
                // by creation date.
                await LoadAudiograms(Session.Patient, true);
                if (isNoahPatient)
                {
                    if (rightAudiogram != null)
                    {
                        // The saved in-situ curves are written back onto the reloaded audiograms.
                        SetInSituCurvesForNoah(EarSide.Right, rightAudiogram);
                    }
                    if (leftAudiogram != null)
                    {
                        SetInSituCurvesForNoah(EarSide.Left, leftAudiogram);
                    }
                }

                // Active products are read after the reload, so their fitting rules get the new
                // audiograms.
                var apLeft = Session.GetActiveProduct(EarSide.Left);
                var apRight = Session.GetActiveProduct(EarSide.Right);

                // Check for right active product
                if (apRight != null)
                {
                    // Right is processed before left. OtherSideSource is replaced only when the
                    // other ear has an audiogram; otherwise its previous value stays. Targets are
                    // regenerated from the processed rule, and then DFS is set to its recommended
                    // value.
                    apRight.FittingRule.Source = Session.RightAudiogram as Audiogram;
                    if (Session.LeftAudiogram != null)
                    {
                        apRight.FittingRule.OtherSideSource = Session.LeftAudiogram as Audiogram;
                    }
                    apRight.FittingRule.Process();
                    await SessionHandler.ReGenerateTargetsAsync(EarSide.Right, false).ConfigureAwait(false);
                    await SessionHandler.SetDFSValueToRecommendedOnSide(EarSide.Right, true).ConfigureAwait(false);
                }


                // Check for left active product
                if (apLeft != null)
                {
                    apLeft.FittingRule.Source = Session.LeftAudiogram as Audiogram;
                    if (Session.RightAudiogram != null)
                    {
                        apLeft.FittingRule.OtherSideSource = Session.RightAudiogram as Audiogram;
                    }
                    apLeft.FittingRule.Process();
                    await SessionHandler.ReGenerateTargetsAsync(EarSide.Left, false).ConfigureAwait(false);
                    await SessionHandler.SetDFSValueToRecommendedOnSide(EarSide.Left, true).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                CyveZoLogger.Instance.LogException(e);
            }
            finally
            {
                // Clears the INoahHost processing flag and restores the caller's culture, even
                // when the reload failed.
                var noah = _Host as INoahHost;
                noah.ProcessingAudiogram = false;
                CultureInfo.CurrentCulture = currentCulture;
            }
        }

        /// <summary>
        /// Removes the stored product, device information and CROS data for each side that side
        /// includes; Both clears both.
        /// </summary>
        public void ClearLoadedProductForSide(EarSide side)
        {
            if (side.ContainsSide(EarSide.Left))
            {
                _LeftSessionInformation.Product = null;
                _LeftSessionInformation.DeviceInformation = null;
                ResetCrosInfo(EarSide.Left);
            }
            if (side.ContainsSide(EarSide.Right))
            {
                _RightSessionInformation.Product = null;
                _RightSessionInformation.DeviceInformation = null;
                ResetCrosInfo(EarSide.Right);
            }
        }

        /// <summary>
        /// Left and right are each included when they have a stored product; None means nothing is
        /// stored.
        /// </summary>
        public EarSide GetFittedSide()
        {
            EarSide result = EarSide.None;
            if (LeftSessionInformation.Product != null)
            {
                EarSideExtentions.Include(ref result, EarSide.Left);
            }
            if (RightSessionInformation.Product != null)
            {
                EarSideExtentions.Include(ref result, EarSide.Right);
            }
            return result;
        }

        /// <summary>
        /// Runs only when the session holds a FittingDataFactory and CreateOthersElement returns an
        /// object; Serialize is then given the factory's own four elements.
        /// </summary>
        public void PrepareLegacyToNew()
        {
            var factory = Session.FittingDataFactory as FittingDataFactory;
            var others = DataStructureHelper.CreateOthersElement(false, true);

            if (factory != null && others != null)
            {
                factory.Serialize(factory.LeftProductElement,
                    factory.RightProductElement, factory.OthersElement,
                    factory.QuestionsElement);
            }
        }

        public void PrepareNewToLegacy()
        {
            try
            {
                // The arguments passed to CreateOthersElement match those in PrepareLegacyToNew.
                var others = DataStructureHelper.CreateOthersElement(false, true);

                // UseGainClamping is held as numeric text and rewritten as boolean text: "1"
                // becomes "True" and "0" becomes "False". Text that is not a byte, such as "True",
                // throws; the catch below logs it, and the audiogram steps are skipped.
                if (!string.IsNullOrEmpty(others.UseGainClamping))
                {
                    // Due to CSEE and Noah having a backup dependency and Noah
                    // needing to process an XElement differently, we need to pass it back
                    // in its orginal state in a string that can be overwritten later
                    byte overwriteValue = Convert.ToByte(others.UseGainClamping);
                    others.UseGainClamping = Convert.ToBoolean(overwriteValue).ToString();
                }

                // The in-situ flags decide how each side's Others audiogram string is processed.
                var insituUsedLeft = DataStructureHelper.IsInsituUsedInHostSession(others.InSituSettings, EarSide.Left);
                var insituUsedRight = DataStructureHelper.IsInsituUsedInHostSession(others.InSituSettings, EarSide.Right);

                // Set the AudiogramLeft and  AudiogramRight values from newFittingData 
                if (!string.IsNullOrEmpty(others?.AudiogramLeft))
                {
                    // Only non-empty audiogram strings are processed.
                    DataStructureHelper.ProcessOtherAudiogram(EarSide.Left, others.AudiogramLeft, insituUsedLeft);
                }

                if (!string.IsNullOrEmpty(others?.AudiogramRight))
                {
                    DataStructureHelper.ProcessOtherAudiogram(EarSide.Right, others.AudiogramRight, insituUsedRight);
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        /// <summary>
        /// Throws InvalidOperationException for any host that is not an INoahHost.
        /// </summary>
        public int GetNoahLaunchActionID()
        {
            if (Host is not INoahHost s)
                throw new InvalidOperationException("This only works for Noah4Host");

            return s.LaunchActionID;
        }

        public int GetNoahAudiogramSessionId()
        {
            // int.MinValue is returned when the host is not an INoahHost.
            var sessionId = int.MinValue;

            if (Host is INoahHost s)
                sessionId = s.AudiogramSessionId;

            return sessionId;
        }

        /// <summary>
        /// For each requested side, the device session's modified date is written through the
        /// properties into the session timestamps.
        /// </summary>
        public void SetHiTimeStamp(EarSide side)
        {
            if (side.ContainsSide(EarSide.Right))
            {
                TimestampHIDataRight = DeviceSession.GetDateModified(EarSide.Right);
            }

            if (side.ContainsSide(EarSide.Left))
            {
                TimestampHIDataLeft = DeviceSession.GetDateModified(EarSide.Left);
            }
        }

        /// <summary>
        /// Only an INoahHost gets the callbacks; both block the calling thread until a Signal
        /// method is called.
        /// </summary>
        public void SetupNoahCallback()
        {
            if (_Host is INoahHost noah)
            {
                noah.AcceptDisconnectCallback = NoahHostAcceptDisconnectCallback;
                noah.CanSwitchPatientCallback = NoahHostCanSwitchPatientCallBack;
            }
        }

        /// <summary>
        /// Gives the same result as GetFittedSide.
        /// </summary>
        public EarSide GetFittedDataSide()
        {
            EarSide result = EarSide.None;

            if (LeftSessionInformation.Product != null)
            {
                EarSideExtentions.Include(ref result, EarSide.Left);
            }
            if (RightSessionInformation.Product != null)
            {
                EarSideExtentions.Include(ref result, EarSide.Right);
            }

            return result;
        }

        /// <summary>
        /// Any error while checking or deleting the file is ignored.
        /// </summary>
        private void CleanupReportFile(string reportFile)
        {
            try
            {
               
                if (!String.IsNullOrEmpty(reportFile))
                {
                    if (File.Exists(reportFile))
                    {
                        File.Delete(reportFile);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void SetPatientExperienceLevel()
        {
            // Enum.TryParse accepts a member name or numeric text; a null or unknown value leaves
            // the patient's experience level unchanged.
            string experienceLevelValue = _PreferenceService?.GetValue<string>("ExperienceLevel");
            if (this?.Session?.Patient != null && Enum.TryParse(experienceLevelValue, out ExperienceLevels ExperienceLevel))
            {
                this.Session.Patient.ExperienceLevel = ExperienceLevel;
            }
        }

        /// <summary>
        /// Writes the given audiogram's in-situ AC and LDL curves onto the session handler's
        /// audiogram for that side, each only when it has points, so a curve without points leaves
        /// what the reload produced.
        /// </summary>
        private void SetInSituCurvesForNoah(EarSide side, IAudiogram audiogram)
        {
            if (SessionHandler is not null && audiogram is not null)
            {
                var noahAudiogram = side == EarSide.Right ? SessionHandler.RightAudiogram : SessionHandler.LeftAudiogram;

                if (noahAudiogram is not null)
                {
                    var acCurve = audiogram.GetInSituACCurve();
                    if (acCurve?.CurvePoints?.Any() == true)
                    {
                        noahAudiogram.SetInSituACCurve(acCurve);
                    }

                    var ldlCurve = audiogram.GetInSituLDLCurve();
                    if (ldlCurve is not null && ldlCurve.CurvePoints.Any())
                    {
                        noahAudiogram.SetInSituLDLCurve(ldlCurve);
                    }
                }
            }
        }

        /// <summary>
        /// Restores accessories, in-situ audiograms, patient details, measurement data and
        /// speech-in-noise status from Others in that order; with no Others, nothing is done.
        /// </summary>
        private async Task ProcessSessionNonFittingDataFactory()
        {
            // Restore any non-fitting related settings from the data factory
            var others = (Session.FittingDataFactory as FittingDataFactory)?.FittingData?.Others;

            #region Hearing Instrument Accessories
            if (others != null)
            {
                DataStructureHelper.LoadAccesssories(others);
                CyveZoLogger.Instance.Log("LoadAccesssories completed");

                DataStructureHelper.LoadInsituAudiograms(others);
                CyveZoLogger.Instance.Log("LoadInsituAudiograms completed");

                DataStructureHelper.LoadPatientDetails(others);
                CyveZoLogger.Instance.Log("LoadPatientDetails completed");

                await DataStructureHelper.ProcessMeasurementData(others);
                CyveZoLogger.Instance.Log("ProcessMeasurementData completed");

                DataStructureHelper.LoadSpeechInNoiseStatus(others);
                CyveZoLogger.Instance.Log("LoadSpeechInNoiseStatus completed");
            }
            #endregion
        }

        /// <summary>
        /// Called once when any stored side has a product without speech-in-noise enabled, passing
        /// the left stored product when there is one, otherwise the right.
        /// </summary>
        private void ProcessSpeechInNoise()
        {
            // If we have a factory but not SixCoinFittingResult element, then we have a hearing instrument fitted with SIN not imported to PC software.
            // In such a case we need to set SIN status to not converted. If we don't, fitting and Ria will crash on Playground3 or Milo HAs (but not Codie).
            if ((LeftSessionInformation.Product != null && !SpeechInNoiseHandler.IsLeftSpeechInNoiseEnabled) ||
               (RightSessionInformation.Product != null && !SpeechInNoiseHandler.IsRightSpeechInNoiseEnabled))
            {
                IProduct productWithoutSixCoin = LeftSessionInformation.Product != null ? LeftSessionInformation.Product : RightSessionInformation.Product;
                SpeechInNoiseHandler.SetNotConvertedStatus(productWithoutSixCoin);
            }
        }

        /// <summary>
        /// Fills the per-side stored information from the session factory. When the factory lists
        /// no ActiveProducts, each side's product XML is deserialized and matched against the
        /// configuration database; otherwise only the products are looked up from the listed
        /// entries. Errors are logged, and HostDataProcessed is raised in every case.
        /// </summary>
        private void ProcessSessionFittingDataFactory()
        {
            try
            {
                if (Session.FittingDataFactory is FittingDataFactory fittingDataFactory && fittingDataFactory.FittingData != null)
                {
                    // Empty ActiveProducts list: the communication device is chosen first, then
                    // each side is rebuilt from its XML element.
                    if (fittingDataFactory.FittingData.ActiveProducts.Count() == 0)
                    {
                        // There are no active products saved in data factory.
                        var communicationDevice = fittingDataFactory.FittingData.Others?.CommunicationDeviceType ?? CommunicationDeviceTypes.NotSet;
                        // NotSet means the session carries no usable device choice. In
                        // that case the preference-based default is applied, and whatever device
                        // it selects is used.
                        if (communicationDevice == CommunicationDeviceTypes.NotSet)
                        {
                            // The preference default may leave the current device unchanged; the
                            // value read back afterwards is used either way.
                            SetDefaultCommunicationDeviceSelection();
                            CyveZoLogger.Instance.Log("ProcessSessionFittingDataFactory SetDefaultCommunicationDeviceSelection completed");
                            communicationDevice = ConnectionHandler.CurrentCommunicationDevice;
                        }
                        ConnectionHandler.SetSelectedCommunicationDevice(communicationDevice);
                        CyveZoLogger.Instance.Log("ProcessSessionFittingDataFactory SetSelectedCommunicationDevice completed");

                        var others = fittingDataFactory.FittingData.Others;

                        if (fittingDataFactory.RightProductElement != null)
                        {
                            // A null result from deserialization skips the whole side.
                            var apRight = fittingDataFactory.RightProductElement.FromXElement<ActiveProduct>();
                            CyveZoLogger.Instance.Log("apRight FromXElement completed");
                            if (apRight != null)
                            {
                                // Without a database entry, the product-level steps and receiver
                                // data are skipped, but the fitting rule, stimulus type, fitting
                                // type and CROS mode below are still stored.
                                var dbProduct = Session.ConfigMan.GetProduct(apRight.ID, apRight.PrivateLabel, false);
                                if (dbProduct != null)
                                {
                                    // Product level stuff
                                    if (!apRight.IsWireless)
                                    {
                                        // Options from the XML are applied only to non-wireless
                                        // products.
                                        SetNonWirelessOptionsAndMaxPrograms(fittingDataFactory.RightProductElement, dbProduct);
                                        CyveZoLogger.Instance.Log("right SetNonWirelessOptionsAndMaxPrograms completed");
                                    }

                                    var ventValue = apRight.VentFeatureValue;
                                    PhysicalPropertyHandler?.UpdateVentFeatureValueAttributes(ventValue);
                                    CyveZoLogger.Instance.Log("right UpdateVentFeatureValueAttributes completed");
                                    // The deserialized product takes its CROS mode from Others
                                    // before it is copied into the stored information.
                                    apRight.CrosBiCrosMode = others.RightCrosBiCrosMode;

                                    // This stores the session's current fitting type, which the
                                    // assignment from Others a few lines below then replaces.
                                    SetExistingSessionInformation(apRight, dbProduct, Session.FittingType);
                                    CyveZoLogger.Instance.Log("right SetExistingSessionInformation completed");

                                    // Required to initialize the receiver data for when we set to session active product
                                    _RightSessionInformation.DeviceInformation.ReceiverData = fittingDataFactory.FittingData?.Others.RightReceiverData;
                                    // SetExistingSessionInformation has just built
                                    // DeviceInformation from a non-null ActiveProduct, so it is
                                    // not null here. Stored receiver data has its ROM version
                                    // corrected before it is accepted.
                                    if (_RightSessionInformation.DeviceInformation.ReceiverData != null)
                                    {
                                        _RightSessionInformation.DeviceInformation.ReceiverData.CorrectRomVersionAfterDeserialization();
                                        CyveZoLogger.Instance.Log("right CorrectRomVersionAfterDeserialization completed");

                                        _RightSessionInformation.DeviceInformation.ReceiverData.AcceptReceiverData();
                                        CyveZoLogger.Instance.Log("right AcceptReceiverData completed");
                                    }
                                }
                                // Fitting Rule, from FittingDataFactory itself
                                _RightSessionInformation.TargetRule = DataStructureHelper.CreateFittingRule(others.FittingRulesData?.FirstOrDefault());
                                // Both sides take the first entry of FittingRulesData, so the same
                                // target rule is stored on each side.
                                CyveZoLogger.Instance.Log("right CreateFittingRule completed");
                                _RightSessionInformation.StimulusType = others.StimulusType;
                                _RightSessionInformation.FittingType = others.FittingType;
                                _RightSessionInformation.CrosBiCrosMode = others.RightCrosBiCrosMode;
                                CyveZoLogger.Instance.Log("right _RightSessionInformation.CrosBiCrosMode completed");
                            }
                        }

                        if (fittingDataFactory.LeftProductElement != null)
                        {
                            var apLeft = fittingDataFactory.LeftProductElement.FromXElement<ActiveProduct>();
                            CyveZoLogger.Instance.Log("apLeft FromXElement completed");
                            if (apLeft != null)
                            {
                                var dbProduct = Session.ConfigMan.GetProduct(apLeft.ID, apLeft.PrivateLabel, false);
                                if (dbProduct != null)
                                {
                                    // Product level stuff
                                    if (!apLeft.IsWireless)
                                    {
                                        SetNonWirelessOptionsAndMaxPrograms(fittingDataFactory.LeftProductElement, dbProduct);
                                        CyveZoLogger.Instance.Log("left SetNonWirelessOptionsAndMaxPrograms completed");
                                    }

                                    var ventValue = apLeft.VentFeatureValue;
                                    PhysicalPropertyHandler?.UpdateVentFeatureValueAttributes(ventValue);
                                    CyveZoLogger.Instance.Log("left UpdateVentFeatureValueAttributes completed");
                                    apLeft.CrosBiCrosMode = others.LeftCrosBiCrosMode;

                                    SetExistingSessionInformation(apLeft, dbProduct, Session.FittingType);
                                    CyveZoLogger.Instance.Log("left SetExistingSessionInformation completed");

                                    // Required to initialize the receiver data for when we set to session active product
                                    _LeftSessionInformation.DeviceInformation.ReceiverData = fittingDataFactory.FittingData?.Others.LeftReceiverData;
                                    if (_LeftSessionInformation.DeviceInformation.ReceiverData != null)
                                    {
                                        _LeftSessionInformation.DeviceInformation.ReceiverData.CorrectRomVersionAfterDeserialization();
                                        CyveZoLogger.Instance.Log("left CorrectRomVersionAfterDeserialization completed");

                                        _LeftSessionInformation.DeviceInformation.ReceiverData.AcceptReceiverData();
                                        CyveZoLogger.Instance.Log("left AcceptReceiverData completed");
                                    }
                                }
                                // Fitting Rule, from FittingDataFactory itself
                                _LeftSessionInformation.TargetRule = DataStructureHelper.CreateFittingRule(others.FittingRulesData?.FirstOrDefault());
                                CyveZoLogger.Instance.Log("left CreateFittingRule completed");
                                _LeftSessionInformation.StimulusType = others.StimulusType;
                                _LeftSessionInformation.FittingType = others.FittingType;
                                _LeftSessionInformation.CrosBiCrosMode = others.LeftCrosBiCrosMode;
                                CyveZoLogger.Instance.Log("left _LeftSessionInformation.CrosBiCrosMode completed");
                            }
                        }

                        // Session.FittingType takes the stored type only when at least one side's
                        // CROS mode is not Off; otherwise it becomes Undefined.
                        var crosBiCrosModeNotOff = ((_RightSessionInformation != null && _RightSessionInformation.CrosBiCrosMode != CrosBiCrosModes.Off)
                            || (_LeftSessionInformation != null && _LeftSessionInformation.CrosBiCrosMode != CrosBiCrosModes.Off));

                        if (crosBiCrosModeNotOff)
                        {
                            Session.FittingType = others.FittingType;
                        }
                        else
                        {
                            Session.FittingType = FittingTypes.Undefined;
                        }
                        CyveZoLogger.Instance.Log("Session.FittingType set completed");

                        SessionHandler.SetCachedCouplerType(others.CouplerType);
                    }
                    else
                    {
                        // There are some active products saved.

                        // Stop loading indicator (if any) for fresh session,
                        // otherwise it will continue spinning indefinitely.
                        IsHostLoading = false;

                        // Non-empty ActiveProducts: only the stored product per side is looked up,
                        // with 0 as the private label. Device information, rule and CROS data are
                        // not filled in this branch.
                        var apLeft = fittingDataFactory.FittingData.ActiveProducts.FirstOrDefault(x => x.EarSide == EarSide.Left);
                        CyveZoLogger.Instance.Log("apLeft set");
                        var apRight = fittingDataFactory.FittingData.ActiveProducts.FirstOrDefault(x => x.EarSide == EarSide.Right);
                        CyveZoLogger.Instance.Log("apRight set");
                        if (apRight != null)
                        {
                            _RightSessionInformation.Product = Session.ConfigMan.GetProduct(apRight.ID, 0, false);
                            CyveZoLogger.Instance.Log("_RightSessionInformation.Product set");
                        }
                        if (apLeft != null)
                        {
                            _LeftSessionInformation.Product = Session.ConfigMan.GetProduct(apLeft.ID, 0, false);
                            CyveZoLogger.Instance.Log("_LeftSessionInformation.Product set");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CyveZoLogger.Instance.LogException(e);
            }
            finally
            {
                // Raised in finally, so it also fires after an exception.
                EventHandler?.RaiseHostDataProcessed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Applies the preference-based device only while disconnected, and only when the host
        /// timestamp is missing or converts to zero, or when no device has been chosen yet. For
        /// example, a disconnected session with a stored non-zero timestamp and a device already
        /// set keeps that device.
        /// </summary>
        private void SetDefaultCommunicationDeviceSelection()
        {
            var timestampHostData = TimestampHostData;
            bool timestampHostDataInvalid = (timestampHostData is not null) ? (timestampHostData.Value.ToUInt32() == 0) : true;
            if (!ConnectionHandler.IsConnected)
            {
                // Set the default command as per user prefs, but only if the timestampHostData is invalid.
                // If a user explicitly disconnected (while connected), we will just retain the last method, even if it's set to "None".
                if (timestampHostDataInvalid || ConnectionHandler.CurrentCommunicationDevice == CommunicationDeviceTypes.NotSet)
                {
                    ConnectionHandler?.SetCommunicationDeviceFromPreference();
                }
            }
        }

        /// <summary>
        /// A zero or missing Options value leaves the product untouched. Otherwise the options
        /// replace both OptionsOnDevice and AvailableOptions, and when bit value 8 is clear the
        /// program count drops to one. Options 12 gives 12 &amp; 8 = 8 and keeps the count; Options
        /// 5 gives 5 &amp; 8 = 0 and sets MaxProgramCount to 1.
        /// </summary>
        private void SetNonWirelessOptionsAndMaxPrograms(XElement productElement, IProduct product)
        {
            if (productElement is not null && product is not null)
            {
                var optionsOnDevice = GetDeviceOptionsFromFactoryProduct(productElement);
                if (optionsOnDevice != 0)
                {
                    product.OptionsOnDevice = product.AvailableOptions = optionsOnDevice;

                    // Incase the device options dont support 'real-time A2DC' (GenTen & Playground) - set the 'program count' to one
                    if ((product.OptionsOnDevice & 8) <= 0)
                        product.MaxProgramCount = 1;
                }
            }
        }

        private int GetDeviceOptionsFromFactoryProduct(XElement productElement)
        {
            // TryParse leaves options at 0 for a missing or non-numeric attribute, which the
            // caller treats as no options.
            int.TryParse(productElement.Attribute("Options")?.Value, out int options);
            return options;
        }

        /// <summary>
        /// Writes into the left object for a left product and into the right object for any other
        /// ear side; it also sets CurrentDeviceConfig on the product object passed in.
        /// </summary>
        private void SetExistingSessionInformation(ActiveProduct activeProduct, IProduct product, FittingTypes fittingType)
        {
            if (activeProduct != null)
            {
                var existingSessionInformation = activeProduct.EarSide == EarSide.Left ? _LeftSessionInformation : _RightSessionInformation;
                existingSessionInformation.Side = activeProduct.EarSide;
                existingSessionInformation.DeviceInformation = GetDeviceInfoFromActiveProduct(activeProduct);
                existingSessionInformation.Product = product;
                existingSessionInformation.Product.CurrentDeviceConfig = activeProduct.CurrentConfig;
                //Underlying method checks if the resources are available (meaning not for the simulator) - only then will it try to pull the images, else it will throw.
                existingSessionInformation.Product.GetDeviceImagePaths(EarSide.None);
                existingSessionInformation.FittingType = fittingType;
                existingSessionInformation.CrosBiCrosMode = activeProduct.CrosBiCrosMode;
                existingSessionInformation.IsFlexDevice = activeProduct.IsFlexDevice;
            }
        }

        /// <summary>
        /// Builds device information from the stored product's fields, or returns null when the
        /// argument is not an ActiveProduct. NetworkPairedState is the product's own ear side when
        /// OtherNetworkAddress is set and not "0", and Unassigned otherwise.
        /// </summary>
        private IDeviceInformation GetDeviceInfoFromActiveProduct(IActiveProduct product)
        {
            var activeProd = (product as ActiveProduct);
            FakeDeviceInformation deviceInformation = null;

            if (activeProd != null)
            {
                PairedState pairState = PairedState.Unassigned;
                if (activeProd.OtherNetworkAddress != null && activeProd.OtherNetworkAddress != "0")
                    pairState = activeProd.EarSide == EarSide.Right ? PairedState.Right : PairedState.Left;

                deviceInformation = new FakeDeviceInformation
                {
                    DeviceName = new StringVersion(activeProd.DeviceIDWithVersion),
                    SerialNumber = activeProd.SerialNumber,
                    NetworkAddress = activeProd.NetworkAddress,
                    OtherNetworkAddress = activeProd.OtherNetworkAddress,
                    ConnectedSide = activeProd.EarSide,
                    OptionsForDevice = activeProd.ProductStore?.AvailableOptions ?? 0,
                    PrivateLabel = activeProd.PrivateLabel,
                    CurrentConfiguration = activeProd.CurrentConfig,
                    NetworkPairedState = pairState,
                    BleDeviceIdentity = activeProd.BleDeviceIdentity,
                    IsDetectableReceiverSupported = activeProd.IsDetectableReceiverSupported,
                    AuthenticationToken = activeProd.ConnectionAuthenticationToken
                };
            }

            return deviceInformation;
        }

        /// <summary>
        /// Subscribes only when the host is an INoahHost; each call adds the handlers again.
        /// </summary>
        private void SetupNoahEvents()
        {
            if (_Host is INoahHost noah)
            {
                _Host.AudiogramChanged += NoahHost_AudiogramChanged;
                _Host.HostClosing += NoahHost_HostClosing;
                _Host.HostItemRemoved += NoahHost_HostItemRemoved;
            }
        }
        #endregion

        #region Host events

        /// <summary>
        /// Removal of a host item is reported as a switch-patient request.
        /// </summary>
        private void NoahHost_HostItemRemoved(object sender, EventArgs e)
        {
            EventHandler.RaiseNoahSwitchPatientRequested(this, new EventArgs());
        }

        private void NoahHost_HostClosing(object sender, EventArgs e)
        {
            EventHandler.RaiseNoahHostClosing(this, new EventArgs());
        }

        private void NoahHost_AudiogramChanged(object sender, EventArgs e)
        {
            EventHandler.RaiseNoahHostAudiogramChanged(this, new EventArgs());
        }

        /// <summary>
        /// Blocks the host's calling thread until a Signal method sets _Waiter, then records the
        /// answer as a forced shutdown and returns it as an already completed task.
        /// </summary>
        private Task<bool> NoahHostCanSwitchPatientCallBack()
        {
            EventHandler.RaiseNoahSwitchPatientRequested(this, new EventArgs());
            // If a Set arrived before any callback waited, the event is already signalled and this
            // returns at once with the flag from that earlier answer.
            _Waiter.WaitOne();
            Session.IsForcedNoahShutDown = _IsSwitchPatientAccepted;
            return Task.FromResult(_IsSwitchPatientAccepted);
        }

        /// <summary>
        /// Same pattern as the switch-patient callback, using the disconnect answer.
        /// </summary>
        private Task<bool> NoahHostAcceptDisconnectCallback()
        {
            EventHandler.RaiseNoahDisconnectRequested(this, new EventArgs());
            _Waiter.WaitOne();
            Session.IsForcedNoahShutDown = _IsDisconnectAccepted;

            return Task.FromResult(_IsDisconnectAccepted);
        }
        #endregion

        public Task SetPatientExtendedInfo(IPatientExtendedInfo extendedInfo) => Host.SetPatientExtendedInfo(extendedInfo);

        /// <summary>
        /// Collects per-side authentication data and a last-fitted id into the patient's extended
        /// info and sends it to the host. The id comes from the left side when left is requested
        /// and its id is non-zero, otherwise from the right: with side Both and a left id of 0, the
        /// right id is used. Sides not requested keep null ids and addresses.
        /// </summary>
        public Task SaveLastFittedSessionInfo(EarSide side)
        {
            string leftHiId = null;
            string leftBtAddress = null;
            string rightHiId = null;
            string rightBtAddress = null;

            uint lastFittedId = 0;

            if (side.ContainsSide(EarSide.Left))
            {
                var leftAuthentication = SessionHandler.GetSessionAuthenticationToken(EarSide.Left);
                if (leftAuthentication != null)
                {
                    // The byte identifiers are stored as Base64 text.
                    leftHiId = leftAuthentication.HIUniqueID.GetBase64StringFromBytes();
                    leftBtAddress = leftAuthentication.BlueToothAddress.GetBase64StringFromBytes();
                }
                // A left id is read even when the left side has no token.
                lastFittedId = SessionHandler.GetLastFittedId(EarSide.Left);
            }

            if (side.ContainsSide(EarSide.Right))
            {
                var rightAuthentication = SessionHandler.GetSessionAuthenticationToken(EarSide.Right);
                if (rightAuthentication != null)
                {
                    rightHiId = rightAuthentication.HIUniqueID.GetBase64StringFromBytes();
                    rightBtAddress = rightAuthentication.BlueToothAddress.GetBase64StringFromBytes();
                }

                if (lastFittedId == 0)
                {
                    lastFittedId = SessionHandler.GetLastFittedId(EarSide.Right);
                }
            }

            // Existing extended info is reused and overwritten field by field; all four identity
            // fields are replaced, even for sides not requested.
            var extendedInfo = SessionHandler.Patient.ExtendedInfo ?? SessionHandler.Patient.CreateExtendedInfo();
            extendedInfo.LastFittedId = lastFittedId;
            extendedInfo.LeftHIID = leftHiId;
            extendedInfo.RightHIID = rightHiId;
            extendedInfo.LeftBtAddress = leftBtAddress;
            extendedInfo.RightBtAddress = rightBtAddress;

            CyveZoLogger.Instance.Log($"Setting PatientExtendedInfo to {extendedInfo.ToJsonString()}");
            // The patient's extended info is replaced in memory before the host call.
            if (SessionHandler != null && SessionHandler.Patient != null) SessionHandler.Patient.ExtendedInfo = extendedInfo;
            return SetPatientExtendedInfo(extendedInfo);
        }

        public IProduct GetFittedProduct(EarSide side)
        {
            IProduct result = null;
            if (side.IsMonaural())
            {
                // Only a single side returns a product; Both or None give null.
                result = side == EarSide.Left ? LeftSessionInformation.Product : RightSessionInformation.Product;
            }
            return result;
        }

        public RulePrefValue GetFittedTargetRule()
        {
            // Left's stored rule is returned whenever left has a stored product; otherwise right's
            // rule is returned, even if right has no stored product.
            return LeftSessionInformation?.Product == null ? RightSessionInformation.TargetRule : LeftSessionInformation.TargetRule;
        }

        public StimulusTypes GetFittedStimulusType()
        {
            return LeftSessionInformation?.Product == null ? RightSessionInformation.StimulusType : LeftSessionInformation.StimulusType;
        }

        public string GetFittedSerialNumber(EarSide side)
        {
            string result = null;
            if (side.IsMonaural())
            {
                // Reads the serial number from stored device information; the result is null for
                // Both, None, or a side without device information.
                result = side == EarSide.Left ? LeftSessionInformation.DeviceInformation?.SerialNumber : RightSessionInformation.DeviceInformation?.SerialNumber;
            }
            return result;
        }

        public DetectableReceiverData GetFittedReceiverData(string deviceSerialNumber)
        {
            // Left is searched before right. A null serial number matches a side whose
            // DeviceInformation is null, which yields null.
            return new IDeviceInformation[] { LeftSessionInformation.DeviceInformation, RightSessionInformation.DeviceInformation }
                        .Where(x => x?.SerialNumber == deviceSerialNumber)
                        .Select(x => x?.ReceiverData)
                        .FirstOrDefault();
        }

        /// <summary>
        /// Saves the last successful attempt of saving fitting data to disk (per unique session) as a development aid.
        /// </summary>
        /// <returns></returns>
        private async Task SaveFittingDataToFile()
        {
            // Save Active products to disk

            var saveActiveProductFiles = _PreferenceService?.GetValue<bool>("SaveActiveproductsToFileJallerix") ?? false;

            // Runs only when the preference is set. Files go into a folder named after the patient
            // and Guid, then into a subfolder named by the save time to the second, so two saves
            // within the same second share one folder and overwrite its files.
            if (saveActiveProductFiles)
            {
                // The patient's names are joined with spaces and trimmed.
                var fileName = $"{this.Session.Patient.LastName} {this.Session.Patient.FirstName} {this.Session.Patient.MiddleName}".Trim();
                var dataFileNameFormat = Path.Combine(Session.ConfigMan.DocumentsPath, $"{fileName} {Session.Patient.Guid}");

                if (!Directory.Exists(dataFileNameFormat))
                {
                    Directory.CreateDirectory(dataFileNameFormat);
                }

                // DateTime takes the clock time at the value's offset; after SetTimeStampSave that
                // is UTC.
                var sessionTimestamp = Session.TimestampSave.Value.DateTime.ToString("yyyyMMddTHHmmss", CultureInfo.InvariantCulture);
                dataFileNameFormat = Path.Combine(dataFileNameFormat, sessionTimestamp);

                if (!Directory.Exists(dataFileNameFormat))
                {
                    Directory.CreateDirectory(dataFileNameFormat);
                }

                // Each factory part is written only when it holds text, and each file name carries
                // that part's data version.
                if (!string.IsNullOrWhiteSpace(Session.FittingDataFactory.RightProduct))
                {
                    await File.WriteAllTextAsync(Path.Combine(dataFileNameFormat, $"RightProduct v{Session.FittingDataFactory.ProductDataVersion}.xml"), Session.FittingDataFactory.RightProduct);
                }
                if (!string.IsNullOrWhiteSpace(Session.FittingDataFactory.LeftProduct))
                {
                    await File.WriteAllTextAsync(Path.Combine(dataFileNameFormat, $"LeftProduct v{Session.FittingDataFactory.ProductDataVersion}.xml"), Session.FittingDataFactory.LeftProduct);
                }
                if (!string.IsNullOrWhiteSpace(Session.FittingDataFactory.Questions))
                {
                    await File.WriteAllTextAsync(Path.Combine(dataFileNameFormat, $"Questions v{Session.FittingDataFactory.QuestionDataVersion}.xml"), Session.FittingDataFactory.Questions);
                }
                if (!string.IsNullOrWhiteSpace(Session.FittingDataFactory.Others))
                {
                    await File.WriteAllTextAsync(Path.Combine(dataFileNameFormat, $"Others v{Session.FittingDataFactory.OthersDataVersion}.xml"), Session.FittingDataFactory.Others);
                }

                // The session's active products are also written as JSON next to the XML parts.
                var activeProducts = new ActiveProducts { RightProduct = Session.RightActiveProduct, LeftProduct = Session.LeftActiveProduct };
                await activeProducts.ToJson(Path.Combine(dataFileNameFormat, "ActiveProducts.json"));
            }
        }

        public IDeviceInformation GetFittedDeviceInformation(EarSide side)
        {
            IDeviceInformation result = null;
            if (side.IsMonaural())
            {
                result = side == EarSide.Left ? LeftSessionInformation.DeviceInformation : RightSessionInformation.DeviceInformation;
            }

            return result;
        }

        /// <summary>
        /// True only when both sides have stored products and both were stored with the CrossCore
        /// fitting type.
        /// </summary>
        internal bool HasCrosSavedFitting()
        {
            return LeftSessionInformation?.Product != null &&
                   RightSessionInformation?.Product != null &&
                   LeftSessionInformation.FittingType == FittingTypes.CrossCore &&
                   RightSessionInformation.FittingType == FittingTypes.CrossCore;
        }

        /// <summary>
        /// Requires stored products and live session products on both ears.
        /// </summary>
        internal bool HasBinauralSavedFitting()
        {
            return LeftSessionInformation?.Product != null &&
                   RightSessionInformation?.Product != null &&
                   Session.LeftActiveProduct != null &&
                   Session.RightActiveProduct != null;
        }

        // This api is only used by the Noah Diagnostic Assistant (NDA), 
        // and is for debugging purposes only.
        public ActiveProduct GetActiveProductFromDB(EarSide side)
        {
            // Only Left or Right is read; any single side other than Left reads the right element.
            // Both or None return null, as does a missing element.
            var factory = Session.FittingDataFactory as FittingDataFactory;

            if (side.IsMonaural() && factory != null)
            {
                if (side != EarSide.Left)
                {
                    // Elements go through SanitizeDataElement first, so a Product root can be read
                    // as ActiveProduct.
                    var rightXElement = SanitizeDataElement(factory.RightProductElement);

                    if (rightXElement == null)
                        return null;

                    return rightXElement.FromXElement<ActiveProduct>();
                }
                
                var leftXElement = SanitizeDataElement(factory.LeftProductElement);

                if (leftXElement == null)
                    return null;

                return leftXElement.FromXElement<ActiveProduct>();
            }

            return null;
        }

        #region Prepeare Session

        /// <summary>
        /// XML whose root is named Product is rebuilt under the name ActiveProduct with the same
        /// attributes and child nodes, so FromXElement&lt;ActiveProduct&gt; can read it; any other
        /// root passes through unchanged.
        /// </summary>
        private XElement SanitizeDataElement(XElement xmlData)
        {
            if (xmlData == null)
                return null;

            // The (deprecated) serializer to build product elements/fitting session was changed and the data is no longer compatibile with Fuse2.Domain.ActiveProduct class.
            // Hence we get corrupt or missing data when trying to rebuild a session from debugger.
            // There are probably several ways to handle this, but the following sample shows one of those.

            if (xmlData.Name.LocalName == "Product")
            {
                return new XElement("ActiveProduct", xmlData.Attributes(), xmlData.Nodes());
            }

            return xmlData;
        }
        #endregion
    }
}
