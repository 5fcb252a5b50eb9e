/*
 * Pulls fitted settings out of connected hearing instruments and puts them into the fitting
 * session. ReadHearingInstrumentsAsync is the entry point. It drops the sides that CanReadSide
 * rejects and copies session-wide values from each ear's info space storage: coupler, gain
 * clamping, fitting type, fitting rule and stimulus type. It then reads each ear through
 * ReadHearingInstrumentBySideAsync, which reads programs, info space data, ADL, remote-control
 * program names and real-ear data, and refreshes gains last. After the per-ear reads it runs the
 * CROS, TSG, ear-to-ear, program-sync and accessory steps, with undo/redo suspended, the thread
 * culture invariant and IsReadingDevice set, all reset in a finally block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.Fuse2.DeviceAccessLayer;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.UndoRedoService.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Ratatosk.Fitting;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using DRANOZA.Fitting.Preferences;
using ActiveProduct = CyveZo.Fuse2.Domain.ActiveProduct;
using ADL = CyveZo.Fuse3.DomainSupport.ADL;
using Patient = CyveZo.Fuse2.Domain.Patient;
using Feature = CyveZo.Fuse3.DomainSupport.Feature;
using FeatureValue = CyveZo.Fuse3.DomainSupport.FeatureValue;
using VentFeature = CyveZo.Fuse3.DomainSupport.VentFeature;
using TubeFeature = CyveZo.Fuse3.DomainSupport.TubeFeature;
using VentFeatureValue = CyveZo.Fuse3.DomainSupport.VentFeatureValue;
using TubeFeatureValue = CyveZo.Fuse3.DomainSupport.TubeFeatureValue;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    /// Handles read related framework methods
    /// </summary>
    internal class FittingAPIDeviceReadHandler : FittingAPIBase, IFittingAPIDeviceReadHandler
    {
        private const long _NaturalDirectionalityIDTalrelio = 0x2000;
        private const long _StreamerTVRadioPCPlusM = 0x8000;
        private const long _BTBSpeechPlusM = 0x00020000;
        /// <summary>
        /// Property IDs passed to GetInstrumentFeature when ReadInfoSpaceHIFittingDataAsync matches
        /// the device's tube length and dome size against the physical-property feature values.
        /// </summary>
        private const string BLE_FEATURE_ID_EARCONFIG_TUBELENGTH = "EarPieceConfiguration.TubeLength";
        private const string BLE_FEATURE_ID_EARCONFIG_DOMESIZE = "EarPieceConfiguration.DomeSize";
        /// <summary>
        /// Other-side network address value that SideIsMonaurallyFittedOtherSideIsFresh treats as
        /// paired to no partner.
        /// </summary>
        private const string NotPairedAddress = "0";
        /// <summary>
        /// Taken from the framework in the constructor and may be null; ReadHearingInstrumentsAsync
        /// suspends it for the whole read and resumes it in its finally block.
        /// </summary>
        private readonly IUndoRedoService _UndoRedoService;
        /// <summary>
        /// Supplies the MeasurementMethod, ExperienceLevel and RemoteFirmwareUpdate preferences
        /// consulted while reading.
        /// </summary>
        private readonly IPreferenceService _PreferenceService;

        /// <summary>
        /// Device-layer services, each resolved once from DeviceManager in the constructor and kept
        /// for the handler's lifetime; the read methods use them for detection, programs, sessions,
        /// info space storage, connection, accessories and consent.
        /// </summary>
        private IDeviceDetect DeviceDetect { get; set; }
        private IDevicePrograms DevicePrograms { get; set; }
        private IDeviceSession DeviceSession { get; set; }
        private IDeviceInfoSpace DeviceInfoSpace { get; set; }
        private IDeviceConnect DeviceConnect { get; set; }
        private IDeviceAccessories DeviceAccessories { get; set; }
        private IDeviceCommunication DeviceCommunication { get; set; }
        private IDevicePatientConsent DevicePatientConsent { get; set; }
        private IDeviceDfs DfsProgramHandler { get; set; }

        #region Properties

        /// <summary>
        /// Sibling handlers are resolved on every access from FittingFramework with an as cast, so
        /// each one yields null when FittingFramework is null or the registered handler is of
        /// another type.
        /// </summary>
        private FittingAPIFeaturesHandler FeaturesHandler => FittingFramework?.Features as FittingAPIFeaturesHandler;

        private FittingAPIProgramsHandler ProgramsHandler => FittingFramework?.Programs as FittingAPIProgramsHandler;

        private FittingAPISimulationHandler SimulationHandler => FittingFramework?.Simulation as FittingAPISimulationHandler;

        private FittingAPISessionPropertiesHandler SessionProperties => FittingFramework?.SessionProperties as FittingAPISessionPropertiesHandler;

        private FittingAPIEarToEarHandler EarToEarHandler => FittingFramework?.EarToEar as FittingAPIEarToEarHandler;

        private FittingAPIFittingRuleHandler FittingRuleHandler => FittingFramework?.FittingRuleHandler as FittingAPIFittingRuleHandler;

        private FittingAPIPhysicalPropertiesHandler PhysicalPropertiesHandler => FittingFramework?.PhysicalPropertiesHandler as FittingAPIPhysicalPropertiesHandler;

        private FittingAPISatisfyHandler SatisfyHandler => FittingFramework?.Satisfy as FittingAPISatisfyHandler;

        private FittingAPIConnectionValidation ConnectionValidation => FittingFramework?.ConnectionValidation as FittingAPIConnectionValidation;

        private FittingAPIConnectionHandler Connection => FittingFramework?.Connection as FittingAPIConnectionHandler;

        private FittingAPILockUnlockHandler LockUnlockHandler => FittingFramework?.LockUnlockHandler as FittingAPILockUnlockHandler;

        private FittingAPISpeechInNoiseConverterHandler SpeechInNoiseConverterHandler => FittingFramework?.SpeechInNoiseConverterHandler as FittingAPISpeechInNoiseConverterHandler;

        /// <summary>
        /// Set once ReadHearingInstrumentsAsync has passed its side checks and cleared in its
        /// finally block, so other code can tell that a device read is in progress.
        /// </summary>
        public bool IsReadingDevice { get; private set; }

        #endregion Properties

        #region ADL Read Handler


        /// <summary>
        /// Initializes a new instance of the <see cref="FittingAPIDeviceReadHandler" /> class
        /// </summary>
        /// <param name="fittingFrameworkAPI">fitting api instance for reference.</param>
        internal FittingAPIDeviceReadHandler(FittingFrameWorkAPI fittingFrameworkAPI, IPreferenceService preferenceService)
            : base(fittingFrameworkAPI)
        {
            // The services are fetched here rather than per call, so this instance keeps the
            // objects DeviceManager returned at construction time.
            DeviceDetect = DeviceManager.Get<IDeviceDetect>();
            DevicePrograms = DeviceManager.Get<IDevicePrograms>();
            DeviceSession = DeviceManager.Get<IDeviceSession>();
            DeviceInfoSpace = DeviceManager.Get<IDeviceInfoSpace>();
            DeviceConnect = DeviceManager.Get<IDeviceConnect>();
            DeviceAccessories = DeviceManager.Get<IDeviceAccessories>();
            DeviceCommunication = DeviceManager.Get<IDeviceCommunication>();
            DevicePatientConsent = DeviceManager.Get<IDevicePatientConsent>();
            DfsProgramHandler = DeviceManager.Get<IDeviceDfs>();
            // Null-conditional access leaves _UndoRedoService null when there is no framework;
            // both uses in ReadHearingInstrumentsAsync go through ?. as well.
            _UndoRedoService = FittingFramework?.UndoRedoService;
            _PreferenceService = preferenceService;
        }

        #endregion ADL Read Handler

        /// <summary>
        /// Implementation of <see cref="IFittingAPIDeviceRead.ReadHearingInstrumentsAsync" />
        /// </summary>
        /// <param name="side">EarSide</param>
        /// <param name="satisfyUseSessionSide">Earside containing Satisfy session to use when side supports Satisfy</param>
        /// <param name="isInTestMode"><c>true</c> if session is in Test Mode.</param>
        /// <param name="readFittingRule">Should session values be read from hearing instrument info space. <c>false</c> if not.</param>
        /// <returns>Message reporting success or failure</returns>
        public async Task<CommunicationStatusMessage> ReadHearingInstrumentsAsync(EarSide side, EarSide satisfyUseSessionSide = EarSide.None, bool isInTestMode = false, bool readFittingRule = true, bool readDeviceAudiogram = false)
        {
            // Starts as Success and is downgraded to TsgRestrictionHit, or to Error if anything in
            // the try block throws; an Error set in the catch overwrites an earlier
            // TsgRestrictionHit.
            CommunicationStatusMessage status = CommunicationStatusMessage.Success;
            // The caller's culture is saved and the thread is switched to the invariant culture,
            // so the value-to-string conversions made during the read use invariant formatting.
            // The finally block restores the saved culture.
            var currentCultureInfo = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                // Each ear that CanReadSide rejects is removed from the request. For example, a
                // Both request with an unreadable right ear becomes Left only.
                if (!CanReadSide(EarSide.Left))
                {
                    side = side.ReturnExcluding(EarSide.Left);
                }

                if (!CanReadSide(EarSide.Right))
                {
                    side = side.ReturnExcluding(EarSide.Right);
                }

                // Returning here still runs the finally block. InstrumentReadCompleted and the
                // reading-false UI status are therefore raised and the culture is restored even
                // when no ear is read.
                if (side.IsNoEars())
                {
                    return status;
                }

                // Undo/redo stays suspended for the whole read; the finally block resumes it even
                // when an exception ends the read early.
                _UndoRedoService?.Suspend();

                // tell external anlystics logging that a read app-start has been started 
                EventHandler.RaiseUIStatusChanged(this, isReading: true);
                IsReadingDevice = true;

                SessionProperties.ClearRemoteServiceRequest();

                // The accessory status is fixed to KeepAccessoriesAsIs before the per-ear reads,
                // but only when it is still NotSet and both ears of a binaural session are read.
                // Monaural reads and an already decided status leave it alone.
                if (AccessoriesHandler.SessionAccessoriesStatus == AccessoriesStatus.NotSet && side == EarSide.Both && SessionProperties.IsBinaural)
                {
                    AccessoriesHandler.SessionAccessoriesStatus = AccessoriesStatus.KeepAccessoriesAsIs;
                }

                // These session-wide values (coupler, gain clamping, fitting type, fitting rule
                // when readFittingRule is set, stimulus type) are taken from each ear's info space
                // storage before any per-ear read, so the per-ear reads below work with the
                // instrument's settings.
                UpdateSessionCouplerTypeFromInstruments(side, readFittingRule);
                // Gain clamping, fitting type and stimulus type are always taken from storage,
                // while the fitting rule is taken only when readFittingRule is true.
                UpdateSessionUseGainClampingFromInstruments(side);
                UpdateSessionFittingTypeFromInstrument(side);
                if (readFittingRule)
                {
                    UpdateSessionFittingRuleFromInstrument(side);
                }
                UpdateSessionStimulusTypeFromInstrument(side);

                // Left is read completely before Right, and both reads are awaited in turn. A
                // failure inside one ear's read is logged by ReadHearingInstrumentBySideAsync and
                // neither stops the other ear nor changes status.
                if (side.ContainsSide(EarSide.Left))
                {
                    await ReadHearingInstrumentBySideAsync(EarSide.Left, satisfyUseSessionSide, readFittingRule, readDeviceAudiogram).ConfigureAwait(true);
                }

                if (side.ContainsSide(EarSide.Right))
                {
                    await ReadHearingInstrumentBySideAsync(EarSide.Right, satisfyUseSessionSide, readFittingRule, readDeviceAudiogram).ConfigureAwait(true);
                }

                // For CROS fittings the stored CrosMode of each read ear is copied onto its active
                // product. The tx ear's programs are then re-read to pick up the mic/CROS balance
                // and the mute value.
                if (SessionProperties.FittingType == FittingTypes.CROS)
                {
                    UpdateCROSFittingAfterInstrumentRead(side);
                    await ReadMicCrosBalance();
                    await ReadCrosMicMute();
                }

                // ApplyTsgRestrictions reports whether any restriction was hit. That result
                // reaches the caller as TsgRestrictionHit, and the read otherwise continues.
                bool tsgRestrictionHits = await SessionProperties.ApplyTsgRestrictions();

                if (tsgRestrictionHits)
                {
                    status = CommunicationStatusMessage.TsgRestrictionHit;
                }

                // TSG synchronisation runs only when both ears were part of this read.
                if (side.IsBinaural())
                {
                    await SessionProperties.SyncTsgIfNeeded();
                }

                // These two checks is done to limit the task below when we are connected with FG RITE or CIC products
                bool isWirelessRight = Session.RightActiveProduct?.IsWireless ?? true;
                // A missing active product counts as wireless through ?? true, so the RFU flag is
                // skipped only when a present product reports IsWireless as false.
                bool isWirelessLeft = Session.LeftActiveProduct?.IsWireless ?? true;

                // Reads the remote firmware update flag
                if (isWirelessRight && isWirelessLeft)
                {
                    ReadRFUFlag(side);
                }

                // If binaural session and side is monaural, we want to ensure the opposite side is initialized
                // but not read from device (we know this is only used for disconnected devices)
                if (Session.IsBinaural && side.IsMonaural())
                {
                    // The real-ear data of the ear not read is initialized in both calculated and
                    // measured form, so later per-ear code in a binaural session finds data for
                    // both sides.
                    Session.InitializeRealEarMeasurementData(side.ReturnOppositeSide(), RemDataType.Calculate);
                    Session.InitializeRealEarMeasurementData(side.ReturnOppositeSide(), RemDataType.Measured);
                }

                // Ear-to-ear updates run only when the session may be modified.
                if (SessionProperties.CanModifySession)
                {
                    await UpdateE2EAfterInstrumentRead(side);
                }

                // The classifiers are refreshed for every present product, whichever ear was read;
                // RefreshNoiseTrackerClassifiers decides whether this applies at all.
                await RefreshNoiseTrackerClassifiers();

                // Outside test mode, binaural sessions resynchronize their programs between the
                // ears. For an ear whose device information has DateModified equal to
                // DateTimeOffset.MinValue, Include is called on firstTimePairedSide with that ear
                // before the value is handed to SynchronizeBinauralSessionPrograms.
                if (!isInTestMode)
                {
                    var firstTimePairedSide = EarSide.None;
                    var leftInstrumentInformation = Connection.GetDeviceInformation(EarSide.Left);
                    var rightInstrumentInformation = Connection.GetDeviceInformation(EarSide.Right);

                    if (Session.IsBinaural)
                    {
                        if (leftInstrumentInformation != null && leftInstrumentInformation.DateModified == DateTimeOffset.MinValue)
                        {
                            firstTimePairedSide.Include(EarSide.Left);
                        }

                        if (rightInstrumentInformation != null && rightInstrumentInformation.DateModified == DateTimeOffset.MinValue)
                        {
                            firstTimePairedSide.Include(EarSide.Right);
                        }

                        await ProgramsHandler.SynchronizeBinauralSessionPrograms(firstTimePairedSide, ProgramMismatchStates.SyncBinauralPrograms | ProgramMismatchStates.SyncHighMidLow).ConfigureAwait(true);
                    }
                }

                // Remove any residue dummy programs and sides
                SessionProperties.ClearDummyPrograms();
                // Program 1 is made active only when DeviceConnect.ConnectedSide contains the read
                // side and no connected device is in DFU mode.
                if (DeviceConnect.ConnectedSide.ContainsSide(side) && !Connection.IsAnyConnectedDeviceInDFUMode)
                {
                    await ProgramsHandler.SetActiveProgramIndexAsync(side, 1, true);
                }
                // Accessories are read once per call: through the left ear when Left was read,
                // otherwise through the right ear. ReadBLEDevices does nothing for non-BLE
                // devices.
                if (side.ContainsSide(EarSide.Left))
                {
                    await ReadBLEDevices(EarSide.Left).ConfigureAwait(true);
                }
                else if (side.ContainsSide(EarSide.Right))
                {
                    await ReadBLEDevices(EarSide.Right).ConfigureAwait(true);
                }

                // FOUNDRYNINE-3220 when we read and find that we have a legacy stereo, we need to ensure we do not remember the stremer in
                // hardware setup, so we, as opposed to the legacy fuse behavior just clears streamers on side.none - readhearinginstruments
                Connection.SetStreamerNamesToSession(EarSide.None, false);

                EvaluateTechSpecFile(side);
            }
            catch (Exception ex)
            {
                // Any exception in the read is logged and reported as Error instead of
                // propagating, and the state reset in the finally block still happens.
                CyveZoLogger.Instance.LogException(ex);
                status = CommunicationStatusMessage.Error;
            }
            finally
            {
                CyveZoLogger.Instance.Log("ReadHearingInstrumentsAsync; RaiseInstrumentReadCompleted; side = " + side, Category.Debug);
                // InstrumentReadCompleted is raised with null arguments on every exit path:
                // success, early return or error.
                EventHandler.RaiseInstrumentReadCompleted(this, null);
                IsReadingDevice = false;
                // tell external anlystics logging that a read app-start is complete
                EventHandler.RaiseUIStatusChanged(this, isReading: false);
                _UndoRedoService?.Resume();
                Thread.CurrentThread.CurrentCulture = currentCultureInfo;
            }
            return status;
        }

        /// <summary>
        /// Applies the CROS mute setting stored in the tx instrument to every program on that side.
        /// It runs only in binaural sessions with a single tx ear. The tx ear's programs are
        /// re-read from the device first, and the value is taken from the first program only. The
        /// bool cast expects a boxed boolean; any exception is caught by
        /// ReadHearingInstrumentsAsync.
        /// </summary>
        private async Task ReadCrosMicMute()
        {
            if (Session.IsBinaural && CrosBiCrosHandler.TxSide.IsMonaural())
            {
                await DevicePrograms.ReadPrograms(CrosBiCrosHandler.TxSide);
                IProgramWrapper program = DevicePrograms.GetPrograms(CrosBiCrosHandler.TxSide)?.FirstOrDefault();
                if (program != null && program.PropertyExist("Cros.RemoteControlMute.Cros"))
                {
                    var muteValue = program.GetProperty("Cros.RemoteControlMute.Cros")?.Get();
                    bool muteEnabled = (bool)muteValue;

                    // set mute value directly on all programs of active tx side.
                    await CrosBiCrosHandler.SetCrosMuteFeatureValueOnAllPrograms(muteEnabled).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Evaluates the instrument SpecFile FeatureValues and updates the device model if needed
        /// </summary>
        private void EvaluateTechSpecFile(EarSide side)
        {
            // When the request contains Right, the right ear's product and device information are
            // used; the left ear is checked only for a left-only read.
            IActiveProduct ap = null;
            IDeviceInformation di = null;

            if (side.ContainsSide(EarSide.Right))
            {
                ap = Session.RightActiveProduct;
                di = FittingFramework.Connection.GetDeviceInformation(EarSide.Right);
            }
            else if (side.ContainsSide(EarSide.Left))
            {
                ap = Session.LeftActiveProduct;
                di = FittingFramework.Connection.GetDeviceInformation(EarSide.Left);
            }

            if (ap != null && di != null)
            {
                bool changeSpecFile = false;

                // The device's OptionsForDevice bitmask decides. If the product has the
                // NaturalDirectionality option but the device bit is clear, the spec file is
                // switched without it, and it is switched with it in the reverse case. Example:
                // the product has the option and the mask ANDed with the option value gives 0, so
                // SwitchSpecFile(ap, false) runs.
                if (ap.HasDeviceOption(DeviceOptions.NaturalDirectionality) && ((di.OptionsForDevice & (long)DeviceOptions.NaturalDirectionality) <= 0))
                {
                    SessionProperties.SwitchSpecFile(ap, false);
                    changeSpecFile = true;
                }
                else if (!ap.HasDeviceOption(DeviceOptions.NaturalDirectionality) && ((di.OptionsForDevice & (long)DeviceOptions.NaturalDirectionality) > 0))
                {
                    SessionProperties.SwitchSpecFile(ap, true);
                    changeSpecFile = true;
                }

                if (changeSpecFile)
                {
                    // Specifications are reloaded only after a switch, and nothing is reloaded
                    // when ConfigMan is null.
                    Session.ConfigMan?.LoadSpecifications((ISimpleProduct)ap.ProductStore);
                }
            }
        }

        /// <summary>
        /// Copies raw DFS data from the instrument into the session's active product. Both recurses
        /// into Left and then Right. A blank or whitespace result leaves the earlier RawDFSData in
        /// place.
        /// </summary>
        private async Task PushDFSDataFromInstrumentToActiveProductAsync(EarSide side)
        {
            if (side.IsBinaural())
            {
                await PushDFSDataFromInstrumentToActiveProductAsync(EarSide.Left);
                await PushDFSDataFromInstrumentToActiveProductAsync(EarSide.Right);
                return;
            }

            if (Session.GetActiveProduct(side) is ActiveProduct activeProduct)
            {
                var rawDfsData = await DfsProgramHandler.GetRawDFSDataAsync(side);
                if (!string.IsNullOrWhiteSpace(rawDfsData))
                {
                    activeProduct.RawDFSData = rawDfsData;
                }
            }
        }

        /// <summary>
        /// Refreshes the noise tracker classifiers of each present active product, left first.
        /// Nothing happens unless the session reports SupportsDooku1OrNewer.
        /// </summary>
        private async Task RefreshNoiseTrackerClassifiers()
        {
            if (!SessionProperties.SupportsDooku1OrNewer)
            {
                return;
            }

            if (Session.LeftActiveProduct != null)
            {
                await ProgramsHandler.UpdateNoiseTrackerClassifiers(Session.LeftActiveProduct);
            }
            if (Session.RightActiveProduct != null)
            {
                await ProgramsHandler.UpdateNoiseTrackerClassifiers(Session.RightActiveProduct);
            }
        }

        /// <summary>
        /// Builds the ears that were both requested and readable, assigning Left directly and
        /// calling Include for Right, and passes them to the ear-to-ear handler. In binaural CROS
        /// sessions, CROS processing then runs after the ear-to-ear update.
        /// </summary>
        private async Task UpdateE2EAfterInstrumentRead(EarSide side)
        {
            EarSide sidesRead = EarSide.None;
            if (side.ContainsSide(EarSide.Left) && CanReadSide(EarSide.Left))
            {
                sidesRead = EarSide.Left;
            }

            if (side.ContainsSide(EarSide.Right) && CanReadSide(EarSide.Right))
            {
                sidesRead.Include(EarSide.Right);
            }

            await EarToEarHandler.UpdateE2EAfterInstrumentRead(sidesRead);

            if (SessionProperties.IsBinaural && SessionProperties.FittingType == FittingTypes.CROS)
            {
                await CrosBiCrosHandler.ProcessCrosOnInstrumentRead();
            }
        }

        /// <summary>
        /// Copies the CROS/BiCROS mode stored in each read ear's info space onto that ear's active
        /// product. An ear is skipped when its product is not an ActiveProduct or it has no info
        /// space storage.
        /// </summary>
        private void UpdateCROSFittingAfterInstrumentRead(EarSide side)
        {
            if (side.ContainsSide(EarSide.Right))
            {
                ActiveProduct activeProduct = Session.RightActiveProduct as ActiveProduct;
                IInfoSpaceDataStorage infoSpaceStorage = DeviceInfoSpace.GetInfoSpaceDataStorage(EarSide.Right);
                if (activeProduct != null && infoSpaceStorage != null)
                {
                    activeProduct.CrosBiCrosMode = infoSpaceStorage.CrosMode;
                }
            }
            if (side.ContainsSide(EarSide.Left))
            {
                ActiveProduct activeProduct = Session.LeftActiveProduct as ActiveProduct;
                IInfoSpaceDataStorage infoSpaceStorage = DeviceInfoSpace.GetInfoSpaceDataStorage(EarSide.Left);
                if (activeProduct != null && infoSpaceStorage != null)
                {
                    activeProduct.CrosBiCrosMode = infoSpaceStorage.CrosMode;
                }
            }
        }

        /// <summary>
        /// Same pattern as ReadCrosMicMute: in a binaural session with a single tx ear, the tx
        /// programs are re-read and MicCrosBalance is taken from the first program. The value is
        /// passed to SetMicCrosBalance. The int cast expects a boxed int.
        /// </summary>
        private async Task ReadMicCrosBalance()
        {
            if (Session.IsBinaural && CrosBiCrosHandler.TxSide.IsMonaural())
            {
                await DevicePrograms.ReadPrograms(CrosBiCrosHandler.TxSide);
                IProgramWrapper program = DevicePrograms.GetPrograms(CrosBiCrosHandler.TxSide)?.FirstOrDefault();
                if (program != null && program.PropertyExist("MicCrosBalance"))
                {
                    var micCrosBalanceObj = program.GetProperty("MicCrosBalance")?.Get();
                    int micCrosBalance = (int)micCrosBalanceObj;

                    // set mic to cros on all programs of active tx side.
                    await CrosBiCrosHandler.SetMicCrosBalance(micCrosBalance).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Checks if we can flex upon any of the sides
        /// </summary>
        public bool CanReadAnyOfTheseFlexSides(EarSide side)
        {
            // A single ear passes when it has no price point mismatch. Both passes only when
            // neither ear has a mismatch, and None gives false.
            bool retVal = false;

            if (side.IsMonaural())
            {
                retVal = side.ContainsSide(side) && !DeviceSession.IsPricePointMismatchForFlexDevice(side);
            }
            else if (side.IsBinaural())
            {
                retVal = side.ContainsSide(EarSide.Left) && !DeviceSession.IsPricePointMismatchForFlexDevice(EarSide.Left)
                         && side.ContainsSide(EarSide.Right) && !DeviceSession.IsPricePointMismatchForFlexDevice(EarSide.Right);
            }

            return retVal;
        }


        /// <summary>
        /// Operator precedence groups this as (contains Left and Left readable) or (contains Right
        /// and Right readable), so one readable requested ear is enough.
        /// </summary>
        public bool CanReadAnyOfTheseSides(EarSide side)
        {
            return side.ContainsSide(EarSide.Left) && CanReadSide(EarSide.Left) || side.ContainsSide(EarSide.Right) && CanReadSide(EarSide.Right);
        }



        /// <summary>
        /// Checks if side is readable according to monaural session rules
        /// </summary>
        public bool CanReadSide(EarSide side)
        {
            // Only Left or Right can be readable; Both and None return false. An ear must be
            // detected, must not be a fresh instrument and must not be connected in DFU mode.
            bool retVal = false;

            if (side.IsMonaural())
            {
                EarSide detectedSide = DeviceDetect.GetDetectedSide();
                EarSide connectedInDfuSide = Connection.GetConnectedDeviceInDFUModeSide();

                // if the side is detected and side is not fresh and not in DFU
                retVal = detectedSide.ContainsSide(side) && !IsSideAFreshDetectedInstrument(side) && !connectedInDfuSide.ContainsSide(side);

                if (retVal)
                {
                    // When both ears are detected, this ear is readable only if the two
                    // instruments are paired to each other or if this ear is fitted monaurally
                    // while the other ear is fresh.
                    if (detectedSide.IsBinaural())
                    {
                        if (!AreHIsPairedToEachOther() && !SideIsMonaurallyFittedOtherSideIsFresh(side))
                        {
                            retVal = false;
                        }
                    }
                    else
                    {
                        // if the detected side param is monaural and the param side is connected, return false
                        if (ConnectionValidation.ConnectedMonaurallyTxDevice(side))
                        {
                            retVal = false;
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Checks whether the fitting mode stored in the instrument matches the session
        /// </summary>
        /// <param name="side">The side</param>
        /// <returns>True if the fitting mode matches</returns>
        private bool DeviceFittingModeMatches(EarSide side)
        {
            // Without info space storage the fitting mode counts as matching. In a CROS session an
            // ear matches only when it is not the tx side, using DetermineTxSide when no tx side
            // is set yet. Otherwise an ear matches only when its stored CrosMode is Off.
            bool matches = true;
            IInfoSpaceDataStorage infoSpaceStorage = DeviceInfoSpace.GetInfoSpaceDataStorage(side);

            if (infoSpaceStorage != null)
            {
                if (SessionProperties.FittingType == FittingTypes.CROS)
                {
                    EarSide txSide = CrosBiCrosHandler.TxSide != EarSide.None ? CrosBiCrosHandler.TxSide : CrosBiCrosHandler.DetermineTxSide();
                    matches = side != txSide;
                }
                else
                {
                    matches = infoSpaceStorage.CrosMode == CrosBiCrosModes.Off;
                }
            }

            return matches;
        }

        /// <summary>
        /// Determines whether the specified side is fresh detected instrument.
        /// </summary>
        /// <param name="side">The side</param>
        /// <returns>True of detected side and HI is Fresh</returns>
        private bool IsSideAFreshDetectedInstrument(EarSide side)
        {
            // An ear counts only when it is detected and GetIsFreshInstrument also reports it as
            // fresh.
            EarSide detectedSide = FittingFramework.DeviceDetect.GetDetectedSide();
            return (detectedSide.ContainsSide(side))
                   && ConnectionValidation.GetIsFreshInstrument(side, true);
        }

        /// <summary>
        /// Returns whether the binaural devices are paired (BTB device only, no communication)
        /// </summary>
        /// <returns>True if paired</returns>
        public bool AreHIsPairedToEachOther()
        {
            // Either of two checks is enough, and only cached values are compared, with no device
            // communication. The first is that both ears carry the same DateModified. The second
            // is that each ear's cached other-side address equals the opposite ear's own cached
            // address; for example, Left A with other B and Right B with other A gives true.
            return (DeviceSession.GetDateModified(EarSide.Left) == DeviceSession.GetDateModified(EarSide.Right)) ||
                   (Connection.RightHIOtherNetworkAddressCached == Connection.LeftHINetworkAddressCached &&
                    Connection.LeftHIOtherNetworkAddressCached == Connection.RightHINetworkAddressCached);
        }

        /// <summary>
        /// Calls CanReadSide for each ear and calls Include on side with every ear that passes;
        /// when neither passes, the result is None.
        /// </summary>
        public EarSide GetReadableSide()
        {
            EarSide side = EarSide.None;

            if (CanReadSide(EarSide.Left))
            {
                side.Include(EarSide.Left);
            }

            if (CanReadSide(EarSide.Right))
            {
                side.Include(EarSide.Right);
            }

            return side;
        }

        /// <summary>
        /// Returns if this side is fitted monaurally but the other side is fresh
        /// </summary>
        /// <param name="side">Side to check</param>
        /// <returns>True if side is fitted monaurally but other side is fresh</returns>
        public bool SideIsMonaurallyFittedOtherSideIsFresh(EarSide side)
        {
            // Gives true only for a single ear when all of these hold: both ears are detected,
            // this ear is not fresh but the other is, and this ear's cached pairing state is
            // Unassigned. Its cached other-side address must also equal NotPairedAddress, and the
            // session must not be CROS. Both and None give false.
            bool retVal = false;
            if (side.IsMonaural())
            {
                PairedState pairedState = side == EarSide.Left ? Connection.LeftHINetworkPairedStateCached : Connection.RightHINetworkPairedStateCached;
                string otherSideMAC = side == EarSide.Left ? Connection.LeftHIOtherNetworkAddressCached : Connection.RightHIOtherNetworkAddressCached;

                if (DeviceDetect.GetDetectedSide() == EarSide.Both && !ConnectionValidation.GetIsFreshInstrument(side, true)
                                                                   && ConnectionValidation.GetIsFreshInstrument(
                                                                       side.ReturnOppositeSide(), true)
                                                                   && pairedState == PairedState.Unassigned
                                                                   && otherSideMAC == NotPairedAddress
                                                                   && SessionProperties.FittingType != FittingTypes.CROS)
                {
                    retVal = true;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Reads info on side.
        /// </summary>
        /// <param name="side">The side to read</param>
        /// <param name="satisfyUseSessionSide">Earside containing Satisfy session to use when side supports Satisfy</param>
        public async Task ReadInfo(EarSide side, EarSide satisfyUseSessionSide)
        {
            // The order matters: program-level info space data, then ADL, then remote-control
            // names, then real-ear data, and gains last, so the gain refresh works on everything
            // read before it.
            ReadInfoSpaceProgramFittingData(side);

            // await for SessionAccessoriesStatus not to be None - see FOUNDRYNINE-2977
            await ReadADL(side).ConfigureAwait(false);

            ReadRemoteControlProgramNames(side);

            // ReadRealEarMeasurementData compares the session's stored REM curves with the
            // instrument's before overwriting them. When they differ it returns false, and gain
            // and MPO are reset for every program of this ear.
            if (!ReadRealEarMeasurementData(DeviceInfoSpace.GetInfoSpaceDataStorage(side), side))
            {
                // if no REM has changed, RE is not changed then reset gain for all the programs.
                // move the reset gain to this place, because it will recalculate for REAR
                await ProgramsHandler.ResetGainAndMPOForProgramsAsync(side).ConfigureAwait(false);
            }

            // Updates the gains on the session compared to the hearing instruments

            // FOUNDRYNINE-6622: All other FrameworkAPI actions ignore threading on the idea that we do not use threading.
            // Leaving the code unstructured will result in the original threading that causes this issue. RefreshGainsAsync
            // being awaited and the rest of this method executed at the latest possibility ensures the state is correct when
            // FirstFitCompleted event is fired to UIs.
            // AWAIT this call - ensures the gain adjustments done in syncgains is correctly updated to the ui model.
            await SatisfyHandler.RefreshGainsAsync(side, true, satisfyUseSessionSide, true).ConfigureAwait(false);
        }

        /// <summary>
        /// Read audiogram, measure method and fitting rule and parameter. When
        /// useDeviceTargetRule is false the audgram only will be read from the device.
        /// This is used for imports where the target rule and parameter is read from the
        /// channel
        /// </summary>
        internal bool ReadAudiogramMeasureMethodAndFittingRule(EarSide side, bool deviceAudiogram = true, bool useDeviceTargetRule = true)
        {
            // Works on a single ear only; Both and None return false without reading. The result
            // is true only when the fitting rule is read and at least one rule parameter changed.
            bool needsFitGainRecalc = false;

            if (side.IsMonaural())
            {
                IInfoSpaceDataStorage infoSpaceStorage = DeviceInfoSpace.GetInfoSpaceDataStorage(side);

                if (deviceAudiogram)
                {
                    Session.AudiogramMeasurementMethod = infoSpaceStorage.AudiogramMeasurementMethod;
                    Session.AudiogramTransducer = infoSpaceStorage.AudiogramTransducer;
                    Session.AudiogramMeasuredIn = infoSpaceStorage.AudiogramMeasuredIn;
                    MeasurementMethod measurementMethod = infoSpaceStorage.AudiogramMeasurementMethod;
                    // The MeasurementMethod preference switches to the instrument's method only
                    // when a preference value has an Id equal to that enum name. Otherwise the
                    // preference keeps its value.
                    var measurementMethodPref = _PreferenceService.GetPreference("MeasurementMethod");
                    if (measurementMethodPref != null)
                    {
                        var measMethodSelected = measurementMethodPref.Values.Find(p => p.Id == measurementMethod.ToString());
                        if (measMethodSelected != null && measurementMethodPref.Values.Contains(measMethodSelected))
                        {
                            measurementMethodPref.Value = measMethodSelected.Id;
                        }
                    }

                    // for imports of channels prior to FW 7.3 REM must be read from device info space
                    ReadRealEarMeasurementData(infoSpaceStorage, side);
                }

                //for a request from contextual target
                if (useDeviceTargetRule)
                {
                    // ReadFittingRuleAndParameter compares each stored rule parameter with the
                    // fitting rule handler and copies the ones that differ.
                    needsFitGainRecalc = ReadFittingRuleAndParameter(infoSpaceStorage, useDeviceTargetRule);
                }
            }

            return needsFitGainRecalc;
        }

        /// <summary>
        /// Turns per-program first-fit offset bytes from info space into curves: three bytes per
        /// program, indexed by ProgramIndex - 1, each reduced by 5. Example: program 2 uses bytes
        /// 3, 4 and 5, and a stored 7 gives 2. Each gain curve is cloned and passed to
        /// ApplyMaxLimit(0). Its point keyed 3000 then gets the normal, comfort or MPO offset for
        /// medium, soft or loud input.
        /// </summary>
        private void DeSerializeFirstFitGainOffsets(EarSide side)
        {
            if (side.IsMonaural())
            {
                ActiveProduct activeProduct = Session.GetActiveProduct(side) as ActiveProduct;
                IInfoSpaceDataStorage infoSpaceStorage = DeviceInfoSpace.GetInfoSpaceDataStorage(side);

                if (activeProduct.RecommendedFirstFitGainOffset != null && infoSpaceStorage != null &&
                    infoSpaceStorage.FirstFitGainsOffsets != null)
                {
                    byte[] firstFitGainOffset = infoSpaceStorage.FirstFitGainsOffsets;
                    foreach (Program program in activeProduct.AllPrograms)
                    {
                        int index = (program.ProgramIndex - 1) * 3;

                        int normalOffset = firstFitGainOffset[index] - 5;
                        int comfortOffset = firstFitGainOffset[index + 1] - 5;
                        int mpoOffset = firstFitGainOffset[index + 2] - 5;
                        if (program.FirstFitGainOffsets == null)
                        {
                            program.FirstFitGainOffsets = new CurveCollection();
                        }
                        program.FirstFitGainOffsets.Clear();
                        foreach (DomainCurve gainCurve in program.Gains)
                        {
                            DomainCurve firstFitOffset = Utils.Clone(gainCurve) as DomainCurve;

                            if (firstFitOffset != null)
                            {
                                firstFitOffset.ApplyMaxLimit(0);
                            }

                            switch (gainCurve.SoundInputLevel)
                            {
                                case InputLevel.Medium:
                                    firstFitOffset[3000] = normalOffset;
                                    break;

                                case InputLevel.Soft:
                                    firstFitOffset[3000] = comfortOffset;
                                    break;

                                case InputLevel.Loud:
                                    firstFitOffset[3000] = mpoOffset;
                                    break;
                            }
                            program.FirstFitGainOffsets.Add(firstFitOffset);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads one ear end to end, bracketed by the DomainDataLoadingStarted and
        /// DomainDataLoadingCompleted events; the completed event fires even on failure. With a
        /// product store present, excess programs are removed, info space data and consent are
        /// read, and the instrument is synchronized into the domain. ReadInfo runs in either case.
        /// Exceptions are logged and swallowed, and Both, None or an unreadable ear do nothing.
        /// </summary>
        private async Task ReadHearingInstrumentBySideAsync(EarSide side, EarSide satisfyUseSessionSide, bool readFittingRule, bool readDeviceAudiogram = false)
        {
            if (side.IsMonaural() && CanReadSide(side))
            {
                this.EventHandler.RaiseDomainDataLoadingStartedEvent(this, new Fuse3.Shared.Common.EventArgs<EarSide>(side));
                try
                {
                    DeviceSession.LogLastFittedID(side);

                    // Reads device program into session
                    await DevicePrograms.ReadPrograms(side);

                    DeviceSession.LogLastFittedID(side);

                    // Process any device data
                    ActiveProduct activeProduct = this.Session.GetActiveProduct(side) as ActiveProduct;
                    Fuse3.DomainSupport.Product product = activeProduct?.ProductStore as Fuse3.DomainSupport.Product;
                    if (product != null)
                    {
                        ProgramsHandler.RemoveExcessPrograms(side, product.IsWireless);
                        await ReadInfoSpaceHIFittingDataAsync(side, readFittingRule, readDeviceAudiogram).ConfigureAwait(false);
                        DevicePatientConsent.ReadConsentData(side);

                        await SimulationHandler.SynchronizeInstrumentToDomainAsync(side, product, true).ConfigureAwait(false);
                        if (activeProduct.IsDetectableReceiverSupported)
                        {
                            DeviceSession.LogLastFittedID(side);
                            DeviceSession.LogLastFittedID(side);
                        }
                    }
                    await ReadInfo(side, satisfyUseSessionSide).ConfigureAwait(false);
                    DeviceSession.LogLastFittedID(side);
                }
                catch (Exception ex)
                {
                    CyveZoLogger.Instance.LogException(ex);
                }
                finally
                {
                    this.EventHandler.RaiseDomainDataLoadingCompletedEvent(this, new Fuse3.Shared.Common.EventArgs<EarSide>(side));
                }
            }
        }

        /// <summary>
        /// For BLE devices, accessories are loaded from the fitting block before RefreshAccessories
        /// runs, and the pairing table is then logged for the ear.
        /// </summary>
        private async Task ReadBLEDevices(EarSide side)
        {
            if (DeviceSession.IsBLEDevice(side))
            {
                await AccessoriesHandler.GetAccessoriesFromFittingBlock().ConfigureAwait(true);
                await AccessoriesHandler.RefreshAccessories().ConfigureAwait(true);
                DeviceAccessories.LogPairingTable(side, "ReadBLEDevices");
            }
        }

        /// <summary>
        /// Both recurses right then left. For one ear, ADL data may first be transferred from the
        /// device. An Off ADL has its raw data emptied and returns before programs and observations
        /// are updated; otherwise LastLoadDate becomes the local time now. Without an ADL object
        /// for the ear, programs and observations are still updated.
        /// </summary>
        private async Task ReadADL(EarSide side)
        {
            if (side.IsBinaural())
            {
                await ReadADL(EarSide.Right).ConfigureAwait(false);
                await ReadADL(EarSide.Left).ConfigureAwait(false);
            }
            else if (side.IsMonaural())
            {
                //Read remote ADL
                await TransferAdlFromDeviceIfNeeded(side).ConfigureAwait(false);
                //Update adl
                ADL adl = side == EarSide.Right ? Session.RightADL as ADL : Session.LeftADL as ADL;
                if (adl != null)
                {
                    if (adl.Mode == ADLMode.Off)
                    {
                        adl.RawData = string.Empty;
                        return;
                    }
                    else
                    {
                        adl.LastLoadDate = DateTime.Now;
                    }
                }

                Session.SetProgramsForADL(side);

                Session.CalculateObservations();
            }
        }
        /// <summary>
        /// Transfers ADL data only when the session's saved timestamp for this ear is not later
        /// than the host data timestamp and this ear has NewMonauralDevice or SameMonauralDevice.
        /// The opposite ear must also not be a NewMonauralDevice. Missing timestamps count as
        /// DateTimeOffset.MinValue. Example: a session save later than the host timestamp causes an
        /// immediate return.
        /// </summary>
        private async Task TransferAdlFromDeviceIfNeeded(EarSide side)
        {
            var instrumentInformation = HostHandler.TimestampHostData ?? DateTimeOffset.MinValue;
            var lastADLDBSave = (side == EarSide.Right ? Session?.TimestampHIDataRight : Session?.TimestampHIDataLeft) ?? DateTimeOffset.MinValue;

            var instrumentConnectionStatus = SessionProperties.GetInstrumentConnectionStatus(side);
            var oppositeInstrumentConnectionStatus = SessionProperties.GetInstrumentConnectionStatus(side.ReturnOppositeSide());

            if (lastADLDBSave > instrumentInformation ||
                !(instrumentConnectionStatus.HasFlag(InstrumentConnectionStatus.NewMonauralDevice) || instrumentConnectionStatus.HasFlag(InstrumentConnectionStatus.SameMonauralDevice)) ||
                oppositeInstrumentConnectionStatus.HasFlag(InstrumentConnectionStatus.NewMonauralDevice))
            {
                return;
            }

            await Connection.SetSessionAdlData(side, EarSide.None, true).ConfigureAwait(false);
        }

        /// <summary>
        /// Validates HI Product volume range issue
        /// </summary>
        /// <param name="product"></param>
        private void ValidateVolumeRange(ActiveProduct product)
        {
            // When MaxVolIncreaseHI and MaxVolDecreaseHI both hold the int 0, MaxVolIncreaseHI is
            // set to 1. Any other values, including non-int values, are left unchanged.
            if (product != null &&
                product.HasFeature("MaxVolIncreaseHI") &&
                product.HasFeature("MaxVolDecreaseHI"))
            {
                Feature fMinusChange = product.Features.FirstOrDefault(f => f.FeatureID == "MaxVolIncreaseHI");
                object minusChange = fMinusChange.FeatureValue;
                object plusChange = product.Features.FirstOrDefault(f => f.FeatureID == "MaxVolDecreaseHI").FeatureValue;
                if (minusChange != null && minusChange is int && (int)minusChange == 0 &&
                    plusChange != null && plusChange is int && (int)plusChange == 0)
                {
                    fMinusChange.FeatureValue = 1;
                }
            }
        }

        /// <summary>
        /// Sets the feature to the instrument value. On the main program, the property is rewritten
        /// to the full name from its allowed CorfigConfiguration values when that name differs from
        /// the value's string form. Nothing happens when the feature, the value or the main program
        /// is null. A missing property skips the rewrite but still sets the feature.
        /// </summary>
        private void ValidateAndSetCorfigConfigValues(EarSide side, Feature feature, object featureValueFromInstrument)
        {
            var mainProgram = DevicePrograms.GetMainProgram(side);

            if (feature != null && featureValueFromInstrument != null && mainProgram != null)
            {
                string corfigConfigValue = featureValueFromInstrument.ToString();
                var hsCorfigConfig = mainProgram.GetProperty(feature.RatatoskID);
                if (hsCorfigConfig != null)
                {
                    var fullNameCorfigConfigValue = hsCorfigConfig.GetFullNameFromAllowedValues("CorfigConfiguration", corfigConfigValue);
                    if (fullNameCorfigConfigValue != corfigConfigValue)
                    {
                        hsCorfigConfig.Set(fullNameCorfigConfigValue);
                    }
                }
                feature.FeatureValue = featureValueFromInstrument;
            }
        }

        /// <summary>
        /// Updates session coupler type from instrument data - requires read of info space on side
        /// </summary>
        private void UpdateSessionCouplerTypeFromInstruments(EarSide side, bool readFittingRule)
        {
            // The result starts from the session's coupler type. Connection status is checked on
            // Left in binaural sessions and on the requested side otherwise.
            CouplerTypes couplerType = Session.CouplerType;

            EarSide srcEarSide = SessionProperties.IsBinaural
                ? EarSide.Left
                : side;

            // True when the peer instrument is out of batteries, or when this is a new monaural
            // device whose peer had a communication error.
            bool isSingleInstrumentWithValidCache = SessionProperties.GetInstrumentConnectionStatus(srcEarSide).
                HasFlag(InstrumentConnectionStatus.PeerInstrumentOutOfBatteries) ||
                (SessionProperties.GetInstrumentConnectionStatus(srcEarSide).HasFlag(InstrumentConnectionStatus.NewMonauralDevice) &&
                SessionProperties.GetInstrumentConnectionStatus(srcEarSide).HasFlag(InstrumentConnectionStatus.PeerInstrumentCommunicationError));

            // When neither single-instrument condition holds, the session differs from the cached
            // coupler and the fitting rule is not being read, the cached coupler is restored and
            // storage is not consulted. Example: session Custom, cache Both and readFittingRule
            // false, with no peer problem, sets the session to Both.
            if (!isSingleInstrumentWithValidCache && couplerType != Session.CachedCouplerType && !readFittingRule)
            {
                couplerType = Session.CachedCouplerType;
                Session.SetCouplerType(couplerType);

                PopulateProgramCouplerCorfig(side, couplerType);

                return;
            }

            // binaural takes Left's coupler type. If Left is missing, right
            if (side.ContainsSide(EarSide.Right))
            {
                IInfoSpaceDataStorage rightInfoSpaceStorage = DeviceInfoSpace.GetInfoSpaceDataStorage(EarSide.Right);
                if (rightInfoSpaceStorage != null)
                {
                    couplerType = rightInfoSpaceStorage.CouplerConfiguration;
                }
            }
            if (side.ContainsSide(EarSide.Left))
            {
                IInfoSpaceDataStorage leftInfoSpaceStorage = DeviceInfoSpace.GetInfoSpaceDataStorage(EarSide.Left);
                if (leftInfoSpaceStorage != null)
                {
                    couplerType = leftInfoSpaceStorage.CouplerConfiguration;
                }
            }

            // A stored Both goes only into the cache, while the session becomes Custom and the
            // program couplers are repopulated. Any other stored value is applied only when it
            // differs from the session's. Example: left storage holds Both, so the cache becomes
            // Both and the session Custom.
            if (couplerType == CouplerTypes.Both)
            {
                SessionProperties.SetCachedCouplerType(couplerType);
                couplerType = CouplerTypes.Custom;
                Session.SetCouplerType(couplerType);

                PopulateProgramCouplerCorfig(side, couplerType);
            }
            else if (couplerType != Session.CouplerType)
            {
                Session.SetCouplerType(couplerType);

                PopulateProgramCouplerCorfig(side, couplerType);
            }
        }

        /// <summary>
        /// Repopulates the program coupler settings of each requested ear, right before left, after
        /// the session coupler type has been set.
        /// </summary>
        private void PopulateProgramCouplerCorfig(EarSide side, CouplerTypes type)
        {
            if (side.ContainsSide(EarSide.Right))
            {
                ProgramsHandler.PopulateCouplerCorfigs(EarSide.Right);
            }
            if (side.ContainsSide(EarSide.Left))
            {
                ProgramsHandler.PopulateCouplerCorfigs(EarSide.Left);
            }
        }

        /// <summary>
        /// Updates session gain clamping from instrument data - requires read of info space on side
        /// </summary>
        private void UpdateSessionUseGainClampingFromInstruments(EarSide side)
        {
            // First Fit uses the use gain clamping setting configured in hardware
            bool useGainClamping = Session.UseGainClamping;

            // Only stored values below 2 are used, converted to bool: 1 gives true, 0 gives false,
            // and 2 or more leaves the current choice. Left is evaluated after Right, so a valid
            // left value wins in a binaural read.
            if (side.ContainsSide(EarSide.Right))
            {
                IInfoSpaceDataStorage rightInfoSpaceStorage = DeviceInfoSpace.GetInfoSpaceDataStorage(EarSide.Right);
                if (rightInfoSpaceStorage != null && Convert.ToInt32(rightInfoSpaceStorage.UseGainClamping) < 2)
                {
                    useGainClamping = Convert.ToBoolean(rightInfoSpaceStorage.UseGainClamping);
                }
            }

            if (side.ContainsSide(EarSide.Left))
            {
                IInfoSpaceDataStorage leftInfoSpaceStorage = DeviceInfoSpace.GetInfoSpaceDataStorage(EarSide.Left);
                if (leftInfoSpaceStorage != null && Convert.ToInt32(leftInfoSpaceStorage.UseGainClamping) < 2)
                {
                    useGainClamping = Convert.ToBoolean(leftInfoSpaceStorage.UseGainClamping);
                }
            }

            if (useGainClamping != Session.UseGainClamping)
            {
                Session.UseGainClamping = useGainClamping;
            }
        }

        /// <summary>
        /// Updates session fitting type from instrument data - requires read of info space on side
        /// </summary>
        private void UpdateSessionFittingTypeFromInstrument(EarSide side)
        {
            // Unlike gain clamping, the right ear's stored fitting type is preferred; the left
            // storage is read only when Right is not in the request.
            FittingTypes fittingType = Session.FittingType;

            if (side.ContainsSide(EarSide.Right))
            {
                IInfoSpaceDataStorage rightInfoSpaceStorage = DeviceInfoSpace.GetInfoSpaceDataStorage(EarSide.Right);
                if (rightInfoSpaceStorage != null)
                {
                    fittingType = rightInfoSpaceStorage.FittingType;
                }
            }
            else if (side.ContainsSide(EarSide.Left))
            {
                IInfoSpaceDataStorage leftInfoSpaceStorage = DeviceInfoSpace.GetInfoSpaceDataStorage(EarSide.Left);
                if (leftInfoSpaceStorage != null)
                {
                    fittingType = leftInfoSpaceStorage.FittingType;
                }
            }

            if (fittingType != Session.FittingType)
            {
                Session.FittingType = fittingType;
            }
        }

        /// <summary>
        /// Updates session fitting rule from instrument data - requires read of info space on side
        /// </summary>
        private void UpdateSessionFittingRuleFromInstrument(EarSide side)
        {
            // None does nothing. Both runs Right and then Left, so where the two ears' stored rule
            // parameters differ, the left ear's values end up in the fitting rule handler.
            if (side.IsNoEars())
            {
                return;
            }
            else if (side.IsBinaural())
            {
                UpdateSessionFittingRuleFromInstrument(EarSide.Right);
                UpdateSessionFittingRuleFromInstrument(EarSide.Left);
                return;
            }

            IInfoSpaceDataStorage infoSpaceStorage = DeviceInfoSpace.GetInfoSpaceDataStorage(side);
            if (infoSpaceStorage != null)
            {
                ReadFittingRuleAndParameter(infoSpaceStorage);
            }
        }

        /// <summary>
        /// Updates session StimulusType from instrument data - requires read of info space on side
        /// </summary>
        private void UpdateSessionStimulusTypeFromInstrument(EarSide side)
        {
            // Same acceptance rule as gain clamping: only stored values below 2 are cast to
            // StimulusTypes, and the left ear's value takes precedence in a binaural read.
            CyveZo.XPlatform.Common.StimulusTypes stimulusType = Session.StimulusType;

            if (side.ContainsSide(EarSide.Right))
            {
                IInfoSpaceDataStorage rightInfoSpaceStorage = DeviceInfoSpace.GetInfoSpaceDataStorage(EarSide.Right);
                if (rightInfoSpaceStorage != null && Convert.ToInt32(rightInfoSpaceStorage.StimulusType) < 2)
                {
                    stimulusType = (CyveZo.XPlatform.Common.StimulusTypes)Convert.ToInt32(rightInfoSpaceStorage.StimulusType);
                }
            }

            if (side.ContainsSide(EarSide.Left))
            {
                IInfoSpaceDataStorage leftInfoSpaceStorage = DeviceInfoSpace.GetInfoSpaceDataStorage(EarSide.Left);
                if (leftInfoSpaceStorage != null && Convert.ToInt32(leftInfoSpaceStorage.StimulusType) < 2)
                {
                    stimulusType = (CyveZo.XPlatform.Common.StimulusTypes)Convert.ToInt32(leftInfoSpaceStorage.StimulusType);
                }
            }

            if (stimulusType != Session.StimulusType)
            {
                Session.StimulusType = stimulusType;
            }
        }

        /// <summary>
        /// Read device data in from info space.
        /// </summary>
        /// <param name="side">side to run method for.</param>
        private async Task ReadInfoSpaceHIFittingDataAsync(EarSide side, bool readFittingRule, bool readAudioGram = false)
        {
            // Both recurses right then left. A single ear is read only when its active product
            // exists and has a non-empty serial number. ReadInfoSpaceData runs before
            // GetInfoSpaceDataStorage, so the storage holds what was just read.
            if (side.IsBinaural())
            {
                await ReadInfoSpaceHIFittingDataAsync(EarSide.Right, readFittingRule, readAudioGram).ConfigureAwait(false);
                await ReadInfoSpaceHIFittingDataAsync(EarSide.Left, readFittingRule, readAudioGram).ConfigureAwait(false);
            }
            else if (side.IsMonaural())
            {
                ActiveProduct activeProduct = this.Session.GetActiveProduct(side) as ActiveProduct;
                if (activeProduct != null)
                {
                    var deviceSerialNumber = activeProduct.SerialNumber;
                    if (!string.IsNullOrEmpty(deviceSerialNumber))
                    {
                        // Read the infospace into the fitting system
                        DeviceInfoSpace.ReadInfoSpaceData(side);

                        IInfoSpaceDataStorage infoSpaceStorage = DeviceInfoSpace.GetInfoSpaceDataStorage(side);
                        Patient patient = this.Session.Patient as Patient;
                        // SNR, WRS, experience level, audiogram and fitting rule are taken only
                        // when the session has a Patient; the rest of the read continues without
                        // one.
                        if (patient != null)
                        {
                            // update the SNR, if its not the right update the left
                            if (side == EarSide.Right)
                            {
                                patient.SNRRight = infoSpaceStorage.SNR;
                            }
                            else
                            {
                                patient.SNRLeft = infoSpaceStorage.SNR;
                            }

                            // update the WRS, if its not the right update the left
                            if (side == EarSide.Right)
                            {
                                patient.WRNRight = infoSpaceStorage.WRS;
                            }
                            else
                            {
                                patient.WRNLeft = infoSpaceStorage.WRS;
                            }

                            // The stored experience level is matched by its enum name against the
                            // ExperienceLevel preference values. Targets are regenerated only when
                            // a match exists and parses back into ExperienceLevels, after the
                            // audiogram and fitting rule have been applied.
                            var expLevel = infoSpaceStorage.HiExperienceLevel.ToString();

                            Preference experienceLevelPref = _PreferenceService.GetPreference("ExperienceLevel");

                            var experienceLevel = experienceLevelPref?.Values?.FirstOrDefault(p => p.Id == expLevel);
                            if (readAudioGram)
                            {
                                SessionProperties.SetSessionAudiogramToDeviceAudioGram(side);
                            }

                            if (readFittingRule)
                            {
                                ReadFittingRuleAndParameter(infoSpaceStorage, true);
                            }

                            if (experienceLevel != null &&
                                Enum.TryParse(experienceLevel.Id, out ExperienceLevels expLevelResult))
                            {
                                patient.ExperienceLevel = expLevelResult;
                                await SessionProperties.ReGenerateTargetsAsync(false, false, false).ConfigureAwait(false);
                            }
                        }

                        // Because at this point the instruments may not have arrived to this system
                        // And the ADL Observations are needed to calculation input levels
                        await ReadIntoActiveProductParameter(infoSpaceStorage, activeProduct).ConfigureAwait(false);

                        // Target percentage is session-wide, so the last ear read decides;
                        // ReadHearingInstrumentsAsync reads Right last.
                        this.Session.TargetPercentageValue = infoSpaceStorage.TargetPercentage;
                        // Power bands are kept per ear, and a new value replaces any earlier entry
                        // for the same side.
                        SessionProperties.InstrumentTransferPowerBands.AddOrUpdate(side, infoSpaceStorage.PowerBands, (key, value) => infoSpaceStorage.PowerBands);
                        ADL adl = side == EarSide.Right ? Session.RightADL as ADL : Session.LeftADL as ADL;
                        if (adl != null)
                        {
                            // ADL metadata from the instrument: source HI, the reset date
                            // converted to local time, and the mode taken from the stored ADLState
                            // number.
                            adl.SourceType = ADLSourceType.HI;
                            adl.ResetDate = infoSpaceStorage.ADLResetDate.LocalDateTime;
                            adl.Mode = (ADLMode)Enum.ToObject(typeof(ADLMode), infoSpaceStorage.ADLState);
                        }
                        else
                        {
                            CyveZoLogger.Instance.Log("Session ADL value is null - unable to process ADL in ReadInfoSpaceHIFittingData", Category.Error);
                        }

                        // Vent, dome size and tube length are matched against the product's
                        // physical-property feature values; a device value with no matching
                        // feature value leaves the current setting unchanged.
                        List<Feature> physicalPropertyFeatures = null;

                        if (activeProduct.ProductStore != null)
                        {
                            physicalPropertyFeatures = Session.ConfigMan.LoadPhysicalPropertyFeatures(side, activeProduct.ProductStore as Fuse3.DomainSupport.Product, activeProduct.ProductStore.CurrentDeviceConfig);

                            if (physicalPropertyFeatures != null)
                            {
                                // Get Device Vent and Tube values from the info space
                                VentFeature feature = physicalPropertyFeatures.FirstOrDefault(f => f.FeatureID == "VentConfiguration") as VentFeature;
                                if (feature?.FeatureValues != null && feature.FeatureValues.Count > 0)
                                {
                                    // The stored vent value is compared with each
                                    // VentFeatureValue's RatatoskInfoSpaceValue, and the first
                                    // match is applied through the physical properties handler.
                                    VentFeatureValue fv = feature.FeatureValues.FirstOrDefault(v => (v as VentFeatureValue).RatatoskInfoSpaceValue == infoSpaceStorage.VentConfiguration) as VentFeatureValue;
                                    if (fv != null)
                                    {
                                        await PhysicalPropertiesHandler.SetVentFeatureValue(activeProduct.EarSide, fv, false).ConfigureAwait(false);
                                    }
                                }

                                Feature domeSizeFeature = physicalPropertyFeatures.FirstOrDefault(f => f.FeatureID == "JALLERIX.DomeSize");
                                if (domeSizeFeature != null && domeSizeFeature.FeatureValues != null && domeSizeFeature.FeatureValues.Count > 0)
                                {
                                    // GetInstrumentFeature returns null when the property is
                                    // missing, in which case no value is matched; the same applies
                                    // to the tube length below.
                                    string deviceDomeSizeFeatureValue = GetInstrumentFeature(activeProduct.EarSide, BLE_FEATURE_ID_EARCONFIG_DOMESIZE)?.ToString();
                                    FeatureValue deviceDomeSizeFeatureValueObject = domeSizeFeature.FeatureValues.FirstOrDefault(fv => fv.RatatoskID == deviceDomeSizeFeatureValue);
                                    if (deviceDomeSizeFeatureValueObject != null)
                                    {
                                        PhysicalPropertiesHandler.SetCurrentDomeSize(activeProduct.EarSide, deviceDomeSizeFeatureValueObject);
                                    }
                                }

                                // Try to read Tube length from device model
                                TubeFeature ductFeature = physicalPropertyFeatures.FirstOrDefault(f => f.FeatureID == "JALLERIX.TubeSize") as TubeFeature;
                                if (ductFeature?.FeatureValues != null && ductFeature.FeatureValues.Count > 0)
                                {
                                    string tubeFeatureFeatureValue = GetInstrumentFeature(activeProduct.EarSide, BLE_FEATURE_ID_EARCONFIG_TUBELENGTH)?.ToString();
                                    TubeFeatureValue tubeFeatureFeatureValueObject = ductFeature.FeatureValues.FirstOrDefault(fv => fv.RatatoskID == tubeFeatureFeatureValue) as TubeFeatureValue;
                                    if (tubeFeatureFeatureValueObject != null)
                                    {
                                        PhysicalPropertiesHandler.SetCurrentTubeSize(activeProduct.EarSide, tubeFeatureFeatureValueObject);
                                    }
                                }
                            }
                        }

                        // The audiogram metadata is session-wide, so the last ear read overwrites
                        // it.
                        this.Session.AudiogramMeasuredIn = infoSpaceStorage.AudiogramMeasuredIn;
                        this.Session.AudiogramTransducer = infoSpaceStorage.AudiogramTransducer;
                        this.Session.AudiogramMeasurementMethod = infoSpaceStorage.AudiogramMeasurementMethod;

                        // Pin code and trial period are stored per ear. Lock count and trial saved
                        // date are stored only when lock/unlock is supported.
                        if (side == EarSide.Left)
                        {
                            this.Session.PinCodeLeft = infoSpaceStorage.PinCode;
                            this.Session.PinCodeTrialPeriodLeft = infoSpaceStorage.PinCodePeriod;
                        }
                        else if (side == EarSide.Right)
                        {
                            this.Session.PinCodeRight = infoSpaceStorage.PinCode;
                            this.Session.PinCodeTrialPeriodRight = infoSpaceStorage.PinCodePeriod;
                        }

                        if (LockUnlockHandler.IsLockUnlockSupported)
                        {
                            if (side == EarSide.Left)
                            {
                                this.Session.LockCountLeft = infoSpaceStorage.LockCount;
                                this.Session.PinCodeTrialSavedDateLeft = infoSpaceStorage.PinCodeTrialSavedDate;
                            }
                            else if (side == EarSide.Right)
                            {
                                this.Session.LockCountRight = infoSpaceStorage.LockCount;
                                this.Session.PinCodeTrialSavedDateRight = infoSpaceStorage.PinCodeTrialSavedDate;
                            }
                        }

                        // Raise event for ADL changed on the host, specifying the source of the change
                        ADLEventArgs eventArgs = new ADLEventArgs();
                        // ADLChanged is raised for every ear whose info space was read, with HI as
                        // source, whether or not the session had an ADL object.
                        eventArgs.Side = side;
                        eventArgs.Source = ADLSourceType.HI;
                        EventHandler.RaiseADLChanged(this, eventArgs);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the raw value of a property on the ear's main program, or null when there is no
        /// main program or the property does not exist.
        /// </summary>
        public object GetInstrumentFeature(EarSide side, string featureId)
        {
            var mainProgram = DevicePrograms.GetMainProgram(side);
            if (mainProgram != null && mainProgram.PropertyExist(featureId))
            {
                return mainProgram.GetProperty(featureId).Get();
            }
            return null;
        }
        /// <summary>
        /// read device fitting rules and parameter
        /// </summary>
        /// <param name="infoSpaceStorage"></param>
        private bool ReadFittingRuleAndParameter(IInfoSpaceDataStorage infoSpaceStorage, bool useDeviceTargetRule = true)
        {
            // Returns false at once when the device rule is not wanted. With valid storage and a
            // fitting rule handler, each stored rule parameter that differs from the handler is
            // copied to it, and the result is true if any changed. Example: when only the depth
            // differs, the depth is updated and true is returned.
            if (!useDeviceTargetRule)
            {
                return false;
            }

            bool needsFitGainRecalc = false;
            if (infoSpaceStorage != null && FittingRuleHandler != null && infoSpaceStorage.IsValid)
            {
                // The target rule is built from the base rule, the custom rule and the custom
                // target offsets together, and it is compared as one value.
                RulePrefValue targetRule = FittingRuleHandler.GetTargetRule(infoSpaceStorage.FittingRuleBase, infoSpaceStorage.FittingRuleCustom, infoSpaceStorage.CustomTargetOffsets);
                if (targetRule != FittingRuleHandler.TargetRule)
                {
                    FittingRuleHandler.TargetRule = targetRule;
                    needsFitGainRecalc = true;
                }

                if (FittingRuleHandler.Channels != infoSpaceStorage.FittingRuleTypeChannel)
                {
                    FittingRuleHandler.Channels = infoSpaceStorage.FittingRuleTypeChannel;
                    needsFitGainRecalc = true;
                }

                if (FittingRuleHandler.Depth != infoSpaceStorage.FittingRuleDepth)
                {
                    FittingRuleHandler.Depth = infoSpaceStorage.FittingRuleDepth;
                    needsFitGainRecalc = true;
                }

                if (FittingRuleHandler.AidQuantity != infoSpaceStorage.FittingRuleTypeFitting)
                {
                    FittingRuleHandler.AidQuantity = infoSpaceStorage.FittingRuleTypeFitting;
                    needsFitGainRecalc = true;
                }

                if (FittingRuleHandler.NAL_NL2ParamGender != infoSpaceStorage.FittingRuleGender)
                {
                    FittingRuleHandler.NAL_NL2ParamGender = infoSpaceStorage.FittingRuleGender;
                    needsFitGainRecalc = true;
                }

                if (FittingRuleHandler.Limit != infoSpaceStorage.FittingRuleTypeLimits)
                {
                    FittingRuleHandler.Limit = infoSpaceStorage.FittingRuleTypeLimits;
                    needsFitGainRecalc = true;
                }

                if (FittingRuleHandler.MicDirection != infoSpaceStorage.FittingRuleTypeMicDirection)
                {
                    FittingRuleHandler.MicDirection = infoSpaceStorage.FittingRuleTypeMicDirection;
                    needsFitGainRecalc = true;
                }

                if (FittingRuleHandler.Orientation != infoSpaceStorage.FittingRuleTypeOrientation)
                {
                    FittingRuleHandler.Orientation = infoSpaceStorage.FittingRuleTypeOrientation;
                    needsFitGainRecalc = true;
                }

                // Read the Age - HI FW or above
                if (FittingRuleHandler.AgeInMonths != infoSpaceStorage.FittingRuleAgeinMonths)
                {
                    FittingRuleHandler.AgeInMonths = infoSpaceStorage.FittingRuleAgeinMonths;
                    needsFitGainRecalc = true;
                }

                // Read the Language for Elite NL2 - HI FW or above
                if (FittingRuleHandler.LanguageOption != infoSpaceStorage.NAL_LanguageOptions)
                {
                    FittingRuleHandler.LanguageOption = infoSpaceStorage.NAL_LanguageOptions;
                    needsFitGainRecalc = true;
                }
            }

            return needsFitGainRecalc;
        }

        /// <summary>
        /// Reads info from infospace storage and into domain layer.
        /// </summary>
        /// <param name="infoSpaceStorage">hearing instrument infospace</param>
        /// <param name="activeProduct">Session domain product to insert data into.</param>
        private async Task ReadIntoActiveProductParameter(IInfoSpaceDataStorage infoSpaceStorage, ActiveProduct activeProduct)
        {

            // A null product returns before any storage value is read.
            if (activeProduct == null)
            {
                return;
            }

            activeProduct.SatisfyPerDay = infoSpaceStorage.SatisfyPerDay;
            activeProduct.SatisfyDurationPeriod = infoSpaceStorage.SatisfyDuration;
            // A number outside the declared SatisfyDirection members, such as one past the last
            // member, falls back to CurrentToEnd.
            SatisfyDirection satisfyDirection = (SatisfyDirection)infoSpaceStorage.SatisfyDirection;
            activeProduct.SatisfyDirection = Enum.IsDefined(typeof(SatisfyDirection), satisfyDirection) ? satisfyDirection : SatisfyDirection.CurrentToEnd;
            activeProduct.SatisfyGainPercentage = infoSpaceStorage.SatisfyGainPercentage;

            // Assigned the cros values if the device is binaural
            Session.FittingType = infoSpaceStorage.FittingType;
            // The session fitting type set just above comes from this ear's storage without
            // comparison, so the last ear read decides. The CROS mode is then resolved for the
            // product.
            await SetCrosModeFromDevice(activeProduct, infoSpaceStorage.CrosBiCrosEnabled, infoSpaceStorage.CrosMode).ConfigureAwait(false);

            // Set SpeechInNoise - side needs to be packed by serialnumber.
            SetSpeechInNoiseEnabled(activeProduct.EarSide, infoSpaceStorage.SpeechInNoiseEnabled);
        }

        private void SetSpeechInNoiseEnabled(EarSide side, bool speechInNoiseEnabled)
        {
            // Stores the flag per ear on the speech-in-noise converter handler; Both and None are
            // ignored.
            if (side.IsMonaural())
            {
                if (side == EarSide.Left)
                {
                    SpeechInNoiseConverterHandler.IsLeftSpeechInNoiseEnabled = speechInNoiseEnabled;
                }
                else if (side == EarSide.Right)
                {
                    SpeechInNoiseConverterHandler.IsRightSpeechInNoiseEnabled = speechInNoiseEnabled;
                }
            }
        }

        private async Task SetCrosModeFromDevice(ActiveProduct activeProduct, bool isCrosEnabled, CrosBiCrosModes crosMode)
        {
            if (activeProduct == null)
            {
                return;
            }

            // GetCrosModeFromDevice combines whether CROS/BiCROS is available with the device's
            // enabled flag and stored mode. A product that ends up as Receiver makes its own ear
            // the tx side through SetTxSide.
            activeProduct.CrosBiCrosMode = CrosBiCrosHandler.GetCrosModeFromDevice(CrosBiCrosHandler.CrosBiCrosAvailable(), isCrosEnabled, crosMode);
            if (activeProduct.CrosBiCrosMode == CrosBiCrosModes.Receiver)
            {
                await CrosBiCrosHandler.SetTxSide(activeProduct.EarSide, true, false);
            }
        }

        private bool ReadRealEarMeasurementData(IInfoSpaceDataStorage infoSpaceStorage, EarSide side)
        {
            // Index 0 holds the Measured entry built from RECD, and index 1 holds the Calculate
            // entry built from REUG; the checks below rely on this order.
            List<RealEarMeasurementData> finalRemDataToSession = new List<RealEarMeasurementData>()
            {
                SetRemDataForSession(infoSpaceStorage, side, RemDataType.Measured),
                SetRemDataForSession(infoSpaceStorage, side, RemDataType.Calculate)
            };

            // Since REM data can be write from HOST to HI, but HI firmware doesnot have ability to change 'REM_READ_COMPLETE',
            // so verify REM data loaded to session are the same as HI again after sync the REM data to HOST
            bool is_REM_verified;
            // A request containing Right is checked against the right ear's session curves, and
            // any other request against the left ear's.
            if (side.ContainsSide(EarSide.Right))
            {
                is_REM_verified = CheckSum(Session.RECDRight.Measured, finalRemDataToSession[0].Measured) == 0
                                 && CheckSum(Session.REUGRight.Measured, finalRemDataToSession[1].Measured) == 0;
            }
            else
            {
                is_REM_verified = CheckSum(Session.RECDLeft.Measured, finalRemDataToSession[0].Measured) == 0
                                 && CheckSum(Session.REUGLeft.Measured, finalRemDataToSession[1].Measured) == 0;
            }

            // The session curves are replaced only after both checks above have read the old ones;
            // moving this call earlier would compare against the data being set.
            this.Session.SetRealEarMeasurementData(finalRemDataToSession);

            return is_REM_verified;
        }

        /// <summary>
        /// Pairs points by position with Zip, so extra points on the longer curve are ignored. Each
        /// pair gives the session intensity minus the info space intensity, NaN differences count
        /// as 0, and the differences are summed. Example: 10, 20 against 10, 20 gives 0.
        /// </summary>
        private double CheckSum(DomainCurve session, DomainCurve infoSpace)
        {
            return session.CurvePoints.ToList().Zip(infoSpace.CurvePoints.ToList(), (x, y) => x.Intensity - y.Intensity).Select(x => double.IsNaN(x) ? 0 : x).Sum();
        }

        /// <summary>
        /// Builds one REM entry. The Measured type uses RECD data, its transducer and entry date,
        /// and any other type uses REUG. Each point's intensity is lowered by 70, so a stored 75
        /// becomes 5. Transducers are cast through their int value, and the entry dates are taken
        /// through DateTime, dropping the offset.
        /// </summary>
        private RealEarMeasurementData SetRemDataForSession(IInfoSpaceDataStorage infoSpaceStorage, EarSide side, RemDataType type)
        {
            RealEarMeasurementData realEarMeasurementData = new RealEarMeasurementData(side, type);

            if (type == RemDataType.Measured)
            {
                realEarMeasurementData.Measured = infoSpaceStorage.RECD;
                realEarMeasurementData.Measured.CurvePoints.ToList().ForEach(c => { c.Intensity -= 70; });

                realEarMeasurementData.UsingMeasured = infoSpaceStorage.UsingMeasuredRECDData;
                realEarMeasurementData.Transducer = (Acoustic_Transform_Procedures)(int)infoSpaceStorage.RecdTransducer;
                realEarMeasurementData.CreationDate = infoSpaceStorage.RecdEntryDate.DateTime;
            }
            else
            {
                realEarMeasurementData.Measured = infoSpaceStorage.REUG;
                realEarMeasurementData.UsingMeasured = infoSpaceStorage.UsingMeasuredREUGData;
                realEarMeasurementData.Measured.CurvePoints.ToList().ForEach(c => { c.Intensity -= 70; });

                realEarMeasurementData.Transducer = (Acoustic_Transform_Procedures)(int)infoSpaceStorage.ReugTransducer;
                realEarMeasurementData.CreationDate = infoSpaceStorage.ReugEntryDate.DateTime;
            }

            return realEarMeasurementData;
        }

        /// <summary>
        /// Common way to read info space hi fitting data for both sides.
        /// </summary>
        /// <param name="side">The side to fetch data for</param>
        private void ReadInfoSpaceProgramFittingData(EarSide side)
        {
            // Monaural session only - read the program data into the domain from InfoSpace
            if (!side.IsMonaural())
            {
                return;
            }

            // Both the available and the accessory programs get program-level data; a missing
            // accessory list is skipped, and an ear without an ActiveProduct does nothing.
            if (Session.GetActiveProduct(side) is ActiveProduct activeProduct)
            {
                activeProduct.AvailablePrograms.ForEach(ps => { ReadProgramFittingData(ps, side); });
                activeProduct.AccessoryPrograms?.ForEach(ps => { ReadProgramFittingData(ps, side); });
            }
        }

        /// <summary>
        /// Method to fetch program names, if program at current position is not our program - names are set to empty.
        /// Method does not set anything on host program information if feature is not available.
        /// </summary>
        /// <param name="side"></param>
        private void ReadRemoteControlProgramNames(EarSide side)
        {
            // Runs only for one wireless ear. Names are read when the product store reports MFi
            // support or, with no product store, when the device is BLE.
            if (!side.IsMonaural())
            {
                return;
            }

            if (Session.GetActiveProduct(side) is ActiveProduct activeProduct && activeProduct.IsWireless)
            {
                bool canSupportRC = activeProduct?.ProductStore != null ? activeProduct.ProductStore.IsMFISupported : DeviceSession.IsBLEDevice(side);

                activeProduct.AvailablePrograms.ForEach(ps => ReadRemoteControlProgramNames(ps, side, canSupportRC));
                // As in ReadInfoSpaceProgramFittingData, a null AccessoryPrograms list is skipped.
                activeProduct.AccessoryPrograms?.ForEach(ps => ReadRemoteControlProgramNames(ps, side, canSupportRC));
            }
        }

        /// <summary>
        /// ReadRFUFlag
        /// </summary>
        /// <param name="side"></param>
        private void ReadRFUFlag(EarSide side)
        {
            // Without a patient nothing changes, and the flag is read from GATT only for present
            // wireless products. A left-only read uses the left value and a right-only read uses
            // the right value. Otherwise both values must exist and agree. Any other case, such as
            // differing values or a missing one, falls back to the RemoteFirmwareUpdate
            // preference.
            if (Session.Patient != null)
            {
                bool? right = null;
                bool? left = null;

                if (Session.RightActiveProduct != null && Session.RightActiveProduct.IsWireless)
                {
                    right = DevicePrograms.GetRFUEnabledFromGatt(EarSide.Right);
                }

                if (Session.LeftActiveProduct != null && Session.LeftActiveProduct.IsWireless)
                {
                    left = DevicePrograms.GetRFUEnabledFromGatt(EarSide.Left);
                }

                if (side == EarSide.Left && left.HasValue)
                {
                    Session.Patient.AllowRemoteFirmwareUpdate = left.Value;
                }
                else if (side == EarSide.Right && right.HasValue)
                {
                    Session.Patient.AllowRemoteFirmwareUpdate = right.Value;
                }
                else if (right.HasValue && left.HasValue && right.Value == left.Value)
                {
                    Session.Patient.AllowRemoteFirmwareUpdate = right.Value;
                }
                else
                {
                    Session.Patient.AllowRemoteFirmwareUpdate = _PreferenceService.GetValue<bool>("RemoteFirmwareUpdate");
                }
            }
        }

        private void ReadRemoteControlProgramNames(IProgram slot, EarSide side, bool mFISupportLevel)
        {
            // Nothing is read when RC is not supported. A null name array is logged as an error
            // and leaves DisplayName unchanged.
            if (!mFISupportLevel)
            {
                return;
            }

            var programsNameArray = FeaturesHandler?.GetFeatureOnProgram(side, slot.ProgramIndex, "ProgramName") as string[];
            if (programsNameArray == null)
            {
                CyveZoLogger.Instance.Log($"ReadRemoteControlProgramNames method failed, something went very wrong and need to be checked out. ProgramIndex: {slot.ProgramIndex}", Category.Error);
                return;
            }

            // FOUNDRYNINE-4245
            // If user has done a program rename and fitted (oneclick or readall)
            // But then changed a param in another program and sent, the unused name will have been cleared again.
            // We do not really note what the unused ProgramName is, and as I read it, this code will wipe out any unused ProgramNames
            // It cannot set the unused program name until all the rows are removed.
            // So here we need to set the unused name ourself before we push it to host.
            programsNameArray = UpdateUnusedProgramNameUponRatRequest(slot, side, programsNameArray);

            // Trailing empty names are dropped. Example: for A, empty, B, empty, empty, the last
            // non-empty name B sits at index 2, so two entries are removed and the names are later
            // joined as "A;;B". An array of only empty names leaves DisplayName untouched.
            var isRCProgramNamesAvailable = programsNameArray.ToList();
            if (isRCProgramNamesAvailable.Exists(s => !string.IsNullOrEmpty(s)))
            {
                var index = isRCProgramNamesAvailable.LastIndexOf(isRCProgramNamesAvailable.Last(s => !string.IsNullOrEmpty(s))) + 1;
                isRCProgramNamesAvailable.RemoveRange(index, isRCProgramNamesAvailable.Count - index);

                bool doSkip = false;

                // The environment comes from the first device program with the slot's index that
                // has CurrentEnvironmentId, and it stays 0 when none matches.
                short programEnvironment = 0;
                List<IProgramWrapper> programs = DevicePrograms.GetPrograms(side);
                foreach (IProgramWrapper program in programs)
                {
                    if (program.PropertyExist("CurrentEnvironmentId") && program.ProgramIndex == slot.ProgramIndex)
                    {
                        programEnvironment = (short)program.GetProperty("CurrentEnvironmentId").Get();
                        break;
                    }
                }

                // For an Unknown slot environment, names are skipped only when the device program
                // is AudID_Multi_DirectionalityEasy and the joined names equal, by ordinal
                // comparison, the string fetched from the string service. For a known environment,
                // names are skipped when the device program's environment differs from the slot's.
                if (slot.EnvironmentId == ((int)EnvironmentType.Unknown))
                {
                    if (programEnvironment == (int)EnvironmentType.AudID_Multi_DirectionalityEasy)
                    {
                        string cleanedReadadttr = string.Join(";", isRCProgramNamesAvailable.ToArray());
                        string multi_DirectionalityEasy = this.Session.ConfigMan.StrServiceManager.GetString("769").StringValue;
                        doSkip = string.Equals(cleanedReadadttr, multi_DirectionalityEasy, StringComparison.Ordinal);
                    }
                }
                else
                {
                    doSkip = slot.EnvironmentId != programEnvironment;
                }

                if (!doSkip)
                {
                    slot.DisplayName = string.Join(";", isRCProgramNamesAvailable.ToArray());
                }
            }
        }

        private string[] UpdateUnusedProgramNameUponRatRequest(IProgram slot, EarSide side, string[] programArrayName)
        {
            // With a non-empty UnusedProgramName the result always has three entries. A name equal
            // to the unused name becomes empty, positions beyond the input are empty, and names
            // past the third are dropped. Example: Home and Unused, with unused name Unused, gives
            // Home, empty, empty. With no unused name, no active product or a null input, the
            // input is returned as is.
            string[] programArrayNameValue = new string[3];

            if (!(Session.GetActiveProduct(side) is ActiveProduct activeProduct) || programArrayName == null)
            {
                return programArrayName;
            }

            var uspn = FeaturesHandler.GetFeatureOnProgram(side, slot.ProgramIndex, "UnusedProgramName") as string;


            if (uspn != null && uspn.Length != 0)
            {
                for (int i = 0; i < programArrayNameValue.Length; i++)
                {
                    if (i < programArrayName.Length && programArrayName[i] != uspn)
                    {
                        programArrayNameValue[i] = programArrayName[i];
                    }
                    else
                    {
                        programArrayNameValue[i] = string.Empty;
                    }
                }
            }
            else
            {
                programArrayNameValue = programArrayName;
            }

            return programArrayNameValue;
        }


        /// <summary>
        /// Copies program-level info space values onto a slot's features. A feature is updated only
        /// when it exists on the slot. Stored values are mapped to feature values by comparing
        /// RatatoskID with their string form, and a stored value with no match sets the feature
        /// value to null.
        /// </summary>
        private void ReadProgramFittingData(IProgram slot, EarSide side)
        {
            // We do not support reading RC names for binaural (RC is not used for BTB),
            // and only read for monaural
            if (!side.IsMonaural() || slot == null)
            {
                return;
            }

            if (!(Session.GetActiveProduct(side) is ActiveProduct activeProduct))
            {
                return;
            }

            var programLevelData = DeviceInfoSpace.GetInfoSpaceDataStorage(side).GetProgramLevelStorage(slot.ProgramIndex);

            // IsAutorelated is taken directly from storage for every slot that reaches this point.
            slot.IsAutorelated = programLevelData.IsAutoRelated;

            // HI reads Compression Mode -> FS
            Feature compressionFeature = slot.Features.FirstOrDefault(f => f.FeatureID == "JALLERIX.CompressionMode");
            if (compressionFeature != null)
            {
                var newValueInfoSpace = programLevelData.CompressionMode;

                bool isNewCompressionModeValueSet = newValueInfoSpace != null;

                if (isNewCompressionModeValueSet)
                {
                    // Compression mode is applied only when the product supports multiple modes in
                    // its current configuration. The stored value is turned into an int and then a
                    // string for the RatatoskID match, so a stored value of 1 matches "1". Its
                    // name is parsed into CurveCompressionMode, and gains and display targets are
                    // rebuilt only when the mode changed.
                    if (activeProduct.SupportsMultipleCompressionModesInCurrentConfiguration)
                    {
                        //Cache current compression mode setting
                        var previousCompressionMode = slot.CurrentCompressionMode;

                        // Read the device setting
                        compressionFeature.FeatureValue = compressionFeature.FeatureValues.FirstOrDefault(f => f.RatatoskID == Convert.ToInt32(newValueInfoSpace).ToString());

                        CurveCompressionMode useCompMode = CurveCompressionMode.Fast;

                        Enum.TryParse(newValueInfoSpace.ToString(), out useCompMode);

                        if (previousCompressionMode != useCompMode)
                        {
                            slot.CurrentCompressionMode = useCompMode;

                            slot.SetupInitialGain(false);

                            slot.InitializeDisplayTargets(true);
                        }
                    }
                }
            }

            // HI reads low frequency boost -> LFBassBoost
            Feature lfBassboostFeature = slot.Features.FirstOrDefault(f => f.FeatureID == "JALLERIX.LFBassboost");
            if (lfBassboostFeature != null)
            {
                var newValueInfoSpace = programLevelData.LFBassBoost;

                if (newValueInfoSpace != null)
                {
                    lfBassboostFeature.FeatureValue = lfBassboostFeature.FeatureValues.FirstOrDefault(f => f.RatatoskID == newValueInfoSpace.ToString());
                }
            }


            // Check VC
            Feature volumeFeature = slot.Features.FirstOrDefault(f => f.FeatureID == "TSG.Profile");
            if (volumeFeature != null)
            {
                var newValueInfoSpace = programLevelData.TsgProfile;

                if (newValueInfoSpace != null)
                {
                    volumeFeature.FeatureValue = volumeFeature.FeatureValues.FirstOrDefault(f => f.RatatoskID == newValueInfoSpace.ToString());
                }
            }

            // HI reads EVFT active -> hearing Loss Processing
            Feature evftFeature = slot.Features.FirstOrDefault(f => f.FeatureID == "JALLERIX.EVFT.Enabled");
            if (evftFeature != null)
            {
                // EVFT takes the stored flag directly, with no lookup among the feature values.
                evftFeature.FeatureValue = programLevelData.EvftEnabled;
            }

            // HI reads FrequencyLowering -> frequence tranposition
            Feature frequencyLoweringFeature = slot.Features.FirstOrDefault(f => f.FeatureID == "FreqLow.Level");
            // Nothing is read from the instrument for frequency lowering. Only the recommended
            // feature value is refreshed from the session's recommendation for this ear, and it
            // becomes null when no value has that id.
            if (frequencyLoweringFeature != null && frequencyLoweringFeature.FeatureValues != null)
            {
                //Get the recommended feature value and set the value as recommended
                var recommendedFrequencyLowering = Session.GetFrequencyLoweringRecommendedFeatureValueID(activeProduct.EarSide);
                frequencyLoweringFeature.RecommendedFeatureValue = frequencyLoweringFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == recommendedFrequencyLowering);
            }
        }
    }
}
