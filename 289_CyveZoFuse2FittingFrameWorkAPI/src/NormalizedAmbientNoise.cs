using System;
using System.Collections.Generic;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    /// Keeps parallel histories of device readings, one entry per Record call, and smooths each one
    /// with an exponential weighted average.
    /// </summary>
    class NormalizedAmbientNoise
    {
        private List<double> _NoiseMonitorHistory = new List<double>();
        private List<int> _PowerMonitorHistory = new List<int>();
        private List<double[]> _ProbabilityMonitorHistory = new List<double[]>();

        /// <summary>
        /// Weight 0.5 gives equal weight to the newest sample and the accumulated value.
        /// </summary>
        private double _CurrentValueWeight = 0.5;

        /// <summary>
        /// Determines how much the most recent values in the queue will weight in the result (should be between 0 and 1).
        /// </summary>
        public double CurrentValueWeight
        {
            get
            {
                return _CurrentValueWeight;
            }
            set
            {
                // Both 0 and 1 are accepted: 0 keeps only the first sample, and 1 keeps only the
                // last.
                if (value > 1 || value < 0)
                {
                    throw new ArgumentOutOfRangeException("The current value weight should be a value between 0 and 1");
                }

                _CurrentValueWeight = value;
            }
        }

        /// <summary>
        /// Gets the noise monitor history.
        /// </summary>
        public IEnumerable<double> NoiseMonitorHistory
        {
            get
            {
                return _NoiseMonitorHistory;
            }
        }

        /// <summary>
        /// Gets the power monitor history.
        /// </summary>
        public IEnumerable<int> PowerMonitorHistory
        {
            get
            {
                return _PowerMonitorHistory;
            }
        }

        /// <summary>
        /// Gets the probability noise monitor history.
        /// </summary>
        public IEnumerable<double[]> ProbabilityMonitorHistory
        {
            get
            {
                return _ProbabilityMonitorHistory;
            }
        }

        /// <summary>
        /// Adds the specified ambient noise to the noise monitor history.
        /// </summary>
        public void Record(double noiseMonitor, int powerMonitor, double[] probabilityMonitor)
        {
            _NoiseMonitorHistory.Add(noiseMonitor);
            _PowerMonitorHistory.Add(powerMonitor);
            // The array is stored by reference, so later changes to it by the caller show up in
            // the history.
            _ProbabilityMonitorHistory.Add(probabilityMonitor);
        }

        /// <summary>
        /// Clears the history queue.
        /// </summary>
        public void Clear()
        {
            _NoiseMonitorHistory.Clear();
            _PowerMonitorHistory.Clear();
            _ProbabilityMonitorHistory.Clear();
        }

        /// <summary>
        /// Returns a noise monitor based on the weighted average of the values in noise monitor history.
        /// </summary>
        public double GetNormalizedNoiseMonitor()
        {
            if (_NoiseMonitorHistory.Count == 0)
                return 0;

            // Seeded with the oldest sample; e.g. with weight 0.5 and samples 0.2, 0.6, 1.0 the
            // result is 0.4 and then 0.7.
            double value = _NoiseMonitorHistory[0];
            for (int i = 1; i < _NoiseMonitorHistory.Count; i++)
            {
                value = value * (1 - CurrentValueWeight) + _NoiseMonitorHistory[i] * CurrentValueWeight;
            }

            return value;
        }

        /// <summary>
        /// Returns a power monitor based on the weighted average of the values in power monitor history.
        /// </summary>
        public int GetNormalizedPowerMonitor()
        {
            if (_PowerMonitorHistory.Count == 0)
                return 0;

            double value = _PowerMonitorHistory[0];
            for (int i = 1; i < _PowerMonitorHistory.Count; i++)
            {
                value = value * (1 - CurrentValueWeight) + _PowerMonitorHistory[i] * CurrentValueWeight;
            }

            // Averaging is done in double and rounded only at the end; e.g. samples 10 and 13 at
            // weight 0.5 give 11.5, which rounds to 12 under banker's rounding.
            return (int)Math.Round(value, 0);
        }

        /// <summary>
        /// Returns a probability monitor based on the weighted average of the values in probability monitor history.
        /// </summary>
        public double[] GetNormalizedProbabilityMonitor()
        {
            if (_ProbabilityMonitorHistory.Count == 0)
                return new double[7];

            // Cloned so the averaging does not overwrite the stored first sample; a null first
            // entry leads to a NullReferenceException at values.Length.
            double[] values = (double[])_ProbabilityMonitorHistory[0]?.Clone();
            for (int i = 1; i < _ProbabilityMonitorHistory.Count; i++)
            {
                // Iterates over the length of the first sample; a later array that is shorter
                // throws IndexOutOfRangeException, and any extra entries in a longer one are
                // ignored.
                for (int j = 0; j < values.Length; j++)
                {
                    values[j] = values[j] * (1 - CurrentValueWeight) + _ProbabilityMonitorHistory[i][j] * CurrentValueWeight;
                }
            }

            return values;
        }
    }
}
