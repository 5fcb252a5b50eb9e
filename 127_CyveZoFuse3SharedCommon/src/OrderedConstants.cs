/*
 * Holds one shared list of feature identifiers; a List keeps entries in the order they are
 * written, so inserting or moving a string changes the sequence every reader sees.
 */
using System.Collections.Generic;
namespace CyveZo.Fuse3.Shared.Common
{
    public static class OrderedConstants
    {
        /// <summary>
        /// The readonly field cannot be reassigned, but the List itself can still be changed by any
        /// caller.
        /// </summary>
        public static readonly List<string> AdvancedFeaturesOrder = new List<string> {
            "Directionality","BeamWidthLevel", "BandsplitBassLevel", "BandsplitLevel", "AGCI",
            "CodecBassBoost",
            "DFS", "AfxdfsInitFree", "DNRNoiseReductionMode",
            "NoiseTracker",
            "WindNoiseReduction.Mode",
            "ImpulseNoiseReduction",
            "Expansion", "JALLERIX.LFBassboost", "FreqLow.Level",
            "CompressionLimitMode",
            "Tel.MicTelDAIBalance", "CodecBassBoostSas", "CodecBassBoostSm",
            "SAS.MicStreamingBalance", "SM.MicStreamingSMMicBalance",
            "CodecBassBoostPhone",
            "iPhone.MicBalance","iPhone.RemoteControlMute",
            "BTB.MicStreamingBTBPhoneBalance",
            "BTB.RemoteControlMute.Btb.Phone"};
    }
}
