/*
 * Holds one modulation pattern, an index with on, off and ramp times and an off level, and reports
 * itself valid only when it is not a null object and every value lies in its public inclusive
 * limits. A new instance has all values at 0 and fails, because Index must be at least 1.
 */
using CyveZo.Fuse.Common.Validation;

namespace CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.DataTransfer
{
    public class ModulationParameters : ISelfValidating
    {
        #region Limits

        public const int MinIndex = 1;
        public const int MaxIndex = 17;

        public const int MinTime = 10;
        public const int MaxTime = 2000;
        
        public const int MinTurnTime = 1;
        public const int MaxTurnTime = 1000;
        
        public const int MinOffLevel = -700;
        public const int MaxOffLevel = -30;

        #endregion

        public int Index { get; set; }

        public int TurnOnTime { get; set; }

        public int OnTime { get; set; }

        public int TurnOffTime { get; set; }

        public int OffTime { get; set; }

        public int OffLevel { get; set; }

        public bool IsValid
        {
            // IsNullObject is tested first, so a null object is invalid whatever its values are.
            get { return !IsNullObject && AreWeValid(); }
        }

        public bool IsNullObject { get; set; } 


        #region Private Methods

        /// <summary>
        /// TurnOnTime and TurnOffTime share the 1 to 1000 range, OnTime and OffTime share 10 to
        /// 2000, and OffLevel must be between -700 and -30.
        /// </summary>
        private bool AreWeValid()
        {
            return  IsInRange(Index, MinIndex, MaxIndex) &&
                    IsInRange(TurnOnTime, MinTurnTime, MaxTurnTime) &&
                    IsInRange(OnTime, MinTime, MaxTime) &&
                    IsInRange(TurnOffTime, MinTurnTime, MaxTurnTime) &&
                    IsInRange(OffTime, MinTime, MaxTime) &&
                    IsInRange(OffLevel, MinOffLevel, MaxOffLevel);
        }

        private static bool IsInRange(int target, int min, int max)
        {
            return (target >= min && target <= max);
        }

        #endregion
    }
}
