using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse3.Shared.Common
{
    public static class CurveCollectionExtensions
    {
        /// <summary>
        /// TrimToDefaultFrequencies trims each curve in the curveCollection to the default frequencies
        /// 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000 and 8000 Hz.
        /// The values are converted to integers when convertToIntegers is set.
        /// </summary>
        public static CurveCollection TrimToDefaultFrequencies(this CurveCollection curves, bool convertToIntegers = false)
        {
            CurveCollection filteredCurveCollection = new CurveCollection();

            if (curves != null)
            {
                foreach (DomainCurve curve in curves)
                {
                    // A null entry in the collection produces an empty curve in the output.
                    DomainCurve filteredCurve = curve.TrimToDefaultFrequencies(convertToIntegers);
                    filteredCurveCollection.Add(filteredCurve);
                }
            }

            return filteredCurveCollection;
        }
    }
}
