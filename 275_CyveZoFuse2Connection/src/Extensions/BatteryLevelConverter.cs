/*
 * Maps a numeric device battery level to one of six display states using fixed inclusive ranges:
 * up to 1 is One, 2 is Two, 3–4 is Three, 5–6 is Four, 7–8 is Five and 9–10 is Six.
 */
using CyveZo.Fuse3.Theme;

namespace CyveZo.Fuse2.Connection.Extensions
{
	public static class BatteryLevelConverter
	{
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

		public static BatteryLevelStates? GetBatteryLevelState(int? deviceBatteryLevel)
		{
			// A missing reading gives no state rather than a default.
			if (deviceBatteryLevel == null)
			{
				return null;
			}

			// Starting value: any level above 10 matches no case and stays One, while zero and
			// negative levels fall into the first case.
			var batteryLevel = BatteryLevelStates.One;

			switch (deviceBatteryLevel.Value)
			{
					case <= BatteryLevelOneUpperLimit:
						batteryLevel = BatteryLevelStates.One;
						break;
					// Example: 4 fails the first two cases and matches 3–4, giving Three.
					case >= BatteryLevelTwoLowerLimit and <= BatteryLevelTwoUpperLimit:
						batteryLevel = BatteryLevelStates.Two;
						break;
					case >= BatteryLevelThreeLowerLimit and <= BatteryLevelThreeUpperLimit:
						batteryLevel = BatteryLevelStates.Three;
						break;
					case >= BatteryLevelFourLowerLimit and <= BatteryLevelFourUpperLimit:
						batteryLevel = BatteryLevelStates.Four;
						break;
					case >= BatteryLevelFiveLowerLimit and <= BatteryLevelFiveUpperLimit:
						batteryLevel = BatteryLevelStates.Five;
						break;
					case >= BatteryLevelSixLowerLimit and <= BatteryLevelSixUpperLimit:
						batteryLevel = BatteryLevelStates.Six;
						break;
			}
			
			return batteryLevel;
		}
	}
}
