using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using CyveZo.Fuse.Common.Validation;

namespace CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.DataTransfer
{
    /// <summary>
    /// This class encapsulates measurement points
    /// </summary>
    public class Measurement : ISelfValidating, IEnumerator, IEnumerable
    {
        /// <summary>
        /// The size of the encapsulated data
        /// </summary>
        public const int Size = 161;

        /// <summary>
        /// A constant indicating that the data is undefined
        /// </summary>
        public const int Undefined = -32767;
        
        /// <summary>
        /// Every point starts as Undefined, so points never written read back as -32767.
        /// </summary>
        private readonly int[] _Measurements = Enumerable.Repeat(Undefined, Size).ToArray();
        /// <summary>
        /// Starts at -1, and MoveNext increments before it tests, so the first enumeration begins
        /// at index 0 (100 Hz).
        /// </summary>
        private int _CurrentIndex = -1;
        
        /// <summary>
        /// A properly initialized Null-Object of this class
        /// </summary>
        public static Measurement Null { get { return new Measurement { IsNullObject = true }; }}

        /// <summary>
        /// An index determining the order in which this particular measurement
        /// was made
        /// </summary>
        public int DataIndex { get; set; }

        /// <summary>
        /// Copied together with DataIndex but not used by anything else in this class.
        /// </summary>
        public int DataCount { get; set; }

        /// <summary>
        /// Indexer for the measurement data
        /// </summary>
        /// <param name="frequency">Frequency in Hz, range from 100Hz to 10000hz (see _DisplayFrequencies)</param>
        /// <returns>The measurement value at the given frequency, UNDEFINED if no value exists at the given frequency</returns>
        public int this[int frequency]
        {
            get
            {
                // Outside 100 to 10000 Hz the result is Undefined; inside, frequencies that fall
                // between table entries round to the nearest index.
                if ( _Measurements == null || frequency < 100 || frequency > 10000 )
                {
                    return Undefined;
                }
                // Example: 1000 Hz gives (3 - 2) * 80 = 80, the index of 1000 in
                // _DisplayFrequencies.
                var i = CalculateIndexForFrequency(frequency);
                return _Measurements[i];
            }
        }

        /// <summary>
        /// Ctor
        /// </summary>
        public Measurement()
        {}
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="array">An array of <c>Size</c> ints that represent measurements</param>
        public Measurement(int[] array) 
        {
            // An array that is null or not exactly 161 long is ignored and every point stays
            // Undefined.
            CopyArrayToMeasurements(array);
        }
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="target">An instance of this class</param>
        public Measurement(Measurement target)
        {
            // A null target gives an instance with every point Undefined that is not marked as a
            // null-object.
            if ( target != null )
            {
                CopyArrayToMeasurements(target._Measurements);
                DataCount = target.DataCount;
                DataIndex = target.DataIndex;
                IsNullObject = target.IsNullObject;
            }
        }
        /// <summary>
        /// A method for retrieving the data encapsulated by this class
        /// </summary>
        /// <returns>An array of <c>Size</c> ints that represent measurements</returns>
        public int[] GetMeasurements()
        {
            // Always returns a fresh 161-element array, so callers cannot change the stored
            // points.
            var clonedMeasures = new int[Measurement.Size];
            if (_Measurements != null)
            {
                _Measurements.CopyTo(clonedMeasures, 0);
            }
            return clonedMeasures;
        }

        /// <summary>
        /// Calculates the index that represents the measurement value of the given frequency
        /// </summary>
        /// <param name="frequency">A frequency in Hz within the range (100 - 10000), determines the index of the measurement value</param>
        /// <returns>The index that represents the measurement value of the given frequency</returns>
        public static int CalculateIndexForFrequency(int frequency)
        {
            try
            {
                // 80 points per decade starting at 100 Hz: 100 gives 0 and 10000 gives 160.
                // Frequency 0 gives negative infinity, and the decimal cast then throws.
                return (int)Decimal.Round((decimal)((Math.Log10(frequency) - 2) * 80));
            }
            catch (Exception)//(somewhat) arbitrary return value
            {
                // The exception path returns a value that is not a valid index.
                return Int32.MinValue;
            }
        }

