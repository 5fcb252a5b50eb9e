/*
 * Handles two areas of the controller: the Satisfy progress and completion workflow, and pairing
 * of wireless accessories. The Satisfy methods read and write Satisfy features on one ear's
 * instrument at a time. A connected instrument gets its progress through a commit command followed
 * by a program sync, while a disconnected one has the progress written straight into its
 * DataLogging feature. The completion check runs on a background worker through AsyncManager; for
 * each side found complete it disables Satisfy, switches the patient to non-linear settings,
 * regenerates targets and builds up SatisfyCompletedSide. The accessory methods subscribe to
 * DeviceManager pairing events, read and write its pairing table, and keep the session's accessory
 * list and each active product's list in step. All of this state is reached through the shared
 * _Session.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.DeviceAccessLayer;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainServices.Assembly;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.FittingDataSerialization;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.FrameWorkController
{

    /// <summary>
    /// A controller class to interface any frameworks.
    /// </summary>
    public partial class FrameWorkController : IFrameWorkController, IDisposable
    {
        private int _CurrentConnectStep;
        private EarSide _WiredConnectionLostSide;
        /// <summary>
        /// Shared session that every method here uses for active products, the patient,
        /// preferences, targets and the session-wide accessory list.
        /// </summary>
        internal readonly ISession _Session;
        private readonly IStringServiceManager _StringServiceManager;
        private ConnectionValidation _ConnectionValidation;
        private bool _NeedToTurnE2EOff;
        private const string TSG = "Tsg.";
        private const string TSGMicEnabled = "Tsg.MicrophoneEnable";
        private const string RemoteControlMute = "RemoteControlMute.Master";
        private const string RemoteControlMuteSAS = "RemoteControlMute.Sas";
        private const string RemoteControlMuteBTB = "RemoteControlMute.Btb.Phone";
        private const int NORMAL_PROGRAM_COUNT = 4;
        private const int AUTOPHONE_PRESETINDEX = 5;
        private const int VIRTUAL_PRESETINDEX = 8;
        private const int ACCESSORY_PROGRAM_COUNT_WIRELESS = 3;
        private const int ACCESSORY_PROGRAM_COUNT_WIRED = 1;
        private bool _IsTempProductCreationInProgress;
        private bool _IsTransferNonBassToBassProducts;
        private CyveZo.Fuse.DeviceAccessLayer.DeviceManager _DeviceManager;
        private const int MaxMSGVariance = 3;
        private const int InitialLowestValue = 132;
        private bool _PreviousMuteState;
        private const string DataLogging = "DataLogging";
        private const string RatFeatureIDTSGNaturalSound = "Tsg.NaturalSound";
        private const string RatFeatureIDTSGModulationLevel = "Tsg.AmplitudeModulationAttenuation";
        private const int MAX_DETECT_PROGRESS = 60;
        private const int MAX_PROGRESS = 100;
        private const int TOTAL_RESET_STEPS = 12;
        private int _CurrentResetStep;
        private bool _SkipReadInfoSpace;
        private EarSide _Side;
        private Audiogram _LeftAudiogram;
        private Audiogram _RightAudiogram;
        private DetectedDeviceInformation? _ResetDeviceRight;
        private DetectedDeviceInformation? _ResetDeviceLeft;
        private const string _AlgoPackageIdPalpatine2 = "P2";
        internal bool _RightForceWNROff;
        internal bool _LeftForceWNROff;
        private const long _NaturalDirectionalityIDTalrelio = 8192L;
        private const long _StreamerTVRadioPCPlusM = 32768L;
        private const long _BTBSpeechPlusM = 131072L;
        internal Task _TskStartReadAsyncRight;
        internal Task _TskStartReadAsyncLeft;
        private bool _IsLegacyRight;
        private bool _IsLegacyLeft;
        private bool _NeedsMigrationToAllAroundRight;
        private bool _NeedsMigrationToAllAroundLeft;
        private const string ProgramEnvironmentId = "EnvironmentId";
        private const string RalvatiaSignature = "Ralvatia Signature";
        internal Task _TskStartProgramAsyncRight;
        internal Task _TskStartProgramAsyncLeft;
        private int _TotalSteps;
        private int _CurrentStep;
        private const double _HIWriteMaxProgressPercentage = 0.66;
        private const string SPECIEC0 = "IEC118_0";
        private const string ANSI = "ANSI";
        private const int DISCOVERYTIME = 30;
        private DetectedDeviceInformation? _RightDevice;
        private DetectedDeviceInformation? _LeftDevice;
        private bool _RightFound;
        private bool _LeftFound;
        private bool _IsReadyForTestRight;
        private bool _IsReadyForTestLeft;
        private bool _IsRestoredRight;
        private bool _IsRestoredLeft;
        private bool _IgnoreMissingDevice;
        private ActiveProductElement _BackupProductElementRight;
        private ActiveProductElement _BackupProductElementLeft;
        private ObservableList<Preference> _TestPreferencesLeft;
        private ObservableList<Preference> _TestPreferencesRight;
        private DateTimeOffset? _ModifiedTimeStampLeft;
        private DateTimeOffset? _ModifiedTimeStampRight;
        private EarSide _TestSide;
        private bool _UseGainClamping;
        private bool _NonWirelessNoPBSupportRight;
        private bool _NonWirelessNoPBSupportLeft;
        private bool _NonWirelessNoVCSupportRight;
        private bool _NonWirelessNoVCSupportLeft;
        private bool _TransferingOppositeSide;
        private const double MIN_WR_DECIBELS = 40d;
        private const int DECIBEL_MEDIAN_THREASOLD = 5;
        private const double OFFSET_AUDIOGRAM_INTENSITY_VALUE = 30d;
        private const double OFFSET_SNR_VALUE = 40d;
        private const string BLE_FEATURE_ID_AUDIOGRAMS = "Audiograms";
        private const string BLE_FEATURE_ID_PATIENTNAME = "PatientName";
        private const string BLE_FEATURE_ID_WRSCORES = "WordRecognitionScores";
        private const string BLE_FEATURE_ID_EAR_PIECE_CONFIG = "EarPieceConfiguration";
        private const string BLE_FEATURE_ID_LAST_FITTED_ID = "LastFittedID";
        private const string BLE_FEATURE_ID_ISAPP_INTERFACE_ENABLED = "IsAppsInterfaceEnabled";
        private const string BLE_FEATURE_ID_BRAND = "Brand";
        private const string BLE_FEATURE_ID_MODELNAME = "ModelName";
        private const string BLE_FEATURE_ID_ATTENUATION_DEFAULTS = "AttenuationDefaults";
        private const string BLE_FEATURE_ID_EARCONFIG_TUBELENGTH = "EarPieceConfiguration.TubeLength";
        private const string BLE_FEATURE_ID_EARCONFIG_DOMESIZE = "EarPieceConfiguration.DomeSize";
        private const string BLE_FEATURE_ID_SNR_OWN = "SpeechNoiseRatio.Own";
        private const string BLE_FEATURE_ID_SNR_OTHER = "SpeechNoiseRatio.Other";
        private const string BLE_BRAND_FRIENDLY_NAME_RS = "CyveZo";
        private const string BLE_BRAND_FRIENDLY_NAME_BT = "Obrirex";
        private const string BLE_BRAND_FRIENDLY_NAME_IN = "Fenvora";
        private const string BLE_BRAND_FRIENDLY_NAME_DV = "Cytelin";
        private int _AssistAppSaveTimeStampInMilliSeconds;

        #region Satisfy

        /// <summary>
        /// Progress value that counts as complete, and also the divisor that turns a progress value
        /// into a fraction in SetADLProgressProperties.
        /// </summary>
        private const int SATISFY_COMPLETED_PROGRESS = 100;

        /// <summary>
        /// Occurs when the Satisfy completion check is compeleted
        /// </summary>
        public event FuseWorkerCompletedEventHandler SatisfyCompletionCheckCompleted;

        /// <summary>
        /// Reset to NO_EARS at the start of each completion check. The first side found complete
        /// sets it to that side, and a second side turns it into BOTH_EARS.
        /// </summary>
        private EarSide _SatisfyCompletedSide = EarSide.NO_EARS;
        /// <summary>
        /// Meant to be read once SatisfyCompletionCheckCompleted has fired, because the worker
        /// fills it in.
        /// </summary>
        public EarSide SatisfyCompletedSide
        {
            get { return _SatisfyCompletedSide; }
        }

        /// <summary>
        /// Validates if the satisfy process is complete.
        /// </summary>
        /// <returns></returns>
        public CommunicationStatusMessage SatisfyCompletionCheck(EarSide side)
        {
            // Success here only means the background check was started. The real outcome reaches
            // handlers of SatisfyCompletionCheckCompleted through the worker's e.Result.
            CommunicationStatusMessage communicationStatus = CommunicationStatusMessage.Success;
            try
            {
                // Cleared before the worker starts so that DoSatisfyCompletionCheck builds up the
                // completed side from scratch and not from an earlier run.
                _SatisfyCompletedSide = EarSide.NO_EARS;
                //Call the async method to update the progress bar
                AsyncManager.Run(new DoWorkEventHandler(OnSatisfyCompletionCheck), ProgressChanged, SatisfyCompletionCheckCompleted, side, true);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                // A failure to start the worker is reported as GeneralFailure, and the completion
                // event is not expected in that case.
                communicationStatus = CommunicationStatusMessage.GeneralFailure;
            }
            return communicationStatus;
        }

        /// <summary>
        /// This method sets the progress of the probe and pat media session into the coress active product connected instrument object. 
        /// </summary>
        /// <param name="side">Instrument side.</param>
        /// <param name="nProgress">progress.</param>
        public void SetADLProgressProperties(EarSide side, int nProgress)
        {
            try
            {
                // The progress feature belongs to one instrument, so combined or empty sides are
                // rejected. The catch below swallows that exception after handling it.
                if (side == EarSide.BOTH_EARS || side == EarSide.NO_EARS)
                {
                    throw new Exception("Only single Side is allowed with SetADLProgressProperties");
                }

                IRatatoskProduct hi = GetInstrumentObject(side);
                // Writes only when the instrument object exists but is not connected. Connected
                // instruments get their progress through the commit command in
                // CommitSatisfyProgress.
                if (hi != null && hi.IsConnected == false)
                {
                    // Turns the integer percentage into a fraction stored twice in a two-element
                    // array, for example nProgress 75 gives { 0.75, 0.75 }.
                    object value = new double[] { nProgress / (double)SATISFY_COMPLETED_PROGRESS, nProgress / (double)SATISFY_COMPLETED_PROGRESS };

                    SetInstrumentFeature(side, "DataLogging.SatisfyProgressPercentage", value);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Commit probe and pat media session progress to connected HI instrument. 
        /// In this method, when we commit the probe and pat media session progress, the media session will be ended and the data will be written to HI.
        /// </summary>
        /// <param name="side"></param>
        public void CommitSatisfyProgress(EarSide side)
        {
            try
            {
                // Same single-side rule as SetADLProgressProperties. Every exception thrown in
                // this method ends up in the handler below and is not passed on to the caller.
                if (side == EarSide.BOTH_EARS || side == EarSide.NO_EARS)
                {
                    throw new Exception("Only single Side is allowed with CommitSatisfyProgress");
                }

                IActiveProduct ap = _Session.GetActiveProduct(side);
                if (ap == null)
                {
                    throw new Exception("No ActiveProduct found on " + side.ToString());
                }
                // Connected instruments get the commit command and a program sync; disconnected
                // ones fall through to writing the stored progress offline.
                if (ap.IsConnected)
                {
                    IRatatoskProduct hi = GetInstrumentObject(side);
                    if (hi == null)
                    {
                        throw new Exception("No Instrument found on " + side.ToString());
                    }

                    // Checks that the command exists first, so an instrument without Satisfy
                    // support raises a handled exception and no command is sent.
                    if (hi.DoesCommandExistOnHI("Satisfy.CommitSatisfyProgress"))
                    {
                        // Start and end of the time study sit in try/finally so that the end is
                        // logged even if the command throws.
                        Logger.LogTimeStudyStart("CommitSatisfyProgress");
                        try
                        {
                            // 1st boolean parameter denote EverySecond save & 2nd saveToHI
                            ExecuteCommandOnInstrument(ap.EarSide, "Satisfy.CommitSatisfyProgress", new Object[] { false, false });
                        }
                        finally
                        {
                            Logger.LogTimeStudyEnd("CommitSatisfyProgress", "Satisfy.CommitSatisfyProgress Command Time");
                        }

                        //calling synchronize instead of read prog as readprog is disabled by design and synchronize is used in other places for read
                        if (ap.CurrentProgram != null)
                        {
                            // Pulls the current program back from the instrument so the session
                            // reflects what the commit changed.
                            SynchronizeProgram(side, ap.CurrentProgram.ProgramIndex);
                        }
                        else if (_Session.IsReadingADL == false)
                        {
                            throw new Exception("No CurrentProgram found on activeProduct's " + side.ToString());
                        }
                    }
                    else
                    {
                        throw new Exception("Satisfy.CommitSatisfyProgress command not found on " + side.ToString());
                    }
                }
                else
                {
                    // Offline path: takes the progress kept on the active product and writes it as
                    // a fraction through SetADLProgressProperties.
                    SetADLProgressProperties(side, ap.SatisfyProgress);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Updates the data like progress, gains if Satisfy ADL is read again
        /// if satisfyUseSessionSide is both, does not write the progress to HI.
        /// if satisfyUseSessionSide is left or right, does write progress to HI.
        /// </summary>
        /// <param name="side"></param>
        public void UpdateSatisfyAfterADLRead(EarSide side, EarSide satisfyUseSessionSide)
        {
            try
            {
                // satisfyUseSessionSide may be a single side or NO_EARS. Only BOTH_EARS is
                // rejected for it, while side has to be a single ear.
                if (side == EarSide.BOTH_EARS || side == EarSide.NO_EARS || satisfyUseSessionSide == EarSide.BOTH_EARS)
                {
                    throw new Exception("Invalid EarSide value");
                }


                // A null Enabled value is taken to mean the instrument has no Satisfy data, so the
                // method ends without changes.
                object enabled = GetInstrumentFeature(side, "Satisfy.Enabled");
                if (enabled == null)
                {
                    return;
                }

                // Syncs the current program before reading Satisfy values, so the values read next
                // come from the instrument's current program.
                int nProgram = GetCurrentProgramIndex(side);
                SynchronizeProgram(side, nProgram);

                // The active product's Satisfy.Progress feature is optional; when it is absent,
                // only the instrument value is used.
                DomainFeature.Interfaces.IFeature featProgress = null;
                IActiveProduct ap = _Session.GetActiveProduct(side);
                if (ap.AllFeatures.ContainsKey("Satisfy.Progress"))
                {
                    featProgress = ap.AllFeatures["Satisfy.Progress"];
                }

                // Throws if the instrument gives no progress value. The catch at the end handles
                // it, which skips the rest of the update.
                int satisfyProgress = GetSatisfyFeatureValue(side, "Satisfy.Progress");

                if (satisfyUseSessionSide == side)// Session is either left or right and having same progress stored in HI-- no action required
                {                    
                    SetInstrumentFeature(side, "Satisfy.Progress", satisfyProgress);                // sets progess on production probe session. should commit to HI
                    CommitSatisfyProgress(side);

                }
                else if ((bool) enabled)
                {
                    if (featProgress != null)
                    {
                        featProgress.Value = satisfyProgress;                                       //updates the satisfy progress on pat info
                    }

                    if (ap.CurrentProgram != null)
                    {
                        // Gains are recalculated from the Satisfy data using
                        // SatisfyCurves.EndNone, as in DisableSatisfy.
                        ap.CurrentProgram.ForceToReCalculateGains(SatisfyCurves.EndNone);        //recalculates gains from SAT3 data
                    }
                }
                else                                                                                //when satisfy enabled off
                {                 
                    // With Satisfy disabled, progress is forced to 0 and committed, so the
                    // instrument no longer reports partial progress.
                    SetInstrumentFeature(side, "Satisfy.Progress", 0);                              // sets progress 0 on probe pat info. should commit to HI
                    CommitSatisfyProgress(side);

                }

                // Remaining duration is copied from the instrument only when the active product
                // defines that feature, whichever branch ran above.
                if (ap.AllFeatures.ContainsKey("Satisfy.RemainingDuration"))
                {
                    ap.AllFeatures["Satisfy.RemainingDuration"].Value = GetSatisfyFeatureValue(side, "Satisfy.RemainingDuration");
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Throws when the feature can't be read. The cast unboxes straight to int, so a value
        /// boxed as any other type throws InvalidCastException.
        /// </summary>
        private int GetSatisfyFeatureValue(EarSide side, string featureId)
        {
            object value = GetInstrumentFeature(side, featureId); //read the "Satisfy.Progress" feature value
            if (value == null)
            {
                throw new Exception("Can't retireve " + featureId + " value from instrument");
            }
            return (int)value;
        }

        /// <summary>
        /// Complete means Satisfy is enabled and progress is exactly 100. Progress of 99, or 100
        /// with Satisfy disabled, returns false.
        /// </summary>
        private bool IsSatisfyComplete(EarSide side)
        {
            if (side == EarSide.BOTH_EARS || side == EarSide.NO_EARS)
            {
                throw new Exception("Only single Side is allowed");
            }
            IActiveProduct ap = _Session.GetActiveProduct(side);
            if (ap == null)
            {
                throw new Exception("No ActiveProduct found on " + side.ToString());
            }
            return (ap.IsSatisfyEnabled && ap.SatisfyProgress == SATISFY_COMPLETED_PROGRESS);
        }

        /// <summary>
        /// Checks if the Satisfy process is complete
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">Side and result of the connection check</param>
        private void OnSatisfyCompletionCheck(object sender, DoWorkEventArgs e)
        {
            // Tri-state result: false when no side completed, true when at least one did, null
            // when an exception escaped the checks.
            EarSide side = (EarSide)e.Argument;
            bool? retVal = false;
            try
            {
                // Two steps, one per ear. For BOTH_EARS the progress goes 0/2, 1/2, then 2/2; for
                // a single ear it goes 0/2, then 2/2.
                int maxSteps = 2;
                int i = 0;
                string progressMessage = String.Empty;

                if (side == EarSide.LEFT_EAR || side == EarSide.BOTH_EARS)
                {
                    progressMessage = String.Format(GetStringValueByID("4072"), GetEarSideString(EarSide.LEFT_EAR));
                    Common.AsyncManager.UpdateProgress(i++, maxSteps, progressMessage);
                    // The ternary keeps a true already set, so a later side that is not complete
                    // can't turn the result back to false.
                    retVal = DoSatisfyCompletionCheck(EarSide.LEFT_EAR) ? true : retVal;
                }
                if (side == EarSide.RIGHT_EAR || side == EarSide.BOTH_EARS)
                {
                    progressMessage = String.Format(GetStringValueByID("4072"), GetEarSideString(EarSide.RIGHT_EAR));
                    Common.AsyncManager.UpdateProgress(i++, maxSteps, progressMessage);
                    retVal = DoSatisfyCompletionCheck(EarSide.RIGHT_EAR) ? true : retVal;
                }
                // The final update reuses the last side's message; for NO_EARS it is an empty
                // string.
                Common.AsyncManager.UpdateProgress(maxSteps, maxSteps, progressMessage);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                // null tells completion handlers that the check itself failed, which is different
                // from finding nothing complete.
                retVal = null;
            }
            finally
            {
                // Set in finally so the worker always reports a result, including after a handled
                // exception.
                e.Result = retVal;
            }
        }

        private bool DoSatisfyCompletionCheck(EarSide side)
        {
            try
            {
                if (side == EarSide.BOTH_EARS || side == EarSide.NO_EARS)
                {
                    throw new Exception("Only single Side is allowed");
                }

                if (IsSatisfyComplete(side))
                {
                    // Satisfy is disabled before the experience level changes and the targets are
                    // regenerated.
                    DisableSatisfy(side);

                    //Change Circuit and HI experience to non linear to enable compression expansion targets
                    if (_Session.Patient.ExperienceLevel.ID != "ExperienceNonLinear")
                    {
                        // The experience level changes only when it isn't already non-linear, so
                        // circuit and HI experience preferences are reapplied only on that change.
                        _Session.Patient.ExperienceLevel = Patient.ExperienceLevels["ExperienceNonLinear"];

                        UpdateCircuitAndHIExperienceFromPref();
                    }

                    //regenerate targets with the new curve.
                    _Session.FittingRuleManager.SuspendTargetUpdates = true;
                    // SuspendTargetUpdates is set true just before the regeneration and cleared
                    // right after it.
                    _Session.ReGenerateTargets(false, false, false);
                    _Session.FittingRuleManager.SuspendTargetUpdates = false;

                    // First completed side: NO_EARS becomes that side, for example LEFT_EAR. A
                    // second completion, say RIGHT_EAR, then turns it into BOTH_EARS.
                    _SatisfyCompletedSide = (_SatisfyCompletedSide == EarSide.NO_EARS) ? side : EarSide.BOTH_EARS;
                    return true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            // Reached when the side is not complete or when an exception was handled above. Both
            // cases look the same to the caller.
            return false;
        }

        private void DisableSatisfy(EarSide side)
        {
            // A fresh service factory is built per call, from the session and a null config
            // manager.
            ServiceFactoryBasicImpl sf = new ServiceFactoryBasicImpl(_Session, (IConfigMan)null);
            // Preventing Progress Update during gain calculation
            sf.GetSatisfyService().DisableSatisfy(side, SatisfyCurves.EndNone);
        }

        private void UpdateCircuitAndHIExperienceFromPref()
        {
            //Change Circuit and HI experience to non linear to enable compression expansion targets
            PreferenceValue prefValue = GetEnumPreferenceValue("TypeOfCircuit", "NonLinear");
            // Each preference is applied only when its enum value is found; otherwise the patient
            // keeps its current value.
            if (prefValue != null)
            {
                _Session.Patient.CircuitType = prefValue;
            }

            prefValue = GetEnumPreferenceValue("HIExperience", "AllWakingHours");
            if (prefValue != null)
            {
                _Session.Patient.HIExperience = prefValue;
            }
        }

        /// <summary>
        /// Returns null when the preference is missing, is not a PreferenceEnum, has no values, or
        /// has no value with the given ID.
        /// </summary>
        private PreferenceValue GetEnumPreferenceValue(string preferenceId, string preferenceValueId)
        {
            PreferenceValue prefValue = null;
            var pref = _Session.FindPreference((preferenceId)) as PreferenceEnum;
            if (pref != null && pref.Values != null)
            {
                prefValue = pref.Values.Find(pv => pv.ID == preferenceValueId);
            }
            return prefValue;
        }

        #endregion

        #region Wireless Accessory, i.e. RC, BTB mic

        /// <summary>
        /// Pairing-run state, reset by PairAccessoriesAsync and used by the pairing event handlers
        /// of this class.
        /// </summary>
        private FuseAccessoryType _AccessoryTypeFilter;
        private bool _PairingAborted;
        private bool _PairingUserCancelled;
        private bool _AccessoryDetected;
        /// <summary>
        /// -1 is a sentinel meaning no BLE cleanup is needed. 0 is the starting index handed to
        /// UnPairBleSasDevices, so every paired valid entry gets unpaired.
        /// </summary>
        private const int BLE_CLEAN_NONE = -1;
        private const int BLE_CLEAN_ALL = 0;

        public event AccessoryDiscoveredHandler AccessoryDiscovered;

        public event FuseWorkerCompletedEventHandler PairAccessoryProcessCompleted;

        /// <summary>
        /// Settable only inside the assembly.
        /// </summary>
        public int PairingCompletedWaitTime { get; internal set; }

        /// <summary>
        /// Wrapper around the session-wide accessory list. Setting it also marks the host data as
        /// dirty.
        /// </summary>
        private FuseAccessories Accessories 
        {
            get
            {
                return _Session.Accessories;
            }
            set
            {
                _Session.Accessories = value;
                _Session.IsHostDirty = true;
            }
        }

        /// <summary>
        /// Clears the flags from any earlier run and stores the type filter before pairing starts,
        /// so events from this run are judged against fresh state.
        /// </summary>
        public CommunicationStatusMessage PairAccessoriesAsync(FuseAccessoryType type, int timeOut)
        {
            _PairingAborted = false;
            _PairingUserCancelled = false;
            _AccessoryDetected = false;
            _AccessoryTypeFilter = type;

            // The three handlers are added each time this method is called, before
            // DeviceManager.PairAccessories is started with the timeout.
            this.DeviceManager.PairingCompleted += OnPairingCompleted;
            this.DeviceManager.ProgressChanged += new ProgressChangedEventHandler(DeviceManager_ProgressChanged);
            this.DeviceManager.AccessoryDiscovered += OnAccessoryDiscovered;

            //start the batch pairing process
            return this.DeviceManager.PairAccessories(timeOut);
        }

        /// <summary>
        /// Records that the user cancelled before asking the device manager to stop, so the flag is
        /// already set when the stop is handled.
        /// </summary>
        public void StopPairing()
        {
            _PairingUserCancelled = true;
            this.DeviceManager.StopPairing();
        }

        public void WriteAccessories()
        {
            WriteAccessories(Accessories);
        }

        /// <summary>
        /// writes the pairing from fuse to Wireless accessory device
        /// </summary>
        public void WriteAccessories(FuseAccessories accessories)
        {
            // The pairing table is written only while at least one wireless product is connected;
            // otherwise the call does nothing.
            if (_Session.HasWirelessProductsConnected())
            {
                this.DeviceManager.WritePairingTable(accessories);
            }
        }

        /// <summary>
        /// Side only decides whether anything happens: it has to be a single ear whose product is
        /// wireless and connected. What gets unpaired is the session-wide list, not a per-side
        /// list.
        /// </summary>
        private void ClearPairing(EarSide side)
        {
            if (side == EarSide.BOTH_EARS || side == EarSide.NO_EARS)
                return;

            ActiveProduct ap = _Session.GetActiveProduct(side);
            if (ap != null && ap.IsWireless && ap.IsConnected)
            {
                foreach (FuseAccessory item in Accessories)
                    item.UnPair();
            }
        }

        public void ClearPairing()
        {
            // Nothing to clear without active products. Both sides are tried in turn, and any
            // exception is handled and not passed on.
            if (_Session.HasNoActiveProducts()) 
                return;
            try
            {
                ClearPairing(EarSide.RIGHT_EAR);
                ClearPairing(EarSide.LEFT_EAR);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// re-write the Accessories' pairing info to both Fuse and the Wireless Accessory device
        /// </summary>
        /// <returns></returns>
        public bool RefreshAccessories()
        {
            // Counts as successful when there are no active products or none are wireless and
            // connected; failures return false after being handled.
            if (_Session.HasNoActiveProducts())
                return true;
            try
            {
                // Null entries in the map are dropped so the lambdas below can use each product
                // safely.
                var activeProductList = _Session.ActiveProductsMap.Values.Where(ap => ap != null).ToList();
                if (activeProductList.Any(ap => ap.IsWireless && ap.IsConnected))
                {
                    // Discrepancies are checked against the current product lists before those
                    // lists are replaced by the table read below.
                    bool remDisc = HasRemoteControlBTBSpouseMicDiscrepancy(FuseAccessoryType.RemoteControl);
                    bool btbDisc = HasRemoteControlBTBSpouseMicDiscrepancy(FuseAccessoryType.SpouseMicrophone);
                    bool spouseDisc = HasRemoteControlBTBSpouseMicDiscrepancy(FuseAccessoryType.SpouseMicrophone);

                    // A BLE cleanup index is looked for only when both ears are present and
                    // connected; otherwise it stays at the sentinel.
                    int bleIndexTobeCleaned = -1;
                    if (_Session.ActiveProductLeft != null && _Session.ActiveProductLeft.IsConnected
                        && _Session.ActiveProductRight != null && _Session.ActiveProductRight.IsConnected)
                        bleIndexTobeCleaned = FindBLEIndexToBeCleanedFrom(_Session.ActiveProductLeft.Accessories, _Session.ActiveProductRight.Accessories, FuseAccessoryType.BLE);

                    int sasToClean = -1;
                    if (_Session.ActiveProductLeft != null && _Session.ActiveProductRight != null)
                        sasToClean = FindSASIndexToClean(_Session.ActiveProductLeft.Accessories, _Session.ActiveProductRight.Accessories);

                    // The fresh pairing table from the device manager becomes the base for the
                    // session list and for every product's list.
                    FuseAccessories tempAccessories = this.DeviceManager.ReadPairingTable(null) as FuseAccessories;

                    activeProductList.ForEach(ap =>
                    {
                        // Each active product gets its own new FuseAccessories built from the
                        // table just read.
                        ap.Accessories = new FuseAccessories(tempAccessories);
                    });

                    //clean disconnected mics & remotes
                    if (remDisc) UnPairDevise(activeProductList, FuseAccessoryType.RemoteControl);
                    if (btbDisc) UnPairDevise(activeProductList, FuseAccessoryType.SpouseMicrophone);
                    if (spouseDisc) UnPairDevise(activeProductList, FuseAccessoryType.SpouseMicrophone);

                    // Whatever index was found, BLE_CLEAN_ALL is passed, so every paired valid BLE
                    // entry on each product is unpaired.
                    if (bleIndexTobeCleaned != BLE_CLEAN_NONE) UnPairBleSasDevices(activeProductList, FuseAccessoryType.BLE, BLE_CLEAN_ALL);
                    if (sasToClean != -1) UnPairBleSasDevices(activeProductList, FuseAccessoryType.SAS, sasToClean);

                    //write fuse's and wa's current pairing details
                    WriteAccessories(tempAccessories);
                    Accessories = tempAccessories;
                }
                return true;
            }
            catch(Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns 0 when both ears are connected and their paired valid SAS counts differ, or when
        /// either ear has none. Otherwise it returns -1, which includes any case where an ear is
        /// missing or disconnected. For example, left 2 and right 1 gives 0, both 1 gives -1, and
        /// left 0 gives 0.
        /// </summary>
        private int FindSASIndexToClean(FuseAccessories leftAccessory, FuseAccessories rightAccessory)
        {
            int sasToClean = -1;
            if (_Session.ActiveProductLeft != null && _Session.ActiveProductLeft.IsConnected
              && _Session.ActiveProductRight != null && _Session.ActiveProductRight.IsConnected)
            {
                IEnumerable<FuseAccessory> sasRightList = rightAccessory.Where(a => a.Type == FuseAccessoryType.SAS && a.IsValid && a.IsPaired);
                IEnumerable<FuseAccessory> sasLeftList = leftAccessory.Where(a => a.Type == FuseAccessoryType.SAS && a.IsValid && a.IsPaired);
                if (sasRightList != null && sasLeftList != null && sasLeftList.Count() > 0 && sasRightList.Count() > 0)
                {
                    if (sasRightList.Count() != sasLeftList.Count())
                    {
                        sasToClean = 0;
                    }
                }
                else
                    sasToClean = 0;
            }

            return sasToClean;
        }

        private void UnPairBleSasDevices(List<ActiveProduct> activeProducts, FuseAccessoryType accType, int indexToClean)
        {
            foreach (ActiveProduct ap in activeProducts)
            {
                // Only valid entries of the given type count, so positions refer to this filtered
                // list and not to the full accessory list.
                FuseAccessories acc = new FuseAccessories(ap.Accessories.Where(pa => pa.Type == accType && pa.IsValid == true));
                // start with 2nd element of the BLE if Count =2 starting at 1
                for (int i = acc.Count(); i > 0; i--)
                {
                    // Walks from last to first and unpairs entries whose 1-based position is
                    // greater than indexToClean. With 3 entries, index 0 unpairs all paired ones
                    // and index 1 unpairs the second and third.
                    if (i > indexToClean && acc[i - 1].IsPaired)
                        acc[i - 1].UnPair();
                }
            }
        }

        private void UnPairDevise(List<ActiveProduct> activeProducts, FuseAccessoryType accType)
        {
            foreach (ActiveProduct ap in activeProducts)
            {
                // Only the first accessory of the given type on each product is unpaired, whether
                // or not it is currently paired.
                FuseAccessory acc = ap.Accessories.FirstOrDefault(a => a.Type == accType);
                if (acc != null)
                    acc.UnPair();
            }
        }
        /// <summary>
        /// update device pairing information with the new FuseAccessories list, for both the WA tools and the active products
        /// </summary>
        /// <param name="list"></param>
        private void UpdateAccessories(IEnumerable<FuseAccessory> list)
        {
            // Every non-null active product and the session list each get a new FuseAccessories
            // built from the same source list.
            _Session.ActiveProductsMap.Values.Where(ap => ap != null).ToList().ForEach(p=>
            {
                p.Accessories = new FuseAccessories(list);
            });
            Accessories = new FuseAccessories(list);
        }

        private void UpdateAccessoriesforFDICreation(EarSide side, IEnumerable<FuseAccessory> list)
        {
            UpdateAccessories(list);
            // The local lists are updated first, then the device manager gets the side and the
            // same list for the FDI-creation write.
            this.DeviceManager.WritePairingTableForFDICreation(side, list);
        }

        #endregion
    }

}
