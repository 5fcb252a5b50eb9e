/*
 * Static checks over audiograms that decide whether usable data exists, which curve represents a
 * session, and whether two audiograms carry the same curves. A point counts as usable when its
 * Intensity is not NaN, and the private helpers apply that rule curve by curve. The public checks
 * combine them according to UsingInSituCurves, which selects either the host curves (air, bone,
 * uncomfortable level) or the in-situ ones. HasSameCurvesAs first runs each curve through
 * Sanitize, which drops NaN points and frequencies outside 250 to 8000 Hz, and only then compares
 * type and points with HasSameTypeAndPointsAs.
 */
using CyveZo.XPlatform.Curves;
using System.Collections.ObjectModel;
using System.Linq;
namespace CyveZo.Fuse3.Shared.Common
{
    public static class AudiogramHelpers
    {
        /// <summary>
        /// True only when the curve, its point list and at least one non-NaN point all exist; a
        /// null curve or null point list makes the comparison null rather than true, so the result
        /// is false.
        /// </summary>
        private static bool IsCurveValid(IAudiogramCurve curve)
        {
            if (curve?.CurvePoints?.Any(p => !double.IsNaN(p.Intensity)) == true)
                return true;
            return false;
        }
        /// <summary>
        /// Succeeds as soon as one curve has at least minimum non-NaN points; with minimum zero or
        /// less, any non-null curve whose point list is not null passes, even one with only NaN
        /// points.
        /// </summary>
        private static bool AnyCurveContainsMinimumPoints(int minimum, params IAudiogramCurve[] curves)
        {
            if (curves == null)
                return false;
            return curves.Any(c =>
            {
                if (c == null)
                    return false;
                if (c?.CurvePoints?.Where(p => !double.IsNaN(p.Intensity)).Count() >= minimum)
                    return true;
                return false;
            });
        }
        private static bool AnyCurveContainsSomePoints(params IAudiogramCurve[] curves)
        {
            if (curves == null)
                return false;
            return curves.Any(c => IsCurveValid(c));
        }
        /// <summary>
        /// With isRequiredForFitting only air conduction counts, otherwise air, bone or
        /// uncomfortable level suffices; in either case an audiogram in in-situ mode never has a
        /// host audiogram.
        /// </summary>
        private static bool HasHostAudiogram(IAudiogram audiogram, bool isRequiredForFitting = false)
        {
            if (isRequiredForFitting)
                return audiogram != null && !audiogram.UsingInSituCurves && IsCurveValid(audiogram.AirConduction);
            return audiogram != null && !audiogram.UsingInSituCurves && (IsCurveValid(audiogram.AirConduction) || IsCurveValid(audiogram.BoneConduction) || IsCurveValid(audiogram.UnComfortableLevel));
        }
        /// <summary>
        /// In in-situ mode either the in-situ air conduction curve or the in-situ uncomfortable
        /// level must hold a non-NaN point.
        /// </summary>
        private static bool HasInsituAudiogram(IAudiogram audiogram)
        {
            return audiogram != null && audiogram.UsingInSituCurves && (IsCurveValid(audiogram.GetInSituACCurve()) || IsCurveValid(audiogram.InsituUnComfortableLevel));
        }
        //Checks if a SIG has ABG, UCL, BCL, InsituAirConduction or InsituUncomfortable curve present
        public static bool HasAudiogram(IAudiogram audiogram, bool isRequiredForFitting = false)
        {
            // The two branches require opposite UsingInSituCurves values, so at most one can
            // succeed, and a null audiogram fails both.
            return HasHostAudiogram(audiogram, isRequiredForFitting) || HasInsituAudiogram(audiogram);
        }
        //Checks if a SIG has ABG with at least the minimum number of sample points
        public static bool HasMinimumPoints(IAudiogram audiogram, int minimum)
        {
            // Counts air conduction points only and ignores UsingInSituCurves, so an audiogram in
            // in-situ mode can still pass.
            return audiogram != null && AnyCurveContainsMinimumPoints(minimum, audiogram.AirConduction);
        }
        //Checks if a SIG has ABG, UCL, BCL or InsituUncomfortable curve present
        public static bool HasAnyPoints(IAudiogram audiogram)
        {
            // Ignores UsingInSituCurves and includes the in-situ uncomfortable level with the host
            // curves, but unlike HasAudiogram it never looks at the in-situ air conduction curve.
            return audiogram != null && AnyCurveContainsSomePoints(audiogram.AirConduction, audiogram.BoneConduction, audiogram.UnComfortableLevel, audiogram.InsituUnComfortableLevel);
        }
        /// <summary>
        /// Returns the first valid curve by priority: in host mode air, then bone, then
        /// uncomfortable level; in in-situ mode in-situ air, then in-situ uncomfortable level. If
        /// the audiogram is null or no curve is valid, it returns null.
        /// </summary>
        public static IAudiogramCurve SessionAudiogram(IAudiogram audiogram)
        {
            IAudiogramCurve curve = null;
            if (audiogram != null)
            {
                if (audiogram.UsingInSituCurves == false)
                {
                    if (IsCurveValid(audiogram.AirConduction))
                        curve = audiogram.AirConduction;
                    else if (IsCurveValid(audiogram.BoneConduction))
                        curve = audiogram.BoneConduction;
                    else if (IsCurveValid(audiogram.UnComfortableLevel))
                        curve = audiogram.UnComfortableLevel;
                }
                else
                {
                    if (IsCurveValid(audiogram.GetInSituACCurve()))
                        curve = audiogram.GetInSituACCurve();
                    else if (IsCurveValid(audiogram.InsituUnComfortableLevel))
                        curve = audiogram.InsituUnComfortableLevel;
                }
            }

            return curve;
        }

