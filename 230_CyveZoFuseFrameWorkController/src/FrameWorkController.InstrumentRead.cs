/*
 * Reads a hearing instrument over its communication channel and copies what it finds into the
 * session's domain model: the patient, the active product, and each active program's features,
 * gains and MPO. OnReadHearingInstruments is the background-worker entry point and runs in a fixed
 * order. First it resets the per-read legacy and migration flags and syncs program counts per ear
 * in parallel tasks. Next it reads each ear in turn through ReadRatatoskHearingInstrument, which
 * loads info-space data and then reads the device. It then runs
 * SynchronizeRatatoskInstrumentToDomain per ear in parallel, and finally updates the coupler
 * configuration and synchronizes programs. The ears share _Session.IsReadingFromDevice, the
 * per-side legacy and migration fields, and one progress counter passed by reference, while the
 * hold, communication monitoring, UI refresh and dongle LED are taken at the start and given back
 * in the handler's finally block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse.DeviceAccessLayer;
using CyveZo.Fuse.DeviceAccessLayer.InfoSpaceService;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.DomainServices;
using CyveZo.Fuse.FittingRules;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.FittingDataSerialization;
using CyveZo.Fuse.ADL;
using CyveZo.Fuse.ADLEVFTCommon;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.Common;


namespace CyveZo.Fuse.FrameWorkController
{
    public partial class FrameWorkController : IFrameWorkController, IDisposable
    {
        #region Ratatosk <-> Domain

        /// <summary>
        /// Copies one ear's device values into its active product in this order: product-level
        /// features, then for each active program slot its environment features, gains, MPO and TSG
        /// curve, and finally a volume range check. It is started as a task per ear after the
        /// device read, and any exception goes to ExceptionHandler with no rethrow, so a failure
        /// partway leaves the domain partly updated.
        /// </summary>
        public void SynchronizeRatatoskInstrumentToDomain(EarSide side)
        {
            #region Declarations

            // NO_EARS and BOTH_EARS return before the try block, so the finally that clears
            // IsReadingFromDevice does not run for them.
            if (side == EarSide.NO_EARS || side == EarSide.BOTH_EARS) return;

            // The migration flag is taken once for this side; OnReadHearingInstruments resets both
            // side flags to false at the start of every read.
            bool needsMigrationLegacy =  (side == EarSide.RIGHT_EAR ? _NeedsMigrationToAllAroundRight : _NeedsMigrationToAllAroundLeft);

            #endregion

            try
            {
                switch (side)
                {
                    case EarSide.RIGHT_EAR:
                    case EarSide.LEFT_EAR:
                        #region Left/Right

                        // If there is no active product or no instrument object for the side,
                        // nothing is copied and only the finally block runs.
                        ActiveProduct activeProduct = _Session.GetActiveProduct(side);
                        IRatatoskProduct instrument = GetInstrumentObject(side);
                        if (activeProduct != null && instrument != null)
                        {
                            // instrument features
                            foreach (Feature feature in activeProduct.HIFeatures.Values.Where(f => f.ID != "DeviceCalibrationSetup"))
                            {

                                // Each product feature except DeviceCalibrationSetup, which the
                                // Where filter leaves out, is read by its Ratatosk ID; a null read
                                // keeps the current domain value.
                                object featureValue = GetInstrumentFeature(side, feature.RatatoskID);
                                if (featureValue != null)
                                {
                                    // Vent and CorfigConfiguration values are not assigned
                                    // directly but passed to their own setters; the vent setter
                                    // also receives the product store's ShouldValidateVent flag.
                                    if (feature.ID == FeatureIDs.VentConfiguration.ToString())
                                    {
                                        SetVentConfigurationValueFromInstrument(side, feature, featureValue, activeProduct.ProductStore.ShouldValidateVent);
                                    }
                                    else if (feature.ID == "CorfigConfiguration")
                                    {
                                        ValidateAndSetCorfigConfigValues(side, feature, featureValue);
                                    }
                                    else
                                    {
                                        feature.Value = featureValue;
                                    }
                                }
                            }

                            IsLegacyDevice(activeProduct);

                            // instrument programs
                            foreach (ProgramSlot programSlot in activeProduct.AllSlots)
                            {
                                // Only active slots that have a program with an environment and a
                                // matching Ratatosk program object are synchronized; other slots
                                // keep their domain values.
                                if (programSlot.IsActive)
                                {
                                    bool foundWNR = false;
                                    Program program = programSlot.Program;

                                    if (program != null && program.Environment != null)
                                    {
                                        IRatatoskProgram ratatoskProgram = GetProgramObject(side, program.ProgramIndex);
                                        if (ratatoskProgram != null)
                                        {
                                            // This becomes true only in a binaural session when
                                            // ReadDeviceNeededSide is a single ear, the fitted
                                            // state differs from the loaded one, and the program's
                                            // IsBinauralEnvironment item reads false; the item is
                                            // cast straight to bool.
                                            bool isEnvBinauralDisable = false;

                                            if (_Session.IsBinaural)
                                            {
                                                if ((ReadDeviceNeededSide == CyveZo.Fuse.Common.EarSide.RIGHT_EAR) ||
                                                   (ReadDeviceNeededSide == CyveZo.Fuse.Common.EarSide.LEFT_EAR))
                                                {
                                                    if (!_Session.IsFittedSameAsLoaded())
                                                    {
                                                        isEnvBinauralDisable = !(bool)GetFittingSoftWareDataItem(side, "FittingSoftwareData.IsBinauralEnvironment", program.ProgramIndex, true);
                                                    }
                                                }
                                            }

                                            foreach (Feature feature in program.Environment.Features.Values)
                                            {
                                                if (feature.ID == "NaturalDirectionality" && foundWNR)
                                                {
                                                    continue;
                                                }

                                                // With the environment marked non-binaural, Boolean
                                                // features that need binaural are skipped, so their
                                                // domain values are not overwritten from the device.
                                                if (isEnvBinauralDisable == true && feature.NeedsBinaural &&
                                                    feature.DataType == "Boolean")
                                                {
                                                    continue;
                                                }

                                                // Program-type features are never read from the
                                                // device here.
                                                if (feature.FeatureType != FeatureTypes.Program)
                                                {
                                                    object featureValue = null;

                                                    // For a side that needs migration,
                                                    // NaturalDirectionality is derived from the legacy
                                                    // InputMode value, for example "Bass2Monitor" maps
                                                    // to "MonitorEar", and is set only if the feature
                                                    // has that value ID; featureValue stays null, so the
                                                    // generic assignment below does not run for it.
                                                    if (feature.ID == "NaturalDirectionality" && needsMigrationLegacy)
                                                    {
                                                        // calcualte Natural from legacy features
                                                        object legacyDirectionalityValue = GetFeatureOnProgram(side, program.ProgramIndex,
                                                            "InputMode");
                                                        string naturalValueId = MatchLegacyRatatoskIdToNameId(legacyDirectionalityValue);
                                                        if (feature.Values.ContainsKey(naturalValueId))
                                                        {
                                                            feature.Value = feature.Values[naturalValueId];
                                                        }
                                                    }
                                                    else
                                                    {
                                                        featureValue = GetFeatureOnProgram(side, program.ProgramIndex, feature.RatatoskID);
                                                    }

                                                    // Both GainDepths features go to EVFT2AndPNRManager
                                                    // even when featureValue is null; every other
                                                    // feature is assigned only when a value was read.
                                                    if (feature.ID == "EVFT.Volume.GainDepths" || feature.ID == "EVFT.PNR.GainDepths")
                                                    {
                                                        EVFT2AndPNRManager.SyncDomainEVFTWithInstrument(feature as EVFT, featureValue);
                                                    }
                                                    else if (featureValue != null)
                                                    {
                                                        feature.Value = featureValue;
                                                    }
                                                }
                                            }

                                            // Satisfy start gains are read only when Satisfy is
                                            // enabled, and the initial start gains are set to that
                                            // same value.
                                            if (activeProduct.IsSatisfyEnabled)
                                            {
                                                program.SatisfyStartGains =
                                                    GetGain(ratatoskProgram, activeProduct.InputLevels, SatisfyCurves.Start);
                                                program.SatisfyInitialStartGains = program.SatisfyStartGains;
                                            }

                                            // End gains and MPO are read before ReloadResponses,
                                            // so the reloaded EndNone responses are built from the
                                            // new values.
                                            program.Gains =
                                                GetGain(ratatoskProgram, activeProduct.InputLevels, SatisfyCurves.EndNone);
                                            program.MPO = GetActualMPO(ratatoskProgram);
                                            program.ReloadResponses(SatisfyCurves.EndNone);

                                            // TSG feature rules are enforced with false before the
                                            // domain TSG curve is refreshed for this program.
                                            programSlot.EnforceTsgFeatureRules(false);
                                            UpdateTsgCurveInDomainProgram(side, program.ProgramIndex);
                                        }
                                    }
                                }
                            }

                            // The volume range is validated once per product, after every program
                            // has been synchronized.
                            ValidateVolumeRange(activeProduct);
                        }

                        #endregion Left/Right
                        break;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                _Session.IsReadingFromDevice = false;
            }
        }

        /// <summary>
        /// Turns a legacy InputMode value into a NaturalDirectionality value ID by matching its
        /// text. Five names are mapped and "Omni" passes through unchanged, while null, empty or
        /// unknown text returns string.Empty.
        /// </summary>
        private string MatchLegacyRatatoskIdToNameId(object legacyValue)
        {
            string newValue = string.Empty;
            if (legacyValue == null || string.IsNullOrEmpty(legacyValue.ToString()))
            {
                return newValue;
            }

            switch (legacyValue.ToString())
            {
                case "Omni":
                    newValue = "Omni";
                    break;
                case "Bass2FocusHyperCardioid":
                    newValue = "FocusEar";
                    break;
                case "Bass2Monitor":
                    newValue = "MonitorEar";
                    break;
                case "Bass3Monitor":
                    newValue = "MonitorEar3";
                    break;
                case "Bass3Focus":
                    newValue = "FocusEar3";
                    break;
                default:
                    break;
            }

            return newValue;
        }

        /// <summary>
        /// Reads one ear. It loads info-space HI and program fitting data into the domain, and if
        /// the channel is connected it reads the instrument and then its programs, legacy setup,
        /// remote-control program names, ADL, patient first name and BLE devices. currentStep
        /// advances three times before the channel check and once more when connected. The result
        /// is Success when the instrument is missing or fresh, and DeviceInBadStateCantRead when
        /// the channel is down or anything throws.
        /// </summary>
        private CommunicationStatusMessage ReadRatatoskHearingInstrument(EarSide side, EarSide satisfyUseSessionSide, ref int currentStep, int totalSteps)
        {
            CommunicationStatusMessage status = CommunicationStatusMessage.Success;

            // jump out if neither side
            if (side == EarSide.NO_EARS || side == EarSide.BOTH_EARS) return status;

            try
            {
                IRatatoskProduct instrument = GetInstrumentObject(side);
                if (instrument != null && !instrument.IsFreshInstrument())
                {
                    // The flag is set only while this read runs, and the finally block clears it
                    // even after an exception.
                    _Session.IsReadingFromDevice = true;

                    string message = string.Empty;

                    // Both ears build the same progress text and differ only in the ear-side
                    // string inserted into it.
                    if (side == EarSide.RIGHT_EAR)
                    {
                        message = String.Format(GetStringValueByID("4072"), GetEarSideString(EarSide.RIGHT_EAR));
                    }
                    else if (side == EarSide.LEFT_EAR)
                    {
                        message = String.Format(GetStringValueByID("4072"), GetEarSideString(EarSide.LEFT_EAR));
                    }

                    // ----------------------------------
                    // read identity and hearing aid info
                    // ----------------------------------
                    AsyncManager.UpdateProgress(currentStep++, totalSteps, message);

                    // An exception thrown in either info-space read skips the device read entirely
                    // and marks this ear DeviceInBadStateCantRead.
                    ReadInfoSpaceHIFittingData(side);

                    AsyncManager.UpdateProgress(currentStep++, totalSteps, message);

                    ReadInfoSpaceProgramFittingData(side);

                    // ---------------------
                    // read hearing info
                    // ---------------------
                    AsyncManager.UpdateProgress(currentStep++, totalSteps, message);

                    // The info-space reads above run regardless of the channel; only the device
                    // reads below need it connected.
                    if (instrument.IsChannelConnected())
                    {
                        // instrument.Read runs first and ReadInstrumentPrograms before
                        // SetLegacyIfNeeded, which then queries program features and fitting data
                        // for the same side.
                        instrument.Read();

                        AsyncManager.UpdateProgress(currentStep++, totalSteps, message);
                        ReadInstrumentPrograms(side);
                        SetLegacyIfNeeded(side);
                        ReadRemoteControlProgramNames(side);
                        DoReadADL(side, satisfyUseSessionSide);
                        ReadDevicePatientFirstName(side); 
                        ReadBLEDevices(side);
                    }
                    else
                    {
                        status = CommunicationStatusMessage.DeviceInBadStateCantRead;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                status = CommunicationStatusMessage.DeviceInBadStateCantRead;
            }
            finally
            {
                _Session.IsReadingFromDevice = false;
            }

            return status;
        }
        /// <summary>
        /// For a device that IsLegacyDevice reports as legacy, this looks at each active program
        /// whose stored environment id is 4096 and whose device InputMode is neither Omni nor
        /// AdaptiveDirectionalitySoftSwitching. The session mapper must return
        /// "BasicPlusSoftSwitching" unchanged for the check to apply. Such a slot is moved to
        /// environment number 1, its program is read again, and its compression, bass boost and TSG
        /// features are restored from fitting data.
        /// </summary>
        private void SetLegacyIfNeeded(EarSide side)
        {
            if (side == CyveZo.Fuse.Common.EarSide.NO_EARS || side == CyveZo.Fuse.Common.EarSide.BOTH_EARS)
            {
                return;
            }

            CyveZo.Fuse.Domain.ActiveProduct activeProduct = _Session.GetActiveProduct(side);

            if (activeProduct == null)
            {
                return;
            }

            // have to determine if needing migration to all around even if setup just read from device
            bool needsMigrationLegacy = IsLegacyDevice(activeProduct);

            // if legacy migration
            if (needsMigrationLegacy)
            {
                // Slots are visited by index through AvailablePrograms; null or inactive slots and
                // slots lacking a program or environment are skipped.
                for (int index = 0; index < activeProduct.AvailablePrograms.Count; index++)
                {
                    CyveZo.Fuse.Domain.ProgramSlot programSlot = activeProduct.AvailablePrograms[index];
                    if (programSlot != null && programSlot.IsActive && programSlot.Program != null && programSlot.Program.Environment != null)
                    {
                        // The environment id comes from the fitting software data item stored for
                        // this program index and is converted to long for the comparison with
                        // 4096.
                        long environmentId = Convert.ToInt64(GetFittingSoftWareDataItem(side, FittingSoftwareData.EnvironmentId, programSlot.Program.ProgramIndex, true));
                        if (needsMigrationLegacy && Session.Instance.LegacyMigrateEnvironmentMapper != null && environmentId == 4096 &&
                            ("BasicPlusSoftSwitching" == _Session.LegacyMigrateEnvironmentMapper("BasicPlusSoftSwitching")))
                        {
                            object inputMode = GetFeatureOnProgram(side, programSlot.Program.ProgramIndex, "InputMode");

                            if (inputMode.ToString() != "Omni" && inputMode.ToString() != "AdaptiveDirectionalitySoftSwitching")
                            {
                                environmentId = 0x1;
                                // The switch, re-read and feature restore happen only when the
                                // program is not already on environment 1, so running the method
                                // again does not repeat them.
                                if (programSlot.Program.Environment.Number != environmentId)
                                {
                                    environmentId = 0x1;
                                    // The slot's current environment is changed first, then the
                                    // program is read again from the device, and then the features
                                    // are set from stored data.
                                    programSlot.CurrentEnvironment = programSlot.Environments.Find(e => e.Number == environmentId);
                                    this.ReadInstrumentLegacyProgram(side, programSlot.Program.ProgramIndex);
                                    SetFeaturesUsingRatatoskID(programSlot.Program, side);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restores three environment features, JALLERIX.CompressionMode, JALLERIX.LFBassboost and
        /// TSG.Profile, from their stored fitting software data items by Ratatosk ID; a feature
        /// missing from the environment or a null item is left as it is.
        /// </summary>
        private void SetFeaturesUsingRatatoskID(CyveZo.Fuse.Domain.Program program, CyveZo.Fuse.Common.EarSide side)
        {
            if (side == CyveZo.Fuse.Common.EarSide.NO_EARS || side == CyveZo.Fuse.Common.EarSide.BOTH_EARS)
            {
                return;
            }

            if (program == null || program.Environment == null || program.Environment.Features == null)
            {
                return;
            }

            if (program.Environment.Features.ContainsKey("JALLERIX.CompressionMode"))
            {
                CyveZo.Fuse.DomainFeatures.Feature feature = program.Environment.Features["JALLERIX.CompressionMode"];
                object compressionMode = GetFittingSoftWareDataItem(side, FittingSoftwareData.CompressionMode, program.ProgramIndex, true);
                if (compressionMode != null)
                {
                    feature.SetFeatureValueForRatatoskID(compressionMode.ToString());
                    // Initial gain is set up after the compression feature takes its new value and
                    // before CurrentCompressionMode is updated.
                    program.SetupInitialGain();

                    CyveZo.Fuse.Common.CurveCompressionMode curveMode = CyveZo.Fuse.Common.CurveCompressionMode.Linear;
                    // The same stored text is parsed into CurveCompressionMode, and the out value
                    // is assigned to the program whether or not the parse succeeded.
                    Enum.TryParse<CyveZo.Fuse.Common.CurveCompressionMode>(compressionMode.ToString(), out curveMode);
                    program.CurrentCompressionMode = curveMode;
                }
            }

            if (program.Environment.Features.ContainsKey("JALLERIX.LFBassboost"))
            {
                CyveZo.Fuse.DomainFeatures.Feature feature = program.Environment.Features["JALLERIX.LFBassboost"];
                object bassboost = GetFittingSoftWareDataItem(side, FittingSoftwareData.LFBassboost, program.ProgramIndex, true);
                if (bassboost != null)
                {
                    feature.SetFeatureValueForRatatoskID(bassboost.ToString());
                }
            }

            if (program.Environment.Features.ContainsKey("TSG.Profile"))
            {
                CyveZo.Fuse.DomainFeatures.Feature feature = program.Environment.Features["TSG.Profile"];
                object tsgProfile = GetFittingSoftWareDataItem(side, "FittingSoftwareData.TsgProfile", program.ProgramIndex, true);
                if (tsgProfile != null)
                {
                    feature.SetFeatureValueForRatatoskID(tsgProfile.ToString());
                }
            }
        }

        /// <summary>
        /// Reads one program from the device again, with the side's programs marked Offline during
        /// the read and Unknown afterwards. programIndex must be a key of RightPrograms or
        /// LeftPrograms, otherwise the dictionary indexer throws KeyNotFoundException.
        /// </summary>
        private void ReadInstrumentLegacyProgram(EarSide side, int programIndex)
        {
            // jump out if neither side
            if (side == EarSide.NO_EARS || side == EarSide.BOTH_EARS) return;

            switch (side)
            {
                case EarSide.RIGHT_EAR:
                    MarkProgramsPresetMode(side, ProgramPresetMode.Offline);
                    RightPrograms[programIndex].Read();
                    MarkProgramsPresetMode(side, ProgramPresetMode.Unknown);
                    break;
                case EarSide.LEFT_EAR:
                    MarkProgramsPresetMode(side, ProgramPresetMode.Offline);
                    LeftPrograms[programIndex].Read();
                    MarkProgramsPresetMode(side, ProgramPresetMode.Unknown);
                    break;
            }
        }
        /// <summary>
        /// DoWork handler: e.Argument must be a List&lt;object&gt; whose item 0 is a
        /// List&lt;EarSide&gt; holding the side to read and then the Satisfy session side, and
        /// whose item 1 is the issueAllCommands bool; e.Result is set in finally.
        /// </summary>
        private void OnReadHearingInstruments(object sender, DoWorkEventArgs e)
        {
            List<object> list = (List<object>)e.Argument;
            List<EarSide> sideList = (List<EarSide>)list[0];
            EarSide side = sideList[0];
            EarSide satisfyUseSessionSide = sideList[1];
            bool issueAllCommands = (bool)list[1];

            // initialize
            CommunicationStatusMessage status = CommunicationStatusMessage.Success;

            try
            {
                // The dongle LED blink and the hold are taken before any device work; both are
                // released in the finally block.
                FittingDongleSetFastBlinkLedSide(EarSide.BOTH_EARS);
                SynchronizeHold(side);

                _Session.SendDisableUIRefreshEvent(EarSide.BOTH_EARS, false);

                #region Statics

                // The progress total is 10, plus 4 for both ears. Traced through a connected
                // single ear, the counter reaches 9 of 10; with both ears it reaches 13 of 14,
                // before the final update to 100.
                int maxProgressCount = 10;
                if (side == EarSide.BOTH_EARS)
                    maxProgressCount = maxProgressCount + 4;

                int progressCounter = 0;
                string message = string.Empty;

                // The per-side force-WNR, legacy and migration flags start each read at false, so
                // values from an earlier read do not carry over.
                _RightForceWNROff = false;
                _LeftForceWNROff = false;
                _IsLegacyRight = false;
                _IsLegacyLeft = false;
                _NeedsMigrationToAllAroundRight = false;
                _NeedsMigrationToAllAroundLeft = false;
                #endregion Statics

                #region Start async reads

                // The counter moves once for each ear slot even when that ear is not selected, so
                // later step numbers do not depend on which ears are read.
                progressCounter++;
                if (EarSideExtensions.ContainsSide(side, EarSide.RIGHT_EAR))
                {
                    message = String.Format(GetStringValueByID("4072"), GetEarSideString(EarSide.RIGHT_EAR));
                    AsyncManager.UpdateProgress(progressCounter, maxProgressCount, message);

                    // Program counts for the two ears are synced concurrently, and
                    // WaitForTasksAndClear blocks until both tasks finish before the full reads
                    // start.
                    _TskStartReadAsyncRight = Task.Factory.StartNew(() => SynchronizeProgramCountFromDevice(EarSide.RIGHT_EAR));
                }

                progressCounter++;
                if (EarSideExtensions.ContainsSide(side, EarSide.LEFT_EAR))
                {
                    message = String.Format(GetStringValueByID("4072"), GetEarSideString(EarSide.LEFT_EAR));
                    AsyncManager.UpdateProgress(progressCounter, maxProgressCount, message);

                    _TskStartReadAsyncLeft = Task.Factory.StartNew(() => SynchronizeProgramCountFromDevice(EarSide.LEFT_EAR));
                }

                WaitForTasksAndClear(ref _TskStartReadAsyncRight, ref _TskStartReadAsyncLeft);
                // Communication monitoring is paused only after the count sync and is resumed in
                // the finally block.
                PauseCommunicationMonitoring(side);

                #endregion Start async reads

                #region Read

                // Full reads run one after the other, right ear then left, and share
                // progressCounter by reference.
                if (EarSideExtensions.ContainsSide(side, EarSide.RIGHT_EAR))
                {
                    message = String.Format(GetStringValueByID("4072"), GetEarSideString(EarSide.RIGHT_EAR));
                    AsyncManager.UpdateProgress(progressCounter, maxProgressCount, message);

                    // The per-ear status returned here is not stored in status, so e.Result
                    // changes only when this handler itself catches an exception.
                    ReadRatatoskHearingInstrument(EarSide.RIGHT_EAR, satisfyUseSessionSide, ref progressCounter, maxProgressCount);
                }

                if (EarSideExtensions.ContainsSide(side, EarSide.LEFT_EAR))
                {
                    message = String.Format(GetStringValueByID("4072"), GetEarSideString(EarSide.LEFT_EAR));
                    AsyncManager.UpdateProgress(progressCounter, maxProgressCount, message);

                    ReadRatatoskHearingInstrument(EarSide.LEFT_EAR, satisfyUseSessionSide, ref progressCounter, maxProgressCount);
                }

                #endregion Read

                #region Progress updates

                progressCounter++;
                if (EarSideExtensions.ContainsSide(side, EarSide.RIGHT_EAR))
                {
                    message = String.Format(GetStringValueByID("4072"), GetEarSideString(EarSide.RIGHT_EAR));
                    AsyncManager.UpdateProgress(progressCounter, maxProgressCount, message);

                    // Domain synchronization for the two ears runs in parallel tasks, started only
                    // after both device reads have returned.
                    _TskStartReadAsyncRight = Task.Factory.StartNew(() => SynchronizeRatatoskInstrumentToDomain(EarSide.RIGHT_EAR));
                }

                progressCounter++;
                if (EarSideExtensions.ContainsSide(side, EarSide.LEFT_EAR))
                {
                    message = String.Format(GetStringValueByID("4072"), GetEarSideString(EarSide.LEFT_EAR));
                    AsyncManager.UpdateProgress(progressCounter, maxProgressCount, message);

                    _TskStartReadAsyncLeft = Task.Factory.StartNew(() => SynchronizeRatatoskInstrumentToDomain(EarSide.LEFT_EAR));
                }

                // Coupler configuration updates and program synchronization below start only after
                // both synchronization tasks have finished.
                WaitForTasksAndClear(ref _TskStartReadAsyncRight, ref _TskStartReadAsyncLeft);

                progressCounter++;

                if (EarSideExtensions.ContainsSide(side, EarSide.RIGHT_EAR))
                {
                    UpdateCouplerConfigFromDevice(EarSide.RIGHT_EAR);
                }

                if (EarSideExtensions.ContainsSide(side, EarSide.LEFT_EAR))
                {
                    UpdateCouplerConfigFromDevice(EarSide.LEFT_EAR);
                }

                // message still holds the last ear's text, which is the left ear when both ears
                // are read.
                AsyncManager.UpdateProgress(progressCounter, maxProgressCount, message);

                // Cached global program features are reset only when a binaural session has read
                // both ears.
                if (_Session.IsBinaural && side == EarSide.BOTH_EARS)
                {
                    ResetCachedGlobalProgramFeatures();
                }

                ResetSatisfyStatus();

                #endregion Progress updates

                #region Synchronization

                // Program synchronization and the auto-phone environment check are skipped when
                // issueAllCommands is true.
                if (!issueAllCommands)
                {
                    // When a binaural session reads one ear and ReadDeviceNeededSide is also a
                    // single ear, only that side's programs are synchronized and the E2E mirror
                    // features are re-applied; otherwise all programs are synchronized.
                    if (_Session.IsBinaural && CyveZo.Fuse.Common.EarSideExtensions.IsMonaural(side) && CyveZo.Fuse.Common.EarSideExtensions.IsMonaural(ReadDeviceNeededSide))
                    {
                        _Session.SynchronizePrograms(side);
                        SyncE2EFeaturesAfterInstrumentRead(side);
                    }
                    else
                    {
                        _Session.SynchronizePrograms();
                    }
                    _Session.ValidateAutoPhoneEnvironment();
                }

                #endregion Synchronization

                #region Clean up

                AsyncManager.UpdateProgress(100, message);
                // Returning from the try block still runs the finally block below.
                return;

                #endregion Clean up
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                status = CommunicationStatusMessage.DeviceInBadStateCantRead;
            }
            finally
            {
                // Cleanup order: resume monitoring, release the hold, publish the result, clear
                // dirty flags on success, re-enable UI refresh, then stop the LED blink.
                ResumeCommunicationMonitoring(side);

                SynchronizeRelease(side);

                e.Result = status;
                // Measurement and HI dirty flags are cleared only on success, so after a failed
                // read they keep their current flags.
                if (status == CommunicationStatusMessage.Success)
                {
                    _Session.MeasurementDataDirtyFlag = CyveZo.Fuse.Common.DirtyFlagMeasurementData.DF_NONE;
                    _Session.ClearAllDirtyFlags(DirtyFlag.HI);
                }
                _Session.SendEnableUIRefreshEvent(EarSide.BOTH_EARS, false);
                FittingDongleSetFastBlinkLedSide(EarSide.NO_EARS);
            }
        }
        /// <summary>
        /// During an E2E fitting, after a single-ear read with both products present, each product
        /// feature with Ratatosk ID MirrorServicePresetBasedPB.Enable or
        /// MirrorServicePresetBasedVC.Enable whose value is boolean true is written as true to
        /// every program on that side.
        /// </summary>
        private void SyncE2EFeaturesAfterInstrumentRead(EarSide side)
        {
            if (!CyveZo.Fuse.Common.EarSideExtensions.IsMonaural(side) || _Session.ActiveProductRight == null || _Session.ActiveProductLeft == null)
            {
                return;
            }
            ActiveProduct activeProduct = (side == EarSide.RIGHT_EAR) ? _Session.ActiveProductRight : _Session.ActiveProductLeft;
            if (_Session.IsE2EEnabledFittingInProgress() && CyveZo.Fuse.Common.EarSideExtensions.IsMonaural(side))
            {
                foreach (Feature feature in activeProduct.AllFeatures.Values)
                {
                    if (feature.RatatoskID == "MirrorServicePresetBasedPB.Enable" || feature.RatatoskID == "MirrorServicePresetBasedVC.Enable")
                    {
                        if (feature.Value is Boolean && (Boolean)feature.Value == true)
                        {
                            SetFeatureOnAllPrograms(side, feature.RatatoskID, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies device values into one domain program, but only for a product whose
        /// IsAllAroundLegacy is true. Unlike SynchronizeRatatoskInstrumentToDomain, every
        /// non-program feature takes the read value, null included, with no special cases and no
        /// TSG rule enforcement.
        /// </summary>
        private void SynchronizeLegacyProgramInstrumentToDomain(EarSide side, CyveZo.Fuse.Domain.Program domainProgram)
        {
            // jump out if neither side
            if (side == EarSide.NO_EARS || side == EarSide.BOTH_EARS) return;

            try
            {
                ActiveProduct activeProduct = _Session.GetActiveProduct(side);
                // this is a legacy device and all around migration is needed, get values from legacy presets instead
                if (activeProduct.IsAllAroundLegacy == false)
                {
                    return;
                }

                Dictionary<int, IRatatoskProgram> listRatatoskPrograms = (side == EarSide.RIGHT_EAR ? RightPrograms : LeftPrograms);
                if (listRatatoskPrograms != null && domainProgram != null && domainProgram.Environment != null)
                {
                    // The program dictionary is keyed by program index; a missing key throws, and
                    // the catch below hands the exception to ExceptionHandler.
                    IRatatoskProgram ratatoskProgram = listRatatoskPrograms[domainProgram.ProgramIndex];
                    if (ratatoskProgram != null)
                    {
                        foreach (Feature feature in domainProgram.Environment.Features.Values)
                        {
                            if (feature.FeatureType != FeatureTypes.Program)
                            {
                                object featureValue = null;

                                featureValue = GetFeatureOnProgram(side, domainProgram.ProgramIndex, feature.RatatoskID);

                                feature.Value = featureValue;
                            }
                        }

                        if (activeProduct.IsSatisfyEnabled)
                        {
                            domainProgram.SatisfyStartGains =
                                GetGain(ratatoskProgram, activeProduct.InputLevels, SatisfyCurves.Start);
                            domainProgram.SatisfyInitialStartGains = domainProgram.SatisfyStartGains;
                        }

                        domainProgram.Gains =
                            GetGain(ratatoskProgram, activeProduct.InputLevels, SatisfyCurves.EndNone);
                        domainProgram.MPO = GetActualMPO(ratatoskProgram);
                        domainProgram.ReloadResponses(SatisfyCurves.EndNone);

                        UpdateTsgCurveInDomainProgram(side, domainProgram.ProgramIndex);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
        #endregion Ratatosk -> Domain

        #region Read Fitting Software Data Item

        /// <summary>
        /// Reads HI-level fitting data and info-space parameters for one ear into the patient, the
        /// session and the active product. It needs an active product with a non-empty serial
        /// number, which is passed to every InfoSpace call. Exceptions outside the two inner try
        /// blocks reach the caller, which marks the ear unreadable.
        /// </summary>
        private void ReadInfoSpaceHIFittingData(EarSide side)
        {
            if (side == CyveZo.Fuse.Common.EarSide.NO_EARS || side == CyveZo.Fuse.Common.EarSide.BOTH_EARS)
            {
                return;
            }

            CyveZo.Fuse.Domain.ActiveProduct activeProd = (side == CyveZo.Fuse.Common.EarSide.LEFT_EAR) ? _Session.ActiveProductLeft : _Session.ActiveProductRight;
            if (activeProd == null)
            {
                return;
            }

            string hearingDevice = activeProd.SerialNumber;

            if (string.IsNullOrEmpty(hearingDevice))
            {
                return;
            }

            // Programming software name, version and client name are only written to the log.
            string stringItem = (string)GetFittingSoftWareDataItem(side, FittingSoftwareData.ProgrammingSoftware);
            Logger.LogData("Programming Software - " + stringItem, false);
            stringItem = (string)GetFittingSoftWareDataItem(side, FittingSoftwareData.ProgrammingSoftwareVersion);
            Logger.LogData("Programming Version - " + stringItem, false);

            stringItem = (string)GetFittingSoftWareDataItem(side, FittingSoftwareData.ClientName);
            Logger.LogData("Client Name - " + stringItem, false);

            CyveZo.Fuse.Domain.Patient patient = _Session.Patient;

            short valueShort = 0;
            double value;

            // HiExperience
            if (HasFeatureOnInstrument(side, FittingSoftwareData.HIExperienceLevel))
            {
                // The stored value is used as an index into the preference's Values list; a
                // conversion error or an index out of range is handed to ExceptionHandler and the
                // patient value stays unchanged.
                object jallerixData = GetFittingSoftWareDataItem(side, FittingSoftwareData.HIExperienceLevel);
                if (jallerixData != null)
                {
                    try
                    {
                        PreferenceEnum p = _Session.FindPreference(PreferenceIDs.HIExperience.ToString()) as PreferenceEnum;
                        if (p != null)
                        {
                            patient.HIExperience = p.Values[Convert.ToInt16(jallerixData)];
                            patient.HIExperienceBeforeAutofit = patient.HIExperience;
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandler.HandleException(ex);
                    }
                }
            }

            // CircuitType
            if (HasFeatureOnInstrument(side, FittingSoftwareData.CircuitType))
            {
                object jallerixData = GetFittingSoftWareDataItem(side, FittingSoftwareData.CircuitType);
                if (jallerixData != null)
                {
                    try
                    {
                        PreferenceEnum p = _Session.FindPreference("TypeOfCircuit") as PreferenceEnum;
                        if (p != null)
                        {
                            // CircuitType follows the same pattern, and its before-autofit copy is
                            // set to the same value.
                            patient.CircuitType = p.Values[Convert.ToInt16(jallerixData)];
                            patient.CircuitTypeBeforeAutofit = patient.CircuitType;
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandler.HandleException(ex);
                    }
                }
            }

            // UserExperienceLevel planning data level
            valueShort = 0;
            // The experience level is read only when IsHiFresh is false for the side; otherwise
            // the patient's current level stays as it is.
            if (activeProd.IsHiFresh(side) == false)
            {
                valueShort = Convert.ToInt16(GetFittingSoftWareDataItem(side, FittingSoftwareData.UserExpLevel));
                patient.ExperienceLevel = Patient.ExperienceValues[valueShort];
            }

            // SNR
            valueShort = Convert.ToInt16(GetFittingSoftWareDataItem(side, FittingSoftwareData.SNR));
            // A raw SNR of 0x7FFF is stored as NaN; any other value is stored as a double, for
            // example 12 becomes 12.0.
            if (valueShort == 0x7FFF)
            {
                value = double.NaN;
            }
            else
            {
                value = valueShort;
            }

            // Only RIGHT_EAR and LEFT_EAR reach this point, so the else branch is always the left
            // ear.
            if (side == CyveZo.Fuse.Common.EarSide.RIGHT_EAR)
            {
                patient.SNRRight = value;
            }
            else
            {
                patient.SNRLeft = value;
            }

            // WRS
            valueShort = Convert.ToInt16(GetFittingSoftWareDataItem(side, FittingSoftwareData.WRS));
            // WRS uses the same 0x7FFF-to-NaN rule and is stored in the WRN fields for the side.
            if (valueShort == 0x7FFF)
            {
                value = double.NaN;
            }
            else
            {
                value = valueShort;
            }

            if (side == CyveZo.Fuse.Common.EarSide.RIGHT_EAR)
            {
                patient.WRNRight = value;
            }
            else
            {
                patient.WRNLeft = value;
            }

            // Speech Test
            valueShort = Convert.ToInt16(GetFittingSoftWareDataItem(side, FittingSoftwareData.SpeechTestResult));
            // The stored speech test result indexes SpeechTestPreference.Values with no local try
            // block, so a bad index propagates to the caller.
            patient.SpeechTestPreference.Value = _Session.Patient.SpeechTestPreference.Values[valueShort];

            // fitting rule used (legacy presets?)
            ReadFittingRuleAndParameter(hearingDevice);

            ReadIntoActiveProductParameter(hearingDevice, activeProd);

            //ADL Logging state
            short logState = Convert.ToInt16(GetFittingSoftWareDataItem(side, FittingSoftwareData.ADLState));
            // The raw short is cast straight to ADLLoggingStates.
            activeProd.ADL.LoggingState = (ADLLoggingStates)logState;

            activeProd.PowerBands = (PowerBands)InfoSpace.GetInfoSpaceEnumParameterValue(hearingDevice, InfoSpaceParameterTypes.PowerBands);

            ReadRealEarMeasurementData(hearingDevice, activeProd.EarSide);

            short valueFMode = InfoSpace.GetInfoSpaceEnumParameterValue(hearingDevice, InfoSpaceParameterTypes.ClientFittingMode);

            // Adult mode is used when the stored mode is -1, the age is -1, or the mode is
            // non-zero with an age over 16*12 = 192 months. For example, mode 1 at 200 months
            // gives Adult, while mode 1 at 100 months keeps mode 1, and mode 0 is kept at any
            // known age.
            if (valueFMode == -1 || _Session.Patient.AgeInMonths == -1 || (valueFMode != 0 && _Session.Patient.AgeInMonths > 16 * 12))
            {
                _Session.ClientFittingMode = CyveZo.Fuse.Common.ClientFittingMode.Adult;
            }
            else
            {
                _Session.ClientFittingMode = (CyveZo.Fuse.Common.ClientFittingMode)valueFMode;
            }

            // Audiogram settings, measurement method and target percentage are read only when the
            // info space for this serial number is valid; otherwise the session keeps its values.
            if (InfoSpace.IsInfoSpaceValid(hearingDevice))
            {
                // Audiometric type 
                _Session.AudiogramMeasuredIn = (AudiometricMeasurement)InfoSpace.GetInfoSpaceEnumParameterValue(hearingDevice, InfoSpaceParameterTypes.AudiogramMeasuredIn);
                _Session.AudiogramTransducer = (Transducer)InfoSpace.GetInfoSpaceEnumParameterValue(hearingDevice, InfoSpaceParameterTypes.AudiogramTransducer);

                // Measurement Method
                CyveZo.Fuse.Common.MeasurementMethod audMeasurementMethod = (MeasurementMethod)InfoSpace.GetInfoSpaceEnumParameterValue(hearingDevice, InfoSpaceParameterTypes.AudiogramMeasurementMethod);
                _Session.TargetPercentageValue = (TargetPercentage)InfoSpace.GetInfoSpaceEnumParameterValue(hearingDevice, InfoSpaceParameterTypes.TargetPercentage);

                PreferenceEnum measurePreference = _Session.FindPreference("MeasurementMethod") as PreferenceEnum;

                if (measurePreference != null)
                {
                    // The measurement-method preference is set only when one of its values has an
                    // ID equal to the enum's name.
                    PreferenceValue val = measurePreference.Values.Find(p => p.ID == audMeasurementMethod.ToString());

                    if (val != null)
                    {
                        if (measurePreference.Values.Contains(val))
                        {
                            measurePreference.Value = val;
                        }
                    }
                }
            }

            // Physical properties are read last, after every other info-space parameter has been
            // applied.
            ReadPhysicalPropertiesInfoSpaceParamters(activeProd);
        }

        #endregion Read Fitting Software Data Item
    }
}
