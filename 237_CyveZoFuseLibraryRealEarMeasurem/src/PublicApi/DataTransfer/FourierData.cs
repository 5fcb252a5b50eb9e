using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.DataTransfer
{
    /// <summary>
    /// This class encapsulates the data of a fourier measurement
    /// </summary>
    public class FourierData : MeasurementData
    {
        /// <summary>
        /// A properly initialized fourier data null-object
        /// </summary>
        public static FourierData Null { get { return new FourierData { IsNullObject = true }; }}

        /// <summary>
        /// A flag specifying whether the measurement used high resolution
        /// </summary>
        public IntegerBool HighResolution { get; set; }

        /// <summary>
        /// The number of times data has been acquired for this measurement
        /// </summary>
        public int RecordsDone { get; set; }

        /// <summary>
        /// Ctor
        /// </summary>
        public FourierData()
        {
            // A new instance starts as a high-resolution power gain curve with no records
            // acquired.
            HighResolution = IntegerBool.True;
            RecordsDone    = 0;
            // PowerGain is 1, which lies inside CurveTypes, so a default instance passes the curve
            // type check.
            CurveTypeId    = CurveTypes.PowerGain;
        }
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="target">An instance of this class</param>
        public FourierData(FourierData target)
            : base(target)
        {
            // The base constructor runs first; with a null target the local fields keep their
            // property defaults rather than the ones set by the parameterless constructor.
            if ( target != null )
            {
                HighResolution = target.HighResolution;
                RecordsDone    = target.RecordsDone;
                // IsNullObject is copied so that a copy of a null-object is still a null-object.
                IsNullObject = target.IsNullObject;
            }
        }
        /// <summary>
        /// Whether the associated measurement finished getting all the data it needed
        /// </summary>
        /// <returns>True if the associated measurement finished its job, false otherwise</returns>
        public override bool IsFinished()
        {
            // Finished once the record count reaches the 161 points of Measurement.Size; for
            // example 160 records is not finished and 161 is.
            return RecordsDone >= Measurement.Size;
        }
        /// <summary>
        /// Whether we encapsulate valid data
        /// </summary>
        /// <returns>True if we encapsulate valid data. False otherwise</returns>
        protected override bool AreWeValid()
        {
            // A negative record count is invalid; zero records is valid.
            return base.AreWeValid() && RecordsDone >= 0 && CurveTypes.IsInRange(CurveTypeId);
        }

        /// <summary>
        /// This class describes the types of curves acceptable for the fourier measurement
        /// </summary>
        public static class CurveTypes
        {
            /// <summary>
            /// Lower bound value for range checking
            /// </summary>
            public const int LowerBound = -1;

            /// <summary>
            /// The signal power in the closed ear canal
            /// </summary>
            public const int InputPower = 0;

            /// <summary>
            /// The ear's gain characteristics
            /// </summary>
            public const int PowerGain = 1;

            /// <summary>
            /// The fitted hearing instrument's outputpower
            /// </summary>
            public const int OutputPower = 2;

            /// <summary>
            /// The cross correlation function
            /// </summary>
            public const int CrossSpectrum = 3;

            /// <summary>
            /// A measure of precision
            /// </summary>
            public const int Coherence = 4;

            /// <summary>
            /// Upper bound value for range checking
            /// </summary>
            public const int UpperBound = 5;

            /// <summary>
            /// Returns true if a target value is within the range defined by the constants in this class
            /// </summary>
            /// <param name="target">A value to range check</param>
            /// <returns>True if the target is in range, false otherwise</returns>
            public static bool IsInRange(int target)
            {
                // Both bounds are exclusive, so the accepted ids are 0 to 4.
                return target > LowerBound && target < UpperBound;
            }
        }
    }
}