        /// <summary>
        /// False if either audiogram is null; otherwise the mode and five sanitized curve pairs
        /// must match (air, uncomfortable level, in-situ LDL, most comfortable, bone). Because
        /// &amp;= does not short-circuit, every comparison still runs after a mismatch.
        /// </summary>
        public static bool HasSameCurvesAs(this XPlatform.Curves.Audiogram audiogram, XPlatform.Curves.Audiogram otherAudiogram)
        {
            bool returnValue = (audiogram != null && otherAudiogram != null);
            if (returnValue)
            {
                returnValue &= audiogram.UsingInSituCurves == otherAudiogram.UsingInSituCurves;
                returnValue &= audiogram.AirConduction.Sanitize().HasSameTypeAndPointsAs(otherAudiogram.AirConduction.Sanitize());
                returnValue &= audiogram.UnComfortableLevel.Sanitize().HasSameTypeAndPointsAs(otherAudiogram.UnComfortableLevel.Sanitize());
                returnValue &= audiogram.GetInSituLDLCurve().Sanitize().HasSameTypeAndPointsAs(otherAudiogram.GetInSituLDLCurve().Sanitize());
                returnValue &= audiogram.MostComfortable.Sanitize().HasSameTypeAndPointsAs(otherAudiogram.MostComfortable.Sanitize());
                returnValue &= audiogram.BoneConduction.Sanitize().HasSameTypeAndPointsAs(otherAudiogram.BoneConduction.Sanitize());
            }
            return returnValue;
        }

        /// <summary>
        /// Builds a new curve and leaves the input's point list unchanged. A null curve or point
        /// list yields an empty curve of type None, so two missing curves compare as equal: same
        /// type, zero points, and All over nothing is true.
        /// </summary>
        private static AudiogramCurve Sanitize(this IAudiogramCurve curve)
        {
            var points = curve?.CurvePoints?.Where(x =>
                !double.IsNaN(x.Intensity)
                && IsValidFrequency(x.Frequency))
                ?? Enumerable.Empty<XPlatform.Curves.IPoint>();
            return new AudiogramCurve()
            {
                Type = curve?.Type ?? AudiogramCurveType.None,
                CurvePoints = new ObservableCollection<XPlatform.Curves.IPoint>(points)
            };
        }
        /// <summary>
        /// Inclusive bounds: 250 and 8000 are kept, while 125 and 10000 are dropped by Sanitize.
        /// </summary>
        private static bool IsValidFrequency(int frequency)
        {
            return frequency >= 250 && frequency <= 8000;
        }
        /// <summary>
        /// Needs equal type and count, then looks for each point here in the other curve with
        /// exactly equal frequency and double intensity. For example, 1000 Hz at 40 matches only
        /// another 1000 Hz point at exactly 40.0.
        /// </summary>
        private static bool HasSameTypeAndPointsAs(this IAudiogramCurve curve, IAudiogramCurve otherCurve)
        {
            bool hasSameTypeAndPoints = (curve != null && otherCurve != null);
            return hasSameTypeAndPoints && curve.Type == otherCurve.Type
                && curve.CurvePoints.Count == otherCurve.CurvePoints.Count
                && curve.CurvePoints.All(x => otherCurve.CurvePoints.Any(y => y.Frequency == x.Frequency && y.Intensity == x.Intensity));
        }
    }
}
