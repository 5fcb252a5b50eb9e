/*
 * Decides whether a higher DFS feature value should be recommended for a program. It compares the
 * fitting rule's soft-input target curve with a program's MSG curve between 2000 and 8000 Hz. If
 * the target is more than 13 dB above the MSG curve at any matching frequency, the caller gets the
 * DFS value that follows the feature's default. Restaurant, Music and PartyMusic programs are left
 * out, both as the program being recommended for and as the source of the MSG curve.
 */
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal static class DFSHelper
    {
        /// <summary>
        /// Overlap threshold in dB, compared with target minus MSG intensity at one frequency.
        /// </summary>
        private const double _DFSValueModerateOverlap = 13.0;
        /// <summary>
        /// Intensities below this are treated as missing data and skipped.
        /// </summary>
        private const double _MinIntensity = 0.001;

        internal static bool HasMSGOverlap(DomainCurve target50dB, DomainCurve msgCurve)
        {
            if (target50dB is null || msgCurve is null)
            {
                return false;
            }

            // Only target points from 2000 to 8000 Hz, inclusive, are compared.
            var targetPoints = new List<IPoint>(target50dB.CurvePoints.Where(x => x.Frequency >= 2000 && x.Frequency <= 8000));

            var msgPointsForTargetPoints = GetMSGPointsForTargetFrequencies(msgCurve, targetPoints);

            if (msgPointsForTargetPoints is null || msgPointsForTargetPoints.Count < 1)
            {
                return false;
            }

            // Builds a "frequency: intensity, " text of the matched MSG points, used only for the
            // profiling log below.
            string msgPointsText = string.Empty;

            foreach (var point in msgPointsForTargetPoints)
            {
                string pt = point.Frequency.ToString() + ": " + point.Intensity.ToString() + ", ";
                msgPointsText += pt;
            }

            CyveZoLogger.Instance.Log("*** DFS value Recommended TARGET 50dB CURVE: " + target50dB, Category.PerfProfiling);
            CyveZoLogger.Instance.Log("*** DFS value Recommended MSG CURVE: " + msgPointsText, Category.PerfProfiling);

            foreach (var msgPoint in msgPointsForTargetPoints)
            {
                // Matching is by exact frequency, so an MSG point with no equal target frequency
                // is never compared.
                var targetPoint = targetPoints.FirstOrDefault(p =>  p != null && p.Frequency == msgPoint.Frequency && p.Intensity >= _MinIntensity);

                if (targetPoint is null || msgPoint.Intensity < _MinIntensity)
                {
                    continue;
                }
                // Example: target 60 and MSG 45 give an overlap of 15, which is above 13, so the
                // method returns true at once; an overlap of exactly 13 does not count.
                var overlap = targetPoint.Intensity - msgPoint.Intensity;

                if(overlap > _DFSValueModerateOverlap)
                    return true;
            }

            return false;           
        }

        /// <summary>
        /// Keeps the target's order and picks the first MSG point at each target frequency;
        /// frequencies with no MSG point are dropped, so the list can be shorter or empty.
        /// </summary>
        private static List<IPoint> GetMSGPointsForTargetFrequencies(DomainCurve msgCurve, List<IPoint> targetPoints)
        {
            if (msgCurve is null || targetPoints is null)
            {
                return null;
            }

            var foundMsgPoints = new List<IPoint>();

            foreach (var point in targetPoints)
            {
               var foundPoint = msgCurve.CurvePoints.FirstOrDefault(p => p.Frequency == point.Frequency);

                if(foundPoint is not null)
                {
                    foundMsgPoints.Add(foundPoint);
                }
            }

            return foundMsgPoints;
        }

        /// <summary>
        /// Get recommended DFS value, if any
        /// </summary>
        /// <param name="program"></param>
        /// <returns></returns>
        internal static FeatureValue GetRecommendedDFSValue(IActiveProduct ap, IProgram program)
        {
            var feature = GetProgramDFSFeatureForRecommended(program);
            if (feature is null)
            {
                return null;
            }
            // The overlap check uses the whole active product, through the first eligible program
            // that shows an MSG curve, not only this program.
            if (HasMSGOverlapOnSide(ap, program.CurrentCompressionMode))
            {
                var currentValue = feature.DefaultFeatureValue as FeatureValue;

                // Returns the value after the default one. For values [A, B, C] with default B it
                // returns C. With default C the loop stops before the last index, so the result is
                // null.
                for (int i = 0; i < feature.FeatureValues.Count - 1; i++)
                {
                    if (string.Equals(feature.FeatureValues[i].FeatureValueId, currentValue?.FeatureValueId, 
                        StringComparison.Ordinal)){
                        return feature.FeatureValues[i + 1];
                    }
                }
            }
            return null;
        }

        private static Feature GetProgramDFSFeatureForRecommended(IProgram program)
        {
            if (ExcludeFromDFSRecommended(program) || program.Features is null)
            {
                return null;
            }
            var feature = program.Features.FirstOrDefault(f => f.FeatureID == "DFS" && f.Enabled);

            // Needs at least three values and a default; with fewer values there is no step to
            // recommend.
            if (feature?.FeatureValues is null || feature.FeatureValues.Count <= 2 || feature.DefaultFeatureValue is null)
            {
                return null;
            }
            return feature;
        }

        private static bool ExcludeFromDFSRecommended(IProgram program)
        {
            return (program is null 
                || program.EnvironmentId == (int)Environments.Restaurant
                || program.EnvironmentId == (int)Environments.Music
                || program.EnvironmentId == (int)Environments.PartyMusic);
        }

        internal static bool HasMSGOverlapOnSide(IActiveProduct ap, CurveCompressionMode compressionMode)
        {
            // Without any program showing an MSG curve there is nothing to compare, so the answer
            // is false.
            if (ap?.AllPrograms is null || ap?.FittingRule is null || !ap.AllPrograms.Any(p => p.ShowMSGCurve))
            {
                return false;
            }

            var targetCurve = ap.FittingRule.GetTargets(compressionMode);
            var msgCurve = GetMSGCurveForFirstEligibleProgram(ap);

            if (msgCurve is null || targetCurve is null)
            {
                return false;
            }
            // Both curves are cloned before comparing, so the overlap check works on copies rather
            // than the product's own curves.
            msgCurve = msgCurve.Clone() as DomainCurve;
            var target50dB = targetCurve.GetCurveByInputLevel(InputLevel.Soft) as DomainCurve;
            target50dB = target50dB?.Clone() as DomainCurve;

            return HasMSGOverlap(target50dB, msgCurve);
        }

        private static DomainCurve GetMSGCurveForFirstEligibleProgram(IActiveProduct ap)
        {
            // Only reached after AllPrograms is known to be non-null; each item is used as the
            // concrete Program type.
            foreach (Program program in ap?.AllPrograms)
            {
                if (!ExcludeFromDFSRecommended(program) && program.ShowMSGCurve)
                {
                    return program.MSGCurve;
                }
            }
            return null;
        }
    }
}
