/*
 * Writes a fitting session to hearing instruments and prepares the cached state that follows a
 * save. DoFinalProgrammingOnInstruments is the online entry point. It stamps a fitting ID and runs
 * PreWriteHI for the right side, then the left, to fill info-space, patient-consent, GATT and
 * program properties. It then applies settings that span both sides, calls FinalProgramAsync, and
 * runs PostWriteHI to cache timestamps and fitting blocks. DoFinalProgrammingOfflineAsync fills
 * the same stores for sides that are not connected and caches a marked fitting block instead. Many
 * writes go through SetInstrumentFeature, which quietly skips properties the main program lacks,
 * and much of the state is read from the shared Session and SessionHandler.
 */
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.XPlatform.HardwareExtensions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CyveZo.Fuse2.DeviceAccessLayer.Common;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    /// Holds device-layer services and framework handlers for one fitting framework. Handlers
    /// reached through FittingFramework properties are looked up again on every read. CrosHandler
    /// is the exception: it is cached after its first non-null lookup.
    /// </summary>
    internal class FittingAPIDeviceSaveHandler : FittingAPIBase, IFittingAPIDeviceSaveHandler
    {
        #region Constants 
        /// <summary>
        /// Frequencies, in Hz, of the eight points every curve built by
        /// ConvertAudiogramCurveToDomainCurve carries; points with no measured value keep
        /// ASSIST_APP_NOPOINT_VALUE.
        /// </summary>
        public static readonly short[] AssistAppAudiogramFrequencies = new short[] { 250, 500, 1000, 2000, 3000, 4000, 6000, 8000 };
        public static readonly short[] AssistAppWRDecibels = new short[] { 50, 60, 70, 80, 90, 100, 110, 120 };

        private const string IPHONE_GAIN_ENABLED_FEATURE_ID = "IphoneGainHandler.Enable";
        /// <summary>
        /// Placeholder that TruncateFirstName strips from the format string; only its first
        /// occurrence is removed before the remaining text is measured.
        /// </summary>
        private const string FORMAT_ARGUMENT_STRING = "{0}"; // Format Argument {0}.
        /// <summary>
        /// SetFittingData compares a wireless product's accessory list against this count. When the
        /// count differs, all three accessory enable flags are switched off before the listed ones
        /// are switched on.
        /// </summary>
        private const int ACCESSORY_PROGRAM_COUNT_WIRELESS = 3; // AutoPhone, ScenAdap and BTB
        private const string BLE_FEATURE_ID_PATIENTNAME = "PatientName"; // Closed Issue: BLE-151 - After adding the possibility of changing the name of the patient via Fuse, the first name has not saved in HI. Same problem as BUG-1634
        /// <summary>
        /// Added to each measured audiogram intensity before it goes into a device curve, so a
        /// threshold of 20 becomes 50.
        /// </summary>
        private const double OFFSET_AUDIOGRAM_INTENSITY_VALUE = 30;
        private const double OFFSET_SNR_VALUE = 40;
        /// <summary>
        /// GetCorrectedWordRecognitionScores keeps a level only when it is strictly above this, so
        /// 40 itself is dropped.
        /// </summary>
        private const double MIN_WR_DECIBELS = 40;
        /// <summary>
        /// Remainder at or above which a level is rounded up to the next multiple of ten: 65
        /// becomes 70, 64 becomes 60.
        /// </summary>
        private const int DECIBEL_MEDIAN_THREASOLD = 5;
        /// <summary>
        /// Fill value for audiogram points without a measurement.
        /// PreWriteAssistAppEarPieceInformation starts tube length and dome size from the same
        /// number.
        /// </summary>
        public const double ASSIST_APP_NOPOINT_VALUE = (double)255;
        private const string BLE_FEATURE_ID_AUDIOGRAMS = "Audiograms";
        private const string BLE_FEATURE_ID_WRSCORES = "WordRecognitionScores";
        private const string BLE_FEATURE_ID_EAR_PIECE_CONFIG = "EarPieceConfiguration";
        private const string BLE_FEATURE_ID_LAST_FITTED_ID = "LastFittedID";
        private const string BLE_FEATURE_ID_ISAPP_INTERFACE_ENABLED = "IsAppsInterfaceEnabled";
        private const string BLE_FEATURE_ID_MODELNAME = "ModelName";
        private const string BLE_FEATURE_ID_ATTENUATION_DEFAULTS = "AttenuationDefaults";
        private const string BLE_FEATURE_ID_EARCONFIG_TUBELENGTH = "EarPieceConfiguration.TubeLength";
        private const string BLE_FEATURE_ID_EARCONFIG_DOMESIZE = "EarPieceConfiguration.DomeSize";
        private const string BLE_FEATURE_ID_SNR_OWN = "SpeechNoiseRatio.Own";
        private const string BLE_FEATURE_ID_SNR_OTHER = "SpeechNoiseRatio.Other";
        private const Int32 _FIRST_NAME_BYTE_COUNT = 42;
        /// <summary>
        /// Byte budget used by ValidateAndReturnName to test the formatted name. TruncateFirstName
        /// also uses it, subtracting the UTF-8 size of the format text before sizing the name.
        /// </summary>
        private const int _FIRST_NAME_LENGTH = 22;
        #endregion

        #region Variables
        /// <summary>
        /// The apostrophe here is U+2019, not an ASCII quote, so the string takes more UTF-8 bytes
        /// than it has characters.
        /// </summary>
        private readonly string _UserHearingAidsEnglishUTF8 = "User’s Hearing Aids";

        /// <summary>
        /// Packed fitting ID built by InitializeLastFittingID, with the save timestamp in the upper
        /// 32 bits and the version in the lower 32. PreWriteAssistAppValues writes it as
        /// LastFittedID. The offline path never recomputes it, so it keeps the last online value,
        /// or 0 before any online save.
        /// </summary>
        private ulong _LastFittingID;
        public string UserHearingAidsEnglishUTF8
        {
            get { return _UserHearingAidsEnglishUTF8; }
        }
        #endregion

        #region Properties

        private IDevicePrograms DevicePrograms { get; set; }

        private IDeviceSession DeviceSession { get; set; }

        private IDeviceConnect DeviceConnection { get; set; }

        private IDeviceInfoSpace DeviceInfoSpace { get; set; }

        private IDeviceAccessories DeviceAccessories { get; set; }

        private IDevicePatientConsent DevicePatientConsent { get; set; }
        
        /// <summary>
        /// Resolved on every read. The as-cast yields null for any other implementation, and
        /// PreWriteHIWithPreservedFreshState treats null as "do not preserve".
        /// </summary>
        private FittingAPIReconfigurationHandler ReconfigureHandler => FittingFramework?.Reconfiguration as FittingAPIReconfigurationHandler;

        private IFittingAPISessionPropertiesHandler SessionHandler { get; set; }

        private IFittingAPIHostHandler HostDBHandler { get; set; }

        private IFittingAPIConnectionHandler ConnectionHandler { get; set; }

        /// <summary>
        /// Unlike the as-casts nearby, this direct cast throws InvalidCastException when Features
        /// is another handler type; a null framework simply gives null.
        /// </summary>
        private FittingAPIFeaturesHandler FeaturesHandler => (FittingAPIFeaturesHandler) FittingFramework?.Features;
        
        private FittingAPISatisfyHandler SatisfyHandler => (FittingAPISatisfyHandler) FittingFramework?.Satisfy;

        private FittingAPILockUnlockHandler LockUnlockHandler => FittingFramework?.LockUnlockHandler as FittingAPILockUnlockHandler;
        private FittingAPISpeechInNoiseConverterHandler SpeechInNoiseConverterHandler => FittingFramework?.SpeechInNoiseConverterHandler as FittingAPISpeechInNoiseConverterHandler;
        
        private IPreferenceService _PreferenceService;

        private IFittingAPICrosBiCrosHandler _CrosHandler;
        /// <summary>
        /// Retries the framework lookup on each read until it returns a non-null handler, then
        /// keeps that one. A handler passed to the public constructor is used from the start.
        /// </summary>
        private IFittingAPICrosBiCrosHandler CrosHandler
        {
            get
            {
                if (_CrosHandler == null)
                {
                    _CrosHandler = FittingFramework?.CrosBiCrosHandler;
                }
                return _CrosHandler;
            }
        }

        /// <summary>
        /// HcpUserId, StoreId and CountryCode are set by callers before a save.
        /// SetPatientConsentData copies them into the consent storage, and HcpUserId also decides
        /// the stored id type.
        /// </summary>
        private string _HcpUserId;
        public string HcpUserId
        {
            get { return _HcpUserId; }
            set { _HcpUserId = value; }
        }
        private string _StoreId;
        public string StoreId
        {
            get { return _StoreId; }
            set { _StoreId = value; }
        }
        private string _CountryCode;
        public string CountryCode
        {
            get { return _CountryCode; }
            set { _CountryCode = value; }
        }
        #endregion 

        #region ctor

        /// <summary>
        /// Resolves device services from DeviceManager and captures the session, host and
        /// connection handlers once. These stay fixed for the object's life, while FeaturesHandler,
        /// SatisfyHandler and the other arrow properties are looked up again on each use.
        /// </summary>
        internal FittingAPIDeviceSaveHandler(FittingFrameWorkAPI fittingFrameworkAPI, IPreferenceService preferenceService) : base(fittingFrameworkAPI)
        {
            DevicePrograms = DeviceManager.Get<IDevicePrograms>();
            DeviceSession = DeviceManager.Get<IDeviceSession>();
            DeviceConnection = DeviceManager.Get<IDeviceConnect>();
            DeviceInfoSpace = DeviceManager.Get<IDeviceInfoSpace>();
            DeviceAccessories = DeviceManager.Get<IDeviceAccessories>();
            DevicePatientConsent = DeviceManager.Get<IDevicePatientConsent>();
            SessionHandler = FittingFramework?.SessionProperties;
            HostDBHandler = FittingFramework?.HostHandler;
            ConnectionHandler = FittingFramework?.Connection;
            _PreferenceService = preferenceService;
        }
        #endregion

        /// <summary>
        /// Takes every collaborator explicitly. _PreferenceService is not assigned here, so it
        /// stays null and the preference-driven steps see it as absent. The pin code then counts as
        /// unused and is zeroed, blending data is not collected, and LogRFTFlags reports both
        /// preferences as not found.
        /// </summary>
        public FittingAPIDeviceSaveHandler(IDevicePrograms devicePrograms, IDeviceSession deviceSession, IDeviceConnect deviceConnection, IDeviceInfoSpace deviceInfoSpace, IFittingAPISessionPropertiesHandler sessionProperties, IFittingAPIHostHandler hostHandler, IFittingAPIConnectionHandler connectionHandler, IFittingAPICrosBiCrosHandler crosBiCrosHandler, FittingFrameWorkAPI fittingFrameworkAPI, IDeviceAccessories deviceAccessories, IDevicePatientConsent devicePatientConsent) : base(fittingFrameworkAPI)
        {
            DevicePrograms = devicePrograms;
            DeviceSession = deviceSession;
            DeviceConnection = deviceConnection;
            DeviceInfoSpace = deviceInfoSpace;
            DeviceAccessories = deviceAccessories;
            DevicePatientConsent = devicePatientConsent;
            SessionHandler = sessionProperties;
            HostDBHandler = hostHandler;
            ConnectionHandler = connectionHandler;
            _CrosHandler = crosBiCrosHandler;
        }

        /// <summary>
        /// Forces the invariant culture for the whole save and restores the caller's culture
        /// afterwards, so formatting during the writes does not depend on the user's locale. The
        /// result is Success only when FinalProgramAsync returns true and nothing throws. Any
        /// exception is logged, mapped to INSTRUMENT_DATA_TRANSFER_ERROR and, if a device is still
        /// connected, followed by a disconnect.
        /// </summary>
        public async Task<CommunicationStatusMessage> DoFinalProgrammingOnInstruments(bool synchronizeHostAndHiTimeStamps = true, bool saveLockUnlockData = true, bool needsPreserveFreshState = false)
        {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            CommunicationStatusMessage communicationResult = CommunicationStatusMessage.Success;

            DeviceAccessories.LogPairingTable(EarSide.None, "DoFinalProgrammingOnInstruments");

            var finalProgramResult = true;
            var exceptionThrown = false;
            try
            {
                // When either flag is false, the session save time is replaced with the current
                // UTC time, so later stamps in this save use it. With both flags true, the
                // existing TimestampSave is kept, or created on first use by
                // GetSessionTimeStampSave.
                if (!synchronizeHostAndHiTimeStamps || !saveLockUnlockData)
                {
                    Session.TimestampSave = DateTimeOffset.UtcNow;
                }

                // Must run before PreWriteHI, because PreWriteAssistAppValues writes
                // _LastFittingID as the LastFittedID property.
                InitializeLastFittingID();

                // Delegates the save process with preserved fresh state.
                // When needsPreserveFreshState is passed enabled, preservation is always enabled for both sides.
                if (needsPreserveFreshState)
                {
                    await PreWriteHIWithPreservedFreshState(saveLockUnlockData, needsPreserveFreshState);
                }
                else
                {
                    // Right is written before left in both branches. Each call returns early for a
                    // side without an active product or connection, so a monaural fitting writes
                    // only one side.
                    await PreWriteHI(EarSide.Right, true, false, true, saveLockUnlockData).ConfigureAwait(false);
                    await PreWriteHI(EarSide.Left, true, false, true, saveLockUnlockData).ConfigureAwait(false);
                }

                // The steps from here to FinalProgramAsync act on both sides at once, so they run
                // after both per-side PreWriteHI calls have prepared the programs they touch.
                SyncCrosModeIfNeeded();

                SetUpEar2EarFeatures();

                SetBimodalPairingState();

                await DefeatureAutoPhonePresetIfNeeded();

                SetLEDLightPatternOnDevices();

                SetAccelerometerOptionsOnDevices();

                // Jira: SWAT-8366 - check if Hands Free is enabled, set property in gatt buffer
                SetHandsFreeEnableFlagOnDevices();

                // Enable/Disable BLE Audio
                SetBleAudioEnableFlagOnDevices();

                // Set the price point on the flex device
                await SetPricePointForFlexDevice(EarSide.None);

                // Set the MultipleConnectionsConfig for LED and Buzzer settings
                await SetMultipleConnectionsConfigOnDevice(EarSide.None);

                ConnectionHandler.WriteStreamerNames();

                DeviceAccessories.LogPairingTable(EarSide.None, "Saving - BEFORE FinalProgram");
                // Save final program
                finalProgramResult = await DevicePrograms.FinalProgramAsync().ConfigureAwait(false);

                // Runs after FinalProgramAsync so the accessory reset happens against the newly
                // saved hearing aid, as the note inside GetAccessories describes.
                await GetAccessories();

                DeviceAccessories.LogPairingTable(EarSide.None, "Saving - AFTER FinalProgram");

                // Programs are restarted at the current right and left program indexes only when
                // no connected device reports DFU mode.
                if (!IsAnyConnectedDeviceInDFUMode)
                {
                    await DevicePrograms
                        .StartProgramsAsync(DeviceConnection.ConnectedSide, CurrentRightProgramIndex, CurrentLeftProgramIndex)
                        .ConfigureAwait(false);
                }

                // needsPreserveFreshState is passed on so PostWriteHI leaves the cached HI
                // timestamps and modified dates alone in that mode.
                await PostWriteHI(EarSide.Right, needsPreserveFreshState).ConfigureAwait(false);
                await PostWriteHI(EarSide.Left, needsPreserveFreshState).ConfigureAwait(false);

                SessionHandler.ClearInstrumentConnectionStatus();

                SetPinCodeStatusInSession();
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
                finalProgramResult = false;
                exceptionThrown = true;
            }
            finally
            {
                // Runs after the catch block, so an exception has already forced
                // finalProgramResult to false by the time the status is chosen.
                communicationResult = finalProgramResult ? CommunicationStatusMessage.Success : CommunicationStatusMessage.INSTRUMENT_DATA_TRANSFER_ERROR;
            }

            DeviceAccessories.LogPairingTable(EarSide.None, "DoFinalProgrammingOnInstruments");

            // Restored before the optional disconnect, and every exception in the save is caught
            // above, so the caller's culture is always put back.
            CultureInfo.CurrentCulture = culture;

            //only disconnect if something went really wrong
            //all other times it will be disconnected in App.PairingDevice_PairingDoneWithStatus
            try
            {
                // Disconnects only on an exception; a false FinalProgramAsync result leaves the
                // connection open. A failure while disconnecting is just logged, and the earlier
                // result is still returned.
                if (exceptionThrown && DeviceConnection.IsConnected())
                {
                    await ConnectionHandler.DisconnectAsync(EarSide.None);
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }

            return communicationResult;
        }

        private void SyncCrosModeIfNeeded()
        {
            // Nothing is synced unless at least one side has a CROS/BiCROS configuration; a null
            // handler also skips the sync.
            if ((CrosHandler != null) && (CrosHandler.HasCrosBiCros(EarSide.Right) || CrosHandler.HasCrosBiCros(EarSide.Left)))
            {
                CrosHandler.SyncCrosModeToDevices();
            }
        }

        private async Task GetAccessories()
        {
            // Skipped when there is no accessories handler or no accessories are available;
            // otherwise accessories are reset for EarSide.None and the resulting pairing table is
            // logged.
            if (AccessoriesHandler != null && AccessoriesHandler.AreAccessoriesAvailable())
            {
                // Save after final program to new hearing aid so the device will be saved to the already saved accessories.
                await AccessoriesHandler.ResetAccessories(EarSide.None, false).ConfigureAwait(true);
                DeviceAccessories.LogRatatoskAccessoriesPairingTable(EarSide.None, "Ratatosk Pairing Table after Final Programming");
            }
        }

        private async Task PreWriteHIWithPreservedFreshState(bool saveLockUnlockData, bool needsPreserveFreshState)
        {
            // This method is only reached with needsPreserveFreshState true, so the OR
            // short-circuits and both flags are true without asking ReconfigureHandler.
            var preserveLeftFreshState = needsPreserveFreshState || (ReconfigureHandler?.PreserveFreshState(EarSide.Left) ?? false);
            var preserveRightFreshState = needsPreserveFreshState || (ReconfigureHandler?.PreserveFreshState(EarSide.Right) ?? false);
            await PreWriteHI(EarSide.Right, true, false, true, saveLockUnlockData, preserveRightFreshState).ConfigureAwait(false);
            await PreWriteHI(EarSide.Left, true, false, true, saveLockUnlockData, preserveLeftFreshState).ConfigureAwait(false);
        }

        /// <summary>
        /// Any side value other than 0 from the DFU query is treated as at least one connected
        /// device being in DFU mode.
        /// </summary>
        private bool IsAnyConnectedDeviceInDFUMode => DeviceConnection.GetConnectedDeviceInDFUModeSide() != 0;

        /// <summary>
        /// Called only after a save with no exception. The pin is marked valid for each side whose
        /// active product is connected; a missing product counts as not connected.
        /// </summary>
        private void SetPinCodeStatusInSession()
        {
            if (SessionHandler.RightActiveProduct?.IsConnected == true)
            {
                LockUnlockHandler.SetIsPinValid(EarSide.Right,true);
            }

            if (SessionHandler.LeftActiveProduct?.IsConnected == true)
            {
                LockUnlockHandler.SetIsPinValid(EarSide.Left, true);
            }
        }

        /// <summary>
        /// Offline counterpart of DoFinalProgrammingOnInstruments. Offline synchronisation runs
        /// only when the fitting is binaural and at least one side is connected. Each per-side call
        /// below then does its work only for a side that is not connected.
        /// </summary>
        public async Task DoFinalProgrammingOfflineAsync()
        {
            SyncCrosModeIfNeeded();
            if (SessionHandler.IsBinaural && SessionHandler.GetConnectedSide() != EarSide.None)
            {
                await DevicePrograms.SynchronizeOffline();
            }
            await DoFinalProgrammingOfflineAsync(EarSide.Right).ConfigureAwait(false);
            await DoFinalProgrammingOfflineAsync(EarSide.Left).ConfigureAwait(false);
        }

        /// <summary>
        /// Caches what is needed after a save: the HI timestamp per side and a fitting block. The
        /// timestamp is DateTimeOffset.MinValue when the connection handler has no device
        /// information for the side; otherwise it is the session save time, created now if missing.
        /// Any exception becomes an error status, which skips the network-state caching and
        /// instrument-status reset at the end.
        /// </summary>
        internal async Task PostWriteHI(EarSide side, bool needsPreserveFreshState)
        {
            DeviceSession.LogLastFittedID(side, "PostWriteHI");

            var communicationResult = CommunicationStatusMessage.Success;
            try
            {
                DateTimeOffset? deviceLastFittingTimeStamp = DateTimeOffset.MinValue;
                var connectedDeviceInformation = ConnectionHandler.GetDeviceInformation(side);
                
                if(connectedDeviceInformation != null)
                {
                    deviceLastFittingTimeStamp = GetSessionTimeStampSave();
                }
                ///Cache Fitting HI Time Stamp
                if (!needsPreserveFreshState)
                {
                    // With preserved fresh state, this whole block is skipped, so the cached
                    // timestamps and the device's modified date keep their earlier values.
                    if (side == EarSide.Left)
                    {
                        Session.TimestampHIDataLeft = deviceLastFittingTimeStamp;
                        DeviceSession.UpdateDateModified(side, Session.TimestampHIDataLeft);
                    }
                    if (side == EarSide.Right)
                    {
                        Session.TimestampHIDataRight = deviceLastFittingTimeStamp;
                        DeviceSession.UpdateDateModified(side, Session.TimestampHIDataRight);
                    }
                }
                ///Cache Fitting Block
                var pairStatusInDeviceInSoftDeviceMemory = true;
                var fittingBlock = await DeviceSession.CreateFittingBlock(side, false, pairStatusInDeviceInSoftDeviceMemory).ConfigureAwait(false);
                // The block is cached only when SessionHandler is the concrete
                // FittingAPISessionPropertiesHandler; with any other implementation it is created
                // but not kept.
                if (SessionHandler is FittingAPISessionPropertiesHandler sessionHandlerInstance)
                {
                    sessionHandlerInstance.SetFittingBlockCache(side, fittingBlock);
                }
            }
            catch (Exception ex)
            {
                communicationResult = CommunicationStatusMessage.INSTRUMENT_DATA_TRANSFER_ERROR;
                CyveZoLogger.Instance.LogException(ex);
            }

            // Clear instrument connection status in GPHandler, to prevent cache error.
            if (communicationResult == CommunicationStatusMessage.Success)
            {
                // Reached only when the timestamp and fitting-block steps above did not throw.
                ConnectionHandler.CacheHINetworkState(side);
                if (SessionHandler is FittingAPISessionPropertiesHandler sessionInstance)
                {
                    sessionInstance.ResetInstrumentStatus(side);
                }
                DeviceSession.LogLastFittedID(side, "PostWriteHI");
            }      
        }

        /// <summary>
        /// Stages everything for one side before FinalProgramAsync, and does nothing if the side
        /// has no active product or is not connected. It trims programs, then resets ADL unless a
        /// device is in DFU mode. Next it either clears fitting data (isResetDevice) or writes
        /// info-space, consent, Satisfy progress and fitting data. BLE, MFi2, analog and
        /// volume-button properties follow in either case.
        /// </summary>
        internal async Task PreWriteHI(EarSide side, bool applyPreferences, bool isResetDevice, bool setDate = true, bool saveLockUnlockData = true, bool needsPreserveFreshState = false)
        {
            var ap = SessionHandler.GetActiveProduct(side);

            if (ap == null || !ConnectionHandler.ConnectedSide.ContainsSide(side))
            {
                return;
            }

            DevicePrograms.ResetRunningProgram(side);
            if (ap is ActiveProduct activeProduct)
            {
                var maxProgramsCount = activeProduct.ProductStore.MaxProgramCount;
                // Programs beyond the product's MaxProgramCount are dropped from the session list
                // and deleted from the device; with MaxProgramCount 4, programs 5 and 6 would both
                // go.
                var programstoRemove = activeProduct.AvailablePrograms.Where(program => program.ProgramIndex > maxProgramsCount).ToList();
                if (programstoRemove.Count > 0)
                {
                    // The list iterated here is a ToList copy, which is what allows
                    // AvailablePrograms to be modified inside the loop.
                    programstoRemove.ForEach(program =>
                    {
                        activeProduct.AvailablePrograms.Remove(program);
                        var programToDelete = DevicePrograms.GetProgram(side, program.ProgramIndex);
                        if (programToDelete != null)
                        {
                            DevicePrograms.DeleteProgram(programToDelete, false);
                        }
                    });
                }
                else
                {
                    // When nothing exceeds the maximum, device programs with no session
                    // counterpart are deleted, but only below index 5. With 2 available programs
                    // and device programs 1 to 6, programs 3 and 4 are deleted and 5 and 6 are
                    // kept.
                    var totalAvailablePrograms = activeProduct.AvailablePrograms.Count;
                    var existingPrograms = DevicePrograms.GetPrograms(side);

                    // The default acc. prog count - AP, SAS, BTB is 3 in a wireless peoduct. 
                    var programsNotPresentOnFlash = existingPrograms.Where(program => program.ProgramIndex > totalAvailablePrograms && program.ProgramIndex < 5).ToList();
                    if (programsNotPresentOnFlash.Count > 0)
                    {
                        programsNotPresentOnFlash.ForEach(program =>
                        {
                            var programToDelete = DevicePrograms.GetProgram(side, program.ProgramIndex);
                            if (programToDelete != null)
                            {
                                DevicePrograms.DeleteProgram(programToDelete, false);
                            }
                        });
                    }                    
                }
            }

            var inDFUMode = ConnectionHandler.IsAnyConnectedDeviceInDFUMode;
            CyveZoLogger.Instance.Log($"DeviceSaveHandler - PreWriteHI in DFU Mode {inDFUMode}", Category.FittingSession);
            // ADL reset is skipped while any connected device is in DFU mode; the rest of the
            // staging still runs.
            if (!inDFUMode)
            {
                await ResetAdl(side, isResetDevice).ConfigureAwait(false);                               
            }

            // The DAI preset number is written for both reset and normal saves, before the branch
            // below.
            SetDAIPresetNumber(ap);

            if (isResetDevice)
            {
                await ResetFittingData(ap);
            }
            else
            {
                SetInfoSpaceData(ap, applyPreferences, saveLockUnlockData);
                SetPatientConsentData(ap);

                // Save satisfy progress
                await SetSatisfyProgressAsync(ap).ConfigureAwait(false);
                
                // & binds tighter than &&, so the date is written only when setDate and
                // saveLockUnlockData are both true and fresh state is not preserved. The same rule
                // is passed to SetBlePropertiesInDevice below.
                await SetFittingData(ap, setDate: setDate & saveLockUnlockData && needsPreserveFreshState == false);
            }

            // Reset other network address when it's not BTE Pair.
            var needToReset = isResetDevice || !Session.IsBinaural;
            // Runs on a device reset and also for any non-binaural session, so a monaural save
            // clears this side's other network address too.
            if (needToReset)
            {
                DeviceSession.ResetOtherNetworkAddress(side);
            }

            await SetBlePropertiesInDevice(side, isResetDevice, ap, setDate: setDate & saveLockUnlockData && needsPreserveFreshState == false).ConfigureAwait(true);
            // Support of potential MFi2 feature
            if (ap.ProductStore is Product product && product.IsMFI2Supported)
            {
                // SetMFI2PropertiesOnDevice repeats the Product check and also requires the
                // product to be connected.
                SetMFI2PropertiesOnDevice(ap);
            }

            SetAnalogFeatures(side, ap);
            
            SetVolumeButtonThresoldToMinimum(ap);

            DeviceSession.LogLastFittedID(side, "PreWriteHI");
        }

        private void SetMFI2PropertiesOnDevice(IActiveProduct ap)
        {
            if (ap?.ProductStore is not Product product || !ap.IsConnected)
            {
                return;
            }

            if (product.IsMFI2Supported)
            {
                // Writes MFi2 support together with the product's hands-free support flag.
                DeviceSession.SetMFI2SupportedOn(ap.EarSide, product.IsHandsFreeSupported);
            }
        }

        /// <summary>
        /// Each connected side with an active product gets bimodal pairing enabled or disabled from
        /// its own BimodalPairingEnabled, so the sides may differ. The flag is read with .Value, so
        /// it must have a value for every such side, or InvalidOperationException is thrown.
        /// </summary>
        private void SetBimodalPairingState()
        {
            // SWAT-7758 / SWAT-7760: logic modified to set/disable BimodalProperty on each side as side may have ratatosk features that does not support BirnatosK module
            if (DeviceConnection.ConnectedSide.ContainsSide(EarSide.Left))
            {
                if (SessionHandler.LeftActiveProduct != null)
                {
                    CyveZoLogger.Instance.Log($"Bimodal:: Save to Device - Left Side BimodalPairingEnabled={SessionHandler.LeftActiveProduct.BimodalPairingEnabled}", Category.BimodalPairing);
                    //Always using 'Bimodal Pair' attribute for bimodal activation in firmware instead of env deterministic for bimodal activation
                    if (SessionHandler.LeftActiveProduct.BimodalPairingEnabled.Value)
                    {
                        DeviceSession.LogLastFittedID(EarSide.Left, "SetBimodalPairingState");
                        DeviceSession.EnableBimodalPairing(EarSide.Left);
                    }
                    else
                    {
                        DeviceSession.DisableBimodalPairing(EarSide.Left);
                    }
                }
            }
            if (DeviceConnection.ConnectedSide.ContainsSide(EarSide.Right))
            {
                if (SessionHandler.RightActiveProduct != null) 
                {
                    CyveZoLogger.Instance.Log($"Bimodal:: Save to Device - Right Side BimodalPairingEnabled={SessionHandler.RightActiveProduct.BimodalPairingEnabled}", Category.BimodalPairing);
                    //Always using 'Bimodal Pair' attribute for bimodal activation in firmware instead of env deterministic for bimodal activation
                    if (SessionHandler.RightActiveProduct.BimodalPairingEnabled.Value)
                    {
                        DeviceSession.LogLastFittedID(EarSide.Right, "SetBimodalPairingState");
                        DeviceSession.EnableBimodalPairing(EarSide.Right);
                    }
                    else
                    {
                        DeviceSession.DisableBimodalPairing(EarSide.Right);
                    }
                }
            }
        }

        private Task DefeatureAutoPhonePresetIfNeeded()
        {
            // Called with EarSide.None; whether the AutoPhone preset is removed is decided
            // entirely by the connection handler.
            return ConnectionHandler.DefeatureAutoPhonePresetIfNeeded(EarSide.None);
        }

        private void SetLEDLightPatternOnDevices()
        {
            // For each side whose product supports LED patterns, the selection becomes two flags.
            // Disable gives false,false; ContinuousFeedback gives true,false; OperationalChange
            // gives true,true. Any other value, or no support, leaves the device untouched.
            if (SessionHandler.LeftActiveProduct?.ProductStore.IsLEDLightPatternSupported == true)
            {
                var selectedLedLightPattern = SessionHandler.LeftActiveProduct.LEDLightPattern;
                if (selectedLedLightPattern == LedLightPattern.Disable)
                {
                    DeviceSession.SetLEDLightPatternOnDevice(EarSide.Left, false, false);
                }
                else if (selectedLedLightPattern == LedLightPattern.ContinuousFeedback)
                {
                    DeviceSession.SetLEDLightPatternOnDevice(EarSide.Left, true, false);
                }
                else if (selectedLedLightPattern == LedLightPattern.OperationalChange)
                {
                    DeviceSession.SetLEDLightPatternOnDevice(EarSide.Left, true, true);
                }
            }
            if (SessionHandler.RightActiveProduct?.ProductStore.IsLEDLightPatternSupported == true)
            {
                var selectedLedLightPattern = SessionHandler.RightActiveProduct.LEDLightPattern;
                if (selectedLedLightPattern == LedLightPattern.Disable)
                {
                    DeviceSession.SetLEDLightPatternOnDevice(EarSide.Right, false, false);
                }
                else if (selectedLedLightPattern == LedLightPattern.ContinuousFeedback)
                {
                    DeviceSession.SetLEDLightPatternOnDevice(EarSide.Right, true, false);
                }
                else if (selectedLedLightPattern == LedLightPattern.OperationalChange)
                {
                    DeviceSession.SetLEDLightPatternOnDevice(EarSide.Right, true, true);
                }
            }
        }

        private void SetAccelerometerOptionsOnDevices()
        {
            // Only sides whose product supports an accelerometer are written; a missing product is
            // skipped by the null-conditional.
            if (SessionHandler.LeftActiveProduct?.ProductStore.IsAccelerometerSupported == true)
            {
                DeviceSession.SetAccelerometerOptionsOnDevice(EarSide.Left, SessionHandler.LeftActiveProduct.AccelerometerOptions);
            }

            if (SessionHandler.RightActiveProduct?.ProductStore.IsAccelerometerSupported == true)
            {
                DeviceSession.SetAccelerometerOptionsOnDevice(EarSide.Right, SessionHandler.RightActiveProduct.AccelerometerOptions);
            }
        }

        private void SetHandsFreeEnableFlagOnDevices()
        {
            // Hands-free state is stored in the main program's Os.IsMFIV2OwnVoicePickupEnabled
            // property for each supporting side.
            if (SessionHandler.LeftActiveProduct?.ProductStore.IsHandsFreeSupported == true)
            {
                SyncActiveProductPropertyToRatatoskProperty(EarSide.Left, "Os.IsMFIV2OwnVoicePickupEnabled", SessionHandler.LeftActiveProduct.HandsFreeEnabled);
            }

            if (SessionHandler.RightActiveProduct?.ProductStore.IsHandsFreeSupported == true)
            {
                SyncActiveProductPropertyToRatatoskProperty(EarSide.Right, "Os.IsMFIV2OwnVoicePickupEnabled", SessionHandler.RightActiveProduct.HandsFreeEnabled);
            }
        }

        private void SetBleAudioEnableFlagOnDevices()
        {
            // BLE audio state is stored in Os.BtHapCisEnabled the same way, per supporting side.
            if (SessionHandler.LeftActiveProduct?.ProductStore.IsBleAudioSupported == true)
            {
                SyncActiveProductPropertyToRatatoskProperty(EarSide.Left, "Os.BtHapCisEnabled", SessionHandler.LeftActiveProduct.BleAudioEnabled);
            }

            if (SessionHandler.RightActiveProduct?.ProductStore.IsBleAudioSupported == true)
            {
                SyncActiveProductPropertyToRatatoskProperty(EarSide.Right, "Os.BtHapCisEnabled", SessionHandler.RightActiveProduct.BleAudioEnabled);
            }
        }

        private void SyncActiveProductPropertyToRatatoskProperty(EarSide side, string ratatoskProperty, bool activeProductProperty)
        {
            // A null main program or a null property makes this a no-op, so models without the
            // property are skipped silently.
            var ratatoskProperityWrapper = DevicePrograms.GetMainProgram(side)?.GetProperty(ratatoskProperty);
            ratatoskProperityWrapper?.Set(activeProductProperty);
        }

        /*
        // ECR 2745 -- QCODES-5274
        // To support LED and Buzzer features in GN2 and HP aids
        */
        private async Task SetMultipleConnectionsConfigOnDevice(EarSide side = EarSide.None)
        {
            // A binaural side is split into right then left by recursion, and a side that is
            // neither binaural nor monaural returns without writing. The caller passes
            // EarSide.None.
            if (side.IsBinaural())
            {
                await SetMultipleConnectionsConfigOnDevice(EarSide.Right);
                await SetMultipleConnectionsConfigOnDevice(EarSide.Left);
                return;
            }
            if (!side.IsMonaural())
            {
                return;
            }

            var property = DevicePrograms.GetMainProgram(side)?.GetProperty("MultipleConnectionConfig");
            if (property != null)
            {
                CyveZoLogger.Instance.Log($"MultipleConnections::{side}:DSW Property MultipleConnectionConfig Found!", Category.FittingSession);

                var product = Session.GetActiveProduct(side) as ActiveProduct;
                if (product != null)
                {
                    // The written value depends on the product: 0 when multiple communications are
                    // supported, 1 when only MFi is, and 2 otherwise. It is written only if the
                    // main program has MultipleConnectionConfig and the active product is an
                    // ActiveProduct.
                    if (product.ProductStore.IsMultipleCommunicationsSupported)
                    {
                        property.Set(0);
                    }
                    else if (product.ProductStore.IsMFISupported)//Check to support traditional mode for MFi
                    {
                        property.Set(1);
                    }
                    else
                    {
                        property.Set(2);
                    }
                }
            }
        }

        //Set the price point on the flex device
        private async Task SetPricePointForFlexDevice(EarSide side = EarSide.None)
        {
            // Uses the same right-then-left recursion for binaural sides and returns for any side
            // that is neither binaural nor monaural.
            if (side.IsBinaural())
            {
                await SetPricePointForFlexDevice(EarSide.Right);
                await SetPricePointForFlexDevice(EarSide.Left);
                return;
            }
            if (!side.IsMonaural())
            {
                return;
            }

            //Special handling for Flex pricing
            if (DeviceSession.IsFlexDevice(side))
            {
                // Only flex devices with an ActiveProduct get a price point. Device information is
                // built from the active product through GetDeviceInfoFromActiveProduct.
                if (Session.GetActiveProduct(side) is ActiveProduct activeProduct)
                {
                    IDeviceInformation deviceInformation = ConnectionHandler.GetDeviceInfoFromActiveProduct(activeProduct);
                    await DeviceSession.SetPricePointForFlexDevice(side, deviceInformation);
                }
            }
        }

        /// <summary>
        /// Public entry for receiver data, split per side like the helpers above. Each connected
        /// side that supports detectable receivers gets its receiver data written. Blending logging
        /// data is collected first only when the MarieReceiverSaveBlendingdataJallerix preference
        /// is true and the session allows MaRIE features for that side.
        /// </summary>
        public async Task SetMaRIEBlendingFeaturesAndDetectableReceiverDataOnDevice(EarSide side)
        {
            if (side.IsBinaural())
            {
                await SetMaRIEBlendingFeaturesAndDetectableReceiverDataOnDevice(EarSide.Right);
                await SetMaRIEBlendingFeaturesAndDetectableReceiverDataOnDevice(EarSide.Left);
                return;
            }
            if (!side.IsMonaural())
            {
                return;
            }
            var ap = Session.GetActiveProduct(side);
            if (ap == null || !ap.IsConnected)
            {
                return;
            }
            if (ap.IsDetectableReceiverSupported)
            {
                if (_PreferenceService?.GetValue<bool>("MarieReceiverSaveBlendingdataJallerix") == true && SessionHandler.UseMaRIEFeaturesAndRestrictionsForSide(side))
                {
                    SetMaRIEBlendingFeatures(ap as ActiveProduct);
                }
                await SetDetectableReceiverDataOnDevice(side, ap);
            }
        }
        /// <summary>
        /// Writes the session's current receiver data as both FittedReceiverData and
        /// AcceptedReceiverData, then hands it to the device session, so the two properties start
        /// out equal. A missing receiver entry passes null through all three writes.
        /// </summary>
        private async Task SetDetectableReceiverDataOnDevice(EarSide side, IActiveProduct ap)
        {
            if (ap != null && ap.IsConnected && ap.IsDetectableReceiverSupported)
            {
                //QOCDES-11710: ExpectRatatosk receiver data affects to first fit calculate after restart
                //Current, manual fitonline objective is to make ExpectRatatosk data is equal AcceptedRatatosk data in begin.
                var currentReceiverData = SessionHandler?.GetReceiverData(side)?.CurrentReceiverData;
                SetInstrumentFeature(side, "FittedReceiverData", currentReceiverData);
                SetInstrumentFeature(side, "AcceptedReceiverData", currentReceiverData);

                await DeviceSession.SetDetectableReceiverData(side, currentReceiverData);
            }
        }
        private void SetAnalogFeatures(EarSide side, IActiveProduct ap)
        {
            // Only connected non-wireless products are updated; the flag is true only when both
            // the ANALOG and ANALOG3 options are present.
            if (ap != null && ap.IsConnected && !ap.IsWireless)
            {
                DeviceSession.UpdateAnalogVCOsParams(side, ap.HasDeviceOption(DeviceOptions.ANALOG) && ap.HasDeviceOption(DeviceOptions.ANALOG3));
            }
        }
        /// <summary>
        /// Runs only for wireless products that are MFi-capable or BLE devices. Brand, assist-app
        /// values, standard features and remote flags are written on every save. Partner ids and
        /// bimodal pairing are cleared only when both sides are connected. First name, the
        /// IphoneGainHandler flag and accessories are skipped on a device reset.
        /// </summary>
        private async Task SetBlePropertiesInDevice(EarSide side, bool isResetDevice, IActiveProduct ap, bool setDate = true)
        {
            /*
                 BLE specific properties:
                 * Brand
                 * Last fitted Id
                 * Earpiece length
                 * Dome size
             */ 
            if(ap.IsWireless)
            {
                if (ap.ProductStore.IsMFISupported || DeviceSession.IsBLEDevice(side))
                {
                    DeviceSession.LogLastFittedID(side, "SetBlePropertiesInDevice");
                    SetBrandNameToGatt(ap.EarSide);

                    DeviceSession.LogLastFittedID(side, "SetBlePropertiesInDevice");
                    PreWriteAssistAppValues(side, isResetDevice, setDate);

                    DeviceSession.LogLastFittedID(side, "SetBlePropertiesInDevice");
                    
                    SetupGattPropertiesForStandardFeatures(side);

                    DeviceSession.LogLastFittedID(side, "SetBlePropertiesInDevice");
                    
                    SetUpRemoteCtrlFlagsInGatt(side);
                    
                    //Not cleared Callano constants can make memory issue. Using ClearLeaIdsInGatt and ClearBimodalPairing are already done in ConnectionHandler.
                    //To reducing memory issue, safer to clear callano gatt and binaural disconnected flags at the end process.
                    
                    //SWAT-7931: Callano Information will be also saved for new pair devices solution.
                    //E2E Sides disconnected flags will be also removed for new pair device solution.
                    if (DeviceConnection.ConnectedSide.IsBinaural())
                    {
                        DeviceSession.LogLastFittedID(side, "SetBlePropertiesInDevice");
                        DevicePrograms.ClearLeaIdsInGatt(side);
                        DevicePrograms.ClearBimodalPairing(side);
                    }

                    // Reset in Device if a reset is being performed from the Fitting Software
                    if (!isResetDevice)
                    {
                        // QCODES-5758-18690- Bug fix to update the first name also
                        DeviceSession.LogLastFittedID(side, "SetBlePropertiesInDevice");
                        SetDevicePatientFirstName(side);

                        DeviceSession.LogLastFittedID(side, "SetBlePropertiesInDevice");
                        SetIphoneGainEnabled(side, true);

                        DeviceSession.LogLastFittedID(side, "SetBlePropertiesInDevice");
                        await WriteBLEAccessories(side).ConfigureAwait(true);
                    }
                    DeviceSession.LogLastFittedID(side, "SetBlePropertiesInDevice");
                }
            }
        }

        /// <summary>
        /// Records the device's current Satisfy.Progress in the session before committing. It
        /// defaults to -1 when Satisfy is off, the property is missing, or the side is neither left
        /// nor right. The value is unboxed with (int?), so the property must hold an int or null.
        /// </summary>
        private async Task SetSatisfyProgressAsync(IActiveProduct ap)
        {
            if(SatisfyHandler == null)
            {
                return;
            }

            var satisfyProgress = -1;
            if (ap.IsSatisfyEnabled)
            {
                //QOCDES-12323 Reset persisted Satisfy value on HI before calling CommitProgressOnInstrumentAsync to cache key value.
                //In case that a new reset flow is added in AND/IOS side, we will reset this key value on the above reset flow
                //But in case the new reset flows are not added in AND/IOS side, we can reset it here instead.
                //By using this persisted Satisfy value to mappings between HI and configuration file, at the end of satisfy use case,
                //the new fitting should have same value as HI including in swapping case
                //But for sudden power off case, as can not reset this Satisfy attribute on HI, As the wanted behavior similar to QOCDES-12282, 
                //the new fitting will have the saved value and updated value
                if (ap.EarSide == EarSide.Right)
                {
                    satisfyProgress = (int?)GetInstrumentFeature(EarSide.Right, "Satisfy.Progress") ?? -1;
                }
                else if (ap.EarSide == EarSide.Left)
                {
                    satisfyProgress = (int?)GetInstrumentFeature(EarSide.Left, "Satisfy.Progress") ?? -1;
                }
            }
            // Stored even when it is -1, so a disabled Satisfy overwrites any earlier saved
            // progress for that side.
            if (ap.EarSide == EarSide.Right)
            {
                SessionHandler.SavedRightSatisfyProgress = satisfyProgress;
            }
            else if (ap.EarSide == EarSide.Left)
            {
                SessionHandler.SavedLeftSatisfyProgress = satisfyProgress;
            }
            // Runs after the progress is read and before DataLogging.PersistData is set; the
            // persist flag must follow the commit.
            await SatisfyHandler.CommitProgressOnInstrumentAsync(ap.EarSide, reloadDataLogging: false, commitDataLogging: true).ConfigureAwait(false);

            // QCODES-9086 - Need to commit after saving to infospace instead of before. This date is used for preferred contour - Satisfy tab. 
            SetInstrumentFeature(ap.EarSide, "DataLogging.PersistData", true);
        }

        internal async Task ResetAdl(EarSide side, bool resetDevice)
        {
            // The session ADL must be the concrete ADL type; any other implementation, or a null,
            // makes the method do nothing.
            var activeProduct = side == EarSide.Right ? Session.RightADL as ADL : Session.LeftADL as ADL;
            if (activeProduct != null)
            {
                // ADL is reset in Standard or On mode, or on any device reset. Mode becomes Off
                // only from Standard or on a device reset, so On stays On and Off is never changed
                // here.
                if (activeProduct.Mode == ADLMode.Standard || activeProduct.Mode == ADLMode.On || resetDevice == true)
                {
                    // ResetDate is taken in local time; SetInfoSpaceData later copies it into the
                    // info-space as ADLResetDate.
                    activeProduct.ResetDate = DateTime.Now;
                    await DeviceSession.ResetAdl(side, resetBassOnly: false).ConfigureAwait(false);
                    // if RESET_ADL, then reset state on _deviceBeingProcessed but only if device is in STANDARD or ON. 
                    // If device is in OFF do not change.
                    // if CLEANUP, do not change device state
                    if (activeProduct.Mode == ADLMode.Standard || resetDevice == true)
                    {
                        activeProduct.Mode = ADLMode.Off;
                    }
                }
                else
                {
                    // In any other mode without a device reset, the device ADL is still reset when
                    // ResetMode is All, but Mode and ResetDate are left unchanged.
                    if (activeProduct.ResetMode == ADLResetMode.All)
                    {
                        await DeviceSession.ResetAdl(side, resetBassOnly: false).ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Only binaural sessions are touched. With ear-to-ear enabled, the BLE E2E modes are
        /// aligned. Otherwise E2E properties are disabled on both sides, unless the fitting is
        /// third-party CROS, which instead gets the mirror service enabled.
        /// </summary>
        private void SetUpEar2EarFeatures()
        {
            if (Session.IsBinaural)
            {
                if (Session.IsEarToEarEnabled)
                {
                    CheckAndSetUpBleRunningMode();
                }
                else if (Session.FittingType != FittingTypes.ThirdPartyCros)
                {
                    // It should not affect the E2ECros feature.
                    DisableE2EProperties();
                }

                if(Session.FittingType == FittingTypes.ThirdPartyCros)
                {
                    DeviceSession.EnableE2EMirrorServiceforCROS(EarSide.None);
                }
            }
        }

        private void DisableE2EProperties()
        {
            DeviceSession.DisableE2EProperties(EarSide.Left);
            DeviceSession.DisableE2EProperties(EarSide.Right);
        }

        /// <summary>
        /// Works only for a side that has an ActiveProduct but is not connected, is MFi or BLE, and
        /// has both a serial number and a device ID. The shared both-side steps in the middle
        /// (ear-to-ear, bimodal, LED and so on) run once for every side that qualifies.
        /// </summary>
        private async  Task DoFinalProgrammingOfflineAsync(EarSide side)
        {
            if (!DeviceConnection.ConnectedSide.ContainsSide(side))
            {
                var ap = Session.GetActiveProduct(side) as ActiveProduct;
                if (ap != null)
                {
                    if (ap.ProductStore.IsMFISupported || DeviceSession.IsBLEDevice(side))
                    {
                        if (!string.IsNullOrEmpty(ap.SerialNumber) && !string.IsNullOrEmpty(ap.DeviceIDWithVersion))
                        {
                            // Programs are marked online while the info-space and GATT values are
                            // staged. They are marked offline again only after the fitting block
                            // has been generated from this data.
                            DevicePrograms.MarkProgramsPresetModeOnLine(side, false);

                            DeviceInfoSpace.Reset(side);
                            SetInfoSpaceData(ap);
                            PreWriteAssistAppValues(side, false);
                            SetupGattPropertiesForStandardFeatures(side);

                            SetDevicePatientFirstName(side);
                            SetIphoneGainEnabled(side, true);
                            SetUpRemoteCtrlFlagsInGatt(side);

                            await SetFittingData(ap);

                            SetDAIPresetNumber(ap);
                            SetUpEar2EarFeatures();
                            SetBimodalPairingState();

                            await DefeatureAutoPhonePresetIfNeeded();
                            SetLEDLightPatternOnDevices();
                            SetAccelerometerOptionsOnDevices();
                            SetHandsFreeEnableFlagOnDevices();
                            SetBleAudioEnableFlagOnDevices();

                            // Stored partner pairing info is written back to GATT only when
                            // present, together with the modified own id.
                            if (string.IsNullOrEmpty(ap.CallanoPairingInfo) == false)
                            {
                                DevicePrograms.UpdateLeaOtherIdInGatt(ap.EarSide, ap.CallanoPairingInfo, ap.CallanoModifiedOwnId);
                            }
                            IDeviceInformation deviceInformation = ConnectionHandler.GetDeviceInfoFromActiveProduct(ap);
                            var optionsOnDevice = (short)ap.ProductStore.OptionsOnDevice;
                            var customerCode = (short)ap.ProductStore.CustomerCode;

                            DeviceSession.UpdateMiniIdentificationDataOffline(ap.EarSide, deviceInformation, Session.Brand, optionsOnDevice, customerCode);

                            //Generate fitting session block with new data
                            const bool generateMarkedBlock = true;
                            // Unlike PostWriteHI, the block here is created in the offline mode
                            // with the marked flag set. It is cached per side only for the
                            // concrete session handler.
                            var fittingBlock = await DeviceSession.CreateFittingBlock(side, true, generateMarkedBlock).ConfigureAwait(false);
                            DevicePrograms.MarkProgramsPresetModeOffline(side);

                            if (SessionHandler is FittingAPISessionPropertiesHandler)
                            {
                                ((FittingAPISessionPropertiesHandler)SessionHandler).SetFittingBlockCache(side, fittingBlock);
                            }

                            CyveZoLogger.Instance.Log($"RFU({side.ToString()})={DevicePrograms.GetRFUEnabledFromGatt(side)}", Category.FittingSession);
                        }
                    }
                }
            }
        }

        private async Task SetFittingData(IActiveProduct ap, bool setDate = true)
        {
            if (!(ap is ActiveProduct activeProduct))
            {
                return;
            }

            // With an accessory list present, a wireless product whose list is not exactly three
            // entries first has all three flags switched off. Each listed program with index 5, 6
            // or 7 then switches its own flag on. For example, programs 5 and 7 give AutoPhone and
            // BTB on and SAS off. With no list, all three are set off.
            if (activeProduct.AccessoryPrograms != null && activeProduct.AccessoryPrograms.Count > 0)
            {
                // In wireless, bydefault 3 programs - AP, SAS, BTB are set in Ratatosk. Hence resetting the conditions
                if (activeProduct.IsWireless && activeProduct.AccessoryPrograms.Count != ACCESSORY_PROGRAM_COUNT_WIRELESS)
                {
                    // Set the bydefault enbale disable value, if the program list count does not match 3.
                    // Only saving SAS and BTB presets to persist enable/disable status.
                    SetAccessoryProgramProperties(activeProduct.EarSide, false);
                }
                activeProduct.AccessoryPrograms.ForEach(program => SetAccessoryProgramProperties(activeProduct.EarSide, program));
            }
            else
            {
                SetAccessoryProgramProperties(activeProduct.EarSide, false);
            }

            if (activeProduct.IsWireless)
            {
                // Display names are written for every program of a wireless product, one program
                // at a time.
                await activeProduct.AllPrograms.ForEachAsync(async program => await SetRemoteControlDisplayNames(activeProduct.EarSide, program as Program));
            }

            if (!activeProduct.ProductStore.IsLedSupported)
            {
                // LED controls are disabled when the product has no LED; products with LED support
                // are left as they are.
                FeaturesHandler.EnableDisableLEDControls(ap.EarSide, false);
            }

            if (setDate)
            {
                // The modified date comes from the session save time, created now if absent, so
                // every side stamped in one save gets the same value.
                var timeStampSave = GetSessionTimeStampSave();
                DeviceSession.SetDateModified(activeProduct.EarSide, timeStampSave);
            }
        }

        /// <summary>
        /// Splits DisplayName on ';', lets SetUnusedProgramNameUponRatRequest fill blank slots,
        /// truncates each name and pads with "Unused" to write exactly three. For example,
        /// "Home;Work" with limit 4 and unused text "Free" gives Home, Work, Free. When the helper
        /// returns its all-null array, the first element is null and nothing is written. A failure
        /// while writing is logged, not rethrown.
        /// </summary>
        private async Task SetRemoteControlDisplayNames(EarSide side, Program program)
        {
            if (program != null)
            {
                var programName = program.DisplayName != null ? program.DisplayName : string.Empty;
                var programNameArray = programName.Split(new Char[] { ';' });

                programNameArray = SetUnusedProgramNameUponRatRequest(side, program, programNameArray); //Overwrite unused program with helpful text if needed (Set via Ratatosk)

                if (programNameArray != null && programNameArray.Length > 0 && programNameArray[0] != null)
                {
                    // A name at or above ProgramDisplayNameLength is cut to exactly that length;
                    // shorter names pass through unchanged.
                    var bufferProgramNameArray = programNameArray.Select(p => p.Length >= program.ProgramDisplayNameLength ?
                                                                    p.Substring(0, program.ProgramDisplayNameLength) : p).ToList();
                    // Ensure to populate list with 3 items (up to max strings supporting - so collection indexing always holds)
                    bufferProgramNameArray.AddRange(new string[] { "Unused", "Unused", "Unused" });
                    try
                    {
                        await FeaturesHandler.SetFeatureOnProgram(side, program.ProgramIndex, "ProgramName", bufferProgramNameArray.Take(3).ToArray());
                    }
                    catch
                    {
                        var debugMessage = ">>> Debug Exception: Fix this! Unable to set program name to ";
                        // Debug output, to identify abused strings (and fix in options xml file)
                        if (bufferProgramNameArray.Count >= 3)
                        {
                            debugMessage += bufferProgramNameArray[0] + ", ";
                            debugMessage += bufferProgramNameArray[1] + ", ";
                            debugMessage += bufferProgramNameArray[2];
                        }
                        CyveZoLogger.Instance.Log(debugMessage, Category.FittingSession);
                    }
                }
            }
        }

        private void CheckAndSetUpBleRunningMode()
        {
            // Acts only when both sides are BLE devices and both expose Os.IsE2EBLEModeEnabled.
            // Matching values are left alone, while a mismatch sets both to true, never both to
            // false. The values are cast to bool, so they must be boxed booleans.
            if (DeviceSession.IsBLEDevice(EarSide.Right) && DeviceSession.IsBLEDevice(EarSide.Left))
            {
                //Check if E2E modes are synced if they are don't bother doing anything
                //checks right first because this is the mainside
                var rightBleModeProperty = DevicePrograms.GetMainProgram(EarSide.Right).GetProperty("Os.IsE2EBLEModeEnabled");
                var leftBleModeProperty = DevicePrograms.GetMainProgram(EarSide.Left).GetProperty("Os.IsE2EBLEModeEnabled");

                if ((rightBleModeProperty != null) && (leftBleModeProperty != null))
                {
                    var rightModeSynced = (bool) rightBleModeProperty.Get();
                    var leftModeSynced = (bool) leftBleModeProperty.Get();

                    if (rightModeSynced != leftModeSynced)
                    {
                        rightBleModeProperty.Set(true);
                        leftBleModeProperty.Set(true);
                    }
                }
            }
        }

        private async Task WriteBLEAccessories(EarSide side)
        {
            //Only write accessories if this is TwoStep. One step flow already programs accessories on ratatosk pairing success. QCODES-8735
            if ((DeviceManager.Get<IDeviceSession>().IsBLEDevice(side)) && (Session.Accessories != null) && (Session.Accessories.Count > 0))
            {
                DeviceSession.LogLastFittedID(side, "WriteBLEAccessories");
                DeviceAccessories.LogPairingTable(side, "caller = Write BLE Accessoriesd BEFORE SET Accessories");

                await DeviceAccessories.SetAccessories(Session.Accessories.Where(acc => acc.IsSupported)).ConfigureAwait(true);

                DeviceSession.LogLastFittedID(side, "WriteBLEAccessories");
                DeviceAccessories.LogPairingTable(side, "WriteBLEAccessories");
            }
        }

        private void SetVolumeButtonThresoldToMinimum(IActiveProduct ap)
        {
            if (ap != null)
            {
                // The volume-button threshold is updated only for a known form factor that has the
                // ANALOG option.
                if (ap.ProductStore.AidType != FormFactor.Unknown && ap.HasDeviceOption(DeviceOptions.ANALOG))
                {
                    DeviceSession.UpdateVCButtonThresoldOsParams(ap.EarSide);
                }
            }
        }

        private void PreWriteAssistAppAudiogramValues(EarSide side, bool isReset)
        {
        }

        private void PreWriteAssistAppValues(EarSide side, bool isReset, bool setDate = true)
        {
            // Only BLE devices get assist-app values. The fitting ID is written only when setDate
            // is true, so saves with preserved fresh state or without lock data leave the device's
            // LastFittedID as it was.
            if (DeviceSession.IsBLEDevice(side))
            {
                PreWriteAssistAppEarPieceInformation(side, isReset);
                if (setDate)
                {
                    SetInstrumentFeature(side, BLE_FEATURE_ID_LAST_FITTED_ID, _LastFittingID);
                }
            }
        }

        private void PreWriteAssistAppEarPieceInformation(EarSide side, bool isReset)
        {
            // Tube length and dome size are written only for a normal save of a connected product
            // with features. Each starts at 255 and is replaced when a RatatoskID exists. A
            // non-numeric or out-of-range id makes TryParse yield 0, not 255. On a reset nothing
            // is written.
            byte tubeLengthValue = 255;
            byte domeSizeValue = 255;
            var activeProduct = Session.GetActiveProduct(side) as ActiveProduct;
            if (!isReset && activeProduct != null && activeProduct.IsConnected && activeProduct.Features != null)
            {
                var tube = activeProduct.TubeFeatureValue;
                if (tube != null && !string.IsNullOrEmpty(tube.RatatoskID))
                {
                    byte.TryParse(tube.RatatoskID, out byte parsedValue);
                    tubeLengthValue = parsedValue;
                }
                var dome = activeProduct.DomeValue;
                if (dome != null && !string.IsNullOrEmpty(dome.RatatoskID))
                {
                    byte.TryParse(dome.RatatoskID, out byte parsedValue);
                    domeSizeValue = parsedValue;
                }
                SetInstrumentFeature(side, BLE_FEATURE_ID_EARCONFIG_TUBELENGTH, tubeLengthValue);
                SetInstrumentFeature(side, BLE_FEATURE_ID_EARCONFIG_DOMESIZE, domeSizeValue);
            }
        }
        /// <summary>
        /// Sets the Patient First Name to Streaming Profile and to the connected HI. BLE-151.
        /// </summary>
        /// <param name="side"></param>
        public void SetDevicePatientFirstName(EarSide side)
        {
            if (DeviceSession.IsBLEDevice(side))
            {
                var hiFirstName = ReadDevicePatientFirstName(side);
                
                // Written only when the device value differs from the patient's raw first name and
                // a patient exists. A name of "-" becomes empty, which ValidateAndReturnName
                // replaces with the fallback string.
                if((Session.Patient != null) && (hiFirstName != Session.Patient.FirstName))
                {
                    //QOCDES-989 - Used to write default name if first name is empty at jallerix
                    //Once applied first name will be set name
                    //BUG: Once first name is set made empty at jallerix then writes default name again 

                    // QCODES-989: if patient.first name is empty** use default Strings.HEARING_INSTRUMENT
                    string firstName = Session.Patient.FirstName == "-" ? string.Empty : Session.Patient.FirstName;

                    //We save trimmed name at jallerix end. sanity check is needed at Hearing Aid end as device is distorting at firmware end
                    var validatedName = ValidateAndReturnName(firstName);

                    // Set into main program property
                    SetInstrumentFeature(side, BLE_FEATURE_ID_PATIENTNAME, validatedName);
                }
            }
        }
        /// <summary>
        /// QCODES-5781 Sets Iphone gain enabled or disabled
        /// </summary>
        /// <param name="side">Side</param>
        /// <param name="enabled_disabled">true/false</param>
        public void SetIphoneGainEnabled(EarSide side, bool enabled_disabled)
        {
            
            // Only wireless ActiveProducts are considered. The property is read first, so products
            // that do not expose it are never written.
            if (Session.GetActiveProduct(side) is ActiveProduct activeProduct && (activeProduct.IsWireless))
            {
                // QCODES-5781 - fix for Sharp Edges/SMPH Crash on customer aids. set only if exists.
                if (GetInstrumentFeature(side, IPHONE_GAIN_ENABLED_FEATURE_ID) != null)
                {
                    SetInstrumentFeature(side, IPHONE_GAIN_ENABLED_FEATURE_ID, enabled_disabled);
                }
            }
        }
        /// <summary>
        /// Read the Patient First Name.
        /// </summary>
        /// <param name="side"></param>
        /// <returns>string</returns>
        private string ReadDevicePatientFirstName(EarSide side)
        {
            var firstName=string.Empty;
            if (DeviceSession.IsBLEDevice(side))
            {
                firstName = GetInstrumentFeature(side, BLE_FEATURE_ID_PATIENTNAME) as string;                    
            }
            return firstName;
        }
        /// <summary>
        /// Returns null when the main program lacks the property; SetIphoneGainEnabled uses that
        /// null as "not supported".
        /// </summary>
        public object GetInstrumentFeature(EarSide side, string featureId)
        {
            object returnValue = null;
            var propertyWrapper = DevicePrograms.GetMainProgram(side);
            if (propertyWrapper.PropertyExist(featureId))
            {
                returnValue = propertyWrapper.GetProperty(featureId).Get();
            }
            return returnValue;
        }

        /// <summary>
        /// Tries up to three forms and keeps the first that ByteString accepts within
        /// _FIRST_NAME_LENGTH. These are the first format string, then the single-line format, then
        /// the single-line format with the name shortened by TruncateFirstName. An empty name is
        /// first replaced by the fallback string, and all three strings come from the string
        /// service by id.
        /// </summary>
        private string ValidateAndReturnName(string name)
        {
            // need to make sure first name string will fit into the byte count matrix
            var formatString = GetStringValueByID("7812");
            var formatStringSingleLine = GetStringValueByID("7813");
            var fallBackName = GetStringValueByID("7529");
            //QOCDES-989
            //fallback is used to set fall back first name for HI if first name is not set at JALLERIX
            if (string.IsNullOrEmpty(name))
            {
                name = fallBackName;
            }
            string formattedPatientName = string.Format(formatString, name);
            if (!ByteString.IsStringWithinByteLimit(formattedPatientName, _FIRST_NAME_LENGTH, -1))
            {
                formattedPatientName = string.Format(formatStringSingleLine, name);
                if (!ByteString.IsStringWithinByteLimit(formattedPatientName, _FIRST_NAME_LENGTH, -1))
                {
                    formattedPatientName = string.Format(formatStringSingleLine, TruncateFirstName(name, formatStringSingleLine));
                }
            }
            return formattedPatientName;
        }

        /// <summary>
        /// Removes the first "{0}" from the format, counts the remaining UTF-8 bytes and gives the
        /// rest of the 22-byte budget to the name. For example, a format of "Hi {0}!" leaves "Hi
        /// !", 4 bytes, so up to 18 bytes of name are kept, as sized by
        /// GetMaxStringLengthWithinLimit.
        /// </summary>
        private string TruncateFirstName(string patientName, string formatString)
        {
            string formatStringWithoutFormatArgument = formatString;
            int index = formatString.IndexOf(FORMAT_ARGUMENT_STRING);
            if (index >= 0)
            {
                formatStringWithoutFormatArgument = formatString.Remove(index, FORMAT_ARGUMENT_STRING.Length);
            }

            // make sure that format string without argument is less than max size
            int formatStringByteCount = Encoding.UTF8.GetByteCount(formatStringWithoutFormatArgument);
            int requiredLength = _FIRST_NAME_LENGTH - formatStringByteCount;
            int maxStringLengthWithinLimit = ByteString.GetMaxStringLengthWithinLimit(patientName, requiredLength, -1);

            return patientName.Substring(0, maxStringLengthWithinLimit);
        }

        private string GetStringValueByID(string id)
        {
            return (this.Session).ConfigMan.StrServiceManager.GetStringValueByID(id);
        }

        /// <summary>
        /// Clears one side's stored fitting data for a device reset. The pin code and period go to
        /// 0, SNR and WRS to NaN, and the audiogram metadata and fitting type to unknown. DFS data
        /// is cleared, and patient consent is restored to defaults. The audiogram itself is still
        /// taken from the session. Nothing happens without a serial number or info-space storage.
        /// </summary>
        private async Task ResetFittingData(IActiveProduct activeProduct)
        {
            if (activeProduct == null)
            {
                return;
            }

            string instrumentSerialNumber = activeProduct.SerialNumber;
            if (string.IsNullOrEmpty(instrumentSerialNumber))
            {
                return;
            }

            var infoSpaceStorage = DeviceInfoSpace.GetInfoSpaceDataStorage(activeProduct.EarSide);
            if (infoSpaceStorage == null)
            {
                return;
            }

            infoSpaceStorage.PinCode = 0;
            infoSpaceStorage.PinCodePeriod = 0;
            infoSpaceStorage.SNR = double.NaN;
            infoSpaceStorage.WRS = double.NaN;
            infoSpaceStorage.Audiogram = (IAudiogram)(this.Session).Audiograms[activeProduct.EarSide];
            await DeviceManager.Get<CyveZo.Fuse2.DeviceAccessLayer.Interfaces.IDeviceDfs>().ClearDFSAsync(activeProduct.EarSide);
            infoSpaceStorage.AudiogramTransducer = Transducer.Unknown;
            infoSpaceStorage.AudiogramMeasuredIn = AudiometricMeasurement.Unknown;
            infoSpaceStorage.AudiogramMeasurementMethod = MeasurementMethod.Undefined;
            infoSpaceStorage.FittingType = FittingTypes.Undefined;
            var patientConsentStorage = DevicePatientConsent.GetPatientConsentDataStorage(activeProduct.EarSide);
            if (patientConsentStorage != null)
            {
                patientConsentStorage.ResetToDefault();
            }

            // QOCDES-12546
            //DateStampAtSave is used to track restore status at when Fitting SW tries to connect the HI and assess the case of factory reset HI aid
            // In factory reset case, it stored with a DateTimeOffset.MinValue value
            // In most of the cases factory reset has no impact on the user experince as it also follows the same process as the other fitting
            // However the problem occurs when a factory reset is invoked just after the final programming of pairing status is done
            // Do not update the data set reference time here.
            DeviceSession.SetDateModified(activeProduct.EarSide, DateTimeOffset.MinValue);
        }

        /// <summary>
        /// Synchronizes standard features for each available program in index order, then for
        /// accessory programs when the product has an algorithm package and is not legacy. The DNR
        /// flag is computed only in a binaural session with DNR support and only for environment id
        /// 15; every other program passes false.
        /// </summary>
        private void SetupGattPropertiesForStandardFeatures(EarSide side)
        {
            if (side.IsMonaural())
            {
                var ap = Session.GetActiveProduct(side) as ActiveProduct;

                if (ap != null)
                {
                    bool syncDNRByBothEnvId = SessionHandler.IsBinaural && ap.ProductStore.IsDNRSupported;

                    foreach (var program in ap.AvailablePrograms.OrderBy(pr => pr.ProgramIndex))
                    {
                        var hasDNRFeature = syncDNRByBothEnvId && program?.EnvironmentId == 15 ? SpeechInNoiseConverterHandler.HasDNRFeatureSet((IProgram)program) : false;

                        DevicePrograms.SyncronizeGNStandardFeatures(side, program.ProgramIndex, program.EnvironmentId,  hasDNRFeature);
                    }

                    if (ap.ProductStore.AlgoPackage > 0 && !ap.ProductStore.IsLegacy)
                    {
                        foreach (var program in ap.AccessoryPrograms)
                        {
                            DevicePrograms.SyncronizeGNStandardFeatures(side, program.ProgramIndex, program.EnvironmentId);
                        }
                    }
                }
            }
        }

        private void SetUpRemoteCtrlFlagsInGatt(EarSide side)
        {
            // Nothing is logged or written without a patient, and nothing is written without a
            // product store.
            if (Session.Patient != null)
            {
                LogRFTFlags();

                var product = Session.GetActiveProduct(side)?.ProductStore;
                if(product != null)
                {
                    // Remote firmware update needs both patient permission and product support.
                    // Remote fine tuning needs both session permission and product support. The
                    // two flags are written together in one call.
                    var sessionRFUFlag = (Session.Patient.AllowRemoteFirmwareUpdate && product.IsRFUSupported);

                    var sessionRFTFlag = (SessionHandler.IsRftServiceAllowed() && product.IsRFTSupported);
                    
                    DevicePrograms.UpdateRemoteCtrlFlagsEnabledInGatt(side, sessionRFUFlag, sessionRFTFlag);
                    CyveZoLogger.Instance.Log($"DevicePrograms.UpdateRemoteCtrlFlagsEnabledInGatt({side}, sessionRFUFlag:{sessionRFUFlag}, sessionRFTFlag:{sessionRFTFlag})",Category.FittingSession);
                }
            }
        }

        /// <summary>
        /// Diagnostic only. It gathers the remote-services config flag and two preferences into one
        /// log entry; any exception is logged and swallowed so the save carries on.
        /// </summary>
        private void LogRFTFlags()
        {
            try
            {
                StringBuilder logBuilder = new StringBuilder();
                logBuilder.AppendLine("Saving RFT Service Flags...");
                CyveZo.Fuse3.Configuration.Interfaces.IConfigMan configMan = this.Session?.ConfigMan;

                bool? jallerixFlag = configMan?.AllowRemoteServices();

                logBuilder.AppendLine($"{nameof(CyveZo.Fuse3.Configuration.Interfaces.IConfigMan.AllowRemoteServices)}: {jallerixFlag ?? false}");

                Preference remoteFineTunePref = _PreferenceService?.GetPreference("RemoteFineTune");

                if (remoteFineTunePref != null)
                {
                    logBuilder.AppendLine($"{"RemoteFineTune"} => Current value: {remoteFineTunePref.Value ?? "N/A"}; Default value: {remoteFineTunePref.Value ?? "N/A"};");
                }
                else
                {
                    logBuilder.AppendLine("RemoteFineTune Value not found.");
                }

                Preference patientFineTuneInitialStatus = _PreferenceService?.GetPreference("PatientFineTuneInitialStatus");

                if(patientFineTuneInitialStatus != null)
                {
                    logBuilder.AppendFormat($"{"PatientFineTuneInitialStatus"} => Current value: {patientFineTuneInitialStatus.Value ?? "N/A"}; Default value: {patientFineTuneInitialStatus.Value ?? "N/A"};");
                }
                else
                {
                    logBuilder.AppendFormat("PatientFineTuneInitialStatus Value not found.");
                }

                CyveZoLogger.Instance.Log(logBuilder.ToString(), Category.FittingSession);
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }            
        }

        /// <summary>
        /// Convert the Foundation target gains to the format accepted by the Hearing Aid (10dB increments ranging from 0dB to 90dB).
        /// All values extracted in this method will be written to the Hearing Aid, with a default value of 0. Hearing Aid will decide 
        /// when to use these values based on the FittedWithFoundation flag being set.
        /// </summary>
        /// <param name="ap">Hearing Aid product.</param>
        /// <returns>Serialized first fit gain offset collection.</returns>
        private byte[] SerializeFirstFitGainOffsets(ActiveProduct ap)
        {
            // Each program stores the "low input level", "medium input level" and "high input level" offsets, and the Hearing Aid will decide 
            // which offset to use based on the input level.
            // 7 programs, three values per program = 21 values (0 is default value if not provided by Foundation)
            var firstFitTargetGainOffsets = new byte[21];

            // A null product or a product without a fitting rule gets all 21 zeros.
            if (ap == null || ap.FittingRule == null)
            {
                return firstFitTargetGainOffsets;
            }

            foreach (var program in ap.AllPrograms)
            {
                // A program's three bytes are filled only when the fitting rule enables first-fit
                // offsets and all three curves are present; otherwise they stay 0. Only the 3000
                // Hz point of each curve is read.
                if (program.FirstFitGainOffsets != null && ap.FittingRule.UseFirstFitOffsets)
                {
                    var foundationLowInputLevelTargetGains = program.FirstFitGainOffsets.GetCurveByInputLevel(InputLevel.Soft) as DomainCurve;
                    var foundationMidInputLevelTargetGains = program.FirstFitGainOffsets.GetCurveByInputLevel(InputLevel.Medium) as DomainCurve;
                    var foundationHighInputLevelTargetGains = program.FirstFitGainOffsets.GetCurveByInputLevel(InputLevel.Loud) as DomainCurve;

                    if (foundationLowInputLevelTargetGains != null && foundationMidInputLevelTargetGains != null && foundationHighInputLevelTargetGains != null)
                    {
                        // The db values are being rounded up to the nearest multiple of 10 in the DB (which is done by the FW.
                        // The value saved to the Hearing Aid is the rounding limit from the FW (which is the value saved 
                        // in the DB plus 5). This is fixed and cannot be configured by customer options.
                        byte lowInputLevelProgramBaseOffset = (byte) (foundationLowInputLevelTargetGains[3000] + 5);
                        byte midInputLevelProgramBaseOffset = (byte) (foundationMidInputLevelTargetGains[3000] + 5);
                        byte highInputLevelProgramBaseOffset = (byte) (foundationHighInputLevelTargetGains[3000] + 5);

                        // each program has 3 offsets (low, mid, high input levels), so multiply the index by 3
                        // to calculate the array index and assign the offset values.
                        var programFirstFitGainOffsetIndex = (program.ProgramIndex - 1) * 3;

                        firstFitTargetGainOffsets[programFirstFitGainOffsetIndex] = lowInputLevelProgramBaseOffset;
                        firstFitTargetGainOffsets[programFirstFitGainOffsetIndex + 1] = midInputLevelProgramBaseOffset;
                        firstFitTargetGainOffsets[programFirstFitGainOffsetIndex + 2] = highInputLevelProgramBaseOffset;
                    }
                }
            }

            return firstFitTargetGainOffsets;
        }

        /// <summary>
        /// HcpIdType is Guid when HcpUserId parses as a GUID and HexString for anything else,
        /// including null. Patient fields come from SessionHandler.Patient. A side without consent
        /// storage is logged and skipped.
        /// </summary>
        private void SetPatientConsentData(IActiveProduct ap)
        {
            var activeProduct = ap as ActiveProduct;

            if (activeProduct == null)
            {
                return;
            }

            var patientConsentStorage = DevicePatientConsent.GetPatientConsentDataStorage(ap.EarSide);
            if (patientConsentStorage == null)
            {
                CyveZoLogger.Instance.Log($"Unable to save patient consent data to {ap.EarSide} side!", Category.FittingSoftware);
                return;
            }
            
            Guid idType = Guid.Empty;
            patientConsentStorage.HcpIdType = Guid.TryParse(this.HcpUserId, out idType) ? HcpIdType.Guid : HcpIdType.HexString;
            patientConsentStorage.HcpId = HcpUserId;
            patientConsentStorage.StoreId = StoreId;
            patientConsentStorage.PatientGuid = SessionHandler.Patient.Guid.ToString();
            patientConsentStorage.CountryCode = CountryCode;
            patientConsentStorage.IsNoahPatient = SessionHandler.Patient.PatientType == PatientType.Noah;
            patientConsentStorage.JALLERIXPatientId = SessionHandler.Patient.PatientId.ToString();
            
            DevicePatientConsent.SetConsentData(ap.EarSide, patientConsentStorage);
        }

        private void SetInfoSpaceData(IActiveProduct ap, bool applyPreferences = true, bool saveLockUnlockData = true)
        {
            var activeProduct = ap as ActiveProduct;

            if (activeProduct == null)
            {
                return;
            }

            var infoSpaceStorage = DeviceInfoSpace.GetInfoSpaceDataStorage(activeProduct.EarSide);
            if (infoSpaceStorage == null)
            {
                return;
            }

            infoSpaceStorage.FittingRuleBase = (this.Session).TargetRule.GetBaseTypeEnum();
            short customFittingRule = 0;
            // A target-rule id that does not parse as a short is stored as 0.
            short.TryParse((this.Session).TargetRule.Id, out customFittingRule);
            infoSpaceStorage.FittingRuleCustom = customFittingRule;

            // Offsets are stored only for custom rules. A failure while reading them stores null
            // and is logged instead of aborting the save.
            if ((this.Session).TargetRule.IsCustom == true)
            {
                try
                {
                    infoSpaceStorage.CustomTargetOffsets = (this.Session).TargetRule.Offsets;
                }
                catch (Exception ex)
                {
                    infoSpaceStorage.CustomTargetOffsets = null;
                    CyveZoLogger.Instance.LogException(new Exception("write custom rule to infospace error." + ex));
                }
            }
            else
            {
                infoSpaceStorage.CustomTargetOffsets = null;
            }
            infoSpaceStorage.FittingRuleDepth = (this.Session).Depth;
            infoSpaceStorage.FittingRuleGender = (this.Session).NAL_NL2ParamGender;
            infoSpaceStorage.FittingRuleClientType = 0;
            infoSpaceStorage.FittingRuleTypeFitting = (this.Session).AidQuantity;
            infoSpaceStorage.FittingRuleTypeLimits = (this.Session).Limit;
            infoSpaceStorage.FittingRuleTypeMicDirection = (this.Session).MicDirection;
            infoSpaceStorage.FittingRuleTypeOrientation = (this.Session).Orientation;
            infoSpaceStorage.FittingRuleTypeChannel = (byte)(this.Session).Channels;

            // short.MinValue stands for an unknown age when the session has no patient.
            short iAgeInMonths = short.MinValue;
            if ((this.Session).Patient != null)
            {
                iAgeInMonths = (this.Session).Patient.AgeInMonths;
            }
            infoSpaceStorage.FittingRuleAgeinMonths = iAgeInMonths;

            infoSpaceStorage.PowerBands = SessionHandler.CurrentCurveConfiguration;
            infoSpaceStorage.NAL_LanguageOptions = (this.Session).LanguageOption;
            infoSpaceStorage.AudiogramMeasurementMethod = (this.Session).AudiogramMeasurementMethod;
            infoSpaceStorage.AudiogramTransducer = (this.Session).AudiogramTransducer;
            infoSpaceStorage.AudiogramMeasuredIn = (this.Session).AudiogramMeasuredIn;

            infoSpaceStorage.SatisfyEnabled = SatisfyHandler.IsSatisfyEnabled(activeProduct.EarSide);
            infoSpaceStorage.SatisfyPerDay = activeProduct.SatisfyPerDay;
            infoSpaceStorage.SatisfyDuration = activeProduct.SatisfyDurationPeriod;
            infoSpaceStorage.SatisfyDirection = (byte)activeProduct.SatisfyDirection;
            infoSpaceStorage.SatisfyGainPercentage = activeProduct.SatisfyGainPercentage;
            infoSpaceStorage.FittingType = (this.Session).FittingType;

            // The flat fitting and Cros fitting data stored in flash is independent, so storing Cros fitting types will not affect flat fitting.
            if (CrosHandler?.CrosBiCrosAvailable() == true)
            {
                infoSpaceStorage.CrosMode = activeProduct.CrosBiCrosMode;
                infoSpaceStorage.CrosBiCrosEnabled = (uint)activeProduct.CrosBiCrosMode != 0;
            }
            else
            {
                infoSpaceStorage.CrosMode = CrosBiCrosModes.Off;
                infoSpaceStorage.CrosBiCrosEnabled = false;
            }

            if (activeProduct.EarSide == EarSide.Left)
            {
                infoSpaceStorage.SpeechInNoiseEnabled = SpeechInNoiseConverterHandler.IsLeftSpeechInNoiseEnabled;
            }
            else if (activeProduct.EarSide == EarSide.Right)
            {
                infoSpaceStorage.SpeechInNoiseEnabled = SpeechInNoiseConverterHandler.IsRightSpeechInNoiseEnabled;
            }

            var adl = activeProduct.EarSide == EarSide.Right ? Session.RightADL : Session.LeftADL;
            if (adl != null)
            {
                infoSpaceStorage.ADLState = Convert.ToByte(adl.Mode);
                // An ADL whose ResetDate is at or below DateTime.MinValue gets the current time as
                // its stored reset date.
                if (adl.ResetDate.ToUniversalTime() <= DateTime.MinValue.ToUniversalTime())
                {
                    infoSpaceStorage.ADLResetDate = DateTimeOffset.Now;
                }
                else
                {
                    infoSpaceStorage.ADLResetDate = adl.ResetDate;
                }
            }

            if (saveLockUnlockData)
                SetLockUnlockState(activeProduct.EarSide, infoSpaceStorage);

            short pinCode = 0;
            byte pinCodePeriod = 0;
            //If this value is false to manually reset pincode fields.
            var usePinCodeSelected = _PreferenceService?.GetValue<bool>("UsePinCode") == true; 
            if (usePinCodeSelected && applyPreferences)
            {
                // get pinCode value and ensure proper range
                pinCode = _PreferenceService.GetValue<short>("PinCode");
                // get pinCodePeriod value and convert to the number format expected by the device 
                Preference pinCodePeriodPref = _PreferenceService.GetPreference("PinCodePeriod");

                if (pinCodePeriodPref?.Value != null)
                {
                    var pinCodePeriodPrefValue = pinCodePeriodPref.GetPreferenceValue();
                    // The period is the 1-based position of the chosen value in the preference's
                    // value list, so the first value becomes 1. A value missing from the list
                    // makes IndexOf return -1, which gives 0.
                    pinCodePeriod = (byte)(pinCodePeriodPref.Values.IndexOf(pinCodePeriodPrefValue) + 1);                    
                }
            }

            //If use pincode option is unselected then set pincode to zero. Ticket: QOCDESI-232.
            if (saveLockUnlockData && usePinCodeSelected)
            {
                SetPinCodeValues(activeProduct.EarSide, infoSpaceStorage, pinCode, pinCodePeriod);
            }

            if(usePinCodeSelected == false)
            {
                infoSpaceStorage.PinCode = pinCode;
                infoSpaceStorage.PinCodePeriod = pinCodePeriod;
            }            
            
            infoSpaceStorage.BinauralCorrection = (byte)0; // Do not use.
            infoSpaceStorage.SpeechTestReSult = 0; // Do not use.

            // NaN marks SNR and WRS as absent when there is no patient.
            var snr = double.NaN;
            var wrs = double.NaN;
            if ((this.Session).Patient != null)
            {
                snr = activeProduct.EarSide == EarSide.Right ? (this.Session).Patient.SNRRight : (this.Session).Patient.SNRLeft;
                wrs = activeProduct.EarSide == EarSide.Right ? (this.Session).Patient.WRNRight : (this.Session).Patient.WRNLeft;
            }

            infoSpaceStorage.SNR = snr;  // This is commonly used as a tested SNR value.
            infoSpaceStorage.WRS = wrs;  // This is commonly used as a tested wrs value.
            infoSpaceStorage.CircuitType = (byte)0; //Do not used.
            infoSpaceStorage.HiExperienceLevel = (this.Session).Patient.ExperienceLevel;
            infoSpaceStorage.UserExpLevel = (byte)0; // Do not used.

            infoSpaceStorage.ClientFittingMode = (this.Session).ClientFittingMode;

            infoSpaceStorage.Audiogram = (IAudiogram)(this.Session).Audiograms[activeProduct.EarSide];

            var remData = activeProduct.EarSide == EarSide.Left ? (this.Session).RECDLeft : (this.Session).RECDRight;
            // RECD and REUG are stored per side; SetInfoSpaceAndSessionWithRem does nothing for a
            // side without session data.
            SetInfoSpaceAndSessionWithRem(infoSpaceStorage, remData, CurveType.RECD);

            var reugData = activeProduct.EarSide == EarSide.Left ? (this.Session).REUGLeft : (this.Session).REUGRight;
            SetInfoSpaceAndSessionWithRem(infoSpaceStorage, reugData, CurveType.REUG);

            infoSpaceStorage.TargetPercentage = (this.Session).TargetPercentageValue;
            infoSpaceStorage.CouplerConfiguration = (this.Session).CouplerType;

            if (activeProduct.VentFeatureValue != null)
            {
                infoSpaceStorage.VentConfiguration = activeProduct.VentFeatureValue.RatatoskInfoSpaceValue;
            }
            infoSpaceStorage.FirstFitGainsOffsets = SerializeFirstFitGainOffsets(ap as ActiveProduct);

            // Program-level data is written for each available program, then for each accessory
            // program, keyed by program index.
            activeProduct.AvailablePrograms.ForEach(program => SetInfoSpaceDataProgramLevel(ap.EarSide, program, infoSpaceStorage.GetProgramLevelStorage(program.ProgramIndex)));

            // QCODES-3082
            if ((activeProduct.AccessoryPrograms != null) && (activeProduct.AccessoryPrograms.Count() > 0))
            {
                (ap as ActiveProduct).AccessoryPrograms.ForEach(program => SetInfoSpaceDataProgramLevel(ap.EarSide, program, infoSpaceStorage.GetProgramLevelStorage(program.ProgramIndex)));
            }

            infoSpaceStorage.UseGainClamping = Convert.ToByte((this.Session).UseGainClamping);
            infoSpaceStorage.StimulusType = (this.Session).StimulusType;
        }

        private void SetLockUnlockState(EarSide side,IInfoSpaceDataStorage infoSpaceDataStorage)
        {
            // Only when lock/unlock is supported. A missing lock count is stored as -1, and a
            // missing trial timestamp as DateTimeOffset.MinValue.
            if (LockUnlockHandler.IsLockUnlockSupported)
            {
                infoSpaceDataStorage.LockCount = LockUnlockHandler.GetLockCount(side) ?? (sbyte)-1;
                infoSpaceDataStorage.PinCodeTrialSavedDate = LockUnlockHandler.GetPinCodeTrialSavedTimestamp(side) ?? DateTimeOffset.MinValue;
            }
        }

        /// <summary>
        /// Checks are made in order. Unsupported, fresh and locked instruments take the given pin
        /// and period. An unlocked native instrument gets pin 0, with period 2 if LockCount is 2
        /// and 0 otherwise. Any other instrument keeps a stored pin of 0, or else takes the given
        /// pin with its period untouched. LockCount is the value SetLockUnlockState wrote just
        /// before.
        /// </summary>
        private void SetPinCodeValues(EarSide side, IInfoSpaceDataStorage infoSpaceDataStorage, short pinCode, byte pinCodePeriod)
        {
            if (!LockUnlockHandler.IsLockUnlockSupported)
            {
                infoSpaceDataStorage.PinCode = pinCode;
                infoSpaceDataStorage.PinCodePeriod = pinCodePeriod;
                return;
            }

            
            //Always populate PIN CODE attribute for native/shipped instruments as
            //1) every fresh new instruments must be shipped with PIN enable 
            //2) To skip wrong PIN fine tune check on native as a fail safe mechanism
            //Ref. QCODES-6077. Confirmation from FW team.

            if (LockUnlockHandler.IsInstrumentFreshForLockUnlock(side))
            {
                infoSpaceDataStorage.PinCode = pinCode;
                infoSpaceDataStorage.PinCodePeriod = pinCodePeriod;
                return;
            }
           
            if (LockUnlockHandler.IsInstrumentLocked(side))
            {
                //Set existing pin for locked instrument
                infoSpaceDataStorage.PinCode = pinCode;
                //QOCDES-12332 so that it will not unlock the instrument after programming
                infoSpaceDataStorage.PinCodePeriod = pinCodePeriod;
                return;
            }

            if (LockUnlockHandler.IsInstrumentNative(side) && !LockUnlockHandler.IsInstrumentLocked(side))
            {
                //Set empty pin for unlocked native instrument
                infoSpaceDataStorage.PinCode = 0;
                infoSpaceDataStorage.PinCodePeriod = (byte)(infoSpaceDataStorage.LockCount == 2 ? 2 : 0);
                return;
            }

            if (infoSpaceDataStorage.PinCode == 0)
            {
                return;//No further action needed
            }
            //For other cases
            infoSpaceDataStorage.PinCode = pinCode;
        }

        /// <summary>
        /// GetBytesForStorage adds 70 to every measured point before serialising, and the 70 is
        /// subtracted again below. The session data therefore ends with its original values: a
        /// point at 10 is serialised as 80 and returns to 10. Removing either half would leave the
        /// session curve shifted by 70.
        /// </summary>
        private void SetInfoSpaceAndSessionWithRem(IInfoSpaceDataStorage infoSpaceStorage, RealEarMeasurementData remData, CurveType curveType)
        {
            if (remData != null)
            {
                if (curveType == CurveType.RECD)
                {
                    infoSpaceStorage.RECD = new DomainCurve(curveType, GetBytesForStorage(remData));
                    infoSpaceStorage.UsingMeasuredRECDData = remData.UsingMeasured;
                    infoSpaceStorage.RecdTransducer = (byte)remData.Transducer;
                    // A creation date of DateTime.MinValue is stored as DateTimeOffset.MinValue.
                    infoSpaceStorage.RecdEntryDate = remData.CreationDate == DateTime.MinValue ? DateTimeOffset.MinValue : remData.CreationDate;
                }
                else
                {
                    infoSpaceStorage.REUG = new DomainCurve(curveType, GetBytesForStorage(remData));
                    infoSpaceStorage.UsingMeasuredREUGData = remData.UsingMeasured;
                    infoSpaceStorage.ReugTransducer = (byte)remData.Transducer;
                    infoSpaceStorage.ReugEntryDate = remData.CreationDate == DateTime.MinValue ? DateTimeOffset.MinValue : remData.CreationDate;
                }

                // Ratatosk expects the REM offset values to be normalized to the RETSPL so we need to subtract the RETSPL in order to send it correctly to the device.
                // This is the standard for the Noahlink driver and we now do the same for BLE.
                remData.Measured.CurvePoints.ToList().ForEach(c => c.Intensity -= 70);
            }
        }

        private byte[] GetBytesForStorage(RealEarMeasurementData remData)
        {
            remData.Measured?.CurvePoints?.ToList().ForEach(c => c.Intensity += 70);  // Readd to the values for fwk calculations

            return remData.Measured.GetBytesForStorage();
        }

        private void SetInfoSpaceDataProgramLevel(EarSide side, IProgram program, IInfoSpaceDataStorageProgramLevel infoSpaceStorageProgram)
        {
            infoSpaceStorageProgram.IsAutoRelated = program.IsAutorelated;

            var compressionModeFeature = program.Features.FirstOrDefault(f => f.FeatureID == "JALLERIX.CompressionMode");
            if (compressionModeFeature != null)
            {
                CurveCompressionMode loadedBand = default;
                if (compressionModeFeature.FeatureValue != null)
                {
                    // An unparsable compression mode id leaves the enum's default value.
                    Enum.TryParse(((FeatureValue) (compressionModeFeature.FeatureValue)).FeatureValueId, out loadedBand);
                }

                infoSpaceStorageProgram.CompressionMode = loadedBand;
            }

            // Set the LF bassboost value from the features to the flash for each program
            var lfBassBoostFeature = program.Features.FirstOrDefault(f => f.FeatureID == "JALLERIX.LFBassboost");
            if (lfBassBoostFeature != null)
            {
                if (lfBassBoostFeature.FeatureValue == null)
                {
                    CyveZoLogger.Instance.Log("FeatureValue is null for JALLERIX.LFBassboost", Category.FittingSoftware);
                    infoSpaceStorageProgram.LFBassBoost = 0;
                }
                else
                {
                    // The RatatoskID goes through Convert.ToByte, so a null id gives 0 and a value
                    // outside 0 to 255 throws.
                    infoSpaceStorageProgram.LFBassBoost = Convert.ToByte(((FeatureValue)(lfBassBoostFeature.FeatureValue)).RatatoskID);
                }
            }
            else
            {
                infoSpaceStorageProgram.LFBassBoost = 0;
            }

            // Set the TSG profile value from the features to the flash for each program
            var tsgProfileFeature = program.Features.FirstOrDefault(f => f.FeatureID == "TSG.Profile");
            if (tsgProfileFeature != null)
            {
                if (tsgProfileFeature.FeatureValue == null)
                {
                    CyveZoLogger.Instance.Log("FeatureValue is null for TSG.Profile", Category.FittingSoftware);
                    infoSpaceStorageProgram.TsgProfile = 0;
                }
                else
                {
                    infoSpaceStorageProgram.TsgProfile = Convert.ToByte(((FeatureValue)(tsgProfileFeature.FeatureValue)).RatatoskID);
                }
            }
            else
            {
                infoSpaceStorageProgram.TsgProfile = 0;
            }

            // EVFT and the binaural-environment flag are written only for programs 1 to 5. A
            // missing or unparsable EVFT value stores false, while a missing EVFT feature leaves
            // the field as it was.
            if (program.ProgramIndex <= 5)
            {
                var evftEnabled = program.Features.FirstOrDefault(f => f.FeatureID == "JALLERIX.EVFT.Enabled");
                if (evftEnabled != null)
                {
                    if (evftEnabled.FeatureValue == null)
                    {
                        CyveZoLogger.Instance.Log("FeatureValue is null for JALLERIX.EVFT.Enabled", Category.FittingSoftware);
                        infoSpaceStorageProgram.EvftEnabled = false;
                    }
                    else
                    {
                        bool isSgSpecificOperation;
                        if (Boolean.TryParse(evftEnabled.FeatureValue.ToString(), out isSgSpecificOperation))
                            infoSpaceStorageProgram.EvftEnabled = isSgSpecificOperation;
                        else
                            infoSpaceStorageProgram.EvftEnabled = false;
                    }
                }

                //QCODES-4210 QA 2791- 2897
                // Set the Bilateral value from the features to the flash for each program
                infoSpaceStorageProgram.IsBinauralEnvironment = program.HasBassValueSet();
            }
        }

        /// <summary>
        /// Writes the zero-based index of the dynamic auto-adaptive program to Os.DaiPresetNumber.
        /// It writes -1 when DAI auto jump is disabled, the option is missing or no program
        /// qualifies. If several programs qualify, the last in list order wins: programs 2 and 4
        /// give 3.
        /// </summary>
        private void SetDAIPresetNumber(IActiveProduct ap)
        {
            var product = ap as ActiveProduct;
            if (product == null)
            {
                return;
            }

            var mainProgram = DeviceManager.Get<IDevicePrograms>().GetMainProgram(product.EarSide);
            var daiPresetNumber = -1;

            //If DAI is not disabled then only set
            if (product.ProductStore.IsDAIAutoJumpDisabled == false && product.HasDeviceOption(DeviceOptions.DAI_AUTO_JUMP))
            {
                foreach (var program in product.AvailablePrograms)
                {
                    // set DAI preset number only if environment type is dynamic auto adaptive
                    var env = ap.SupportedEnvironments.FirstOrDefault(ev => ev.EnvironmentID == program.EnvironmentId);
                    if (env?.Type == EnvironmentType.DYNAMIC_AUTO_ADAPTIVE)
                    {
                        daiPresetNumber = program.ProgramIndex - 1;
                    }
                }
            }

            // now set the property with the zero based index in the program list
            var programProperty = mainProgram.GetProperty("Os.DaiPresetNumber");
            programProperty?.Set(daiPresetNumber);

        }

        /// <summary>
        /// Maps accessory program index 5, 6 or 7 to the AutoPhone, SAS or BTB enable flag and
        /// switches that flag on; any other index does nothing.
        /// </summary>
        private void SetAccessoryProgramProperties(EarSide side, IProgram program)
        {
            if (program != null)
            {
                string acessoryProgramEnableDisableFeatureId = string.Empty;
                switch (program.ProgramIndex)
                {
                    case 5:
                        acessoryProgramEnableDisableFeatureId = "Os.IsAutoPhonePresetEnabled";
                        break;
                    case 6:
                        acessoryProgramEnableDisableFeatureId = "Os.IsSasPresetEnabled";
                        break;
                    case 7:
                        acessoryProgramEnableDisableFeatureId = "Os.IsBtbPresetEnabled";
                        break;
                    default:
                        break;
                }

                if (!string.IsNullOrEmpty(acessoryProgramEnableDisableFeatureId))
                {
                    SetInstrumentFeature(side, acessoryProgramEnableDisableFeatureId, true);
                }
            }
        }

        /// <summary>
        /// Sets the unused Program Names. 
        /// Required when Rat handshaking with the same slot index program, before reloading updated DSW configuration (e.g. reset scenario).
        /// </summary>
        /// <param name="side"></param>
        /// <param name="program"></param>
        /// <param name="programArrayName"></param>
        /// <returns></returns>
        string[] SetUnusedProgramNameUponRatRequest(EarSide side, Program program, string[] programArrayName)
        {
            // For a wireless product whose program has non-empty UnusedProgramName text, each of
            // three slots keeps its given name or takes that text when empty or missing. For
            // example, ["Home", ""] with "Free" becomes Home, Free, Free. A null property value
            // returns the input unchanged; every other case returns three nulls.
            string[] determinedProgramArrayName = new string[3];
            var product = Session.GetActiveProduct(side) as ActiveProduct;
            if (product != null)
            {
                if (product.IsWireless)
                {
                    var programWrapper = DevicePrograms.GetProgram(side, program.ProgramIndex);
                    if (programWrapper != null && programWrapper.PropertyExist("UnusedProgramName"))
                    {
                        string overwriteUnusedName = programWrapper.GetProperty("UnusedProgramName").Get() as string;
                        if (overwriteUnusedName == null) return programArrayName;
                        if (overwriteUnusedName.Length > 0)
                        {
                            for (int i = 0; i < determinedProgramArrayName.Length; ++i)
                            {
                                if (i < programArrayName.Length && !string.IsNullOrEmpty(programArrayName[i]))
                                    determinedProgramArrayName[i] = programArrayName[i];
                                else
                                    determinedProgramArrayName[i] = overwriteUnusedName;
                            }
                        }
                    }
                }
            }

            return determinedProgramArrayName;
        }

        private void SetAccessoryProgramProperties(EarSide side, bool value)
        {
            // For a single side, all three accessory flags receive the same value.
            switch (side)
            {
                case EarSide.None:
                case EarSide.Both:
                    /*
                    SWAT-8565 No need to explicitly enable/disable POST SAVE of autophone/sas/btb features. 
                    Buzzer works with default enable/disable status configured at the time i.e. during DFU/PF process.
                    */
                    break;
                default:
                    SetInstrumentFeature(side, "Os.IsAutoPhonePresetEnabled", value);
                    SetInstrumentFeature(side, "Os.IsSasPresetEnabled", value);
                    SetInstrumentFeature(side, "Os.IsBtbPresetEnabled", value);
                    break;
            }
        }

        /// <summary>
        /// Silently skips a side with no main program and any property the program does not expose,
        /// so callers can set features a model lacks without checking first.
        /// </summary>
        public void SetInstrumentFeature(EarSide side, string featureId, object featureValueID)
        {
            var radbProgramsWrapper = DevicePrograms.GetMainProgram(side);
            if(radbProgramsWrapper!=null)
            {
                if (radbProgramsWrapper.PropertyExist(featureId))
                {
                    radbProgramsWrapper.GetProperty(featureId).Set(featureValueID);
                }
            }
        }

        /// <summary>
        /// Packs the save timestamp into the upper 32 bits and the version number into the lower
        /// 32. The timestamp is the host handler's TimestampSave, or now in UTC when there is no
        /// handler. For example, a timestamp value of 2 and version 7 give 0x0000000200000007.
        /// </summary>
        private void InitializeLastFittingID()
        {
            DateTimeOffset timestampSaveOffset = HostDBHandler?.TimestampSave ?? DateTimeOffset.Now.UtcDateTime;

            var jallerixVersionInt = ConfigMan.Instance.GetJALLERIXVersion();
            UInt32 uintTimestamp = timestampSaveOffset.ToUInt32();

            _LastFittingID = ((ulong) uintTimestamp << 32) | (ulong) jallerixVersionInt;
        }

        /// <summary>
        /// Starts from a curve with all eight frequencies set to 255 and overwrites only the
        /// frequencies the audiogram has, adding 30. A threshold of 20 dB at 1000 Hz becomes 50,
        /// while an unmeasured 6000 Hz stays 255. A null or empty curve gives the all-255 curve.
        /// </summary>
        private DomainCurve ConvertAudiogramCurveToDomainCurve(AudiogramCurve audCurve)
        {
            DomainCurve destCurve = new DomainCurve(CurveType.AUDIOGRAM, AssistAppAudiogramFrequencies, InputLevel.None, ASSIST_APP_NOPOINT_VALUE);

            if ((audCurve != null) && (audCurve.AssignedFrequencies.Count > 0))
            {
                foreach (var frequency in audCurve.AssignedFrequencies)
                {
                    destCurve[frequency] = audCurve[frequency] + OFFSET_AUDIOGRAM_INTENSITY_VALUE;
                }
            }
            return destCurve;
        }

        /// <summary>
        /// Returns null for None or Both, and an empty collection on reset or when there is no
        /// audiogram. Otherwise it returns three curves in the fixed order air, bone, uncomfortable
        /// level.
        /// </summary>
        private CurveCollection GetOffsetedAudiogramCurves(EarSide side, bool isReset)
        {
            // Valid IDs of 14 and 15 for RECD and REUG are not being sent to Ratatosk. Only audiogram IDs should be sent.
            
            if ((side == EarSide.None) || (side == EarSide.Both))
            {
                return null;
            }

            CurveCollection destCurves = new CurveCollection();

            if (isReset == false)
            {
                var audiogram = (this.Session).Audiograms[side];
                if (audiogram != null)
                {
                    destCurves.Add(ConvertAudiogramCurveToDomainCurve(audiogram.AirConduction as AudiogramCurve));

                    destCurves.Add(ConvertAudiogramCurveToDomainCurve(audiogram.BoneConduction as AudiogramCurve));

                    destCurves.Add(ConvertAudiogramCurveToDomainCurve(audiogram.UnComfortableLevel as AudiogramCurve));
                }
            }
            return destCurves;
        }

        /// <summary>
        /// Keeps only levels above 40 and rounds each to the nearest ten, halves up: 45 becomes 50
        /// and 64 becomes 60. When two levels round to the same value, the first one's score is
        /// kept. Returns null, not an empty curve, when nothing qualifies.
        /// </summary>
        private DomainCurve GetCorrectedWordRecognitionScores(DomainCurve curveToAdjust)
        {
            DomainCurve adjustedCurve = null;

            if (curveToAdjust != null)
            {
                if (curveToAdjust.AssignedFrequencies.Count > 0)
                {
                    foreach (var decibel in curveToAdjust.AssignedFrequencies)
                    {
                        if ((decibel >= 0) && (decibel > MIN_WR_DECIBELS))
                        {
                            int remainder = decibel % 10;
                            int quotient = decibel / 10;

                            short newDecibel = (short) (remainder >= DECIBEL_MEDIAN_THREASOLD ? (quotient + 1) * 10 : quotient * 10);

                            var newPoint = new DomainPoint(newDecibel, curveToAdjust[decibel]);
                            if (adjustedCurve == null)
                                adjustedCurve = new DomainCurve(CurveType.Unknown, InputLevel.None);

                            if ((adjustedCurve.CurvePoints != null) && (!adjustedCurve.CurvePoints.Any(p => p.Frequency == newDecibel)))
                                adjustedCurve.CurvePoints.Add(newPoint);
                        }
                    }
                }
            }
            return adjustedCurve;
        }

        /// <summary>
        /// Returns null for None or Both and an empty collection for a single side.
        /// </summary>
        private CurveCollection GetWordRecognitionScores(EarSide side, bool isReset)
        {
            if ((side == EarSide.None) || (side == EarSide.Both))
            {
                return null;
            }

            return new CurveCollection();
        }

        /// <summary>
        /// Fixes the session save time at first use, so every later caller in the same save gets
        /// the same stamp.
        /// </summary>
        private DateTimeOffset GetSessionTimeStampSave()
        {
            if (!Session.TimestampSave.HasValue)
            {
                Session.TimestampSave=  DateTimeOffset.UtcNow;
            }

            return Session.TimestampSave.Value;
        }

        private void SetBrandNameToGatt(EarSide side)
        {
            // Only a single side with a non-empty cached brand is written.
            if (side.IsMonaural())
            {
                var brandCache = DeviceSession.GetDeviceBrandCache(side);
                if (!string.IsNullOrEmpty(brandCache))
                {
                    FeaturesHandler.SetInstrumentFeature(side, BLE_FEATURE_ID_BRAND, brandCache, false);
                }
            }
        }

        /// <summary>
        /// Writes only AcceptedReceiverData; SetDetectableReceiverDataOnDevice writes
        /// FittedReceiverData as well.
        /// </summary>
        internal void SetAcceptedReceiverData(EarSide side, ReceiverData receiverData)
        {
            SetInstrumentFeature(side, "AcceptedReceiverData", receiverData);
        }
        /// <summary>
        /// Skips unconnected sides and sides without MaRIE features. For each available program, a
        /// fresh DetectableReceiverLoggingData is filled from the device's logging properties,
        /// using only the two blending factors and the warning key. It then replaces that program's
        /// previous logging data.
        /// </summary>
        private void SetMaRIEBlendingFeatures(ActiveProduct ap)
        {
            if(ap == null || !ConnectionHandler.ConnectedSide.ContainsSide(ap.EarSide) || !SessionHandler.UseMaRIEFeaturesAndRestrictionsForSide(ap.EarSide))
            {
                return;
            }
            var side = ap.EarSide;
            foreach (var program in ap.AvailablePrograms)
            {
                var details = new DetectableReceiverLoggingData();
                var propertiesDictionary = DevicePrograms.GetDetectableReceiverLoggingProperties(side, program.ProgramIndex);
                foreach (var item in propertiesDictionary)
                {
                    switch (item.Key)
                    {
                        case "MieBlendingFactorOwn":
                            details.MieBlendingFactorOwn = item.Value;
                            break;
                        
                        case "MieBlendingFactorOther":
                            details.MieBlendingFactorOther = item.Value;
                            break;
                        
                        case "MieWarning":
                            details.MieWarning = item.Value;
                            break;
                        
                        default:
                            break;
                    }
                }
                program.DetectableReceiverLoggingData = details;
            }
        }
    }
}
