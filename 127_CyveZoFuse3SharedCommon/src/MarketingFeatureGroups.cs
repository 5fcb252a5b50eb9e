/*
 * Groups feature names under five numeric string ids and exposes the grouping as a dictionary that
 * maps each id to its list of names.
 */
using System.Collections.Generic;

namespace CyveZo.Fuse3.Shared.Common
{
    public static class MarketingFeatureGroups
    {
        /// <summary>
        /// The ids are strings, not ints, so a lookup must use these constants or the same text.
        /// </summary>
        public const string Speech = "5640";
        public const string Comfort = "10813";
        public const string AutomaticGain = "11371";
        public const string Device = "11360";
        public const string Accessories = "3758";

        /// <summary>
        /// The property is expression-bodied, so each read builds a new dictionary and new lists.
        /// Edits made by a caller are not kept, and every read allocates again; cache the result
        /// when it is used repeatedly.
        /// </summary>
        public static Dictionary<string, List<string>> FeatureGroups =>
            new Dictionary<string, List<string>>
            {
                { Speech, new List<string>{ "Bass6", "Bass5", "IntelligentFocus", "ClearFocus", "FrontFocus", "UltraFocus", "MaRIE", "SpatialHearingLite", "Bass4", "Bass3", "NaturalDirectionality", "DirectionalMix", "AutoScope", "MultiScope", "SoundShaper" } },
                { Comfort, new List<string>{ "DNR", "NoiseTracker2", "Expansion", "DFSUltra3", "DFSUltra2", "WindGuard", "ImpulseNoiseReduction", "LowFreqBoost" } },
                { AutomaticGain, new List<string>{ "EnvironmentalOptimizer2", "EnvironmentalOptimizer", "AcceptanceManager", "LinearCompression", "SemilinearCompression", "CompressionLimitMode" } },
                { Device, new List<string>{ "DeviceToDevice", "RechargeableHI", "CROS", "PushToAssign", "HandsFree", "TapControl", "LEDLightsControl", "TSGNaturalSounds", "DAI", "Telecoil", "DigitalVC", "ManualVC", "ComfortPhone", "PhoneNowComfortPhone", "PhoneNow" } },
                { Accessories, new List<string>{ "NewBTLEAccessories","PreviousGenerationAccessories","AutoStreaming", "StreamerBassBoost" } },
            };
    }
}
