/*
 * Prepares hearing-aid programs for a fitting session. It trims each ear's program list to its
 * active preset slots, creates domain programs together with their device-side counterparts, and
 * assigns or changes a program's environment before running the initial fit. It also copies
 * environments across ears when a binaural-only environment is involved and validates
 * noise-tracker gain depths. It pushes gains and MPO curves to the instrument and sets up satisfy
 * start and end gains. A new or re-environmented program gets its environment first, then its
 * CurrentEnvironmentId feature, then its compression mode, so later steps read the new
 * environment's features.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using static CyveZo.XPlatform.Common.EarSideExtentions;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal partial class FittingAPIProgramsHandler : FittingAPIBase, IFittingAPIProgramsHandler
    {
        /// <summary>
        /// Trims an ear's programs down to the number of active preset slots. With removeUnused, it
        /// also drops unused extra programs when nothing was trimmed and free program slots remain.
        /// </summary>
        internal void RemoveExcessPrograms(EarSide side, bool removeUnused = true)
        {
            // A binaural side is handled by running the monaural path once for left and once for
            // right.
            if (side.IsBinaural())
            {
                RemoveExcessPrograms(EarSide.Left, removeUnused);
                RemoveExcessPrograms(EarSide.Right, removeUnused);
            }
            else if (side.IsMonaural())
            {
                ActiveProduct activeProduct = Session.GetActiveProduct(side) as ActiveProduct;
                if (activeProduct != null)
                {
                    // The loop below walks this separate, sorted snapshot, so changes
                    // RemoveProgram makes to the product's own list do not shift the positions
                    // being read.
                    List<IProgram> newList = new List<IProgram>(activeProduct.AvailablePrograms);
                    newList.Sort((x, y) => x.ProgramIndex.CompareTo(y.ProgramIndex));

                    int activeUserPreset = DevicePrograms.GetActiveSlotCount(side, ProgramPresetMode.Preset);

                    // Clearing unused extras is only allowed when MaximumPrograms exceeds the
                    // active preset count, for example 4 maximum with 3 active.
                    removeUnused = removeUnused && activeProduct.MaximumPrograms - activeUserPreset > 0;

                    // Example: 6 programs and 4 active slots give a difference of 2, so list
                    // positions 5 and 4 are removed, highest index first. A difference of zero or
                    // less removes nothing.
                    int diffBetweenExisitingAndActive = newList.Count - activeUserPreset;
                    if (diffBetweenExisitingAndActive > 0)
                    {
                        int lastIndex = newList.Count - 1;
                        int lastExistingProgramIndex = newList.Count - diffBetweenExisitingAndActive;
                        for (int i = lastIndex; i >= lastExistingProgramIndex; i--)
                        {
                            int programIndex = newList[i].ProgramIndex;
                            RemoveProgram(side, programIndex);
                        }
                    }

                    // Runs only when the trimming loop did not run, so one call never does both
                    // kinds of removal.
                    if (removeUnused && diffBetweenExisitingAndActive <= 0)
                    {
                        DevicePrograms.RemoveUnusedExtraPrograms(side);
                    }
                }
            }
        }
        /// <summary>
        /// Delegates directly to the device layer and returns its wrapper without touching the
        /// domain program lists.
        /// </summary>
        internal IProgramWrapper CreateProgram(EarSide side, int programIndex)
        {
            return DevicePrograms.CreateProgram(side, programIndex);
        }
        /// <summary>
        /// Returns true only for a monaural side with an active product and an index no higher than
        /// 5. Index 5 depends on AutoPhone support, and lower indices must not exceed
        /// MaximumPrograms. Example: with MaximumPrograms 4, index 4 passes, index 6 fails, and
        /// index 5 follows IsAutoPhoneSupported.
        /// </summary>
        private bool IsProgramPossible(EarSide side, int programIndex)
        {
            bool result = false;
            if (side.IsMonaural() && programIndex != -1)
            {
                ActiveProduct activeProduct = Session.GetActiveProduct(side) as ActiveProduct;
                if (activeProduct != null && programIndex <= 5)
                {
                    if (programIndex == 5)
                    {
                        result = activeProduct.ProductStore.IsAutoPhoneSupported;
                    }
                    else
                    {
                        result = programIndex <= activeProduct.MaximumPrograms;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Returns true without doing anything when the side is binaural, the index is not
        /// possible, there is no active product, or newEnvironmentId is not among the supported
        /// environments. Otherwise the result is the success of the initial fit.
        /// </summary>
        private async Task<bool> CheckAndSetProgramEnvironment(EarSide side, int programIndex, short newEnvironmentId)
        {
            bool result = true;
            if (side.IsMonaural() && IsProgramPossible(side, programIndex))
            {
                ActiveProduct ap = Session.GetActiveProduct(side) as ActiveProduct;
                if (ap != null)
                {
                    Program program = ap.AllPrograms.FirstOrDefault(p => (p.ProgramIndex == programIndex)) as Program;
                    DomainEnvironment env = ap.SupportedEnvironments.FirstOrDefault((ev) => ev.EnvironmentID == newEnvironmentId);
                    if (env != null)
                    {
                        // A missing program is created with the environment already applied. In an
                        // Invivo fitting it also gets its available CROS input modes.
                        if (program == null)
                        {
                            program = await CreateAndSetUpProgram(ap, programIndex, env);
                            
                            if (SessionPropertiesHandler.FittingType == FittingTypes.Invivo)
                            {
                                CrosBiCrosHandler.SetAvailableCrosInputModesOnProgram(program);
                            }
                            
                        }
                        else
                        {
                            // An existing program is only re-initialized when its environment
                            // actually changes. The feature write and compression update must
                            // follow InitializeProgramEnvironment so they act on the new
                            // environment.
                            if (program.EnvironmentId != env.EnvironmentID)
                            {
                                program.InitializeProgramEnvironment(env, true);
                                await FeaturesHandler.SetFeatureOnProgram(ap.EarSide, programIndex, "CurrentEnvironmentId", env.EnvironmentID);
                                await UpdateCompressionOnNewProgramEnvironment(program, programIndex, ap);
                            }
                        }

                        // MFI-capable or BLE devices take program names from the environment.
                        // Other devices get display names built from the configured ProgramPrefix
                        // string.
                        if (ap.ProductStore.IsMFISupported || IsBLEDevice(side))
                        {
                            InitilizeMFIProductProgramNames(program, env);
                        }
                        else
                        {
                            InitilizeDisplayProgramNames(program, Session.ConfigMan.StrServiceManager.GetString(ProgramPrefix).StringValue);
                        }

                        // The shared init-free value is reset before PerformInitialFitOnProgram,
                        // so the fit does not start from a previous program's value.
                        await FeaturesHandler.ResetInitFreeSharedValue(ap.EarSide);

                        bool success = await PerformInitialFitOnProgram(program, ap.FittingRule);
                        result = success;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Follows the same flow as CheckAndSetProgramEnvironment, but for the REM program index
        /// taken from RemHandler, and always uses the environment with ID 8. It has no possibility
        /// check and no CROS step, and only MFI support, not BLE, selects MFI naming. It returns
        /// true when there is no active product or no environment 8.
        /// </summary>
        private async Task<bool> CheckAndSetRemTestEnvironment(EarSide side)
        {
            bool result = true;
            if (side.IsMonaural())
            {
                ActiveProduct ap = Session.GetActiveProduct(side) as ActiveProduct;
                if (ap != null)
                {
                    Program program = ap.AllPrograms.FirstOrDefault(p => (p.ProgramIndex == FittingFramework.RemHandler.RemProgramIndex)) as Program;
                    DomainEnvironment env = ap.SupportedEnvironments.FirstOrDefault((ev) => ev.EnvironmentID == 8);
                    if (env != null)
                    {
                        if (program == null)
                        {
                            program = await CreateAndSetUpRemTestProgram(ap, FittingFramework.RemHandler.RemProgramIndex, env);
                        }
                        else
                        {
                            if (program.EnvironmentId != env.EnvironmentID)
                            {
                                program.InitializeProgramEnvironment(env, true);
                                await FeaturesHandler.SetFeatureOnProgram(ap.EarSide, FittingFramework.RemHandler.RemProgramIndex, "CurrentEnvironmentId", env.EnvironmentID);
                                await UpdateCompressionOnNewProgramEnvironment(program, FittingFramework.RemHandler.RemProgramIndex, ap);
                            }
                        }

                        if (ap.ProductStore.IsMFISupported)
                        {
                            InitilizeMFIProductProgramNames(program, env);
                        }
                        else
                        {
                            InitilizeDisplayProgramNames(program, Session.ConfigMan.StrServiceManager.GetString(ProgramPrefix).StringValue);
                        }

                        await FeaturesHandler.ResetInitFreeSharedValue(side);

                        bool success = await PerformInitialFitOnProgram(program, ap.FittingRule);
                        result = success;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Returns an existing program with this index unchanged, so its environment is not applied
        /// in that case. Only a newly created program is registered, backed by a device program,
        /// and set up with env. Returns null when ap or env is null.
        /// </summary>
        internal async Task<Program> CreateAndSetUpProgram(ActiveProduct ap, int programIndex, DomainEnvironment env, bool isReading = false)
        {
            Program program = null;
            if (ap != null && env != null)
            {
                program = ap.AllPrograms.FirstOrDefault(pg => pg.ProgramIndex == programIndex) as Program;
                if (program == null)
                {
                    program = new Program(Session, ap.EarSide, programIndex);
                    if (program != null)
                    {
                        // normal programs
                        if (programIndex <= ((ISimpleProduct)ap.ProductStore).MaxProgramCount)
                        {
                            if (!ap.AvailablePrograms.Any(p => p.ProgramIndex == programIndex))
                            {
                                ap.AvailablePrograms.Add(program);
                            }
                        }
                        // accessory programs
                        else if (programIndex >= 5)
                        {
                            if (ap.AccessoryPrograms == null || !ap.AccessoryPrograms.Any(p => p.ProgramIndex == programIndex))
                            {
                                // AccessoryPrograms is created on first use, so the first
                                // accessory program also allocates the list.
                                if (ap.AccessoryPrograms == null)
                                {
                                    ap.AccessoryPrograms = new List<Program>();
                                }
                                ap.AccessoryPrograms.Add(program);                                
                            }
                        }
                    }

                    // A device-side program is created only if none exists yet for this ear and
                    // index. This keeps the domain and device program sets aligned.
                    IProgramWrapper deviceProgram = DevicePrograms.GetProgram(ap.EarSide, programIndex);
                    if (deviceProgram == null)
                    {
                        DevicePrograms.CreateProgram(ap.EarSide, programIndex);
                    }

                    // The environment must be set first, because ValidateNoiseTrackerDefaults
                    // reads the program's EnvironmentId and features.
                    program.InitializeProgramEnvironment(env, true);

                    if (ap.ProductStore.IsMFISupported || IsBLEDevice(ap.EarSide))
                    {
                        InitilizeMFIProductProgramNames(program, env);
                    }

                    // Noise-tracker validation is skipped when isReading is set, so values read
                    // from the device are not rewritten during creation.
                    if (!isReading)
                    {
                        await ValidateNoiseTrackerDefaults(program);
                    }

                    await FeaturesHandler.SetFeatureOnProgram(ap.EarSide, programIndex, "CurrentEnvironmentId", env.EnvironmentID);
                    await UpdateCompressionOnNewProgramEnvironment(program, programIndex, ap);
                }
            }
            return program;
        }
        /// <summary>
        /// Programs in environments 3 and 15 are left untouched. Otherwise, when the program has a
        /// NoiseTracker value and a non-empty EVFT.PNR.GainDepths list, the gain depths are
        /// validated against the noise tracker and written back.
        /// </summary>
        private async Task ValidateNoiseTrackerDefaults(Program program)
        {
            if (program == null || program.EnvironmentId == 3 || program.EnvironmentId == 15)
            {
                return;
            }

            var noiseTracker = program.Features.Where(ftr => ftr.FeatureID == "NoiseTracker").FirstOrDefault();
            var gainDepths = program.Features.Where(ftr => ftr.FeatureID == "EVFT.PNR.GainDepths").FirstOrDefault();
            if (noiseTracker?.FeatureValue != null && gainDepths != null && gainDepths.FeatureValues != null)
            {
                var fvList = gainDepths.FeatureValues;
                if (fvList.Count > 0)
                {
                    int[] validatedGainDepths = FeaturesHandler.ValidateNoiseTrackerClassifiers(noiseTracker.FeatureValue as FeatureValue, fvList);
                    await FeaturesHandler.SetFeatureOnProgram(program.Side, program.ProgramIndex, "EVFT.PNR.GainDepths", validatedGainDepths, true);
                }
            }
        }

        /// <summary>
        /// Only acts in a binaural session that has a binaural environment on the added side. The
        /// added side is the source and the other ear is the target.
        /// </summary>
        internal async Task SynchronizeBinauralOnlyEnvironments(EarSide addedSide)
        {
            if (Session.IsBinaural)
            {
                var rightActiveProduct = Session.RightActiveProduct as ActiveProduct;
                var leftActiveProduct = Session.LeftActiveProduct as ActiveProduct;

                ActiveProduct sourceProduct = addedSide == EarSide.Right ? rightActiveProduct : leftActiveProduct;
                ActiveProduct targetProduct = addedSide == EarSide.Right ? leftActiveProduct : rightActiveProduct;
                
                if (targetProduct.AvailablePrograms == null || sourceProduct.AvailablePrograms == null || !SessionPropertiesHandler.HasBinauralEnvironmentOnSide(addedSide))
                {
                    return;
                }

                await sourceProduct.AvailablePrograms.ForEachAsync(async sp =>
                {
                    // Source programs in environment 15 are skipped. A program is changed only
                    // when the target program with the same index is in environment 15.
                    if (sp.EnvironmentId != 15)
                    {
                        DomainEnvironment targetEnvOverride = null; 
                        var correspondingSideProgram = targetProduct.AvailablePrograms.FirstOrDefault(tp => tp.ProgramIndex == sp.ProgramIndex); 
                        if (correspondingSideProgram?.EnvironmentId == 15){
                            var envId = sp.EnvironmentId;
                            // The target's supported environments are searched for the source
                            // program's environment ID, with environment 2 as the fallback. If
                            // neither exists, the program is left as it is.
                            targetEnvOverride = targetProduct.SupportedEnvironments.FirstOrDefault((ev) => ev.EnvironmentID == envId);

                            if (targetEnvOverride == null)
                            {
                                targetEnvOverride = targetProduct.SupportedEnvironments.FirstOrDefault((e) => e.EnvironmentID == 2);
                            }
                        }

                        if (targetEnvOverride != null)
                        {
                            // The chosen environment ID is applied to the added side's program
                            // through SetProgramEnvironment.
                            await SetProgramEnvironment(addedSide, sp.ProgramIndex, targetEnvOverride.EnvironmentID, true);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Works like ValidateNoiseTrackerDefaults, but only when the NoiseTracker value ID is not
        /// "PerEnv". A value that is not a FeatureValue gives a null ID, which also passes this
        /// check.
        /// </summary>
        internal async Task SetNoiseTrackerNonPnrClassifiers(Program program)
        {
            if (program == null || program.EnvironmentId == 3 || program.EnvironmentId == 15) { return; }

            var noiseTracker = program.Features.Where(ftr => ftr.FeatureID == "NoiseTracker").FirstOrDefault();
            var gainDepths = program.Features.Where(ftr => ftr.FeatureID == "EVFT.PNR.GainDepths").FirstOrDefault();
            if (noiseTracker?.FeatureValue != null)
            {
                var ntVal = (noiseTracker.FeatureValue as FeatureValue)?.FeatureValueId;
                if (ntVal != "PerEnv")
                {
                    if (noiseTracker?.FeatureValue != null && gainDepths != null && gainDepths.FeatureValues != null)
                    {
                        var fvList = gainDepths.FeatureValues;
                        if (fvList.Count > 0)
                        {
                            int[] validatedGainDepths = FeaturesHandler.ValidateNoiseTrackerClassifiers(noiseTracker.FeatureValue as FeatureValue, fvList);
                            await FeaturesHandler.SetFeatureOnProgram(program.Side, program.ProgramIndex, "EVFT.PNR.GainDepths", validatedGainDepths, true);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Works like CreateAndSetUpProgram, with three differences. A new program always joins
        /// AvailablePrograms whatever its index. There is no MFI naming step. There is no
        /// noise-tracker validation. An existing program is returned unchanged.
        /// </summary>
        internal async Task<Program> CreateAndSetUpRemTestProgram(ActiveProduct ap, int programIndex, DomainEnvironment env)
        {
            Program program = null;
            if (ap != null && env != null)
            {
                program = ap.AllPrograms.FirstOrDefault(pg => pg.ProgramIndex == programIndex) as Program;
                if (program == null)
                {
                    program = new Program(Session, ap.EarSide, programIndex);
                    if (program != null)
                    {
                        // normal programs
                        if (!ap.AvailablePrograms.Any(p => p.ProgramIndex == programIndex))
                        {
                            ap.AvailablePrograms.Add(program);
                        }
                    }

                    IProgramWrapper deviceProgram = DevicePrograms.GetProgram(ap.EarSide, programIndex);
                    if (deviceProgram == null)
                    {
                        DevicePrograms.CreateProgram(ap.EarSide, programIndex);
                    }

                    program.InitializeProgramEnvironment(env, true);

                    await FeaturesHandler.SetFeatureOnProgram(ap.EarSide, programIndex, "CurrentEnvironmentId", env.EnvironmentID);
                    await UpdateCompressionOnNewProgramEnvironment(program, programIndex, ap);
                }
            }
            return program;
        }
        /// <summary>
        /// Only programs that have an JALLERIX.CompressionMode feature are changed. If the default mode
        /// has no matching value id, the value passed on is null.
        /// </summary>
        async Task UpdateCompressionOnNewProgramEnvironment(Program program, int programIndex, Fuse2.Domain.Interfaces.IActiveProduct ap)
        {
            if (program.Features.Any(pf => pf.FeatureID == "JALLERIX.CompressionMode"))
            {
                Feature compressionFeature = program.Features.First(x => x?.FeatureID == "JALLERIX.CompressionMode");

                // The default mode for this ear and index is matched by its enum name against each
                // FeatureValueId, so a value ID must spell the mode name exactly to be selected.
                CurveCompressionMode nextMode = GetNewProgramDefaultCompressionMode(ap.EarSide, programIndex);
                FeatureValue nextValueFeatureValue = compressionFeature.FeatureValues.FirstOrDefault(x => x.FeatureValueId == nextMode.ToString());

                await FeaturesHandler.SetFeatureOnProgram(ap.EarSide, programIndex, "JALLERIX.CompressionMode", nextValueFeatureValue, true);
            }
        }
        
        /// <summary>
        /// Needs both a program and a rule. Targets are recomputed only when setupInitialGains is
        /// set. Gains are written before MPO, and IsTargetFittedToGain is set even if either write
        /// reports failure, since the success flags are not checked.
        /// </summary>
        internal async Task SetupGainsAndMPOAsync(Program program, CurveCompressionMode compressionMode, IFittingRule rule, bool setupInitialGains = false)
        {
            if (program != null && rule != null)
            {
                if (setupInitialGains)
                {
                    program.UpdateTargetDependentProperties(rule, true);
                }

                bool success;
                success = await SetProgramGainToInstrument(program);
                success = await SetProgramMPOToInstrument(program);

                program.IsTargetFittedToGain = true;
            }
        }

        /// <summary>
        /// The rule is optional here. Coupler configurations are repopulated and targets recomputed
        /// only when a rule is given and setupInitialGains is true.
        /// </summary>
        internal async Task SetupGainsAndMPO(Program program, IFittingRule rule = null, bool setupInitialGains = false)
        {
            if (program != null)
            {
                if (rule != null && setupInitialGains)
                {
                    PopulateCouplerCorfigs(program.Side, false);
                    program.UpdateTargetDependentProperties(rule, true);
                }

                // On the CROS transmit side, the transmit-side gains are set before this program's
                // gains and MPO are written.
                if (CrosBiCrosHandler.IsTxSide(program.Side))
                {
                    await CrosBiCrosHandler.SetGainsForTxSide();
                }
                await SetProgramGainToInstrument(program);
                await SetProgramMPOToInstrument(program);

                program.IsTargetFittedToGain = true;
            }
        }
        /// <summary>
        /// Passes false as the last SetGains argument, where SetProgramGainToInstrument passes
        /// true. Any exception is logged and swallowed, and IsTargetFittedToGain then stays
        /// unchanged.
        /// </summary>
        internal async Task SetupGainsAndMPOWithNoSynchronization(IProgram program)
        {
            try
            {
                if (program != null && DevicePrograms != null)
                {
                    await GainHandler.SetGains(program.Side, program.Gains, program.ProgramIndex, SatisfyCurves.EndNone, false);

                    DeviceGains.SetProgramMPO(program.Side, program.MPO, program.ProgramIndex);
                    // The MPO is read back from the device and run through extended-bandwidth
                    // processing, so program.MPO ends up holding the device's value rather than
                    // the one that was sent.
                    DomainCurve mpo = DeviceGains.GetProgramMPO(program.Side, program.ProgramIndex);
                    SessionPropertiesHandler.ProcessExtendedBandwidthCurve(program.Side, mpo);

                    program.MPO = mpo;

                    program.IsTargetFittedToGain = true;
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        /// <summary>
        /// Runs SetMPO on a worker task. Nothing is written when GainHandler is not a
        /// FittingAPIGainHandler, yet the result is still true. Exceptions thrown inside the task
        /// surface at the await and turn the result false.
        /// </summary>
        public async Task<bool> SetProgramMPOToInstrument(IProgram program)
        {
            bool success = true;
            try
            {
                await Task.Run(() =>
                {
                    (GainHandler as FittingAPIGainHandler)?.SetMPO(program as Program, program?.MPO);
                });                
            }
            catch (Exception ex)
            {
                success = false;
                CyveZoLogger.Instance.LogException(ex);
            }
            return success;
        }

        /// <summary>
        /// Returns true without writing when the program or GainHandler is null. It returns false
        /// only when SetGains throws, and the exception is logged.
        /// </summary>
        public async Task<bool> SetProgramGainToInstrument(IProgram program)
        {
            bool success = true;
            try
            {
                if (program != null && GainHandler != null)
                {
                    await GainHandler.SetGains(program.Side, program.Gains, program.ProgramIndex, XPlatform.Common.SatisfyCurves.EndNone, true);
                }
            }
            catch (Exception ex)
            {
                success = false;
                CyveZoLogger.Instance.LogException(ex);
            }
            return success;
        }
        /// <summary>
        /// Writes the gains through DeviceGains for the given device program, then synchronizes
        /// session properties with the device. It returns the gains read back from the device, or
        /// null when DevicePrograms is null.
        /// </summary>
        public async Task<CurveCollection> SetGainsToInstrument(EarSide side, CurveCollection gains, IProgramWrapper deviceProgram, int programIndex)
        {
            CurveCollection readActualGains = null;
            if (DevicePrograms != null)
            {
                var ap = Session.GetActiveProduct(side) as ActiveProduct;
              
                // ConfigureAwait(false) lets the rest of this method continue off the caller's
                // synchronization context.
                readActualGains = await DeviceGains.SetGains(side, gains, programIndex, SatisfyCurves.EndNone, deviceProgram).ConfigureAwait(false);

                await SessionPropertiesHandler.SynchronizeWithDevice();
            }
            return readActualGains;
        }
        /// <summary>
        /// Returns null when DevicePrograms is null. Otherwise it returns whatever DeviceGains
        /// reports for the device program.
        /// </summary>
        public CurveCollection GetInstrumentGains(IProgramWrapper deviceProgram)
        {
            CurveCollection gains = null;
            if (DevicePrograms != null)
            {
                gains = DeviceGains.GetInstrumentGains(deviceProgram);
            }
            return gains;
        }
        /// <summary>
        /// Takes two clones of the current gains and applies the multiplier to only one of them.
        /// The direction decides which clone becomes the satisfy start curve and which becomes the
        /// end curve.
        /// </summary>
        public async Task EnableSatisfyGainsOnProgram(IProgram program, double multiplier, SatisfyDirection direction)
        {
            if (program != null && GainHandler != null && SatisfyHandler != null)
            {
                CurveCollection satisfyGainStartPoint = program.Gains.Clone() as CurveCollection;
                CurveCollection satisfyNewGains = program.Gains.Clone() as CurveCollection;
                SatisfyHandler.ApplyMultiplierChangeToCurves(satisfyNewGains, multiplier);

                // StartToCurrent uses the unscaled gains as the start and the scaled gains as the
                // end. The other direction swaps them. Every stored start curve is its own clone,
                // so later edits to one do not change the other or the curves just written.
                if (direction == SatisfyDirection.StartToCurrent)
                {
                    program.SatisfyStartGains = satisfyGainStartPoint.Clone() as CurveCollection;
                    program.SatisfyInitialStartGains = satisfyGainStartPoint.Clone() as CurveCollection;
                    await GainHandler.SetGains(program.Side, satisfyGainStartPoint, program.ProgramIndex, SatisfyCurves.Start, true);
                    await GainHandler.SetGains(program.Side, satisfyNewGains, program.ProgramIndex, SatisfyCurves.EndNone, true);
                }
                else
                {
                    program.SatisfyStartGains = satisfyNewGains.Clone() as CurveCollection;
                    program.SatisfyInitialStartGains = satisfyNewGains.Clone() as CurveCollection;
                    await GainHandler.SetGains(program.Side, satisfyGainStartPoint, program.ProgramIndex, SatisfyCurves.EndNone, true);
                    await GainHandler.SetGains(program.Side, satisfyNewGains, program.ProgramIndex, SatisfyCurves.Start, true);
                }

                // The side's current gains are refreshed only after both the start and end curves
                // have been written.
                SatisfyHandler.RefreshAllCurrentGains(program.Side);
            }
        }
    }
}
