namespace CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.DataTransfer
{
    /// <summary>
    /// Structure for representing a REM Measurement Point, including frequency
    /// and measurement value at that frequency.
    /// </summary>
    public struct MeasurementPoint
    {
        /// <summary>
        /// Immutable pair of frequency and value; the default struct holds zero for both.
        /// </summary>
        private readonly int _Frequency;
		private readonly int _Value;

        /// <summary>
        /// The frequency property
        /// </summary>
        public int Frequency { get { return _Frequency; } }

        /// <summary>
        /// the measurement value property
        /// </summary>
		public int Value     { get { return _Value; } }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="frequency">The measurement point's frequency</param>
        /// <param name="value">The measurement value at the given frequency</param>
        public MeasurementPoint( int frequency, int value )
        {
            // Values are stored unchecked, so an Undefined value is passed through as it is.
            _Frequency = frequency;
            _Value     = value;
        }
    }
}
