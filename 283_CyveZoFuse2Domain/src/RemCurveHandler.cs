/*
 * Builds, combines and checks per-input-level gain and offset curves. An offset is the target
 * curve minus the actual curve, and it can be copied to the Quiet, Medium and Loud levels. It is
 * then added onto clones of a gain collection, with a minimum limit applied. Tolerance checks
 * compare a variance curve against per-frequency min/max values. MakeGainsWithinCR raises
 * louder-level gains relative to quieter ones for the power band layout, and ApplyPowerBands
 * labels an unlabelled collection with input levels in band order. Null or malformed input is
 * logged through CyveZoLogger before the exception is thrown.
 */
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Exceptions;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Common;
using System;

namespace CyveZo.Fuse2.Domain
{
    using System.Collections.Generic;
    using System.Linq;

    public static class RemCurveHandler
    {
        /// <summary>
        /// Returns null rather than throwing when the offset or its points are null. Each of the
        /// three curves gets its own new DomainPoint objects with the same frequency and intensity,
        /// so editing one level's point does not touch the others.
        /// </summary>
        public static CurveCollection ExpandOffsetToOffsetCollection(DomainCurve curveOffset)
        {
            if (curveOffset is null || curveOffset.CurvePoints is null)
            {
                return null;
            }

            var quietTestCurve = new DomainCurve(CurveType.Offset, InputLevel.Quiet);
            var moderateTestCurve = new DomainCurve(CurveType.Offset, InputLevel.Medium);
            var loudTestCurve = new DomainCurve(CurveType.Offset, InputLevel.Loud);

            foreach (var point in curveOffset.CurvePoints)
            {
                quietTestCurve.CurvePoints.Add(new DomainPoint(point.Frequency, point.Intensity));
                moderateTestCurve.CurvePoints.Add(new DomainPoint(point.Frequency, point.Intensity));
                loudTestCurve.CurvePoints.Add(new DomainPoint(point.Frequency, point.Intensity));
            }

            var offsetCollection = new CurveCollection { quietTestCurve, moderateTestCurve, loudTestCurve };

            return offsetCollection;
        }

        /// <summary>
        /// Does nothing when gains is null or has no DomainCurve at the given level; otherwise
        /// removes only the curve returned for that level.
        /// </summary>
        private static void RemoveCurveByInputLevel(CurveCollection gains, InputLevel inputLevel)
        {
            if (gains is null)
            {
                return;
            }

            if (gains.GetCurveByInputLevel(inputLevel) is DomainCurve domainCurve)
            {
                gains.Remove(domainCurve);
            }
        }

        /// <param name="targetCurve">the target response.</param>
        /// <param name="actualCurve">usually the threshold curve</param>
        /// <returns>the offset curve which is necessary to achieve the target response.</returns>
        public static DomainCurve GetSysCurveOffset(DomainCurve targetCurve, DomainCurve actualCurve)
        {
            // Throws a logged DFuseException if either curve or either point list is null.
            if (targetCurve is null || targetCurve.CurvePoints is null || actualCurve is null
                || actualCurve.CurvePoints is null)
            {
                var ex = new DFuseException("RemCurveHandler.GetSysCurveOffset: null initialCurve or finalCurve.");
                CyveZoLogger.Instance.LogException(ex);
                throw ex;
            }

            //Clone the target curves, so they will have the same amount of points.
            var resultantCurve = targetCurve.Clone() as DomainCurve;

            //Get the deviation from the SysCurve.
            resultantCurve.Subtract(actualCurve);

            // The result is taken from a clone of the target with Subtract called on it, so
            // targetCurve itself is not the object passed to Subtract; for example a target of 30
            // and an actual of 25 at one frequency give 5.
            return resultantCurve;
        }

        public static CurveCollection GetNormalizedTargets(CurveCollection displayTargets, PowerBands powerBands)
        {
            // A null collection is logged as a DFuseException but reaches the caller as an
            // ArgumentNullException.
            if (displayTargets is null)
            {
                var ex = new DFuseException("RemCurveHandler.GetNormalizedTargets: has null displayTargets.");
                CyveZoLogger.Instance.LogException(ex);
                throw new ArgumentNullException("displayTargets",
                    "RemCurveHandler.GetNormalizedTargets: has null displayTargets.");
            }

            // MakeGainsWithinCR, which edits curve points in place, runs on this clone rather than
            // on displayTargets; a clone that is null or not a CurveCollection is treated as an
            // error.
            var normalizedTargets = displayTargets.Clone() as CurveCollection;
            if (normalizedTargets is null)
            {
                var ex = new DFuseException("RemCurveHandler.GetNormalizedTargets: normalizedTargets clone is null");
                CyveZoLogger.Instance.LogException(ex);
                throw ex;
            }

            MakeGainsWithinCR(ref normalizedTargets, powerBands);

            return normalizedTargets;
        }

