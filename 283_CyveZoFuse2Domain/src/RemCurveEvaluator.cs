/*
 * Checks whether a variance curve stays within fixed intensity bounds at four test frequencies. A
 * null curve or point list is logged and thrown as a DFuseException. Points at other frequencies
 * are ignored, and the check stops at the first point out of range.
 */
using CyveZo.Fuse3.Exceptions;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.Domain
{
    using System.Collections.Generic;
    using System.Linq;

    public static class RemCurveEvaluator
    {
        private const double _AcceptableIntensityVariance = 5.0;

        private const double _AcceptableIntensityVarianceLow = -10;

        /// <summary>
        /// Only points whose frequency equals one of these values exactly are tested, so a curve
        /// with none of them passes.
        /// </summary>
        private static readonly List<double> _TestFrequencies = new() { 750.0, 1000.0, 2000.0, 4000.0 };

        public static bool EvaluateCurveResult(DomainCurve variance, bool isOpenFitting)
        {
            var result = true;
            var allowableVariance = _AcceptableIntensityVariance;
            double usedVariance = _AcceptableIntensityVariance;

            if (variance is null || variance.CurvePoints is null)
            {
                var ex = new DFuseException("RemCurveHandler.EvaluateCurveResult: variance curve null or empty.");
                CyveZoLogger.Instance.LogException(ex);
                throw ex;
            }

            var curvePointsToTest = variance.CurvePoints
                .Where(x => _TestFrequencies.Contains(x.Frequency))
                .OrderBy(x => x.Frequency)
                .ToList();

            foreach (var point in curvePointsToTest)
            {
                allowableVariance = _AcceptableIntensityVariance;
                usedVariance = _AcceptableIntensityVariance;
                if (isOpenFitting)
                {
                    // for White, Open tips, allow a variance of -10 to +5
                    if (point.Frequency == _TestFrequencies.First())
                    {
                        // Negating the -10 constant gives 10, so the lower bound becomes -10 at
                        // 750 Hz. At other frequencies, or when the fitting is not open, the
                        // bounds are -5 and +5. For example -7 fails at 1000 Hz but passes at 750
                        // Hz.
                        allowableVariance = -_AcceptableIntensityVarianceLow;
                    }
                }

                if (point.Intensity < -allowableVariance || point.Intensity > usedVariance)
                {
                    result = false;
                    break;
                }
            }

            return result;
        }
    }
}
