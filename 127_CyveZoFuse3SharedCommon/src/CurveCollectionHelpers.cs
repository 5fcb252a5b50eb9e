using CyveZo.XPlatform.Curves;
namespace CyveZo.Fuse3.Shared.Common
{
    public static class CurveCollectionHelpers
    {
        /// <summary>
        /// Frequency in Hz appended as the extended-bandwidth point.
        /// </summary>
        private const short ADD_EXTENDED_BAND_WIDTH_FREQUENCY = 8000;
        /// <summary>
        /// Adds a point with the default value at 8000 Hz to every curve that lacks that frequency
        /// </summary>
        public static void ApplyExtendedBandWidth(CurveCollection curves, double defaultValue = 0)
        {
            if (curves != null)
            {
                // The cast throws if the collection holds a curve that is not a DomainCurve.
                foreach (DomainCurve curve in curves)
                {
                    if (!curve.AssignedFrequencies.Exists(f => f == ADD_EXTENDED_BAND_WIDTH_FREQUENCY))
                    {
                        curve.CurvePoints.Add(new DomainPoint(ADD_EXTENDED_BAND_WIDTH_FREQUENCY, defaultValue));
                    }
                }
            }
        }
    }
}
