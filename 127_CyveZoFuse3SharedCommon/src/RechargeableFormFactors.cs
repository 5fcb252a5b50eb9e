/*
 * Defines shared string lists: one form factor under RechargeableZPowerFormFactors, and four lists
 * of accessory feature IDs, each grouped by a streamer prefix (SAS, SM, BTB, iPhone).
 */
using System.Collections.Generic;
namespace CyveZo.Fuse3.Shared.Common
{
    public static class RechargeableFormFactors
    {
        public static readonly List<string> RechargeableZPowerFormFactors = new List<string> {"LxRIE312DWB"};
    }

    public static class AccessoryFeatureIds
    {
        /// <summary>
        /// Each get-only property returns the same List instance on every read, so adding to or
        /// removing from one changes it for all callers.
        /// </summary>
        public static List<string> SasStreamersFeatureIds { get; } = new List<string>() { "SAS.StreamingBalance",
        "SAS.MicStreamingBalance", "SAS.RemoteControlMute.Sas", "CodecBassBoost", "CodecBassBoostSas" };
        public static List<string> SmStreamersFeatureIds { get; } = new List<string> { "SM.StreamingSMMicBalance",
        "SM.MicStreamingSMMicBalance", "SM.RemoteControlMute.Sm.Mic","CodecBassBoostSm", "CodecBassBoost" };
        public static List<string> BtbStreamersFeatureIds { get; } = new List<string> { "BTB.StreamingBTBPhoneBalance",
        "BTB.MicStreamingBTBPhoneBalance", "BTB.RemoteControlMute.Btb.Phone","CodecBassBoostBtb","CodecBassBoost" };
        /// <summary>
        /// CodecBassBoost appears in all four lists, so a lookup by that ID alone cannot tell which
        /// streamer list it came from.
        /// </summary>
        public static List<string> IPhoneStreamersFeatureIds { get; } = new List<string> { "iPhone.MicBalance",
        "iPhone.RemoteControlMute", "CodecBassBoostPhone","CodecBassBoost" };
    }
}
