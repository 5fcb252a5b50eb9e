/*
 * Event data giving one ear's battery level; properties are set only by the constructor, and the
 * level may be null.
 */
using CyveZo.XPlatform.Common;
using System;
namespace CyveZo.Fuse3.Shared.Common
{
    public class BatteryLevelEventArgs : EventArgs
    {
        public BatteryLevelEventArgs(EarSide side, int? batteryLevel)
        {
            Side = side;
            BatteryLevel = batteryLevel;
        }
        public EarSide Side { get; private set; }

        public int? BatteryLevel { get; private set; }
    }
}
