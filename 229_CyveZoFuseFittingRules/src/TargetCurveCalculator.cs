using System.Collections.Generic;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.FittingRules
{
    /// <summary>
    /// The semi-linear targets: the medium target as it is, and the soft and loud targets moved
    /// toward it, keeping the given share (the coefficient) of their distance from it.
    /// </summary>
    internal class TargetCurveCalculator
    {
        public SysCurve CalculateMediumTargetCurve(Dictionary<CompressionModeConverter.CurveInputLevel, SysCurve> targetCurves)
        {
            return targetCurves[CompressionModeConverter.CurveInputLevel.Medium].Clone();
        }

        public SysCurve CalculateSoftTargetCurve(Dictionary<CompressionModeConverter.CurveInputLevel, SysCurve> targetCurves, double coefficient)
        {
            return TowardMedium(targetCurves, CompressionModeConverter.CurveInputLevel.Soft, coefficient);
        }

        public SysCurve CalculateLoudTargetCurve(Dictionary<CompressionModeConverter.CurveInputLevel, SysCurve> targetCurves, double coefficient)
        {
            return TowardMedium(targetCurves, CompressionModeConverter.CurveInputLevel.Loud, coefficient);
        }

        private static SysCurve TowardMedium(Dictionary<CompressionModeConverter.CurveInputLevel, SysCurve> targetCurves, CompressionModeConverter.CurveInputLevel level, double coefficient)
        {
            SysCurve medium = targetCurves[CompressionModeConverter.CurveInputLevel.Medium];
            SysCurve curve = targetCurves[level].Clone();
            foreach (double frequency in curve.AssignedFrequencies)
            {
                curve[frequency] = medium[frequency] + coefficient * (curve[frequency] - medium[frequency]);
            }

            return curve;
        }
    }
}
