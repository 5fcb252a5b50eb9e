/*
 * Resolves clashes among four program features, TSG.Enabled, WindNoiseReduction.Mode,
 * FreqLow.Level and AfxdfsInitFree, by switching off whichever feature conflicts with the one just
 * turned on and raising a static event that names the clash. Most public entry points first check
 * the side and SyncUIState, open an undo transaction through SetUpPossibleUndoRedo, and run a
 * per-side checker for the given side. When NeedToCheckOtherSide holds, they also run it for the
 * linked opposite side, then close the transaction with EndUndoRedoTransaction. In comparison
 * virtual mode the checkers edit the first virtual program of each side directly through the
 * Program overloads; otherwise they read and write through the session with the EarSide overloads.
 * Each checker records the prior value with UndoRedo before changing it and returns whether that
 * record was made, which also decides whether the second side may raise its own event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.Library.UndoRedo;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.Domain
{
    public static class WNRAndTSGManager
    {
        /// <summary>
        /// Package ids for which CheckIfCorrectPalpatinePackage returns false, so a product whose
        /// AlgoPackage is one of these never has TSG switched off by the wind noise reduction
        /// checks.
        /// </summary>
        private static List<string> _OldPalpatinePackages = new List<string>() { "P14", "P2", "P22" };

        /// <summary>
        /// Raised when TSG is switched off because wind noise reduction is on; like every event
        /// here it passes a null sender and EventArgs.Empty, so handlers cannot tell which side or
        /// program was affected.
        /// </summary>
        public static event EventHandler<System.EventArgs> WNRToTSGError;
        public static void OnWNRToTSGError()
        {
            // Copying the delegate to a local before the null test means a handler removed between
            // the test and the call cannot cause a null reference; every raiser below repeats this
            // pattern.
            EventHandler<System.EventArgs> handler = WNRToTSGError;
            if (handler != null)
            {
                handler(null, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// TSGToWNRError, TSGToFrequencyLoweringError and the combined
        /// TSGToFrequencyLoweringAndWNRError are raised only from the EarSide overload of
        /// CheckForErrorInTSG.
        /// </summary>
        public static event EventHandler<System.EventArgs> TSGToWNRError;
        public static void OnTSGToWNRError()
        {
            EventHandler<System.EventArgs> handler = TSGToWNRError;
            if (handler != null)
            {
                handler(null, System.EventArgs.Empty);
            }
        }

        public static event EventHandler<System.EventArgs> TSGToFrequencyLoweringError;
        public static void OnTSGToFrequencyLoweringError()
        {
            EventHandler<System.EventArgs> handler = TSGToFrequencyLoweringError;
            if (handler != null)
            {
                handler(null, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// FrequencyLoweringToTSGError, FrequencyLoweringToInitFreeError and
        /// FrequencyLoweringToInitFreeAndTSGError are alternatives: the frequency lowering code
        /// raises the combined event instead of the two single ones when both INIT Free and TSG had
        /// to be switched off.
        /// </summary>
        public static event EventHandler<System.EventArgs> FrequencyLoweringToTSGError;
        public static void OnFrequencyLoweringToTSGError()
        {
            EventHandler<EventArgs> handler = FrequencyLoweringToTSGError;
            if (handler != null)
            {
                handler(null, System.EventArgs.Empty);
            }
        }

        public static event EventHandler<System.EventArgs> TSGToFrequencyLoweringAndWNRError;
        public static void OnTSGToFrequencyLoweringAndWNRError()
        {
            EventHandler<System.EventArgs> handler = TSGToFrequencyLoweringAndWNRError;
            if (handler != null)
            {
                handler(null, System.EventArgs.Empty);
            }
        }

        public static event EventHandler<System.EventArgs> FrequencyLoweringToInitFreeError;
        public static void OnFrequencyLoweringToInitFreeError()
        {
            EventHandler<System.EventArgs> handler = FrequencyLoweringToInitFreeError;
            if (handler != null)
            {
                handler(null, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raised by both INIT Free checkers and by SetFrequencyLoweringOffOnAllPrograms when that
        /// method is asked to show errors and actually changed a value.
        /// </summary>
        public static event EventHandler<System.EventArgs> InitFreeToFrequencyLoweringError;
        public static void OnInitFreeToFrequencyLoweringError()
        {
            EventHandler<System.EventArgs> handler = InitFreeToFrequencyLoweringError;
            if (handler != null)
            {
                handler(null, System.EventArgs.Empty);
            }
        }

        public static event EventHandler<System.EventArgs> FrequencyLoweringToInitFreeAndTSGError;
        public static void OnFrequencyLoweringToInitFreeAndTSGError()
        {
            EventHandler<System.EventArgs> handler = FrequencyLoweringToInitFreeAndTSGError;
            if (handler != null)
            {
                handler(null, System.EventArgs.Empty);
            }
        }
        #region TSG

        /// <summary>
        /// Public TSG entry point; unlike the other entry points, it opens a transaction only when
        /// the side's active product reports HasTsg, and it never looks at the opposite side.
        /// </summary>
        public static void CheckForErrorInTSG(ISession session, EarSide side)
        {            
            if (side.IsMonaural() && SyncUIState(session))
            {
                ActiveProduct active = session.GetActiveProduct(side);

                if (active != null && active.HasTsg)
                {
                    bool isStarted;
                    // undoChange is true only when this call started the transaction itself, so a
                    // call made inside an existing transaction leaves closing it to whoever opened
                    // it.
                    bool undoChange = SetUpPossibleUndoRedo(out isStarted);

                    bool running = CheckForErrorInTSG(session, side, true);

                    if (undoChange)
                    {
                        // running is the checker's result, true when a prior value was recorded;
                        // its negation is passed on, so UndoRedo.UndoChange runs after the
                        // transaction ends only when nothing was recorded.
                        EndUndoRedoTransaction(isStarted, !running);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the opposite side passes IsMonaural, the session's UI is linked,
        /// and that side has an active product with a current program. For example, LEFT_EAR with
        /// linked UI and a right product holding a current program gives true, so callers also
        /// process RIGHT_EAR.
        /// </summary>
        private static bool NeedToCheckOtherSide(ISession session, EarSide side)
        {
            EarSide otherSide = GetOtherEarSide(side);
        
            if (!otherSide.IsMonaural())
            {
                return false;
            }

            ActiveProduct active = session.GetActiveProduct(otherSide);
            if (session != null && session.IsUILinked && active != null && active.CurrentProgram != null)
            {
                return true;
            }

            return false;
        }

        #endregion TSG

        #region Wind Noise Reduction

        /// <summary>
        /// Public wind noise reduction entry point: it turns TSG off on the given side, and on the
        /// linked side when there is one, if wind noise reduction applies there.
        /// </summary>
        public static void CheckForErrorInWNR(ISession session, EarSide side)
        {
            if (side.IsMonaural() && SyncUIState(session))
            {
                Program program = null;
                bool isStarted = false;
                bool running = false;
                bool undoChange = SetUpPossibleUndoRedo(out isStarted);

                // In comparison virtual mode the first virtual program of each side is edited
                // directly instead of through the session, so the Program overload of the checker
                // is used.
                if (session.IsInComparisonVirtualMode)
                {
                    program = GetVirtualProgram(session, side);
                    running = CheckForErrorInWNR(session, program, true);
                    if (NeedToCheckOtherSide(session, side))
                    {
                        // The opposite side gets showError = !running, so when the first side
                        // already recorded a change, the second changes silently. Results are
                        // OR-ed so a change on either side counts for the transaction handling.
                        running |= CheckForErrorInWNR(session, GetOtherSideVirtualProgram(session, side), !running);
                    }
                }
                else
                {
                    running = CheckForErrorInWNR(session, side, true);
                    if (NeedToCheckOtherSide(session, side))
                    {
                        running |= CheckForErrorInWNR(session, GetOtherEarSide(side), !running);
                    }
                }

                // EndUndoRedoTransaction is reached only when SetUpPossibleUndoRedo opened the
                // transaction here; it restores the Create mode and, when !running is true, calls
                // UndoRedo.UndoChange after ending the transaction.
                if (undoChange)
                {
                    EndUndoRedoTransaction(isStarted, !running);
                }
            }
        }

        /// <summary>
        /// Turns TSG.Enabled off in the given program when it is on, the program's
        /// WindNoiseReduction.Mode value is an IFeatureValue, and the product's package is outside
        /// _OldPalpatinePackages. The result reports only whether the old value was recorded, so it
        /// is false in Suspend mode even though TSG was still switched off.
        /// </summary>
        private static bool CheckForErrorInWNR(ISession session, Program program, bool showError)
        {
            bool recordError = false;
            if (IsFeatureOn(program, "TSG.Enabled"))
            {
                if (IsWNRSupported(program) && CheckIfCorrectPalpatinePackage(session, program.Side))
                {
                    // Recording happens before the write so that the undo entry holds the value
                    // TSG had before this change.
                    recordError = RecordPreviousFeatureValue(session, program, "TSG.Enabled");
                    
                    SetFeatureOffInProgram(session, program, "TSG.Enabled");

                    if (showError)
                    {
                        OnWNRToTSGError();
                    }
                }
            }
        
            return recordError;
        }

        #endregion Wind Noise Reduction

        #region Frequency Lowering

        /// <summary>
        /// Replaces the FreqLow.Level value with the entry keyed "LevelOff" in the feature's
        /// Values, and returns true only when it did so. A value whose id is already LevelOff, or
        /// whose id is null or empty, leaves the feature untouched and returns false.
        /// </summary>
        private static bool SetFrequencyLoweringOffInProgram(Program program)
        {
            bool valueChanged = false;
            Feature frequencyLowering = GetFrequencyLoweringFeature(program);
            
            if (frequencyLowering != null)
            {
                IFeatureValue featureValue = frequencyLowering.Value as IFeatureValue;
                if (featureValue != null && !String.IsNullOrEmpty(featureValue.FeatureValueId) && !featureValue.FeatureValueId.Equals("LevelOff"))
                {
                    frequencyLowering.Value = frequencyLowering.Values["LevelOff"];
                    valueChanged = true;
                }
            }

            return valueChanged;
        }

        /// <summary>
        /// Returns the FreqLow.Level feature, or null when the program, its environment or its
        /// features are missing or the key is absent; callers treat null as nothing to change.
        /// </summary>
        private static Feature GetFrequencyLoweringFeature(Program program)
        {
            if (program != null && program.Environment != null && program.Environment.Features != null && program.Environment.Features.ContainsKey("FreqLow.Level"))
            {
                return program.Environment.Features["FreqLow.Level"];
            }

            return null;
        }

        /// <summary>
        /// Unlike the Check entry points, this opens no transaction of its own and records previous
        /// values only when UndoRedo.HasCurrentTransaction is true. It edits the single given
        /// program, except that INIT Free is cleared on every program of program.Side. Events are
        /// raised without a showError flag.
        /// </summary>
        public static void ProcessRestrictionsInFrequencyLowering(ISession session, Program program)
        {
            if (program != null && SyncUIState(session))
            {
                bool isInitFreeBlocking = false;
                bool isTsgBlocking = false;

                bool initFreeOn = IsFeatureOn(program, "AfxdfsInitFree");
                bool tsgOn = IsFeatureOn(program, "TSG.Enabled");
                // The gate is IsFrequencyLoweringEnabled, which needs only a non-null value and
                // Enabled true; a value whose id is LevelOff still passes, so INIT Free and TSG
                // are cleared then as well.
                if (IsFrequencyLoweringEnabled(program))
                {
                    if (initFreeOn)
                    {
                        isInitFreeBlocking = true;
                        if (UndoRedo.HasCurrentTransaction)
                        {
                            RecordPreviousFeatureValue(session, program, "AfxdfsInitFree");
                        }

                        // Goes through the active product of program.Side, so every program of
                        // that side loses INIT Free, not only the one passed in.
                        SetInitFreeOnAllPrograms(session, program.Side, false);
                    }

                    if (tsgOn)
                    {
                        isTsgBlocking = true;

                        if (UndoRedo.HasCurrentTransaction)
                        {
                            // Besides the TSG value, the Enabled flags of the five features
                            // changed below are recorded, so an undo can restore both the value
                            // and the flags.
                            RecordPreviousFeatureValue(session, program, "TSG.Enabled");
                            RecordPreviousFeatureIsEnabled(session, program, "EVFT.Volume.GainDepths");
                            RecordPreviousFeatureIsEnabled(session, program, "BeamWidthLevel");
                            RecordPreviousFeatureIsEnabled(session, program, "NoiseTracker");
                            RecordPreviousFeatureIsEnabled(session, program, "WindNoiseReduction.Mode");
                            RecordPreviousFeatureIsEnabled(session, program, "Expansion");
                        }

                        // SetOffProgramFeatureValue writes only when TSG holds a boxed true; the
                        // five related features are then marked Enabled whatever their previous
                        // flag.
                        SetOffProgramFeatureValue(program, "TSG.Enabled");
                        SetFeatureIsEnabled(program, "EVFT.Volume.GainDepths", true);
                        SetFeatureIsEnabled(program, "BeamWidthLevel", true);
                        SetFeatureIsEnabled(program, "NoiseTracker", true);
                        SetFeatureIsEnabled(program, "WindNoiseReduction.Mode", true);
                        SetFeatureIsEnabled(program, "Expansion", true);
                    }
                }

                // Both blocks true gives the single combined event; otherwise each block that
                // fired raises its own event.
                if (isInitFreeBlocking && isTsgBlocking)
                {
                    OnFrequencyLoweringToInitFreeAndTSGError();
                }
                else
                {
                    if (isTsgBlocking)
                    {
                        OnFrequencyLoweringToTSGError();
                    }

                    if (isInitFreeBlocking)
                    {
                        OnFrequencyLoweringToInitFreeError();
                    }
                }
            }
        }

        /// <summary>
        /// Records the feature's Value cast with as to DomainFeatures.FeatureValue, so a value of
        /// another type is passed to UndoRedo.Record as null rather than failing the cast. This
        /// overload is selected only by an explicit type argument, as in the program-based INIT
        /// Free check.
        /// </summary>
        private static bool RecordPreviousFeatureValue<IFeatureValue>(ISession session, Program program, string featureId)
        {
            bool changeValueRegistered = false;
            // In Suspend mode nothing is recorded and false is returned, while callers still go on
            // to change the feature.
            if (UndoRedo.Instance.Mode != UndoRedo.TransactionModes.Suspend)
            {
                if (program != null && program.Environment != null)
                {
                    Features features = program.Environment.Features;

                    if (features != null && features.ContainsKey(featureId))
                    {
                        Feature featureToRecord = program.Environment.Features[featureId];

                        if (featureToRecord != null)
                        {
                            try
                            {
                                var valueToUndo = featureToRecord.Value as CyveZo.Fuse.DomainFeatures.FeatureValue;

                                UndoRedo.Record(featureToRecord, "Value", valueToUndo);
                                changeValueRegistered = true;
                            }
                            catch (Exception ex)
                            {
                                ExceptionHandler.HandleException(ex);
                            }
                        }
                    }
                }
            }

            return changeValueRegistered;
        }

        /// <summary>
        /// Overload for boolean features: Value must be a non-null bool, because it is unboxed
        /// before the try block and any other value throws to the caller rather than reaching
        /// ExceptionHandler.
        /// </summary>
        private static bool RecordPreviousFeatureValue(ISession session, Program program, string featureId)
        {
            bool changeValueRegistered = false;
            if (UndoRedo.Instance.Mode != UndoRedo.TransactionModes.Suspend)
            {
                if (program != null && program.Environment != null)
                {
                    Features features = program.Environment.Features;

                    if (features != null && features.ContainsKey(featureId))
                    {
                        Feature featureToRecord = program.Environment.Features[featureId];

                        if (featureToRecord != null)
                        {
                            bool valueToUndo = (bool)featureToRecord.Value;

                            try
                            {
                                // changeValueRegistered becomes true only if Record returns
                                // normally; an exception is passed to ExceptionHandler and false
                                // is returned.
                                UndoRedo.Record(featureToRecord, "Value", valueToUndo);
                                changeValueRegistered = true;
                            }
                            catch (Exception ex)
                            {
                                ExceptionHandler.HandleException(ex);
                            }
                        }
                    }
                }
            }

            return changeValueRegistered;
        }

        /// <summary>
        /// Same guards as the value overloads, but it records the feature's Enabled flag under the
        /// property name "Enabled", so an undo restores availability rather than the setting.
        /// </summary>
        private static bool RecordPreviousFeatureIsEnabled(ISession session, Program program, string featureId)
        {
            bool changeValueRegistered = false;
            if (UndoRedo.Instance.Mode != UndoRedo.TransactionModes.Suspend)
            {
                if (program != null && program.Environment != null)
                {
                    Features features = program.Environment.Features;

                    if (features != null && features.ContainsKey(featureId))
                    {
                        Feature featureToRecord = program.Environment.Features[featureId];

                        if (featureToRecord != null)
                        {
                            bool valueToUndo = featureToRecord.Enabled;

                            try
                            {
                                UndoRedo.Record(featureToRecord, "Enabled", valueToUndo);
                                changeValueRegistered = true;
                            }
                            catch (Exception ex)
                            {
                                ExceptionHandler.HandleException(ex);
                            }
                        }
                    }
                }
            }

            return changeValueRegistered;
        }

        /// <summary>
        /// Writes false only when the current value is a boxed true; null, false and non-bool
        /// values are left as they are, so an already-off feature gets no write.
        /// </summary>
        private static void SetOffProgramFeatureValue(Program program, string featureId)
        {
            if (program != null && program.Environment != null && program.Environment.Features != null && program.Environment.Features.ContainsKey(featureId))
            {
                Feature featureOff = program.Environment.Features[featureId];
                
                if (featureOff != null && featureOff.Value != null && featureOff.Value is bool && (bool)featureOff.Value)
                {
                    featureOff.Value = false;
                }
            }
        }

        /// <summary>
        /// A missing program, environment, feature collection or key is silently ignored.
        /// </summary>
        private static void SetFeatureIsEnabled(Program program, string featureId, bool isEnabled)
        {
            if (program != null && program.Environment != null && program.Environment.Features != null && program.Environment.Features.ContainsKey(featureId))
            {
                Feature featureOff = program.Environment.Features[featureId];
                if (featureOff != null)
                {
                    featureOff.Enabled = isEnabled;
                }
            }
        }

        /// <summary>
        /// Checks only that FreqLow.Level exists, has a value and is Enabled; it does not look at
        /// the level itself, unlike IsFrequencyLoweringOn, which also requires an id other than
        /// LevelOff.
        /// </summary>
        private static bool IsFrequencyLoweringEnabled(Program program)
        {
            bool isEnabled = false;
            if (program != null && program.Environment != null && program.Environment.Features != null && program.Environment.Features.ContainsKey("FreqLow.Level"))
            {
                Feature featureOn = program.Environment.Features["FreqLow.Level"];
                if (featureOn.Value != null && featureOn.Enabled)
                {
                    isEnabled = true;
                }
            }

            return isEnabled;
        }

        /// <summary>
        /// A missing feature counts as off; a non-null value must be a bool, since the cast throws
        /// for any other type.
        /// </summary>
        private static bool IsFeatureOn(Program program, string featureId)
        {
            bool featureOn = false;
            if (program != null && program.Environment != null && program.Environment.Features != null && program.Environment.Features.ContainsKey(featureId))
            {
                Feature feature = program.Environment.Features[featureId];
                if (feature.Value != null && (bool)feature.Value)
                {
                    featureOn = true;
                }
            }

            return featureOn;
        }



        /// <summary>
        /// Public frequency lowering entry point, following the same side, virtual mode, linked
        /// side and transaction steps as the wind noise reduction entry point.
        /// </summary>
        public static void CheckForErrorInFrequencyLowering(ISession session, EarSide side)
        {
            if (side.IsMonaural() && SyncUIState(session))
            {
                Program program = null;
                bool isStarted = false;
                bool running = false;
                bool undoChange = SetUpPossibleUndoRedo(out isStarted);

                if (session.IsInComparisonVirtualMode)
                {
                    program = GetVirtualProgram(session, side);
                    running = CheckForErrorInFrequencyLowering(session, program, true);
                    if (NeedToCheckOtherSide(session, side))
                    {
                        running |= CheckForErrorInFrequencyLowering(session, GetOtherSideVirtualProgram(session, side), !running);
                    }
                }
                else
                {
                    running = CheckForErrorInFrequencyLowering(session, side, true);
                    if (NeedToCheckOtherSide(session, side))
                    {
                        running |= CheckForErrorInFrequencyLowering(session, GetOtherEarSide(side), !running);
                    }
                }

                if (undoChange)
                {
                    EndUndoRedoTransaction(isStarted, !running);
                }
            }
        }

        /// <summary>
        /// Program-based check: when frequency lowering is enabled, INIT Free and TSG are each
        /// recorded and then set to false in this program only, whereas the EarSide overload clears
        /// INIT Free on every program of the side. recordError ORs both records.
        /// </summary>
        private static bool CheckForErrorInFrequencyLowering(ISession session, Program program, bool showError)
        {
            bool recordError = false;
            bool isInitFreeOn = IsFeatureOn(program, "AfxdfsInitFree");
            bool isTsgOn = IsFeatureOn(program, "TSG.Enabled");

            bool isInitFreeBlocking = false;
            bool isTsgBlocking = false;

            if (IsFrequencyLoweringEnabled(program))
            {
                if (isInitFreeOn)
                {
                    isInitFreeBlocking = true;
                    recordError = RecordPreviousFeatureValue(session, program, "AfxdfsInitFree");
                    SetFeatureOffInProgram(session, program, "AfxdfsInitFree");
                }

                if (isTsgOn)
                {
                    isTsgBlocking = true;
                    recordError |= RecordPreviousFeatureValue(session, program, "TSG.Enabled");
                    SetFeatureOffInProgram(session, program, "TSG.Enabled");
                }
            }

            // showError gates every event, so the opposite side's call, made with showError false,
            // changes features without raising anything.
            if (showError && isInitFreeBlocking && isTsgBlocking)
            {
                OnFrequencyLoweringToInitFreeAndTSGError();
            }
            else
            {
                if (showError && isTsgBlocking)
                {
                    OnFrequencyLoweringToTSGError();
                }

                if (showError && isInitFreeBlocking)
                {
                    OnFrequencyLoweringToInitFreeError();
                }
            }

            return recordError;
        }

        /// <summary>
        /// Unlike SetOffProgramFeatureValue, this writes false unconditionally, even when the
        /// feature is already false.
        /// </summary>
        private static void SetFeatureOffInProgram(ISession session, Program program, string featureId)
        {
            if (program == null || program.Environment == null || program.Environment.Features == null)
            {
                return;
            }

            if (program.Environment.Features.ContainsKey(featureId))
            {
                Feature featureOff = program.Environment.Features[featureId];
                if (featureOff != null)
                {
                    featureOff.Value = false;
                }
            }
        }

        private static CyveZo.Fuse.Domain.Program GetOtherSideVirtualProgram(ISession session, EarSide side)
        {
            return GetVirtualProgram(session, GetOtherEarSide(side));
        }

        /// <summary>
        /// Returns the program in the first virtual slot when the side's active product has at
        /// least one active virtual program, otherwise null. The Program-based checkers do nothing
        /// for a null program, because IsFeatureOn and the other lookups return false.
        /// </summary>
        private static CyveZo.Fuse.Domain.Program GetVirtualProgram(ISession session, EarSide side)
        {
            ActiveProduct active = session.GetActiveProduct(side);

            if (active != null && active.VirtualPrograms.ActiveCount > 0)
            {
                ProgramSlot virtualProgramSlot = active.VirtualPrograms[0];
                if (virtualProgramSlot != null)
                {
                    return virtualProgramSlot.Program;
                }
            }

            return null;
        }

       
        #endregion Frequency Lowering

        #region INIT Free

        /// <summary>
        /// Public INIT Free entry point, with the same side, virtual mode, linked side and
        /// transaction handling as the other Check entry points.
        /// </summary>
        public static void CheckForErrorInInitFree(ISession session, EarSide side)
        {
            if (side.IsMonaural() && SyncUIState(session))
            {
                Program program = null;
                bool isStarted = false;
                bool running = false;
                bool undoChange = SetUpPossibleUndoRedo(out isStarted);

                if (session.IsInComparisonVirtualMode)
                {
                    program = GetVirtualProgram(session, side);
                    running = CheckForErrorInInitFree(session, program, true);
                    if (NeedToCheckOtherSide(session, side))
                    {
                        running |= CheckForErrorInInitFree(session, GetOtherSideVirtualProgram(session, side), !running);
                    }
                }
                else
                {
                    running = CheckForErrorInInitFree(session, side, true);
                    if (NeedToCheckOtherSide(session, side))
                    {
                        running |= CheckForErrorInInitFree(session, GetOtherEarSide(side), !running);
                    }
                }

                if (undoChange)
                {
                    EndUndoRedoTransaction(isStarted, !running);
                }
            }
        }

        /// <summary>
        /// When INIT Free is on and frequency lowering has a level other than LevelOff, the level
        /// is recorded, replaced by LevelOff in this program, and the event raised if showError is
        /// set.
        /// </summary>
        private static bool CheckForErrorInInitFree(ISession session, Program program, bool showError)
        {
            bool recordError = false;

            bool initFreeOn = IsFeatureOn(program, "AfxdfsInitFree");
            bool frequencyLoweringOn = IsFrequencyLoweringOn(program);

            if (initFreeOn && frequencyLoweringOn)
            {
                // FreqLow.Level holds a feature value rather than a bool, so the explicit type
                // argument selects the generic overload, which records without the bool unboxing.
                recordError = RecordPreviousFeatureValue<CyveZo.Fuse.DomainFeature.Interfaces.IFeatureValue>(session, program, "FreqLow.Level");
                
                SetFrequencyLoweringOffInProgram(program);

                if (showError)
                {
                    OnInitFreeToFrequencyLoweringError();
                }
            }

            return recordError;
        }

        #endregion INIT Free

        #region General Methods

        /// <summary>
        /// Acts only when no transaction is open and the mode is Create. It then returns true,
        /// stores StartTransaction's result in isStarted, and switches the mode to UndoOnly, which
        /// it does even if StartTransaction returned false.
        /// </summary>
        private static bool SetUpPossibleUndoRedo(out bool isStarted)
        {
            bool undoChange = false;
            isStarted = false;

            if (!UndoRedo.HasCurrentTransaction && UndoRedo.Instance.Mode == UndoRedo.TransactionModes.Create)
            {
                undoChange = true;
                isStarted = UndoRedo.StartTransaction("Feature change from WNRAndTSGManager");
                UndoRedo.Instance.Mode = UndoRedo.TransactionModes.UndoOnly;
            }

            return undoChange;
        }

        /// <summary>
        /// Mode is reset to Create before the transaction ends, restoring what
        /// SetUpPossibleUndoRedo changed; EndTransaction gets the flag StartTransaction returned.
        /// Callers pass !running as undoChange, so UndoChange follows only when no prior value was
        /// recorded.
        /// </summary>
        private static void EndUndoRedoTransaction(bool isStarted, bool undoChange)
        {
            UndoRedo.Instance.Mode = UndoRedo.TransactionModes.Create;
            CyveZo.Fuse.Library.UndoRedo.UndoRedo.EndTransaction(isStarted);
            
            if (undoChange)
            {
                CyveZo.Fuse.Library.UndoRedo.UndoRedo.UndoChange();
            }
        }

        /// <summary>
        /// LEFT_EAR and RIGHT_EAR map to each other, NO_EARS and BOTH_EARS map to each other, and
        /// any other value maps to NO_EARS.
        /// </summary>
        private static EarSide GetOtherEarSide(EarSide side)
        {
            switch (side)
            {
                case EarSide.NO_EARS:
                    return EarSide.BOTH_EARS;
                case EarSide.BOTH_EARS:
                    return EarSide.NO_EARS;
                case EarSide.LEFT_EAR:
                    return EarSide.RIGHT_EAR;
                case EarSide.RIGHT_EAR:
                    return EarSide.LEFT_EAR;
                default:
                    return EarSide.NO_EARS;
            }
        }

        /// <summary>
        /// If we are in binaural mode and bothe programs are not the same, UI must be updated to be the same
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        private static bool SyncUIState(ISession session)
        {
            // Returns false only for a binaural session where both sides have a current program
            // and their ProgramIndex values differ; for example, left at index 1 and right at
            // index 3 gives false, and the callers then change nothing. A null or non-binaural
            // session, or a missing product or program, gives true.
            if (session != null && session.IsBinaural)
            {
                ActiveProduct leftActiveProduct = session.GetActiveProduct(EarSide.LEFT_EAR);
                ActiveProduct rightActiveProduct = session.GetActiveProduct(EarSide.RIGHT_EAR);

                if (leftActiveProduct != null && rightActiveProduct != null && leftActiveProduct.CurrentProgram != null && rightActiveProduct.CurrentProgram != null)
                {
                    return leftActiveProduct.CurrentProgram.ProgramIndex == rightActiveProduct.CurrentProgram.ProgramIndex;
                }
            }

            return true;
        }

        #endregion General Methods

        #region With Side

        #region TSG

        /// <summary>
        /// Returns false at once for a null session, for NO_EARS or BOTH_EARS, or when the side has
        /// no current program with TSG enabled.
        /// </summary>
        private static bool CheckForErrorInTSG(ISession session, EarSide side, bool showError)
        {
            if (session == null || side == EarSide.NO_EARS || side == EarSide.BOTH_EARS)
            {
                return false;
            }

            ActiveProduct active = session.GetActiveProduct(side);
            if (active == null || active.CurrentProgram == null || !active.CurrentProgram.IsTsgEnabled())
            {
                return false;
            }

            // Both flags below are fixed to false and runningThenUndone is never changed, so as
            // written this method raises no event and returns false.
            bool runningThenUndone = false;
            // disable also TSG and FL - TSG and FL dependency is not handled yet
            bool isFrequencyLoweringSupported = false; // current implementation does not support FL (uses old code)
            bool isWNRSupported = false; // WNR not supported since it is handle differently - it is not enough to disable
            if (showError && isWNRSupported && isFrequencyLoweringSupported)
            {
                OnTSGToFrequencyLoweringAndWNRError();
            }
            else
            {
                if (showError && isWNRSupported)
                {
                    OnTSGToWNRError();
                }

                if (showError && isFrequencyLoweringSupported)
                {
                    OnTSGToFrequencyLoweringError();
                }
            }

            return runningThenUndone;
        }

        #endregion TSG

        #region Wind Noise Reduction

        /// <summary>
        /// EarSide overload: reads TSG, wind noise reduction support and the package through the
        /// session. On a match it turns TSG off on this side and, when linked, on the opposite side
        /// too, but only this side's previous value is recorded.
        /// </summary>
        private static bool CheckForErrorInWNR(ISession session, EarSide side, bool showError)
        {
            bool recordError = false;
            if (IsTSGOn(session, side))
            {
                if (IsWNRSupported(session, side) && CheckIfCorrectPalpatinePackage(session, side))
                {
                    // isBoolean true makes the record use the session's current bool for TSG on
                    // this side.
                    recordError = RecordPreviousFeatureValue(session, side, "TSG.Enabled", true);
                    session.SetFeatureValue(side, "TSG.Enabled", false, false);

                    if (NeedToCheckOtherSide(session, side))
                    {
                        // Also check for TSG in other side, since FittingRules are not going to be applied.
                        session.SetFeatureValue(GetOtherEarSide(side), "TSG.Enabled", false, false);
                    }

                    if (showError)
                    {
                        OnWNRToTSGError();
                    }
                }
            }

            return recordError;
        }

        #endregion Wind Noise Reduction

        #region Frequency Lowering

        /// <summary>
        /// The gate here is IsFrequencyLoweringSupported, which only requires FreqLow.Level to hold
        /// a non-null IFeatureValue, so INIT Free and TSG are cleared even when the level is
        /// LevelOff.
        /// </summary>
        private static bool CheckForErrorInFrequencyLowering(ISession session, EarSide side, bool showError)
        {
            bool recordError = false;
            bool isInitFreeOn = IsInitFreeOn(session, side);
            bool isTsgOn = IsTSGOn(session, side);

            bool isInitFreeBlocking = false;
            bool isTsgBlocking = false;

            if (IsFrequencyLoweringSupported(session, side))
            {
                if (isInitFreeOn)
                {
                    isInitFreeBlocking = true;
                    // Only this side's prior INIT Free value is recorded, although INIT Free is
                    // then cleared on all programs of this side and, when linked, of the opposite
                    // side.
                    recordError = RecordPreviousFeatureValue(session, side, "AfxdfsInitFree", true);

                    SetInitFreeOnAllPrograms(session, side, false);
                    if (NeedToCheckOtherSide(session, side))
                    {
                        // If in linked mode than also set INIT Free off in other side
                        SetInitFreeOnAllPrograms(session, GetOtherEarSide(side), false);
                    }
                }

                if (isTsgOn)
                {
                    isTsgBlocking = true;
                    // OR-ing keeps recordError true if the INIT Free record above succeeded, even
                    // when this record fails.
                    recordError |= RecordPreviousFeatureValue(session, side, "TSG.Enabled", true);
                    session.SetFeatureValue(side, "TSG.Enabled", false, false);

                    if (NeedToCheckOtherSide(session, side))
                    {
                        // Also disable TSG in other side, since FittingRules are not going to be applied.
                        session.SetFeatureValue(GetOtherEarSide(side), "TSG.Enabled", false, false);
                    }
                }
            }

            if (showError && isInitFreeBlocking && isTsgBlocking)
            {
                OnFrequencyLoweringToInitFreeAndTSGError();
            }
            else
            {
                if (showError && isTsgBlocking)
                {
                    OnFrequencyLoweringToTSGError();
                }

                if (showError && isInitFreeBlocking)
                {
                    OnFrequencyLoweringToInitFreeError();
                }
            }

            return recordError;
        }

        /// <summary>
        /// Delegates to the active product's SetInitFree; a side with no active product is left
        /// alone. The session must not be null.
        /// </summary>
        private static void SetInitFreeOnAllPrograms(ISession session, EarSide side, bool value)
        {
            ActiveProduct active = session.GetActiveProduct(side);
            if (active != null)
            {
                active.SetInitFree(value, true);
            }
        }

        #endregion Frequency Lowering

        #region INIT Free

        /// <summary>
        /// EarSide overload: when INIT Free and a non-LevelOff frequency level are both on, the
        /// level is recorded without an explicit value and frequency lowering is switched off on
        /// all programs.
        /// </summary>
        private static bool CheckForErrorInInitFree(ISession session, EarSide side, bool showError)
        {
            bool recordError = false;

            bool isInitFreeOn = IsInitFreeOn(session, side);
            bool isFrequencyLoweringOn = IsFrequencyLoweringOn(session, side);

            if (isInitFreeOn && isFrequencyLoweringOn)
            {
                recordError = RecordPreviousFeatureValue(session, side, "FreqLow.Level");
        
                // Called with the default showError false, so SyncUIState is not rechecked and no
                // event comes from that call; the single event is raised below under this method's
                // own showError.
                SetFrequencyLoweringOffOnAllPrograms(session, side);
                if (showError)
                {
                    OnInitFreeToFrequencyLoweringError();
                }
            }
     
            return recordError;
        }

        /// <summary>
        /// Public helper. With showError true it does nothing unless SyncUIState holds, and it
        /// raises InitFreeToFrequencyLoweringError only if some value changed. In virtual mode only
        /// the virtual programs are changed; otherwise every program of the side is changed.
        /// </summary>
        public static void SetFrequencyLoweringOffOnAllPrograms(ISession session, EarSide side, bool showError = false)
        {
            if (showError && !SyncUIState(session))
            {
                return;
            }

            bool valueChanged = false;

            if (session.IsInComparisonVirtualMode)
            {
                valueChanged = SetFrequencyLoweringOffInProgram(GetVirtualProgram(session, side));
                if (NeedToCheckOtherSide(session, side))
                {
                    valueChanged |= SetFrequencyLoweringOffInProgram(GetOtherSideVirtualProgram(session, side));
                }
            }
            else
            {
                valueChanged = SetFrequencyLoweringOffForSide(session, side);
                // If in binaural mode than turn Frequency Lowering off for both sides
                if (NeedToCheckOtherSide(session, side))
                {
                    // The linked opposite side is cleared only when IsRecalculatingSide is
                    // BOTH_EARS or NO_EARS; for example, with LEFT_EAR being recalculated, a
                    // linked right side is left untouched.
                    if ((session.IsRecalculatingSide == EarSide.BOTH_EARS) || (session.IsRecalculatingSide == EarSide.NO_EARS))
                    {
                        valueChanged |= SetFrequencyLoweringOffForSide(session, GetOtherEarSide(side));
                    }
                }
            }

            if (showError && valueChanged)
            {
                OnInitFreeToFrequencyLoweringError();
            }
        }

        /// <summary>
        /// Walks every program of the side's active product and sets FreqLow.Level to its LevelOff
        /// value wherever the current id is non-empty and not LevelOff. It returns true if any
        /// program was changed; for three programs with one already at LevelOff, two are written
        /// and the result is true.
        /// </summary>
        private static bool SetFrequencyLoweringOffForSide(ISession session, EarSide side)
        {
            bool valueChanged = false;
            string freqLowId = "FreqLow.Level";
            string offValueId = "LevelOff";

            ActiveProduct active = session.GetActiveProduct(side);
            if (active != null)
            {
                foreach (CyveZo.Fuse.Domain.Program prog in active.AllPrograms)
                {
                    if (prog.Environment != null && prog.Environment.Features != null)
                    {
                        // The feature is matched by its own ID rather than by collection key, and
                        // the entry's Value is null-checked before use.
                        var freqLowFeature = prog.Environment.Features.Where(f => f.Value.ID == freqLowId).FirstOrDefault();
                        if (freqLowFeature.Value != null)
                        {
                            CyveZo.Fuse.DomainFeature.Interfaces.IFeatureValue freqLowFeatValue = freqLowFeature.Value.Value as CyveZo.Fuse.DomainFeature.Interfaces.IFeatureValue;
                            if (freqLowFeatValue != null && !String.IsNullOrEmpty(freqLowFeatValue.FeatureValueId) && !freqLowFeatValue.FeatureValueId.Equals("LevelOff"))
                            {
                                valueChanged = true;
                                // valueChanged is set before the write; the LevelOff entry is
                                // looked up by FeatureValueId among the feature's Values and
                                // written through the program environment.
                                var offValueIdValue = freqLowFeature.Value.Values.Where(v => v.Value.FeatureValueId == offValueId).FirstOrDefault();
                                prog.Environment.SetFeatureValue(freqLowId, offValueIdValue.Value);
                            }
                        }
                    }
                }
            }

            return valueChanged;
        }


        #endregion INIT Free

        #region Common Methods

        /// <summary>
        /// Reads features from the side's current program and finds the feature by ID. With
        /// isBoolean it records the session's current bool; otherwise it calls Record without an
        /// explicit value. It returns false in Suspend mode, when no feature matches, or when
        /// Record throws.
        /// </summary>
        private static bool RecordPreviousFeatureValue(ISession session, EarSide side, string featureId, bool isBoolean = false)
        {
            bool changeValueRegistered = false;
            if (UndoRedo.Instance.Mode != UndoRedo.TransactionModes.Suspend)
            {
                Features features = GetFeaturesByEar(session, side);
                if (features != null)
                {
                    Feature featureToRecord = features.Values.FirstOrDefault(feat => feat.ID == featureId);
                    if (featureToRecord != null)
                    {
                        try
                        {
                            if (isBoolean)
                            {
                                bool valueToUndo = session.GetFeatureValue<bool>(side, featureId);
                                UndoRedo.Record(featureToRecord, "Value", valueToUndo);
                            }
                            else
                            {
                                UndoRedo.Record(featureToRecord, "Value");
                            }
                            
                            changeValueRegistered = true;
                        }
                        catch (Exception ex)
                        {
                            ExceptionHandler.HandleException(ex);
                        }
                    }
                }
            }

            return changeValueRegistered;
        }

        /// <summary>
        /// Returns null for a null session or a side without an active product. If GetActiveProduct
        /// throws, the exception goes to ExceptionHandler and null is returned.
        /// </summary>
        private static Program RetrieveCurrentProgram(ISession session, EarSide side)
        {
            Program currentProgram = null;
            if (session != null)
            {
                try
                {
                    ActiveProduct activeProduct = session.GetActiveProduct(side);
                    if (activeProduct != null)
                    {
                        currentProgram = activeProduct.CurrentProgram;
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                }
            }

            return currentProgram;
        }

        /// <summary>
        /// Returns the feature collection of the side's current program, or null when there is no
        /// program or environment.
        /// </summary>
        private static Features GetFeaturesByEar(ISession session, EarSide side)
        {
            Program currentProgram = RetrieveCurrentProgram(session, side);

            if (currentProgram != null && currentProgram.Environment != null)
            {
                return currentProgram.Environment.Features;
            }

            return null;
        }

        /// <summary>
        /// True only for a single side whose active product has a ProductStore with an AlgoPackage
        /// outside _OldPalpatinePackages; "P2" gives false, any other id gives true, and so does a
        /// null AlgoPackage, since Contains finds no match for it.
        /// </summary>
        private static bool CheckIfCorrectPalpatinePackage(ISession session, EarSide side)
        {
            if (session != null && side != EarSide.BOTH_EARS && side != EarSide.NO_EARS)
            {
                ActiveProduct activeProduct = session.GetActiveProduct(side);
                if (activeProduct != null && activeProduct.ProductStore != null && !_OldPalpatinePackages.Contains(activeProduct.ProductStore.AlgoPackage))
                {
                    // A package outside the old packages list needs the feature turned off.
                    return true;
                }
            }

            return false;
        }

        #endregion Common Methods

        #region Features State

        /// <summary>
        /// True only when the session returns a feature value whose id is non-empty and not
        /// LevelOff; a null value counts as off.
        /// </summary>
        private static bool IsFrequencyLoweringOn(ISession session, EarSide side)
        {
            IFeatureValue frequencyValue = session.GetFeatureValue<IFeatureValue>(side, "FreqLow.Level");
            if (frequencyValue != null && !String.IsNullOrEmpty(frequencyValue.FeatureValueId) && !frequencyValue.FeatureValueId.Equals("LevelOff"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Program-based counterpart of the level test above; a missing feature or a value that is
        /// not an IFeatureValue counts as off.
        /// </summary>
        private static bool IsFrequencyLoweringOn(Program program)
        {
            Feature featureFreqLow = GetFrequencyLoweringFeature(program);
            if (featureFreqLow != null)
            {
                IFeatureValue featureValue = featureFreqLow.Value as IFeatureValue;
                if (featureValue != null && !String.IsNullOrEmpty(featureValue.FeatureValueId) && !featureValue.FeatureValueId.Equals("LevelOff"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True only when the wind noise reduction mode value has a non-empty id other than "Off".
        /// </summary>
        private static bool IsWNROn(ISession session, EarSide side)
        {
            IFeatureValue featureValue = session.GetFeatureValue<IFeatureValue>(side, "WindNoiseReduction.Mode");
            if (featureValue != null && !String.IsNullOrEmpty(featureValue.FeatureValueId) && !featureValue.FeatureValueId.Equals("Off"))
            {
                return true;
            }

            return false;
        }

        private static bool IsInitFreeOn(ISession session, EarSide side)
        {
            return session.GetFeatureValue<bool>(side, "AfxdfsInitFree");
        }

        private static bool IsTSGOn(ISession session, EarSide side)
        {
            return session.GetFeatureValue<bool>(side, "TSG.Enabled");
        }

        #endregion Features State

        #region Features Supported

        /// <summary>
        /// Tests presence, not state: true when WindNoiseReduction.Mode holds an IFeatureValue,
        /// whatever mode it is set to.
        /// </summary>
        private static bool IsWNRSupported(Program program)
        {
            if (program != null && program.Environment != null)
            {
                IFeatureValue featureValue = null;
                if (program.Environment.Features.ContainsKey("WindNoiseReduction.Mode"))
                {
                    featureValue = program.Environment.Features["WindNoiseReduction.Mode"].Value as IFeatureValue;
                }
                return featureValue != null;
            }

            return false;
        }

        private static bool IsWNRSupported(ISession session, EarSide side)
        {
            return IsSupported(session, side, "WindNoiseReduction.Mode");
        }

        private static bool IsFrequencyLoweringSupported(ISession session, EarSide side)
        {
            return IsSupported(session, side, "FreqLow.Level");
        }

        /// <summary>
        /// A null, empty or whitespace id, or a null session, gives false; otherwise support means
        /// only that the session returns a non-null IFeatureValue for the id on that side.
        /// </summary>
        private static bool IsSupported(ISession session, EarSide side, string featureID)
        {
            if (featureID == null || string.IsNullOrWhiteSpace(featureID) || session == null)
            {
                return false;
            }

            IFeatureValue featureValue = session.GetFeatureValue<IFeatureValue>(side, featureID);

            return featureValue != null;
        }

        #endregion Features Supported

        #endregion With Side
    }
}
