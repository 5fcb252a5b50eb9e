using System;

using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums;

namespace CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.DataTransfer
{
	/// <summary>
    /// This class encapsulates the data for a REM Sweep measurement
    /// </summary>
    public class SweepData : MeasurementData
	{
        /// <summary>
        /// A properly initialized sweep data instance, Null-Object pattern
        /// </summary>
        public static SweepData Null { get { return new SweepData { IsNullObject = true }; }}

        /// <summary>
        /// Ctor
        /// </summary>
        public SweepData()
        {
            // Starts as TubeCalibrationRunning (6), which is inside the valid range.
            CurveTypeId = CurveTypes.TubeCalibrationRunning;
        }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="target">An instance of this class</param>
        public SweepData(SweepData target)
            :base(target)
        { }

        /// <summary>
        /// Determines if the associated measurement is finished gathering all of the data it can
        /// </summary>
        /// <returns>True if the associated measurement is completely finished and false otherwise</returns>
        public override bool IsFinished()
        {
            // Any of the three stop statuses counts as finished.
            return IsStatusApplicable(MeasurementStatus.StoppedTermination) ||
                   IsStatusApplicable(MeasurementStatus.StoppedEnd) ||
                   IsStatusApplicable(MeasurementStatus.StoppedUncomfortable);
        }

        /// <summary>
        /// Determines whether this class encapsulates valid data
        /// </summary>
        /// <returns>True if the data is valid and false otherwise</returns>
        protected override bool AreWeValid()
        {
            return base.AreWeValid() && CurveTypes.IsInRange(CurveTypeId);
        }

        /// <summary>
        /// This class encapsulates the valid values for a sweep measurement curve type
        /// </summary>
        public static class CurveTypes
        {
            /// <summary>
            /// Lower Bound of the curve type range
            /// </summary>
            public const int LowerBound = -1;

            /// <summary>
            /// Measurement of the input power in the ear canal as a function of frequency
            /// </summary>
            public const int InputPower = 0;

            /// <summary>
            /// The ear gain at different frequencies in the closed residual volume of the ear canal
            /// </summary>
            public const int PowerGain = 1;

            /// <summary>
            /// The output power of a hearing instrument  at different frequencies
            /// </summary>
            public const int OutputPower = 2;

            /// <summary>
            /// The THD curve
            /// </summary>
            public const int Thd = 3;

            /// <summary>
            /// The values from 4 to 7 must stay below UpperBound so that they pass IsInRange.
            /// </summary>
            public const int Thd2 = 4;

            public const int Thd3 = 5;

            public const int TubeCalibrationRunning = 6;

            public const int TubeCalibrationOld = 7;

            /// <summary>
            /// Upper Bound of the curve type range
            /// </summary>
            public const int UpperBound = 8;

            /// <summary>
            /// Determines if target falls within a valid range or not
            /// </summary>
            /// <param name="target">An int to check to determine if it falls within a valid range or not</param>
            /// <returns>True if target falls within a valid range or false otherwise</returns>
            public static bool IsInRange(int target)
            {
                // Exclusive bounds, so the accepted ids are 0 to 7.
                return target > LowerBound && target < UpperBound;
            }
        }
	}
}
