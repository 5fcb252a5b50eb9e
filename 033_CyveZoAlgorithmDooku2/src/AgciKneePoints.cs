/*
 * Assigns a gain limit to each requested frequency by taking the minimum of a maximum-stable-gain
 * curve around that frequency. The constructor stores the measured frequency grid, the gain values
 * on it and a second grid of effective frequencies. For each requested frequency,
 * EffectiveMaximumStableGainAtFrequency calls FindLocalMinimum, which interpolates the gains onto
 * the effective grid. FindCenterIndex then locates the frequency on that grid, and the minimum of
 * the slice around that point is taken.
 */
using MathNet.Numerics.LinearAlgebra;
using System.Collections.Generic;
using static MathNet.Numerics.LinearAlgebra.Matlab;
using static MathNet.Numerics.LinearAlgebra.slice;
using static MathNet.Numerics.LinearAlgebra.Vector;
using CyveZo.Algorithm.Core;

namespace CyveZo.Algorithm.Dooku2
{
    public class AgciKneePoints
    {
        /// <summary>
        /// Sentinel returned for frequencies outside the accepted band and when no gain values were
        /// supplied.
        /// </summary>
        private const double VeryHighValue = 999d;
        private const double MinimumFrequency = 1000d;
        private const double MaximumFrequency = 8000d;

        private readonly Vector _maximumStableGainFrequenciesRef; 
        private readonly Vector _effectiveMaximumStableGainFrequenciesRef; 

        private readonly Vector _maximumStableGainValuesRef;

        public AgciKneePoints(Vector defaultFrequencies,
            double[] maximumStableGainValues, IEnumerable<int> effectiveMaximumStableGainFrequencies)
        {
            _maximumStableGainFrequenciesRef = defaultFrequencies;
            _maximumStableGainValuesRef = maximumStableGainValues;
            _effectiveMaximumStableGainFrequenciesRef = effectiveMaximumStableGainFrequencies.ToVector();
        }

        public Vector EffectiveMaximumStableGainAtFrequency(IList<int> frequencies)
        {
            var kneePoints = new double[frequencies.Count];

            for (int i = 0; i < frequencies.Count; i++)
            {
                // Bounds are inclusive, so 1000 and 8000 are evaluated while 999 or 8001 get the
                // sentinel.
                if (frequencies[i]>= MinimumFrequency && frequencies[i] <= MaximumFrequency)
                {
                    kneePoints[i] = FindLocalMinimum(frequencies[i]);
                }
                else
                {
                    kneePoints[i] = VeryHighValue;
                }
            }

            return new Vector(kneePoints);
        }

        private double FindLocalMinimum(double frequency)
        {
            double localMinimum = VeryHighValue;

            if (_maximumStableGainValuesRef== null)
            {
                return localMinimum;
            }

            // The interpolation is recomputed on every call, once per in-range frequency.
            var interp = interp1(_maximumStableGainFrequenciesRef, _maximumStableGainValuesRef, _effectiveMaximumStableGainFrequenciesRef);
            // Shifting back by one makes the slice begin at the matched point's lower neighbour.
            var centerFrequencyIndex = FindCenterIndex(frequency) - 1;
            localMinimum = min(interp[new slice(centerFrequencyIndex, 3, 1)]);
            return localMinimum;
        }

        private int FindCenterIndex(double frequency)
        {
            // The search skips the first and last grid entries, so any match has a neighbour on
            // each side.
            for (int i = 1; i < _effectiveMaximumStableGainFrequenciesRef.Length - 1; i++)
            {
                if (FractionDataComparasionHelper.AlmostEqual(_effectiveMaximumStableGainFrequenciesRef[i], frequency))
                {
                    return i;
                }
            }

            // Any in-range frequency missing from the inner effective grid, including one at
            // either end, throws here.
            throw new AlgorithmException("EffectiveMaximumStableGainFrequencies is not configured properly.");
        }
    }
}
