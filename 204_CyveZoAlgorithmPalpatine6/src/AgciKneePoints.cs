using CyveZo.Ratatosk.Numeric;
using CyveZo.Velvanex.Numeric;

using CyveZo.Algorithm.Core;

namespace CyveZo.Algorithm.Palpatine6
{
    public class AgciKneePoints
    {
        #region private variables

        const double VeryHigh_dBValue = 999.0;
        const double MinimumFrequency = 1000.0;
        const double MaximumFrequency = 8000.0;

        int[] maximumStableGainFrequenciesRef;
        int[] effectiveMaximumStableGainFrequenciesRef;
        double[] maximumStableGainValuesRef;

        #endregion

        public AgciKneePoints(int[] defaultFrequencies, double[] maximumStableGainValues, int[] effectiveMaximumStableGainFrequencies)
        {
            maximumStableGainFrequenciesRef = defaultFrequencies;
            maximumStableGainValuesRef = maximumStableGainValues;
            effectiveMaximumStableGainFrequenciesRef = effectiveMaximumStableGainFrequencies;
        }

        public double EffectiveMaximumStableGainAtFrequency(int frequency)
        {
            // Both bounds are inclusive, so 1000 and 8000 are evaluated while 999 or 8001 return
            // 999.
            if (frequency < MinimumFrequency || frequency > MaximumFrequency)
            {
                return VeryHigh_dBValue;
            }

            return FindLocalMinimum(frequency);
        }

        private double FindLocalMinimum(int frequency)
        {
            double localMinimum = VeryHigh_dBValue;

            // Without stable-gain values no interpolation happens and the result stays at 999.
            if (maximumStableGainValuesRef != null)
            {
                var interpolator = Interpolation.CreateInterpolator(InterpolationType.Linear, maximumStableGainFrequenciesRef, maximumStableGainValuesRef);

                var centerIndex = FindCenterIndex(frequency);

                var index = centerIndex - 1;

                // Window of three neighbours: centerIndex - 1, centerIndex and centerIndex + 1.
                // Each is interpolated on the default frequency grid, and the smallest value is
                // kept.
                for (int i = 0; i < 3; i++, index++)
                {
                    double interpolatedValue = interpolator(effectiveMaximumStableGainFrequenciesRef[index]);
                    if (interpolatedValue < localMinimum)
                    {
                        localMinimum = interpolatedValue;
                    }
                }
            }

            return localMinimum;
        }

        private int FindCenterIndex(int frequency)
        {
            // Search starts at 1 so that the window's lower neighbour, centerIndex - 1, is never
            // negative, and stops before the last entry so that centerIndex + 1 stays in range.
            // Only an exact match counts; the first match wins when values repeat.
            for (var index = 1; index < effectiveMaximumStableGainFrequenciesRef.Length - 1; index++)
            {
                if (effectiveMaximumStableGainFrequenciesRef[index] == frequency)
                {
                    return index;
                }
            }
            // A frequency in range but absent from the effective list, or present only at the first
            // or last index, ends up here.
            throw new AlgorithmException("EffectiveMaximumStableGainFrequencies is not configured properly.");
        }
    }
}
