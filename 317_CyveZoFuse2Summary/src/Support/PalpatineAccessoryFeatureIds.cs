/*
 * Holds two fixed lists of accessory feature id strings, one for streamer accessories and one for
 * phone streamer accessories. Each property returns the same List instance every time, so an Add
 * or Remove by any caller changes the list for every other reader.
 */
using System.Collections.Generic;

namespace CyveZo.Fuse2.Summary.Support
{
    public static class PalpatineAccessoryFeatureIds
    {
        /// <summary>
        /// Streamers feature ids
        /// </summary>
        public static List<string> StreamersFeatureIds { get; } = new()
        {
            "SAS.StreamingBalance",
            "SAS.MicStreamingBalance",
            "SAS.RemoteControlMute.Sas",
            "CodecBassBoostStreamingAccessories",
            "SM.StreamingSMMicBalance",
            "SM.MicStreamingSMMicBalance",
            "SM.RemoteControlMute.Sm.Mic"
        };

        /// <summary>
        /// Phone streamers feature ids
        /// </summary>
        public static List<string> PhoneStreamersFeatureIds { get; } = new()
        {
            "iPhone.MicBalance",
            "iPhone.RemoteControlMute",
            "BTB.StreamingBTBPhoneBalance",
            "BTB.MicStreamingBTBPhoneBalance",
            "BTB.RemoteControlMute.Btb.Phone",
            "CodecBassBoostPhoneAccessories"
        };
    }
}