        /// <summary>
        /// Copies only an array of exactly Size elements; any other length leaves the current data
        /// unchanged.
        /// </summary>
        private void CopyArrayToMeasurements(int[] array)
        {
            if (array != null && array.Length == Size)
            {
                Array.Copy(array, _Measurements, Size);
            }
        }
        /// <summary>
        /// Whether we encapsulate valid data
        /// </summary>
        public bool IsValid
        {
            // The array length is fixed at Size, so validity depends only on the null-object flag.
            get { return ((!IsNullObject) && _Measurements.Length == Size); }
        }
        /// <summary>
        /// Whether this instance is a Null-Object
        /// </summary>
        public bool IsNullObject { get; set; }

        #region IEnum Members

        /// <summary>
        /// Get the current MeasyrementPoint struct
        /// </summary>
        public object Current
        {
            get 
            {
                // Outside 0 to 160 the result is a zeroed MeasurementPoint instead of an
                // exception.
                if ( _CurrentIndex >= 0 && _CurrentIndex < Size )
                {
                    return new MeasurementPoint
                        ( _DisplayFrequencies[_CurrentIndex]
                        , _Measurements[_CurrentIndex]
                        );
                }
                return default(MeasurementPoint);
            }
        }

        /// <summary>
        /// Move the enumerator to the next non-(-32767) value
        /// </summary>
        /// <returns>True if the value is not equal to -32767, false otherwise</returns>
        public bool MoveNext()
        {
            // Advances at least one step and then skips Undefined points, so enumeration yields
            // only defined points.
            this._CurrentIndex++;
            while
                ( this._CurrentIndex < this._Measurements.Length
                && this._Measurements[this._CurrentIndex] == Undefined
                )
            { this._CurrentIndex++; }
            // False once past the end; GetEnumerator resets the cursor for the next enumeration.
            return this._CurrentIndex < this._Measurements.Length;
        }

        /// <summary>
        /// Reset the enumerator to the beginning of the list
        /// </summary>
        public void Reset()
        {
            this._CurrentIndex = -1;
        }

        /// <summary>
        /// Return the enumerator for this object
        /// </summary>
        /// <returns>Enumerator for this object</returns>
        public IEnumerator GetEnumerator()
        {
            // The enumerator is this instance, so two enumerations running at once share one
            // cursor.
            Reset();
            return this;
        }

        #endregion//IEnum Members

        /// <summary>
        /// 161 frequencies, one for each measurement index; they must stay aligned with
        /// CalculateIndexForFrequency.
        /// </summary>
        private static readonly List<int> _DisplayFrequencies = new List<int> { 
			  100,   103,   106,   109,   112,   115,   118,   122,   125,  128,  
			  132,   136,   140,   145,   150,   155,   160,   165,   170,  175, 
			  180,   185,   190,   195,   200,   206,   212,   218,   224,  230, 
			  236,   243,   250,   258,   265,   272,   280,   290,   300,  307, 
			  315,   325,   335,   345,   355,   365,   375,   387,   400,  412, 
			  425,   437,   450,   462,   475,   487,   500,   515,   530,  545, 
			  560,   580,   600,   615,   630,   650,   670,   690,   710,  730, 
			  750,   775,   800,   825,   850,   875,   900,   925,   950,  975, 
			 1000,  1030,  1060,  1090,  1120,  1150,  1180,  1220,  1250, 1280, 
			 1320,  1360,  1400,  1450,  1500,  1550,  1600,  1650,  1700, 1750, 
			 1800,  1850,  1900,  1950,  2000,  2060,  2120,  2180,  2240, 2300, 
			 2360,  2430,  2500,  2580,  2650,  2720,  2800,  2900,  3000, 3070, 
			 3150,  3250,  3350,  3450,  3550,  3650,  3750,  3870,  4000, 4120, 
			 4250,  4370,  4500,  4620,  4750,  4870,  5000,  5150,  5300, 5450, 
			 5600,  5800,  6000,  6150,  6300,  6500,  6700,  6900,  7100, 7300, 
			 7500,  7750,  8000,  8250,  8500,  8750,  9000,  9250,  9500, 9750, 
			10000 
		};
    }
}
