/*
 * Maps a raw device battery level onto one of six BatteryLevelStates buckets using the paired
 * lower and upper limit constants below. The constants form contiguous ranges that do not overlap:
 * 1 and below, 2, 3–4, 5–6, 7–8 and 9–10. GetBatteryLevelState is a pure static lookup with no
 * shared state.
 */
using CyveZo.Fuse3.Theme;
using System;

namespace CyveZo.Fuse2.UICommon
{
    [Obsolete]
    [System.CLSCompliant( false )]
	public static class BatteryLevelTranslator
    {
        #region Battery percentage level constants. Numbers are kept in this order so it is easy to compare the values.

        /// <summary>
        /// Upper bound of the lowest bucket; zero and negative levels land here as well, because
        /// the method checks only this limit for the first bucket.
        /// </summary>
        public const int BatteryLevelOneUpperLimit = 1;
        public const int BatteryLevelTwoLowerLimit = 2;
        public const int BatteryLevelTwoUpperLimit = 2;
        public const int BatteryLevelThreeLowerLimit = 3;
        public const int BatteryLevelThreeUpperLimit = 4;
        public const int BatteryLevelFourLowerLimit = 5;
        public const int BatteryLevelFourUpperLimit = 6;
        public const int BatteryLevelFiveLowerLimit = 7;
        public const int BatteryLevelFiveUpperLimit = 8;
        public const int BatteryLevelSixLowerLimit = 9;
        public const int BatteryLevelSixUpperLimit = 10;

        #endregion Battery percentage level constants. Numbers are kept in this order so it is easy to compare the values.

        #region Methods

        /// <summary>
        /// Tests the ranges in ascending order and returns the first match; for example 4 passes 3
        /// &lt;= 4 &lt;= 4 and yields Three, 11 matches no range and yields One, and -5 yields One
        /// through the first branch.
        /// </summary>
        public static BatteryLevelStates GetBatteryLevelState( int deviceBatteryLevel )
        {
            // Every branch below overwrites this default, so its only role is to keep the variable
            // definitely assigned.
            var batteryState = BatteryLevelStates.One;
            if ( deviceBatteryLevel <= BatteryLevelOneUpperLimit )
            {
                // if something is wrong with the state of the battery, its value is unknown.
                batteryState = BatteryLevelStates.One;
            }
            else if ( deviceBatteryLevel >= BatteryLevelTwoLowerLimit &&
                    deviceBatteryLevel <= BatteryLevelTwoUpperLimit )
            {
                batteryState = BatteryLevelStates.Two;
            }
            else if ( deviceBatteryLevel >= BatteryLevelThreeLowerLimit &&
                    deviceBatteryLevel <= BatteryLevelThreeUpperLimit )
            {
                batteryState = BatteryLevelStates.Three;
            }
            else if ( deviceBatteryLevel >= BatteryLevelFourLowerLimit &&
                    deviceBatteryLevel <= BatteryLevelFourUpperLimit )
            {
                batteryState = BatteryLevelStates.Four;
            }
            else if ( deviceBatteryLevel >= BatteryLevelFiveLowerLimit &&
                    deviceBatteryLevel <= BatteryLevelFiveUpperLimit )
            {
                batteryState = BatteryLevelStates.Five;
            }
            else if ( deviceBatteryLevel >= BatteryLevelSixLowerLimit &&
                    deviceBatteryLevel <= BatteryLevelSixUpperLimit )
            {
                batteryState = BatteryLevelStates.Six;
            }
            else
            {
                // Set the battery level to the lowest state if there is no match.
                batteryState = BatteryLevelStates.One;
            }

            return batteryState;
        }

        #endregion
    }
}
