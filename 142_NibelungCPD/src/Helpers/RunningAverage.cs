/*
 * Keeps the mean of the last period integers added. Once the window is full, each new value drops
 * the oldest before Average is recomputed. SetSpecificValue restarts the window with one value.
 */
using System.Collections.Generic;
using System.Linq;

namespace Nibelung.CPD.Helpers
{
    /// <summary>
    /// Small helper e.g. for calculating avarge RX RSSI value over some period of time.
    /// </summary>
    internal class RunningAverage
    {
        private List<int> _values;

        private readonly int _period;
        
        public double Average { get; private set; }

        public RunningAverage(int period)
        {
            _period = period;
            _values = new List<int>();
        }

        public void AddValue(int value)
        {
            if (_values.Count >= _period)
            {
                // Builds a new list without the first, oldest, element.
                _values = _values.Skip(1).ToList();
            }
            _values.Add(value);
            Average = _values.Average();
        }

        public void SetSpecificValue(int value)
        {
            // Discarding the window makes Average equal exactly this one value.
            _values = new List<int>();
            AddValue(value);
        }
    }
}