        /// <summary>
        ///  Apply each offset to corresponding gain.
        /// </summary>
        /// <param name="gains">gains curves</param>
        /// <param name="deltaCurves">offsets</param>
        /// <returns>new modified gains</returns>
        public static CurveCollection ApplyOffsetToGains(CurveCollection gains, CurveCollection deltaCurves,
            double minimumGainLimit)
        {
            // Every delta curve must have at least two points; one short curve rejects the whole
            // call with the same logged DFuseException used for null arguments.
            if (gains is null || deltaCurves is null || (deltaCurves.Any(dc => dc.CurvePoints.Count < 2)))
            {
                var ex = new DFuseException("RemCurveHandler.ApplyOffsetToGains: gains or curveDelta is null.");
                CyveZoLogger.Instance.LogException(ex);
                throw ex;
            }

            var newGains = gains.Clone() as CurveCollection;

            // Loud, Medium and Quiet are handled independently. A level missing from either
            // collection leaves that gain unchanged, because ApplyOffsetToGain skips anything that
            // is not a DomainCurve, including null.
            ApplyOffsetToGain(newGains.GetCurveByInputLevel(InputLevel.Loud),
                deltaCurves.GetCurveByInputLevel(InputLevel.Loud), minimumGainLimit);
            ApplyOffsetToGain(newGains.GetCurveByInputLevel(InputLevel.Medium),
                deltaCurves.GetCurveByInputLevel(InputLevel.Medium), minimumGainLimit);
            ApplyOffsetToGain(newGains.GetCurveByInputLevel(InputLevel.Quiet),
                deltaCurves.GetCurveByInputLevel(InputLevel.Quiet), minimumGainLimit);

            return newGains;
        }

        public static CurveCollection ApplyOffsetToGains(CurveCollection gains, CurveCollection deltaCurves,
            InputLevel inputLevel, double minimumGainLimit)
        {
            // Same validation as the three-level overload, so a short delta curve at a level other
            // than inputLevel still causes a throw.
            if (gains is null || deltaCurves is null || (deltaCurves.Any(dc => dc.CurvePoints.Count < 2)))
            {
                var ex = new DFuseException("RemCurveHandler.ApplyOffsetToGains: gains or curveDelta is null.");
                CyveZoLogger.Instance.LogException(ex);
                throw ex;
            }

            var newGains = gains.Clone() as CurveCollection;

            // Only the requested level is offset; the other curves are returned as they came from
            // the clone.
            ApplyOffsetToGain(newGains.GetCurveByInputLevel(inputLevel),
                deltaCurves.GetCurveByInputLevel(inputLevel), minimumGainLimit);

            return newGains;
        }

        /// <summary>
        /// Silently does nothing unless both arguments are DomainCurve instances. The gain curve is
        /// changed in place: the delta is added, then ApplyMinLimit is called with
        /// minimumGainLimit.
        /// </summary>
        private static void ApplyOffsetToGain(IDomainCurve gain, IDomainCurve delta, double minimumGainLimit)
        {
            if (gain is DomainCurve gainCurve && delta is DomainCurve deltaCurve)
            {
                gainCurve.Add(deltaCurve);
                gainCurve.ApplyMinLimit(minimumGainLimit);
            }
        }

        public static CurveCollection ApplyOffsetToAll(CurveCollection gains, DomainCurve offset,
            int minimumGainLimit)
        {
            // Unlike ApplyOffsetToGains, one offset curve is added to every curve in the clone,
            // and the limit is an integer.
            if (gains is null || offset is null || offset.CurvePoints?.Count < 2)
            {
                var ex = new DFuseException("RemCurveHandler.ApplyOffsetToGains: gains or curveDelta is null.");
                CyveZoLogger.Instance.LogException(ex);
                throw ex;
            }

            var newGains = gains.Clone() as CurveCollection;
            // The foreach casts each element to DomainCurve, so any other IDomainCurve in the
            // collection raises an InvalidCastException.
            foreach (DomainCurve curve in newGains)
            {
                curve.Add(offset);
                curve.ApplyMinLimit(minimumGainLimit);
            }

            return newGains;
        }

