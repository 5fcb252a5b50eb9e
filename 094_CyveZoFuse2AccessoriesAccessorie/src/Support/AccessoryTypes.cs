/*
 * Accessory kinds treated as legacy streamers. AccessoriesContext matches these by channel when
 * removing them and counts them to number paired accessories.
 */
using System.Collections.Generic;
using CyveZo.XPlatform.Common;
namespace CyveZo.Fuse2.Accessories.Accessories.Support
{
    public static class AccessoryTypes
    {
        public static readonly List<FuseAccessoryType> LegacyStreamerTypes = new List<FuseAccessoryType>()
        {
            FuseAccessoryType.RemoteControl,
            FuseAccessoryType.SAS,
            FuseAccessoryType.TV
        };
    }
}
