/*
 * Builds 17 modulation parameter records with random on and off durations and exposes them by
 * enumerating over the instance itself. The constructor fills the list once. Later property
 * changes apply only after BuildModulationParameters is called again. All enumerations share one
 * index, so calling GetEnumerator restarts any enumeration in progress.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.DataTransfer;

namespace CyveZo.Fuse.Library.RealEarMeasurement.AuricalPlusImpl
{
    internal class RandomStimulusModulator : IStimulusModulator, IEnumerable, IEnumerator
    {
        public const int DefaultTurnTime = 10;
        public const int DefaultMinOnTime = 160;
        public const int DefaultMaxOnTime = 360;
        public const int DefaultMinOffTime = 70;
        public const int DefaultMaxOffTime = 130;
        public const int DefaultOffLevel = -600;

        public int TurnTime
        {
            get { return _TurnTime; }
            // Values outside 1..1000 are ignored and the previous value is kept. For example,
            // setting 0 leaves 10.
            set { _TurnTime = IsInRange(value, min: 1, max: 1000) ? value : _TurnTime; }
        }
        
        public int MinOnTime
        {
            get { return _MinOnTime; }
            // The lower bound is the DefaultTurnTime constant, not the current TurnTime.
            // BuildParameters' call to Random.Next needs this value to be no greater than
            // MaxOnTime.
            set { _MinOnTime = value >= RandomStimulusModulator.DefaultTurnTime ? value : _MinOnTime; }
        }
        
        public int MaxOnTime
        {
            get { return _MaxOnTime; }
            // Only an upper limit of 2000 is enforced here. Larger values are ignored.
            set { _MaxOnTime = value <= 2000 ? value : _MaxOnTime; }
        }
        
        public int MinOffTime
        {
            get { return _MinOffTime; }
            set { _MinOffTime = value >= RandomStimulusModulator.DefaultTurnTime ? value : _MinOffTime; }
        }
        
        public int MaxOffTime
        {
            get { return _MaxOffTime; }
            set { _MaxOffTime = value <= 2000 ? value : _MaxOffTime; }
        }
        
        public int OffLevel
        {
            get { return _OffLevel; }
            // Accepts -700 through -30 inclusive and otherwise keeps the previous level.
            set { _OffLevel = IsInRange(value, min: -700, max: -30) ? value : _OffLevel; }
        }
        private readonly List<ModulationParameters> _Parameters = new List<ModulationParameters>();
        private readonly System.Random _Random = new System.Random();
        
        private int _TurnTime = DefaultTurnTime;
        private int _MinOnTime = DefaultMinOnTime;
        private int _MaxOnTime = DefaultMaxOnTime;
        private int _MinOffTime = DefaultMinOffTime;
        private int _MaxOffTime = DefaultMaxOffTime;
        private int _OffLevel = DefaultOffLevel;
        /// <summary>
        /// -1 places the cursor before the first record, so Current is valid only after MoveNext
        /// returns true.
        /// </summary>
        private int _Index = -1;

        public RandomStimulusModulator()
        {
            BuildModulationParameters();
        }



        #region IStimulusModulator

        public void BuildModulationParameters()
        {
            _Parameters.Clear();
            // This count of 17 must match the bound checked in MoveNext.
            for (int i = 0; i < 17; i++)
            {
                _Parameters.Add(BuildParameters(i));
            }
        }

        #endregion

        #region IEnumerable

        /// <summary>
        /// Returns this instance, reset to the start, so every enumeration shares one position.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            Reset();
            return this;
        }

        #endregion

        #region IEnumerator

        public object Current
        {
            // ElementAt fails at index -1 or past 16.
            get { return _Parameters.ElementAt(_Index); }
        }

        public bool MoveNext()
        {
            _Index++;
            // Returns false once the index reaches 17 and leaves the index past the end.
            return _Index < 17;
        }

        public void Reset()
        {
            _Index = -1;
        }

        #endregion

        private ModulationParameters BuildParameters(int index)
        {
            // Random.Next excludes its upper bound, so with the defaults OnTime falls in 160..359
            // and OffTime in 70..129.
            return new ModulationParameters
                   {
                       Index = index,
                       TurnOnTime = TurnTime,
                       OnTime = _Random.Next(minValue: MinOnTime, maxValue: MaxOnTime),
                       TurnOffTime = TurnTime,
                       OffTime = _Random.Next(minValue: MinOffTime, maxValue: MaxOffTime),
                       OffLevel = OffLevel
                   };
        }
        
        /// <summary>
        /// Both bounds are inclusive.
        /// </summary>
        private static bool IsInRange(int target, int min, int max)
        {
            return target >= min && target <= max;
        }
    }
}