        public static bool EvaluateCurveResult(DomainCurve variance,
            Dictionary<short, MinMaxTolerance> currentTolerance)
        {
            var result = true;

            if (variance is null || variance.CurvePoints is null)
            {
                var ex = new DFuseException("RemCurveHandler.EvaluateCurveResult: variance curve null or empty.");
                CyveZoLogger.Instance.LogException(ex);
                throw ex;
            }

            // A null tolerance map skips all checks and the curve passes; entries with a null
            // value are skipped too.
            if (currentTolerance is not null)
            {
                foreach (var tolerance in currentTolerance)
                {
                    if (tolerance.Value is not null)
                    {
                        // The curve is indexed by the tolerance key as a frequency, so the
                        // tolerance map, not the curve's own points, decides which frequencies are
                        // tested.
                        var thresHoldAtFreq = variance[tolerance.Key];

                        // Both bounds are inclusive: with Min -5 and Max 5 an intensity of 5
                        // passes and 5.1 fails. The first failure is logged at Information level
                        // and ends the loop.
                        if (thresHoldAtFreq < tolerance.Value.Min || thresHoldAtFreq > tolerance.Value.Max)
                        {
                            CyveZoLogger.Instance.Log(
                                $"Curve is not in tolerance. Frequency: {tolerance.Key}, Intensity {thresHoldAtFreq}",
                                XPlatform.Logging.Interfaces.Category.Information);
                            result = false;
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Raises the gains of the louder input levels so that they are at most the gain limit
        /// below the gains of the quieter input level, at every frequency of the loudest curve.
        /// The gain limit depends on the power bands: 20 dB for two bands, 10 dB for three bands
        /// and 15 dB for the challenging band set.
        /// </summary>
        public static void MakeGainsWithinCR(ref CurveCollection curves, PowerBands powerBands)
        {
            if (curves is not null && curves.Any())
            {
                IDomainCurve quiet = null;
                IDomainCurve loud = null;
                IDomainCurve moderate = null;
                double gainlimit = 0;

                // Each case label is one exact flag combination, so any other combination, such as
                // a single band other than 65, hits default and leaves the curves untouched.
                switch (powerBands)
                {
                    case PowerBands.Unknown:
                    case PowerBands.OnePowerBand_65:
                        quiet = null;
                        loud = null;
                        moderate = null;
                        gainlimit = 0.0;
                        break;
                    // With two bands the Medium curve takes the loud role, and only the difference
                    // between it and the quiet curve is limited.
                    case PowerBands.OnePowerBand_50 | PowerBands.OnePowerBand_80:
                        quiet = curves.GetCurveByInputLevel(InputLevel.Quiet);
                        loud = curves.GetCurveByInputLevel(InputLevel.Medium);
                        gainlimit = 20.0;
                        moderate = null;
                        break;
                    case PowerBands.OnePowerBand_50 | PowerBands.OnePowerBand_65 | PowerBands.OnePowerBand_80:
                        quiet = curves.GetCurveByInputLevel(InputLevel.Quiet);
                        moderate = curves.GetCurveByInputLevel(InputLevel.Medium);
                        loud = curves.GetCurveByInputLevel(InputLevel.Loud);
                        gainlimit = 10.0;
                        break;
                    case PowerBands.OnePowerBand_50 | PowerBands.OnePowerBand_70 | PowerBands.OnePowerBand_90:
                        quiet = curves.GetCurveByInputLevel(InputLevel.Quiet);
                        moderate = curves.GetCurveByInputLevel(InputLevel.Medium);
                        loud = curves.GetCurveByInputLevel(InputLevel.Loud);
                        gainlimit = 15.0;
                        break;
                    default:
                        break;
                }

                // Nothing happens when the chosen curves are missing from the collection or the
                // case set a zero limit.
                if (quiet is not null && loud is not null && gainlimit != 0)
                {
                    double qtIntensity = 0;
                    double ldIntensity = 0;
                    double curInt = 0;
                    double diff = 0;

                    // Iterates the loud curve's own points and changes their Intensity in place,
                    // so frequencies present only in the quiet or moderate curve are never
                    // adjusted.
                    foreach (IPoint point in ((DomainCurve)loud).CurvePoints)
                    {
                        var freq = point.Frequency;

                        // qtIntensity receives the loud curve's value and ldIntensity the quiet
                        // curve's value.
                        qtIntensity = loud[freq];
                        ldIntensity = quiet[freq];

                        if (moderate is not null)
                        {
                            // Three-band trace with limit 10: quiet 40, moderate 25 and loud 12
                            // give a diff of 15, so moderate becomes 30. Then 30 - 12 = 18, so
                            // loud rises by 8 to 20.
                            curInt = moderate[freq];
                            diff = ldIntensity - curInt;
                            if (diff > gainlimit)
                            {
                                curInt = curInt + (diff - gainlimit);
                                var moderatePoint = ((DomainCurve)moderate).CurvePoints
                                    .FirstOrDefault(p => p.Frequency == freq);
                                // If the moderate curve has no point at exactly this frequency it
                                // is not updated, but the raised curInt is still used for the loud
                                // comparison below.
                                if (moderatePoint is not null)
                                {
                                    moderatePoint.Intensity = curInt;
                                }
                            }

                            diff = curInt - qtIntensity;
                            if (diff > gainlimit)
                            {
                                point.Intensity += diff - gainlimit;
                            }
                        }
                        else
                        {
                            // Two-band trace with limit 20: quiet 40 and medium 15 differ by 25,
                            // so medium rises by 5 to 20. Gains are only ever raised here, never
                            // lowered.
                            diff = ldIntensity - qtIntensity;
                            if (diff > gainlimit)
                            {
                                point.Intensity += diff - gainlimit;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Apply a power band setting to a collection of curves. It assumes the curves corresponds to S10,S20,S30 in that order
        /// and assigns each their respective input level and power band like what is needed for calculating gain.
        /// If number of curves (input parameter) is different from number of bands set in power bands, an excepion is raised.
        /// </summary>
        /// <param name="curveCollection">Curves without input level information</param>
        /// <param name="bands">the power band to be applied</param>
        /// <returns>return curvecollectionwith input level</returns>
        public static CurveCollection ApplyPowerBands(CurveCollection curveCollection, PowerBands bands)
        {
            // Unknown is rejected first with a logged DFuseException of Warning severity.
            if (bands == PowerBands.Unknown)
            {
                var ex = new DFuseException("Extension.ToCurveCollection: This can't be called with unknown power bands",
                    ExceptionSeverity.Warning);
                CyveZoLogger.Instance.LogException(ex);
                throw ex;
            }

            bool success = false;
            // Curves are taken in enumeration order, one per set flag, with flags checked from 50
            // up to 90. A 50 curve becomes Quiet, a 65 or 70 curve becomes Medium, and an 80 or 90
            // curve becomes Loud.
            var enumer = curveCollection.GetEnumerator();
            if ((bands & PowerBands.OnePowerBand_50) != 0)
            {
                success = enumer.MoveNext();
                enumer.Current.SoundInputLevel = InputLevel.Quiet;
            }

            if ((bands & PowerBands.OnePowerBand_65) != 0)
            {
                success = enumer.MoveNext();
                enumer.Current.SoundInputLevel = InputLevel.Medium;
            }

            if ((bands & PowerBands.OnePowerBand_70) != 0)
            {
                success = enumer.MoveNext();
                enumer.Current.SoundInputLevel = InputLevel.Medium;
            }

            if ((bands & PowerBands.OnePowerBand_80) != 0)
            {
                success = enumer.MoveNext();
                enumer.Current.SoundInputLevel = InputLevel.Loud;
            }

            if ((bands & PowerBands.OnePowerBand_90) != 0)
            {
                success = enumer.MoveNext();
                enumer.Current.SoundInputLevel = InputLevel.Loud;
            }

            // success holds only the last MoveNext result, and a further successful MoveNext means
            // more curves than bands. For example 50|70|90 with three curves labels them Quiet,
            // Medium and Loud, while a fourth curve causes a throw.
            if (!success || enumer.MoveNext())
            {
                var ex = new DFuseException("Extension.ToCurveCollection: Algo curve did not have the correct number of bands",
                    ExceptionSeverity.Warning);
                CyveZoLogger.Instance.LogException(ex);
                throw ex;
            }

            // The same collection instance is returned, with its curves relabelled in place.
            return curveCollection;
        }

        /// <summary>
        ///  return a string containing level and list of frequencies and intensities for a domain curve.
        /// </summary>
        public static string DomainCurveToString(string title, DomainCurve curve)
        {
            // The output is a header line with the title, a line with the input level, then one
            // bracketed frequency and intensity pair per point. Each number uses the default
            // double ToString, so it is formatted with the current culture.
            var result = new System.Text.StringBuilder(" ****   " + title + Environment.NewLine);
            result.Append(curve.SoundInputLevel.ToString() + Environment.NewLine);

            foreach (var point in curve.CurvePoints)
            {
                result.Append("[" + point.Frequency.ToString() + ", " + point.Intensity.ToString() + "]" + Environment.NewLine);
            }

            return result.ToString();
        }
}
}
