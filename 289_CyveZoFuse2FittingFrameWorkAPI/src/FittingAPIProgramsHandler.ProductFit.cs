/*
 * Sets up a connected product's hearing programs and manages program lists for each ear side. The
 * initial fit maps the session's frequent environments onto program slots, then creates, retargets
 * or deletes programs to match. It then resets device features and controls, runs each program's
 * initial fit and renames programs on wireless devices. Copy, reorder and delete work on one side
 * at a time, and a two-sided request is split into Left and Right; reorder and delete run both
 * sides concurrently on the thread pool. Changing the experience level reprocesses the fitting
 * rule and then refreshes targets, recalculates programs, or shifts each program's gains by the
 * change in targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.DeviceAccessLayer;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse2.UndoRedoService;
using CyveZo.Fuse2.UndoRedoService.Interfaces;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using System.Globalization;
using DRANOZA.Fitting.Preferences;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal partial class FittingAPIProgramsHandler : FittingAPIBase, IFittingAPIProgramsHandler
    {
        #region Methods

        /// <summary>
        /// Order matters: slots are filled with their environments before features are set and
        /// before each program's initial fit runs. A null product does no work and still returns
        /// true. Any exception is logged and turns the result into false.
        /// </summary>
        internal async Task<bool> PerformInitialFitOnActiveProduct(ActiveProduct ap)
        {
            bool success = true;
            try
            {
                if (ap != null)
                {
                    await SetInitialProgramsToInstrument(ap);
                    SetFeaturesToInstrument(ap, true);

                    if (!ap.ProductStore.IsLedSupported)
                    {
                        // Products without LED support get their LED controls disabled for this
                        // side.
                        FeaturesHandler.EnableDisableLEDControls(ap.EarSide, false);
                    }

                    if (ap.ProductStore.IsLEDLightPatternSupported)
                    {
                        // This is essential to reset value
                        ap.LEDLightPattern = LedLightPattern.Unknown;
                    }

                    FeaturesHandler.EnableDisablePushButton(ap.EarSide, true);
                    FeaturesHandler.EnableDisableVolumeControl(ap.EarSide, true);
                    await FeaturesHandler.ResetInitFreeSharedValue(ap.EarSide);

                    foreach (Program prg in ap.AllPrograms)
                    {
                        // Every program on the product is fitted with the product's own fitting
                        // rule.
                        await PerformInitialFitOnProgram(prg, ap.FittingRule, false);

                        // In case of wireless and MFI devices use remote name instead of legacy name
                        if (ap.IsWireless && (ap.ProductStore.IsMFISupported || IsBLEDevice(ap.EarSide)))
                        {
                            // Looks up the program's environment by EnvironmentID first and falls
                            // back to AlternateId. The result is null when SupportedEnvironments
                            // is null or neither id matches.
                            DomainEnvironment env = ap.SupportedEnvironments?.FirstOrDefault(e => e.EnvironmentID == prg.EnvironmentId) ?? ap.SupportedEnvironments?.FirstOrDefault(e => e.AlternateId == prg.EnvironmentId);
                            // Renaming is skipped if any paired accessory is a BLE type or a
                            // spouse microphone. A null accessory list counts as none paired. When
                            // env or its RemoteControlAppName is null, the program keeps its
                            // current name.
                            if (ap.Accessories == null || !(ap.Accessories.Where(e => e.IsPaired && (AccessoriesHandler.IsBleTypeAccessory(e) || AccessoriesHandler.IsSpouseMicrophoneAccessory(e.Type))).Any()))
                            {
                                prg.DisplayName = env?.RemoteControlAppName ?? prg.DisplayName;
                            }
                        }
                    }

                    // Target percentages come from preferences only when the session is not
                    // converting a monaural fitting to a binaural one.
                    if (!Session.IsMonauralToBinaural)
                        Session.InitializeTargetPercentageFromPreferences();

                    PopulateCouplerCorfigs(ap.EarSide, false);
                }
            }
            catch (Exception exc)
            {
                success = false;
                CyveZoLogger.Instance.LogException(exc);
            }
            return success;
        }

        /// <summary>
        /// Runs the fit on the thread pool and stores the result through the closure.
        /// ConfigureAwait(false) means the return does not resume on the caller's context.
        /// </summary>
        internal async Task<bool> PerformInitialFitOnActiveProductAsync(ActiveProduct ap)
        {
            bool success = true;
            await Task.Run(async () =>
            {
                success = await PerformInitialFitOnActiveProduct(ap);
            }).ConfigureAwait(false);
            return success;
        }

        /// <summary>
        /// Slot index i (counted from 0) pairs FrequentEnvironments[i] with the program whose
        /// ProgramIndex is i+1. Example: with MaxProgramCount 4 and two preferences, slots 1 and 2
        /// get environments. Existing programs 3 and 4 are deleted if their EnvironmentId is
        /// nonzero.
        /// </summary>
        private async Task SetInitialProgramsToInstrument(ActiveProduct ap)
        {
            if ((ap == null) || (ap.ProductStore == null)) return;

            // Holds the last deleted program index, or -1 when nothing was deleted. It decides the
            // single ProgramFitted event raised at the end.
            int iProg2Delete = -1;
            for (int index = 0; index < ap.ProductStore.MaxProgramCount; index++)
            {
                PreferenceValue preferedEnv = null;
                if (index < Session.FrequentEnvironments.Count)
                {
                    preferedEnv = Session.FrequentEnvironments[index];
                }

                // A missing preference and the id "None" both lead to the delete branch. A
                // preference that matches no supported environment leaves the slot untouched.
                if (preferedEnv != null && preferedEnv.Id != "None")
                {
                    // Get prefered environment (according to settings)
                    DomainEnvironment env = GetEnvironmentForPref(ap, preferedEnv);
                    if (env != null)
                    {
                        // Get the program, matching with the sorted environmments
                        Program program = ap.AllPrograms.FirstOrDefault(p => p != null && p.ProgramIndex == index + 1) as Program;
                        if (program != null)
                        {
                            // Change the programmed environment
                            if (program.EnvironmentId != env.EnvironmentID)
                            {
                                // The display name is set to the environment's
                                // RemoteControlAppName below even when the environment id was
                                // already correct.
                                program.EnvironmentId = env.EnvironmentID;
                                // The environment is re-initialized only for a nonzero id. The
                                // compression mode is saved before the call and restored after it,
                                // so the program keeps its current mode.
                                if (program.EnvironmentId != 0)
                                {
                                    CurveCompressionMode currentCompressionMode = program.CurrentCompressionMode;
                                    program.InitializeProgramEnvironment(env, true);
                                    program.CurrentCompressionMode = currentCompressionMode;
                                    // Sends the new environment id to the device as the program's
                                    // CurrentEnvironmentId feature.
                                    await FeaturesHandler.SetFeatureOnProgram(ap.EarSide, program.ProgramIndex, "CurrentEnvironmentId", env.EnvironmentID, false);
                                }
                            }
                            // Handle preferences wuth custom DisplayNames
                            program.DisplayName = env.RemoteControlAppName;
                        }
                        else
                        {
                            // A slot with no program gets a new one built for this environment.
                            // Its EnvironmentId is then set explicitly.
                            program = await CreateAndSetUpProgram(ap, index + 1, env, false);
                            program.EnvironmentId = env.EnvironmentID;
                        }
                    }
                }
                // If not found in perefered list, delete it (and for future iterations, reprogram it).
                else
                {
                    Program program = ap.AllPrograms.FirstOrDefault(p => p != null && p.ProgramIndex == index + 1) as Program;
                    // Programs with EnvironmentId 0 are left in place.
                    if ((program != null) && program.EnvironmentId != 0)
                    {
                        // The loop counts upward, so this ends up holding the highest program
                        // index deleted.
                        iProg2Delete = program.ProgramIndex;
                        DeleteProgramsMonaurally(ap.EarSide, new List<int>() { program.ProgramIndex });
                    }
                }
            }

            // In 2.2 Fitting API, program 5 was reserved as DTH Program
            // Since in 2.3, is no longer active/reserved
            Program program5 = ap.AllPrograms.FirstOrDefault(p => p != null && p.ProgramIndex == 5) as Program;
            // Program 5 is removed whenever it exists after the loop, even if the loop has just
            // assigned it an environment.
            if (program5 != null)
            {
                // If program 1-4 weren't used
                if (iProg2Delete == -1)
                    iProg2Delete = program5.ProgramIndex;

                DeleteProgramsMonaurally(ap.EarSide, new List<int>() { program5.ProgramIndex });
            }

            // At most one event is raised. Example: if programs 3 and 4 were deleted, the event
            // carries 4. If only program 5 existed to delete, it carries 5.
            if (iProg2Delete > 0)
                EventHandler.RaiseProgramFitted(this, new EventArgs<EarSide, int>(ap.EarSide, iProg2Delete));
        }

        /// <summary>
        /// Returns null when ProductStore is null. Otherwise it matches the preference Id against
        /// XML_NAME_ID, swapping Restaurant and BeastMode according to the algorithm package. When
        /// no match is found, it tries the alternate id from configuration.
        /// </summary>
        internal DomainEnvironment GetEnvironmentForPref(ActiveProduct ap, PreferenceValue prefValue)
        {
            if (ap.ProductStore == null)
                return null;

            DomainEnvironment env = null;

            // Computed for every preference but only read on the BeastMode path.
            bool envEliteNR = FilterEnvironmentForSpeechInNoise(ap, 15);

            if (prefValue.Id != "Restaurant" && prefValue.Id != "BeastMode")
            {
                env = ap.SupportedEnvironments.FirstOrDefault(ev => ev.XML_NAME_ID == prefValue.Id);
            }
            else
            {
                bool envBeast = FilterEnvironmentForSpeechInNoise(ap, 2);

                if (prefValue.Id == "BeastMode")
                {
                    // Below package M, a BeastMode preference resolves to the Restaurant
                    // environment; at M or above it stays BeastMode.
                    string envNameId = envEliteNR ? "Restaurant" : prefValue.Id;
                    env = ap.SupportedEnvironments.FirstOrDefault(ev => ev.XML_NAME_ID == envNameId);
                }
                else if (prefValue.Id == "Restaurant")
                {
                    // At package M or above, a Restaurant preference resolves to BeastMode; below
                    // M it stays Restaurant.
                    string envNameId = envBeast ? "BeastMode" : prefValue.Id;
                    env = ap.SupportedEnvironments.FirstOrDefault(ev => ev.XML_NAME_ID == envNameId);
                }
            }
            if (env == null)
            {
                var altID = Session.ConfigMan.GetAlternateEnvironmentID(prefValue.Id);
                env = ap.SupportedEnvironments.FirstOrDefault(ev => ev.XML_NAME_ID == altID);
            }

            return env;
        }

        /// <summary>
        /// Id 2 is true at algorithm package M or above, and id 15 is true below M. Any other id
        /// returns false. For the same product, exactly one of ids 2 and 15 is true.
        /// </summary>
        private bool FilterEnvironmentForSpeechInNoise(ActiveProduct ap, short envId)
        {
            if (envId == 2)
            {
                return ap.ProductStore.AlgoPackage >= CyveZo.XPlatform.BleIdentifier.AlgoPackage.M;
            }
            else if (envId == 15)
            {
                return ap.ProductStore.AlgoPackage < CyveZo.XPlatform.BleIdentifier.AlgoPackage.M;
            }
            return false;
        }

        /// <summary>
        /// Returns without changes if the program or the environment is null. The environment id is
        /// always overwritten. The feature list is replaced with clones of the environment's
        /// features, and a null feature list is left as it is.
        /// </summary>
        internal void ResetProgramFeaturesToEnvironment(IProgram program, DomainEnvironment env, bool copyProgramDisplayName, bool upReceiverSupport)
        {
            if (program == null || env == null) return;

            // Change the programmed environment
            program.EnvironmentId = env.EnvironmentID;
            // Handle preferences wuth custom DisplayNames
            if (copyProgramDisplayName && env.RemoteControlAppName != null && env.EnvironmentName != null)
            {
                // A custom name is kept: a non-null DisplayName that differs from the app name
                // survives. Otherwise the app name is used. Example: a null DisplayName becomes
                // env.RemoteControlAppName.
                program.DisplayName = program.DisplayName != null && !env.RemoteControlAppName.Equals(program.DisplayName, StringComparison.Ordinal) ? program.DisplayName : env.RemoteControlAppName;
            }
            // Handle Features
            if (program.Features != null)
            {
                // Clears the list before refilling it so features from the previous environment do
                // not remain. Clones that are not of type Feature are skipped.
                program.Features.Clear();
                foreach (Feature feature in env.Features)
                {
                    Feature feature4Prog = feature.Clone() as Feature;
                    if (feature4Prog != null)
                    {
                        // For STREAM and EVFT_PNR features, FeatureValues is assigned from the
                        // environment's feature onto the clone. InitializeEVFTPNR then runs on the
                        // clone.
                        if (feature.DataType == FeatureDataType.STREAM || feature.DataType == FeatureDataType.EVFT_PNR)
                        {
                            feature4Prog.FeatureValues = feature.FeatureValues;
                            InitializeEVFTPNR(feature4Prog, env);
                        }

                        // When the UP receiver is not supported, visible features restricted to
                        // the UP receiver are hidden rather than dropped.
                        if (!upReceiverSupport && feature4Prog.FeatureRestriction == FeatureRestrictionType.UPReceiver && feature4Prog.IsVisible)
                        {
                            feature4Prog.IsVisible = false;
                        }

                        // Add feature to prog
                        program.Features.Add(feature4Prog);
                    }
                }
            }
        }

        /// <summary>
        /// EarSide.None returns false. For Both, Right is copied and then Left, with per-side
        /// events suppressed, and one CurrentProgramChanged event is raised for Both. For a single
        /// side, bRaiseEvent controls the event.
        /// </summary>
        public async Task<bool> CopyProgramSettings(EarSide side, int srcProgramIndex, int destProgramIndex, bool bRaiseEvent = true)
        {
            if (side == EarSide.None) return false;
            bool success = true;
            if (side == EarSide.Both)
            {
                success = await CopyProgramSettings(EarSide.Right, srcProgramIndex, destProgramIndex, false);
                success = await CopyProgramSettings(EarSide.Left, srcProgramIndex, destProgramIndex, false);
                EventHandler.RaiseCurrentProgramChanged(this, new EventArgs<EarSide>(side));
            }
            else
            {
                success = await CopyProgramToOneSide(side, srcProgramIndex, destProgramIndex);
                if (bRaiseEvent) EventHandler.RaiseCurrentProgramChanged(this, new EventArgs<EarSide>(side));
            }
            return success;

        }

        private async Task<bool> CopyProgramToOneSide(EarSide side, int srcProgramIndex, int destProgramIndex)
        {
            bool success = true;
            // A source index of -1, or a destination equal to the source, returns true without
            // doing anything.
            if ((srcProgramIndex != -1) && (destProgramIndex != srcProgramIndex))
            {
                ActiveProduct ap = Session.GetActiveProduct(side) as ActiveProduct;
                // The destination index must not exceed the product's MaximumPrograms. Otherwise
                // nothing is copied and the result stays true.
                if ((ap != null) && ap.MaximumPrograms >= destProgramIndex)
                {
                    Program srcProgram = ap.AllPrograms.FirstOrDefault(p => p.ProgramIndex == srcProgramIndex) as Program;
                    if (srcProgram != null)
                    {


                        Program destProgram = ap.AllPrograms.FirstOrDefault(p => p.ProgramIndex == destProgramIndex) as Program;
                        // Gives the destination slot the source's environment first. The
                        // destination is looked up again when it was missing before, in case this
                        // call added a program at that index.
                        success = await CheckAndSetProgramEnvironment(side, destProgramIndex, srcProgram.EnvironmentId);

                        if (destProgram == null)
                        {
                            destProgram = ap.AllPrograms.FirstOrDefault(p => p.ProgramIndex == destProgramIndex) as Program;
                        }

                        // Compression modes are compared before the copy, because the copy can
                        // make them equal.
                        bool raiseEvent = destProgram.CurrentCompressionMode != srcProgram.CurrentCompressionMode;

                        bool savedGainClamping = Session.UseGainClamping;
                        // Gain clamping is turned off while Copy runs and then restored to the
                        // value saved above.
                        Session.UseGainClamping = false;

                        destProgram.Copy(srcProgram);
                        // The index is reassigned after Copy so the destination keeps its own slot
                        // number, whatever Copy transfers.
                        destProgram.ProgramIndex = destProgramIndex;

                        Session.UseGainClamping = savedGainClamping;

                        if (raiseEvent)
                            EventHandler?.RaiseCurrentCompressionModeChanged(this, new EventArgs<EarSide>(side));

                        // Writes the updated destination program from the domain model to the
                        // device.
                        await SynchronizeProgramFromDomainToDeviceAsync(ap, destProgram, false);
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// programIndexes lists old indices in their new order, and each program's new index is its
        /// position in the list plus one. Example: [3,1,2] makes program 3 into 1, program 1 into 2
        /// and program 2 into 3. A program missing from the list gets 0. Only programs with a
        /// device wrapper are renumbered.
        /// </summary>
        private bool ReOrderProgramsMonaurally(EarSide side, List<int> programIndexes, out int newCurrentProgramIndex)
        {
            newCurrentProgramIndex = -1;
            // Rejects two-sided or None sides and null or empty lists, leaving
            // newCurrentProgramIndex at -1.
            if (!side.IsMonaural() || (programIndexes?.Count ?? 0) == 0) return false;
            ActiveProduct ap = Session.GetActiveProduct(side) as ActiveProduct;
            if (ap == null) return false;
            int currentProgramIndex = GetCurrentProgramIndex(side);
            Program currentProgram = null;
            List<Tuple<IProgram, IProgramWrapper>> programs = new List<Tuple<IProgram, IProgramWrapper>>();
            ap.AvailablePrograms.ForEach(p =>
            {
                if (p != null)
                {
                    if (p.ProgramIndex == currentProgramIndex) currentProgram = p;
                    IProgramWrapper programWrapper = DevicePrograms.GetProgram(side, p.ProgramIndex);
                    if (programWrapper != null)
                        programs.Add(new Tuple<IProgram, IProgramWrapper>(p, programWrapper));
                }
            });

            programs.ForEach(t =>
            {
                IProgram program = t.Item1;
                IProgramWrapper programWrapper = t.Item2;
                int currentIndex = program.ProgramIndex;
                int newProgramIndex = programIndexes.IndexOf(currentIndex) + 1;
                if (newProgramIndex != currentIndex)
                {
                    // Both the domain program and its device wrapper get the new index so the two
                    // stay aligned.
                    program.ProgramIndex = newProgramIndex;
                    programWrapper.ProgramIndex = newProgramIndex;
                }
            });

            if (currentProgram != null)
            {
                // The current program was captured by reference, so its new number is read back
                // after renumbering. A missing program or an index of 0 falls back to program 1.
                currentProgramIndex = ap.AvailablePrograms.FirstOrDefault(p => p == currentProgram)?.ProgramIndex ?? 0;
                if (currentProgramIndex <= 0) currentProgramIndex = 1; // Default to program 1
                newCurrentProgramIndex = currentProgramIndex;
            }

            return true;
        }

        public async Task<bool> ReOrderPrograms(EarSide side, List<int> programIndexes)
        {
            _UndoRedoService?.Clear();
            // For a two-sided request, the current program index is read from the right side.
            int currentProgramIndex = side.IsMonaural() ? GetCurrentProgramIndex(side) : GetCurrentProgramIndex(EarSide.Right);
            int newCurrentProgramIndex = -1;
            List<Task<bool>> tasks = new List<Task<bool>>();
            // Both sides run concurrently, and each one writes the shared newCurrentProgramIndex.
            if (side.ContainsSide(EarSide.Left))
                tasks.Add(Task.Run(() => ReOrderProgramsMonaurally(EarSide.Left, programIndexes, out newCurrentProgramIndex)));
            if (side.ContainsSide(EarSide.Right))
                tasks.Add(Task.Run(() => ReOrderProgramsMonaurally(EarSide.Right, programIndexes, out newCurrentProgramIndex)));

            bool[] success = await Task.WhenAll(tasks);
            bool result = success.All(x => x);

            // The current program is changed only when reordering actually moved it.
            if (newCurrentProgramIndex != -1 && currentProgramIndex != newCurrentProgramIndex)
            {
                SetCurrentProgramIndex(side, newCurrentProgramIndex);
            }

            return result;
        }

        /// <summary>
        /// Delete program from base program list (but not from DSP)
        /// </summary>
        /// <param name="side"></param>
        /// <param name="programIndexes"></param>
        /// <returns></returns>
        private bool DeleteProgramsMonaurally(EarSide side, List<int> programIndexes)
        {
            // Returns false for a side that is not monaural and for a null or empty list. Indices
            // are removed in the order given.
            if (!side.IsMonaural() || programIndexes == null || programIndexes.Count == 0) return false;

            foreach (int programIndex in programIndexes)
            {
                RemoveProgram(side, programIndex);
            }
            return true;
        }

        /// <summary>
        /// Delete program from base program list (but not from DSP)
        /// </summary>
        /// <param name="side"></param>
        /// <param name="programIndexes"></param>
        /// <returns></returns>
        public async Task<bool> DeleteProgramsAsync(EarSide side, List<int> programIndexes)
        {
            // Undo and redo history is cleared first. The indices are copied into a new list
            // sorted highest first, so the caller's list is not reordered.
            _UndoRedoService.Clear();
            List<int> sortedProgramIndexes = programIndexes.OrderByDescending(p => p).ToList();
            List<Task<bool>> tasks = new List<Task<bool>>();
            if (side.ContainsSide(EarSide.Left))
                tasks.Add(Task.Run(() => DeleteProgramsMonaurally(EarSide.Left, sortedProgramIndexes)));
            if (side.ContainsSide(EarSide.Right))
                tasks.Add(Task.Run(() => DeleteProgramsMonaurally(EarSide.Right, sortedProgramIndexes)));

            bool[] success = await Task.WhenAll(tasks);
            return success.All(x => x);
        }

        /// <summary>
        /// Right is processed, then Left. A missing side counts as success. The patient's
        /// experience level is stored whatever the result.
        /// </summary>
        public async Task<bool> ReCalculateExperienceLevel(ExperienceLevels newExperienceLevel, bool targetandGains = false, bool forceRecalculate = false)
        {
            bool success = false;
            if (Session.RightActiveProduct != null)
            {
                var bRight = await ReCalculateExperienceLevel(EarSide.Right, newExperienceLevel, targetandGains, forceRecalculate);
                success = bRight;
            }
            else
            {
                success = true;
            }

            if (Session.LeftActiveProduct != null)
            {
                var bLeft = await ReCalculateExperienceLevel(EarSide.Left, newExperienceLevel, targetandGains, forceRecalculate);
                success = success && bLeft;
            }

            Session.Patient.ExperienceLevel = newExperienceLevel;
            return success;
        }

        /// <summary>
        /// Works on one side only; Both and None return false. The current culture is switched to
        /// invariant while targets are processed.
        /// </summary>
        private async Task<bool> ReCalculateExperienceLevel(EarSide side, ExperienceLevels newExperienceLevel, bool targetandGains = false, bool forceRecalculate = false)
        {
            bool success = false;
            if (side.IsMonaural())
            {
                CultureInfo culture = CultureInfo.CurrentCulture;
                CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
                ActiveProduct ap = Session.GetActiveProduct(side) as ActiveProduct;

                if (ap != null && (ap.FittingRule != null))
                {
                    // If the rule is already at this level, it returns true without recomputing.
                    if (ap.FittingRule.ExperienceLevel == newExperienceLevel)
                        return true;

                    int programIndex = GetCurrentProgramIndex(side);
                    IProgram program = ap.AllPrograms.FirstOrDefault(p => p.ProgramIndex == programIndex);
                    // Targets for the current program's compression mode are cloned before the
                    // level changes, so old and new can be compared.
                    CurveCollection oldTargets = ap.FittingRule.GetTargets(program.CurrentCompressionMode).Clone() as CurveCollection;
                    if (oldTargets != null)
                    {
                        ap.FittingRule.ExperienceLevel = newExperienceLevel;
                        ap.FittingRule.Process();

                        CurveCollection newTargets = ap.FittingRule.GetTargets(program.CurrentCompressionMode).Clone() as CurveCollection;
                        // There are three outcomes. Without targetandGains, only the displayed
                        // targets are refreshed. With forceRecalculate, all programs are
                        // recalculated. Otherwise the change in targets is added to every
                        // program's gains.
                        if (targetandGains)
                        {
                            if (forceRecalculate)
                            {
                                await ReCalculateAllPrograms(ap.EarSide, false, true);
                                success = true;
                            }
                            else
                            {
                                // Turns each new target curve into new minus old at the same input
                                // level, after ApplyMinLimit(0) on both curves. Example: old 10 dB
                                // and new 14 dB give a shift of 4 dB. A new curve with no matching
                                // old level stays a full target rather than a difference.
                                foreach (DomainCurve newCurve in newTargets)
                                {
                                    DomainCurve oldCurve = oldTargets.GetCurveByInputLevel(newCurve.SoundInputLevel) as DomainCurve;
                                    if (oldCurve != null)
                                    {
                                        oldCurve.ApplyMinLimit(0);
                                        newCurve.ApplyMinLimit(0);
                                        newCurve.Subtract(oldCurve);
                                    }
                                }

                                foreach (Program prg in ap.AllPrograms)
                                {
                                    // Gains are cloned before the target-dependent update so the
                                    // shift is added to each program's previous gains. Every
                                    // program uses the shift taken from the current program's
                                    // compression mode.
                                    CurveCollection gains = prg.Gains.Clone() as CurveCollection;

                                    prg.UpdateTargetDependentProperties(ap.FittingRule, targetandGains, false);
                                    prg.IsTargetFittedToGain = true;

                                    foreach (DomainCurve gainCurve in gains)
                                    {
                                        DomainCurve tcurve = newTargets.GetCurveByInputLevel(gainCurve.SoundInputLevel) as DomainCurve;
                                        gainCurve.Add(tcurve);
                                    }

                                    // Writes the shifted gains to the program through the gain
                                    // handler.
                                    await GainHandler.SetGains(prg.Side, gains, prg.ProgramIndex, SatisfyCurves.EndNone, true);
                                    success = true;
                                }
                            }
                        }
                        else
                        {
                            RefreshDisplayTargets(side);
                            success = true;
                        }

                        // Undo history is cleared only when a path succeeded. The target-changed
                        // event is raised whenever the old targets were cloned.
                        if (success)
                            _UndoRedoService?.Clear();

                        EventHandler.RaiseCurrentProgramTargetChanged(this, new EventArgs<EarSide>(side));
                    }
                }
                // Restores the culture saved at the start of the method.
                CultureInfo.CurrentCulture = culture;
            }
            return success;
        }
        #endregion
    }
}
