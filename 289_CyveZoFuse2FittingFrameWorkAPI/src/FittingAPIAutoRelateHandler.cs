/*
 * Copies a feature value, gain adjustments or an MPO curve from a source program to other programs
 * of the active product on one ear side, and marks the programs involved as autorelated. Feature
 * copying reads the value from the reference program and writes it to each destination through the
 * features handler. Gain copying takes the source program's current gains minus its initial gains
 * as a delta, adds that delta to the target's own baseline, and writes the result through the gain
 * handler, with an extra satisfy pass when satisfy is enabled. MPO copying writes the source curve
 * to the target unless the two are already equal.
 */
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Ratatosk.Fitting;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal class FittingAPIAutoRelateHandler : FittingAPIBase, IFittingAPIAutoRelateHandler
    {
        /// <summary>
        /// Resolved from FittingFramework on every access, so it yields null when FittingFramework
        /// is null; the cast to the concrete handler type fails at runtime if Features is some
        /// other implementation.
        /// </summary>
        private FittingAPIFeaturesHandler FeaturesHandler
        {
            get
            {
                return (FittingAPIFeaturesHandler)FittingFramework?.Features;
            }
        }

        private FittingAPISatisfyHandler SatisfyHandler
        {
            get
            {
                return (FittingAPISatisfyHandler)FittingFramework?.Satisfy;
            }
        }

        /// <summary>
        /// Cast to the concrete gain handler, then exposed only through its interface.
        /// </summary>
        private IFittingAPIGainHandler GainHandler
        {
            get
            {
                return (FittingAPIGainHandler)FittingFramework?.Gain;
            }
        }

        #region Common

        internal FittingAPIAutoRelateHandler(FittingFrameWorkAPI fittingFrameworkAPI)
            : base(fittingFrameworkAPI)
        {

        }

        #endregion Common

        #region Features

        public async Task AutoRelateFeature(EarSide side, int programIndex, int[] destinationPrograms, string featureId)
        {
            // Only a single ear side is handled; a program index of -1 or a null destination list
            // makes the call do nothing.
            if (side.IsMonaural() && programIndex != -1 && destinationPrograms != null)
            {
                if (Session.GetActiveProduct(side) is ActiveProduct ap)
                {
                    // Programs are matched by their ProgramIndex, not by their position in
                    // AllPrograms.
                    Program referenceProgram = ap.AllPrograms?.FirstOrDefault(p => p.ProgramIndex == programIndex) as Program;
                    if (referenceProgram == null)
                    {
                        return;
                    }
                    // If the reference program lacks the feature, null is passed as the value to
                    // every destination program.
                    object featureValue = referenceProgram?.Features?.Find(f => f.FeatureID == featureId) != null ? Utils.Clone(referenceProgram?.Features?.Find(f => f.FeatureID == featureId).FeatureValue) : null;

                    // Destinations are written one at a time in array order, each awaited before
                    // the next. A destination is flagged only if it is found in AllPrograms, and
                    // the reference is flagged only after the whole loop finishes.
                    foreach (var destinationIndex in destinationPrograms)
                    {
                        await FeaturesHandler.SetFeatureOnProgram(side, destinationIndex, featureId, featureValue, true);
                        var p = ap.AllPrograms?.FirstOrDefault(p => p.ProgramIndex == destinationIndex) as Program;
                        if (p != null)
                        {
                            p.IsAutorelated = true;
                        }
                    }
                    referenceProgram.IsAutorelated = true;
                }
            }
        }

        public bool CanAutoRelateFeature(EarSide side, int programIndex, string featureId)
        {
            bool result = false;

            // An empty or null feature ID, a non-monaural side or an index of -1 all give false
            // without looking up the product.
            if (side.IsMonaural() && programIndex != -1 && !string.IsNullOrEmpty(featureId))
            {
                if (Session.GetActiveProduct(side) is ActiveProduct ap)
                {
                    var referenceProgram = ap.AllPrograms.FirstOrDefault(p => p.ProgramIndex == programIndex) as Program;

                    result = referenceProgram != null && referenceProgram.HasFeature(featureId);
                }
            }

            return result;
        }
        #endregion Features

        #region Gains

        /// <summary>
        /// Autorelate gains.
        /// </summary>
        public async Task AutoRelateProgramGains
            (EarSide side, int sourceProgramIndex, int targetProgramIndex)
        {
            // None is a no-op. Both recurses for the right side and then the left, so each side
            // uses its own active product and programs.
            if (side == EarSide.None)
            {
                return;
            }

            if (side == EarSide.Both)
            {
                await AutoRelateProgramGains(EarSide.Right, sourceProgramIndex, targetProgramIndex);
                await AutoRelateProgramGains(EarSide.Left, sourceProgramIndex, targetProgramIndex);
                return;
            }

            if (Session.GetActiveProduct(side) is ActiveProduct ap)
            {
                // Both the source and the target must exist in the active product; otherwise
                // nothing is flagged or written.
                if (!(ap.AllPrograms?.FirstOrDefault(p => p.ProgramIndex == sourceProgramIndex) is Program sourceProgram)
                    || !(ap.AllPrograms?.FirstOrDefault(p => p.ProgramIndex == targetProgramIndex) is Program targetProgram))
                {
                    return;
                }

                // We need these deltas later to construct the autorelated values
                CurveCollection sourceGainsDelta = GetProgramGainsDelta(side, sourceProgramIndex);
                // Both deltas are taken from the source before any flag or gain is changed, so the
                // writes to the target cannot alter the deltas being applied.
                CurveCollection sourceSatisfyGainsDelta = GetProgramGainsDelta(side, sourceProgramIndex, true);

                // Set the flags before applying the change.
                sourceProgram.IsAutorelated = true;
                targetProgram.IsAutorelated = true;

                await ApplyGainChange(targetProgram,
                                      sourceGainsDelta,
                                      sourceSatisfyGainsDelta,
                                      ap.IsSatisfyEnabled,
                                      sourceProgram.CurrentCompressionMode);
            }
        }

        /// <summary>
        /// Calculates the gains delta between the initial gains and the gains after the last adjustment.
        /// With satisfy gains, the satisfy start gains plus the first fit offsets are compared to the current satisfy gains.
        /// </summary>
        public CurveCollection GetProgramGainsDelta(EarSide side, int programIndex, bool calculateWithSatisfyGains = false)
        {
            CurveCollection result = null;

            if (side.IsMonaural() && programIndex != -1)
            {
                if (Session.GetActiveProduct(side) is ActiveProduct ap)
                {
                    if (!(ap.AllPrograms?.FirstOrDefault(p => p.ProgramIndex == programIndex) is Program referenceProgram))
                    {
                        return result;
                    }

                    // Arithmetic is done on clones of the program's gain collections.
                    var rInitialGains = (calculateWithSatisfyGains ? referenceProgram.SatisfyInitialStartGains : referenceProgram.InitialGains).Clone() as CurveCollection;
                    var rGains = (calculateWithSatisfyGains ? referenceProgram.SatisfyCurrentGains : referenceProgram.Gains).Clone() as CurveCollection;

                    //We have different methods to calculate the SatisfyCurves
                    if (calculateWithSatisfyGains)
                    {
                        // The satisfy baseline is the satisfy start gains plus the first-fit
                        // offsets. CalculateAutorelatedSatisfy builds the target's baseline the
                        // same way, so adding this delta to it reproduces the source's adjustment.
                        rInitialGains = rInitialGains.AddCollection(referenceProgram.FirstFitGainOffsets);
                    }

                    // In some cases the actual collection used to calculated the delta has curves not in base
                    // (for example 8 channels) which we need to ignore, so we just check the collection lengths
                    // are the same instead of checking in all items are present
                    if (rInitialGains != null && rGains != null && rInitialGains.Count == rGains.Count)
                    {
                        // Example: a current gain of 25 dB against an initial gain of 20 dB gives
                        // a delta of 5 dB for that point.
                        result = rGains.SubtractCollection(rInitialGains);
                    }
                }
            }

            return result;
        }

        public async Task ApplyGainChange(Program targetProgram, CurveCollection sourceProgramGainsDelta, CurveCollection sourceSatisfyGainsDelta, bool isSatisfyEnabled, CurveCompressionMode sourceCompressionModeValue)
        {
            if (targetProgram != null)
            {

                // Satisfy start gains are written first when satisfy is enabled. The end gains
                // follow, and finally the source's compression mode is copied to the target.
                if (isSatisfyEnabled)
                {
                    var autorelatedSatisfyGain = CalculateAutorelatedSatisfy(targetProgram, sourceSatisfyGainsDelta);
                    await GainHandler.SetGains(targetProgram.Side, autorelatedSatisfyGain, targetProgram.ProgramIndex, SatisfyCurves.Start, true);
                }

                var autorelatedGain = CalculateAutorelatedGains(targetProgram, sourceProgramGainsDelta);
                await GainHandler.SetGains(targetProgram.Side, autorelatedGain, targetProgram.ProgramIndex, SatisfyCurves.EndNone, true);
                await GainHandler.SetProgramCompressionMode(targetProgram.Side, targetProgram.ProgramIndex, sourceCompressionModeValue);
            }
        }

        /// <summary>
        /// Autorelates gains
        /// </summary>
        /// <param name="sourceGainsDelta">Delta = gains before satisfy and gains after last satisfied fitting</param>
        private CurveCollection CalculateAutorelatedGains(Program targetProgram, CurveCollection sourceGainsDelta)
        {
            // The delta is added to the target's initial gains, not its current gains, so any
            // earlier tuning of the target is replaced. Example: a target initial gain of 18 dB
            // plus a source delta of 5 dB gives 23 dB.
            var targetGains = targetProgram.InitialGains.Clone() as CurveCollection;

            targetGains = targetGains.AddCollection(sourceGainsDelta);

            return targetGains;
        }

        /// <summary>
        /// Autorelates satisfy gains
        /// </summary>
        /// <param name="sourceSatisfyGainsDelta">Delta = initial gains and first fit offsets and gains before satisfy and gains after last satisfied fitting</param>
        private CurveCollection CalculateAutorelatedSatisfy(Program targetProgram, CurveCollection sourceSatisfyGainsDelta)
        {
            // Example: a satisfy start gain of 10 dB plus a first-fit offset of 2 dB plus a source
            // satisfy delta of 3 dB gives 15 dB.
            var targetGains = targetProgram.SatisfyInitialStartGains.Clone() as CurveCollection;

            targetGains = targetGains.AddCollection(targetProgram.FirstFitGainOffsets);
            targetGains = targetGains.AddCollection(sourceSatisfyGainsDelta);
            return targetGains;
        }


        public void AutoRelateProgramMPO(EarSide side, int sourceProgramIndex, int targetProgramIndex)
        {
            // Side handling matches AutoRelateProgramGains, but runs synchronously: None does
            // nothing and Both recurses for the right side, then the left.
            if (side == EarSide.None)
            {
                return;
            }

            if (side == EarSide.Both)
            {
                AutoRelateProgramMPO(EarSide.Right, sourceProgramIndex, targetProgramIndex);
                AutoRelateProgramMPO(EarSide.Left, sourceProgramIndex, targetProgramIndex);
                return;
            }

            if (Session.GetActiveProduct(side) is ActiveProduct ap)
            {
                if (!(ap.AllPrograms?.FirstOrDefault(p => p.ProgramIndex == sourceProgramIndex) is Program sourceProgram)
                    || !(ap.AllPrograms?.FirstOrDefault(p => p.ProgramIndex == targetProgramIndex) is Program targetProgram))
                {
                    return;
                }
                // Unlike the gain path, this path sets no IsAutorelated flags.
                AutoRelateProgramMPO(targetProgram, sourceProgram.MPO);
            }

        }

        /// <summary>
        /// Synchronizes (AR) the MPO values between programs
        /// </summary>
        public void AutoRelateProgramMPO(Program targetProgram, DomainCurve sourceMPO)
        {
            if (sourceMPO == null || targetProgram == null)
            {
                return;
            }

            // Same value, do not set
            if (targetProgram.MPO.Equals(sourceMPO))
            {
                return;
            }

            // The new MPO goes through the gain handler for the target's side and program index,
            // instead of being assigned to the program directly.
            GainHandler.SetMPOForProgramIndex(targetProgram.Side, targetProgram.ProgramIndex, sourceMPO);
        }
        #endregion Gains
    }
}
