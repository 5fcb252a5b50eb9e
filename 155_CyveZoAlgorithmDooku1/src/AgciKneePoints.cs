/*
 * Estimates an effective maximum stable gain for each requested frequency. Stored gain values,
 * given at the default frequencies, are interpolated onto the configured effective frequencies.
 * Each in-band request then takes the minimum over a short window around its matching effective
 * frequency. Requests outside 1000–8000 Hz, or made when no gain values were supplied, get the
 * sentinel 999.
 */
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Algorithm.Core;

namespace CyveZo.Algorithm.Dooku1
{
    public class AgciKneePoints
    {
        /// <summary>
        /// Sentinel result for out-of-band frequencies and for the case where no gain values were
        /// supplied.
        /// </summary>
        private const double VeryHighValue = 999;
        private const double MinimumFrequency = 1000;
        private const double MaximumFrequency = 8000;

        private readonly Vector _maximumStableGainFrequenciesRef; 
        private readonly Vector _effectiveMaximumStableGainFrequenciesRef;
        private readonly Vector _maximumStableGainValuesRef;


        public AgciKneePoints(Vector defaultFrequencies, double[] maximumStableGainValues, 
            IEnumerable<int> effectiveMaximumStableGainFrequencies)
        {
            _maximumStableGainFrequenciesRef = defaultFrequencies;
            _maximumStableGainValuesRef = maximumStableGainValues;
            // Integer frequencies become doubles so they can serve as interpolation query points
            // and be compared with AlmostEqual.
            _effectiveMaximumStableGainFrequenciesRef = effectiveMaximumStableGainFrequencies.Select(s => (double)s).ToArray();
        }


        public Vector EffectiveMaximumStableGainAtFrequency(IList<int> frequencies)
        {
            var effectiveMaximumStableGainAtFrequencies = new double[frequencies.Count];
            
            for (int i = 0; i < frequencies.Count; i++)
            {
                var frequency = frequencies[i];
                
                // Both limits are inclusive: 1000 and 8000 are looked up, while 999 or 8001 get
                // the sentinel.
                if (frequency >= MinimumFrequency && frequency <= MaximumFrequency)
                {
                    effectiveMaximumStableGainAtFrequencies[i] = FindLocalMinimum(frequency);
                }
                else
                {
                    effectiveMaximumStableGainAtFrequencies[i] = VeryHighValue;
                }
            }
            
            return new Vector(effectiveMaximumStableGainAtFrequencies);
        }

        private double FindLocalMinimum(double frequency)
        {
            var minimum = VeryHighValue;
            
            if (_maximumStableGainValuesRef != null)
            {
                // The interpolation is redone on every call, although its result depends only on
                // constructor data.
                var interpValues = Matlab.interp1(_maximumStableGainFrequenciesRef, _maximumStableGainValuesRef, _effectiveMaximumStableGainFrequenciesRef);
                // find index to this frequency
                // returns index before center (-1)
                var index = FindCenterIndex(frequency) - 1;
                // get the interval around MSG frequencies
                minimum = Matlab.min(interpValues[new slice(index, 3, 1)]);
            }
            
            return minimum;
        }

        private int FindCenterIndex(double frequency)
        {
            // The loop skips the first and last entries, so any match has a neighbour on each side
            // and index - 1 is never negative. For example, with effective frequencies {1000,
            // 2000, 3000} a request for 2000 matches at i = 1, but a request for 1000 finds no
            // match.
            for (int i = 1; i < _effectiveMaximumStableGainFrequenciesRef.Length - 1; i++)
            {
                if (FractionDataComparasionHelper.AlmostEqual(_effectiveMaximumStableGainFrequenciesRef[i], frequency))
                {
                    return i;
                }
            }
            // Any in-band frequency that is not an interior effective frequency ends here, so the
            // whole batch fails with an exception rather than returning a value for it.
            throw new AlgorithmException("EffectiveMaximumStableGainFrequencies is not configured properly.");
        }
    }
}
