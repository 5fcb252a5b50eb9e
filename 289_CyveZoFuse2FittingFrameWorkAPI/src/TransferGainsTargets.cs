/*
 * Moves hearing-aid gain and MPO curves between programs whose curve sets differ in count (matched
 * by input level) or in frequency points, and sends the results to a FittingAPIGainHandler.
 * CopyGainsMPO picks a path by curve count: CopyCurves copies intensities frequency by frequency
 * and fills missing 8 kHz-and-above points from destination targets, while GetAdjustedCurve adds
 * or drops whole input-level curves. It then carries over the satisfy start gains and derives the
 * MPO through GetMPO. InitializeGain seeds a new program from fitting-rule targets.
 * TransferGainsAndMPO pushes gains first and then the MPO, which it may first adjust at 8 kHz.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    /// This util class is to support transferring current patient media to other patient types that have a different fitting target algorithm.
    /// </summary>
    internal static class TransferGainsTargets
    {
        /// <summary>
        /// Frequency in Hz used as the threshold for extended-bandwidth points; every comparison
        /// against it uses `&gt;=`, so points above 8 kHz count too.
        /// </summary>
        private const short _FREQ_8k = 8000;
        private const short _FREQ_6k = 6000;
        private const int _TwoPowerBands = 2;
        /// <summary>
        /// Curve counts that stand for two and three power bands; only the two-band value is
        /// compared against.
        /// </summary>
        private const int _ThreePowerBands = 3;

        /// <summary>
        /// Copies gains and MPO values from one program to another
        /// </summary>
        internal static void CopyGainsMPO(FittingAPIGainHandler gainHandler, IProgram programSrc, IProgram programDest, bool satisfyEnabled, bool isLegacyTransfer)
        {
            // Any missing input leaves the destination untouched, including its MPO.
            if (gainHandler == null || programSrc == null || programDest == null || programSrc.Gains == null || programDest.Gains == null)
            {
                return;
            }


            // make sure number of power bands matches (e.g if source is 1P and destination being 2P, then apply that to source)
            if (programDest.Gains.Count == programSrc.Gains.Count || programDest.Gains.Count == 0 || programSrc.Gains.Count == 0)
            {
                // The direct copy keeps only source curves whose input level also exists in the
                // destination, in source order.
                programDest.Gains = CopyCurves(programSrc.Gains, programDest.Gains, programDest.FittingRule?.GetTargets());
            }
            else
            {
                // convert source gains to match the number of power band and apply the result with the destination 
                programDest.Gains = GetAdjustedCurve(programSrc.Gains, programDest.Gains, gainHandler);
            }

            // Set Satisfy Start gains for next run of HSA
            if (satisfyEnabled && !isLegacyTransfer)
            {
                // With equal counts the destination gets the same collection object as the source,
                // not a copy.
                if (programDest.Gains.Count == programSrc.SatisfyStartGains.Count)
                {
                    programDest.SatisfyStartGains = programSrc.SatisfyStartGains;
                }
                else if (programSrc.SatisfyStartGains.Any())
                {
                    // Going from fewer to more bands builds three curves. Normal and soft come
                    // from source indices 0 and 1, and the middle LTASS curve is taken from the
                    // destination gains. A single source curve goes through GetAdjustedCurve below.
                    if (programDest.Gains.Count > programSrc.SatisfyStartGains.Count &&
                        programSrc.SatisfyStartGains.Count > 1)
                    {
                        // convert 1P version to 3P version
                        CurveCollection collection2Insert = new CurveCollection();
                        // normal
                        collection2Insert.Insert(0, Utils.Clone(programSrc.SatisfyStartGains[0]) as DomainCurve);
                        // LTASS
                        collection2Insert.Insert(1, Utils.Clone(programDest.Gains[1]) as DomainCurve);
                        // soft
                        collection2Insert.Insert(2, Utils.Clone(programSrc.SatisfyStartGains[1]) as DomainCurve);

                        // The handler is given the rebuilt three-curve collection before it is
                        // stored, as every three-curve build in this class does.
                        gainHandler.SetMedianInputLevel(collection2Insert);
                        programDest.SatisfyStartGains = collection2Insert;
                    }
                    else
                    {
                        // convert 3P version to 1P version
                        programDest.SatisfyStartGains = GetAdjustedCurve(programSrc.SatisfyStartGains, programDest.SatisfyStartGains, gainHandler);
                    }
                }

                // This is actually initial gains for this run of HSA, which equals prev SatisfyStartGains plus or minus-ramp.
                // However, this value is not used again afterwards.
                programDest.SatisfyInitialStartGains = programDest.SatisfyStartGains;
            }

            // Assign MPO
            programDest.MPO = GetMPO(programSrc, programDest);
        }

        /// <summary>
        /// Initializes Gains for new program
        /// </summary>
        internal static void InitializeGain(ActiveProduct ap, Program program)
        {
            // A null product leaves the program's gains as they were.
            if (ap == null)
            {
                return;
            }

            // Receives one gain curve per target curve, in target order.
            CurveCollection initialGain = new CurveCollection();
            CurveCollection targets = null;
            if (ap.FittingRule != null)
            {
                targets = ap.FittingRule.GetTargets();
            }

            if (targets != null)
            {
                var gainFreqCount = -11; // Value smaller than -10 to count for the PC value extension, e.g. 100 for CROS PC or -10 for Power PC
                IPoint point = null;
                // Treated as false when the product has no store.
                var hasExtendedBandwidth = ap.ProductStore?.HasFrequencySet(FrequencySet.Extended) ?? false;

                foreach (DomainCurve curve in targets)
                {
                    gainFreqCount = curve.CurvePoints.Count;
                    // The last point decides whether the curve reaches the extended band; this
                    // assumes every target curve has at least one point.
                    point = curve.CurvePoints[gainFreqCount - 1];
                    DomainCurve curveClone1 = Utils.Clone(curve) as DomainCurve;

                    // Points at or above 8 kHz are stripped only when the product supports the
                    // extended set and the target actually reaches 8 kHz.
                    if (hasExtendedBandwidth && point.Frequency >= _FREQ_8k)
                    {
                        // This is to remove the custom values so the overrides will be enough for high frequencies
                        var newPoints = curveClone1.CurvePoints.Where(p => p.Frequency >= _FREQ_8k).ToList();
                        // The points to drop are gathered into a list first, so the loop never
                        // enumerates the point collection it is removing from.
                        foreach (var pt in newPoints)
                        {
                            curveClone1.CurvePoints.Remove(pt);
                        }
                    }

                    // The seed gain is the target with its type switched to NoGainLimits and its
                    // values converted to integers.
                    DomainCurve curveClone2 = Utils.Clone(curveClone1) as DomainCurve;
                    curveClone2.CurveType = CurveType.NoGainLimits;
                    curveClone2.ConvertToIntegers();
                    initialGain.Add(curveClone2);
                }
            }

            // With no fitting rule or no targets, the collection stays empty and the program keeps
            // its existing gains.
            if (initialGain.Count > 0)
            {
                program.Gains = Utils.Clone(initialGain) as CurveCollection;
            }
        }

        /// <summary>
        /// Expands a two-curve offset set into three curves and replaces the caller's collection
        /// through `ref`. Index 0 is a copy of the first curve, index 1 is a copy of the second
        /// curve relabelled Ltass65, and index 2 is a plain copy of the second curve. Any other
        /// count, or a null handler, leaves the offsets unchanged.
        /// </summary>
        internal static void ConvertCustomTargetOffsets(FittingAPIGainHandler gainHandler, ref CurveCollection fittingRuleOffsets)
        {
            if (gainHandler != null && fittingRuleOffsets.Count == _TwoPowerBands)
            {
                CurveCollection collection2Insert = new CurveCollection();
                // normal
                collection2Insert.Insert(0, Utils.Clone(fittingRuleOffsets[0]) as DomainCurve);
                // LTASS
                DomainCurve ltass = Utils.Clone(fittingRuleOffsets[1]) as DomainCurve;
                ltass.SoundInputLevel = InputLevel.Ltass65;
                collection2Insert.Insert(1, ltass);
                // soft
                collection2Insert.Insert(2, Utils.Clone(fittingRuleOffsets[1]) as DomainCurve);

                gainHandler.SetMedianInputLevel(collection2Insert);
                fittingRuleOffsets = collection2Insert;
            }
        }

        /// <summary>
        /// Transfer gain and MPO to frameworks
        /// </summary>
        internal static async Task TransferGainsAndMPO(FittingAPIGainHandler gainHandler, Program program, PowerBands curveConfiguration, bool setExtendedFrequency)
        {
            // Gains are awaited before the MPO is sent, so the MPO write always follows the gain
            // write.
            await TransferGain(gainHandler, program, curveConfiguration);
            TransferMPO(gainHandler, program, setExtendedFrequency);
        }

        private static void TransferMPO(FittingAPIGainHandler gainHandler, IProgram program, bool setExtendedFrequency)
        {
            // Without a handler or an MPO curve nothing is sent.
            if (gainHandler == null || program?.MPO == null)
            {
                return;
            }

            DomainCurve mpo = Utils.Clone(program.MPO) as DomainCurve;
            if (setExtendedFrequency && mpo != null && program.DisplayMaxMPO != null)
            {
                var mpoHas8k = mpo.AssignedFrequencies.Contains(_FREQ_8k) && program.DisplayMaxMPO.AssignedFrequencies.Contains(_FREQ_8k);
                // The 8 kHz MPO is recomputed only when both the program MPO and the display
                // maximum have points at 6 kHz and 8 kHz.
                if (mpoHas8k && mpo.AssignedFrequencies.Contains(_FREQ_6k) && program.DisplayMaxMPO.AssignedFrequencies.Contains(_FREQ_6k))
                {
                    // Keeps 8 kHz the same distance below the display maximum as 6 kHz. Example: a
                    // display max of 120 and an MPO of 110 at 6 kHz give a difference of 10, so a
                    // display max of 118 at 8 kHz sets the MPO at 8 kHz to 108.
                    var diffAt6k = program.DisplayMaxMPO[_FREQ_6k] - program.MPO[_FREQ_6k];
                    program.MPO[_FREQ_8k] = program.DisplayMaxMPO[_FREQ_8k] - diffAt6k;
                    // The program's own MPO was changed in place, so it is cloned again to send
                    // the updated values.
                    mpo = Utils.Clone(program.MPO) as DomainCurve;
                }
            }

            gainHandler.SetMPO(program as Program, mpo);
        }

        /// <summary>
        /// Transfer Gains to frameworks.
        /// Copy from FittingAppViewModel.TransferGain
        /// </summary>
        internal static async Task TransferGain(FittingAPIGainHandler gainHandler, IProgram program, PowerBands powerBand, bool isSatisfy = false)
        {
            if (gainHandler == null || program == null)
            {
                return;
            }

            // Satisfy mode sends the satisfy start gains instead of the regular gains, and tags
            // them with SatisfyCurves.Start.
            var gainOrSatisfyGain = isSatisfy ? program.SatisfyStartGains : program.Gains;
            if (gainOrSatisfyGain == null || !gainOrSatisfyGain.Any())
            {
                return;
            }

            SatisfyCurves curveUseIndex = isSatisfy ? SatisfyCurves.Start : SatisfyCurves.EndNone;
            // Changes are made to a clone, so the program's stored curves keep their own shape.
            var curveToSave = gainOrSatisfyGain.Clone() as CurveCollection;
            if (powerBand == PowerBands.Single)
            {
                // In single-band mode a three-curve set loses its Ltass65 curve. If no curve
                // carries that level, all three are sent.
                if (curveToSave.Count == 3)
                {
                    var ltassCurve = curveToSave.FirstOrDefault(sc => sc.SoundInputLevel == InputLevel.Ltass65) as DomainCurve;
                    if (ltassCurve != null)
                    {
                        // Remove LTASS curve
                        curveToSave.Remove(ltassCurve);
                    }
                }
            }
            else if (powerBand == PowerBands.Dual)
            {
                // In dual mode a two-curve set gets a copy of curve 0 inserted at index 1 as the
                // Ltass65 curve, giving three curves. Any other count is sent as it is.
                if (curveToSave.Count == 2)
                {
                    // If UI returned in the Dual mode which should only need two gain curves.
                    // So, we need to add the LTass one and copy the normal one into it.
                    DomainCurve copiedCurveForLTASS = Utils.Clone(curveToSave[0]) as DomainCurve;
                    copiedCurveForLTASS.SoundInputLevel = InputLevel.Ltass65;
                    curveToSave.Insert(1, copiedCurveForLTASS);
                    gainHandler.SetMedianInputLevel(curveToSave);
                }
            }

            await gainHandler.SetGains(program.Side, curveToSave, program.ProgramIndex, curveUseIndex, true);
        }

        /// <summary>
        /// Builds each output curve from the destination curve with the same input level,
        /// overwriting it with source intensities. Source curves with no matching level are
        /// dropped, and frequencies only the destination has keep the destination's values unless
        /// they are extended ones. The final set is converted to integers.
        /// </summary>
        private static CurveCollection CopyCurves(CurveCollection curveSrc, CurveCollection curvesdest, CurveCollection destTargets)
        {
            CurveCollection finalCurves = new CurveCollection();
            CurveCollection curveUpdated = Utils.Clone(curvesdest) as CurveCollection;
            foreach (DomainCurve curveOriginal in curveSrc)
            {
                DomainCurve curve = curveUpdated?.GetCurveByInputLevel(curveOriginal.SoundInputLevel) as DomainCurve;
                if (curve != null)
                {
                    // When Equals reports the two frequency lists as equal, the source curve is
                    // taken whole.
                    if (curveOriginal.AssignedFrequencies.Equals(curve.AssignedFrequencies))
                    {
                        finalCurves.Add(Utils.Clone(curveOriginal) as DomainCurve);
                    }
                    else
                    {
                        // The extended-band fill applies only when the destination has 8 kHz and
                        // the source does not.
                        var shiftExtendedBwGain = curve.AssignedFrequencies.Contains(_FREQ_8k) && !curveOriginal.AssignedFrequencies.Contains(_FREQ_8k);
                        var targetIntensity = double.NaN;
                        var targetIntensity6k = double.NaN;

                        // Frequencies are walked in list order, so the last copied intensity and
                        // the 6 kHz value reach the extended step only if they appear earlier in
                        // the list.
                        foreach (var freq in curve.AssignedFrequencies)
                        {
                            var origPoint = curveOriginal.CurvePoints.FirstOrDefault(p => p.Frequency == freq);
                            if (origPoint != null)
                            {
                                targetIntensity = origPoint.Intensity;
                                curve[freq] = origPoint.Intensity;

                                if (shiftExtendedBwGain && freq == _FREQ_6k)
                                {
                                    targetIntensity6k = origPoint.Intensity;
                                }
                            }
                            else if (shiftExtendedBwGain && freq >= _FREQ_8k)
                            {
                                // Apply the where the curve has extended BW and the original curve doesn't 
                                // Add the diff between the 6k frequency in the new curve and the original curve to the EBW gain of the original curve
                                double intensity = CalculateEBWIntensity(freq, curveOriginal.SoundInputLevel, destTargets, targetIntensity6k);
                                // A NaN result means the target offset could not be formed, so the
                                // last copied intensity is repeated instead.
                                if (!double.IsNaN(intensity))
                                {
                                    curve[freq] = intensity;
                                }
                                else
                                {
                                    // if not updated with EBW, copy the last gain from 6k
                                    curve[freq] = targetIntensity;
                                }
                            }
                        }

                        finalCurves.Add(Utils.Clone(curve) as DomainCurve);
                    }
                }
            }

            finalCurves.ConvertToIntegers();
            return finalCurves;
        }

        /// <summary>
        /// Shifts the destination's 8 kHz target by the source's gain-minus-target difference at 6
        /// kHz. Example: targets of 30 at 6 kHz and 25 at 8 kHz with a copied 6 kHz gain of 34 give
        /// 25 + (34 - 30) = 29. With no targets, no curve for this level, or a NaN 6 kHz gain, it
        /// returns the 6 kHz gain itself. It returns NaN when the target lacks a usable 6 kHz or 8
        /// kHz point.
        /// </summary>
        private static double CalculateEBWIntensity(short freq, InputLevel soundInputLevel, CurveCollection destTargets, double intensity6k)
        {
            if (destTargets == null || double.IsNaN(intensity6k))
            {
                return intensity6k;
            }

            var targetCurve = destTargets.GetCurveByInputLevel(soundInputLevel) as DomainCurve;
            if (targetCurve == null)
            {
                return intensity6k;
            }

            var ebwIntensity = double.NaN;
            var target6k = targetCurve.CurvePoints.FirstOrDefault(p => p.Frequency == _FREQ_6k);
            if (target6k != null && !double.IsNaN(target6k.Intensity))
            {
                var targetExtended = targetCurve.CurvePoints.FirstOrDefault(p => p.Frequency == _FREQ_8k);
                if (targetExtended != null && !double.IsNaN(targetExtended.Intensity))
                {
                    ebwIntensity = targetExtended.Intensity + (intensity6k - target6k.Intensity);
                }
            }

            return ebwIntensity;
        }

        /// <summary>
        /// Reuses the source MPO when the curve frequencies line up; otherwise rebuilds the MPO on
        /// the destination's frequency points.
        /// </summary>
        private static DomainCurve GetMPO(IProgram programSrc, IProgram programDest)
        {
            if (programSrc == null || programSrc.Gains == null || programSrc.MPO == null 
                || programDest == null || programDest.Gains == null)
            {
                return null;
            }

            CurveCollection adjRuleTargets = Utils.Clone(programDest.Gains) as CurveCollection;
            var curvesMatch = true;
            DomainCurve desCurve = null;
            // `curvesMatch` and `desCurve` are overwritten on each pass, so after the loop they
            // reflect the last source curve that found a destination match. With no source curves,
            // the source MPO is cloned as-is.
            foreach (DomainCurve ruleTarget in programSrc.Gains)
            {
                desCurve = adjRuleTargets.GetCurveByInputLevel(ruleTarget.SoundInputLevel) as DomainCurve;
                if (desCurve != null && desCurve.AssignedFrequencies != null)
                {
                    curvesMatch = ruleTarget.AssignedFrequencies.Equals(desCurve.AssignedFrequencies);
                }
            }

            if (curvesMatch)
            {
                return Utils.Clone(programSrc.MPO) as DomainCurve;
            }


            if (desCurve == null)
            {
                return null;
            }

            // The rebuilt MPO copies the source values at shared frequencies. Missing points above
            // 6 kHz repeat the last copied value, or 0 if none came before. Missing points at 6
            // kHz or below are left out.
            DomainCurve mpo = new DomainCurve(CurveType.MPO);
            double mpoPointVal = 0;
            foreach (short freq in desCurve.AssignedFrequencies)
            {
                var pt = programSrc.MPO.CurvePoints.FirstOrDefault(p => p.Frequency == freq);
                if (pt != null)
                {
                    mpoPointVal = pt.Intensity;
                    mpo[freq] = pt.Intensity;
                }
                else if (freq > _FREQ_6k)
                {
                    // Not having this extended frequency, need fake it ...
                    mpo[freq] = mpoPointVal;
                }
            }

            return mpo;
        }

        /// <summary>
        /// When the destination has more curves, each destination curve whose input level the
        /// source lacks is inserted at that curve's position. Example: a source of [normal, soft]
        /// against a destination of [normal, LTASS, soft] gets LTASS inserted at index 1. The
        /// inserted curve is reshaped to the source's frequency list when the frequency counts
        /// differ. Otherwise, source curves whose level is absent from the destination are removed
        /// by position.
        /// </summary>
        private static CurveCollection GetAdjustedCurve(CurveCollection curveSrc, CurveCollection curveDest, FittingAPIGainHandler gainHandler)
        {
            CurveCollection inputCurves = Utils.Clone(curveSrc) as CurveCollection;
            if (curveDest.Count > curveSrc.Count)
            {
                List<short> assignedFrequencies = GetAssignedFrequencies(curveSrc);
                var index = 0;
                foreach (DomainCurve rCurve in curveDest)
                {
                    if (curveSrc.GetCurveByInputLevel(rCurve.SoundInputLevel) == null)
                    {
                        if (assignedFrequencies.Count == rCurve.AssignedFrequencies.Count)
                        {
                            inputCurves.Insert(index, rCurve.Clone() as DomainCurve);
                        }
                        else
                        {
                            DomainCurve updatedCurve = SetCurve(rCurve, assignedFrequencies);
                            inputCurves.Insert(index, updatedCurve);
                        }
                    }

                    index++;
                }

                gainHandler.SetMedianInputLevel(inputCurves);
            }
            else
            {
                var index = 0;
                foreach (DomainCurve rCurve in curveSrc)
                {
                    if (curveDest.GetCurveByInputLevel(rCurve.SoundInputLevel) == null)
                    {
                        inputCurves.RemoveAt(index);
                    }

                    index++;
                }
            }

            return inputCurves;
        }

        /// <summary>
        /// Returns the frequency list of the first non-null curve that has one, or null when none
        /// does.
        /// </summary>
        private static List<short> GetAssignedFrequencies(CurveCollection curves)
        {
            foreach (DomainCurve curveVal in curves)
            {
                if (curveVal != null && curveVal.AssignedFrequencies != null)
                {
                    return curveVal.AssignedFrequencies;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a copy of the curve with a point for every listed frequency. Listed points the
        /// curve lacks above 6 kHz take the last copied intensity, or 0 if none came before. Its
        /// other existing points stay as they are.
        /// </summary>
        private static DomainCurve SetCurve(DomainCurve curve, List<short> assignedFrequencies)
        {
            if (curve?.CurvePoints == null || assignedFrequencies == null)
            {
                return null;
            }

            var curveCopy = curve.Clone() as DomainCurve;
            var extendedCurveIntensity = 0d;
            foreach (var freq in assignedFrequencies)
            {
                var origPoint = curve.CurvePoints.FirstOrDefault(p => p.Frequency == freq);
                if (origPoint != null)
                {
                    extendedCurveIntensity = origPoint.Intensity;
                    curveCopy[freq] = origPoint.Intensity;
                }
                else if (freq > _FREQ_6k)
                {
                    // Copy the last gain from 6k
                    curveCopy[freq] = extendedCurveIntensity;
                }
            }

            return curveCopy;
        }
    }
}
