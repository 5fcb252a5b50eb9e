using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Fuse.InSitu
{
    /// <summary>
    /// This class is used when generating the simulated ear response curves to histogram an ambient noise measurement so the
    /// noise level being generated is the average of a number of measurements instead of the latest (which may contain a transient spike)
    /// </summary>
    public class NormalizedAmbientNoise
    {
        // The weight of the current value when creating the weighted avarage
        private double _CurrentValueWeight = 0.5;
        /// <summary>
        /// Gets or sets the weight of the current value when creating the weighted average
        /// </summary>
        public double CurrentValueWeight
        {
            get
            {
                return _CurrentValueWeight;
            }
            set
            {
                // The range is inclusive, so 0 keeps the first recorded value forever and 1
                // returns only the latest value.
                if (value > 1.0 || value < 0.0)
                    throw new ArgumentOutOfRangeException("The current value weight should be a value between 0 and 1");

                _CurrentValueWeight = value;
            }
        }

        // Holds the history of the monitors required for the noise normalization
        private List<double> _NoiseMonitorHistory = new List<double>();
        /// <summary>
        /// Gets the noise monitor history
        /// </summary>
        public IEnumerable<double> NoiseMonitorHistory
        {
            get
            {
                return _NoiseMonitorHistory;
            }
        }

        private List<int> _PowerMonitorHistory = new List<int>();
        /// <summary>
        /// Gets the power monitor history
        /// </summary>
        public IEnumerable<int> PowerMonitorHistory
        {
            get
            {
                return _PowerMonitorHistory;
            }
        }

        private List<double[]> _ProbabilityMonitorHistory = new List<double[]>();
        /// <summary>
        /// Gets the probability monitor history
        /// </summary>
        public IEnumerable<double[]> ProbabilityMonitorHistory
        {
            get
            {
                return _ProbabilityMonitorHistory;
            }
        }

        /// <summary>
        /// Records the monitors given as arguments to the current history
        /// </summary>
        /// <param name="noiseMonitor"></param>
        /// <param name="powerMonitor"></param>
        /// <param name="probabilityMonitor"></param>
        public void Record(double noiseMonitor, int powerMonitor, double[] probabilityMonitor)
        {
            // All three histories grow together, one entry per call, and are never trimmed except
            // by Clear.
            _NoiseMonitorHistory.Add(noiseMonitor);
            _PowerMonitorHistory.Add(powerMonitor);
            // The array is stored by reference, so a caller reusing the same array changes earlier
            // history entries.
            _ProbabilityMonitorHistory.Add(probabilityMonitor);
        }

        /// <summary>
        /// Clears the current history
        /// </summary>
        public void Clear()
        {
            _NoiseMonitorHistory.Clear();
            _PowerMonitorHistory.Clear();
            _ProbabilityMonitorHistory.Clear();
        }

        /// <summary>
        /// Gets the normalized noise monitor from the current noise monitor history
        /// </summary>
        /// <returns></returns>
        public double GetNormalizedNoiseMonitor()
        {
            // Check if there is any history at all
            if (_NoiseMonitorHistory.Count() == 0)
            {
                return 0.0;
            }
            else
            {
                double Result;
                // The first reading seeds the average unweighted; with weight 0.5 and readings 10,
                // 20, 40 the result is 10, then 15, then 27.5.
                Result = _NoiseMonitorHistory[0];

                for (int Index = 1; Index < _NoiseMonitorHistory.Count(); Index++)
                {
                    // Create the weighted average
                    Result = (Result * (1 - CurrentValueWeight)) + (_NoiseMonitorHistory[Index] * CurrentValueWeight);
                }

                return Result;
            }
        }

        /// <summary>
        /// Gets the normalized power monitor from the current power monitor history
        /// </summary>
        /// <returns></returns>
        public int GetNormalizedPowerMonitor()
        {
            // Check if there is any history at all
            if ((this._PowerMonitorHistory.Count()) == 0)
            {
                return 0;
            }
            else
            {
                double Result;
                // The average is kept as a double and rounded once at the end, so rounding errors
                // do not build up across readings.
                Result = (double)_PowerMonitorHistory[0];

                for (int Index = 1; Index < _PowerMonitorHistory.Count(); Index++)
                {
                    // Create the weighted average
                    Result = (Result * (1 - CurrentValueWeight)) + (_PowerMonitorHistory[Index] * CurrentValueWeight);
                }

                // Math.Round defaults to banker's rounding, so 2.5 becomes 2 and 3.5 becomes 4.
                return (int)Math.Round(Result, 0);
            }
        }

        /// <summary>
        /// Gets the normalized probability monitor from the current probability monitor history
        /// </summary>
        /// <returns></returns>
        public double[] GetNormalizedProbabilityMonitor()
        {
            // Check if there is any history at all
            if (_ProbabilityMonitorHistory.Count() == 0)
            {
                // With no history a zero-filled array of seven entries is returned.
                return new double[7];
            }

            // Copied so that averaging does not overwrite the first recorded array.
            double[] ResultArray = _ProbabilityMonitorHistory[0].ToArray();

            for (int Index = 1; Index < _ProbabilityMonitorHistory.Count(); Index++)
            {
                // The length of the first recorded array sets the result length; a later shorter
                // array throws IndexOutOfRangeException.
                for (int array_index = 0; array_index < ResultArray.Length; array_index++)
                {
                    // Create the weighted average
                    ResultArray[array_index] = (ResultArray[array_index] * (1 - CurrentValueWeight)) + (_ProbabilityMonitorHistory[Index][array_index] * CurrentValueWeight);
                }
            }

            return ResultArray;
        }

    }
}
