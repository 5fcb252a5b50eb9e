using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse3.Shared.Common
{
    /// <summary>
    /// Curve trimming helpers.
    /// </summary>
    public static class CurveExtensions
    {
        /// <summary>
        /// TrimToDefaultFrequencies trims the curve to the default frequencies
        /// 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000 and 8000 Hz,
        /// keeping the curve type and sound input level of the curve.
        /// The values are converted to integers when convertToIntegers is set.
        /// </summary>
        public static DomainCurve TrimToDefaultFrequencies(this DomainCurve curve, bool convertToIntegers = false)
        {
            // A null curve gives an empty DomainCurve instead of null.
            var filteredDomainCurve = new DomainCurve();

            if (curve != null)
            {
                // Points are read from the source curve at these frequencies, so the output always
                // has exactly ten points whatever the source spacing.
                short[] frequencies = { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };

                filteredDomainCurve = new DomainCurve(curve.CurveType, curve.SoundInputLevel);

                foreach (var freq in frequencies)
                {
                    var yValue = curve[freq];
                    var point = new DomainPoint(freq, yValue);
                    filteredDomainCurve.CurvePoints.Add(point);
                }

                if (convertToIntegers)
                {
                    filteredDomainCurve.ConvertToIntegers();
                }
            }

            return filteredDomainCurve;
        }
    }
}
