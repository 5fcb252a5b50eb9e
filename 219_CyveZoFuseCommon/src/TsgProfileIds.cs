using System.Collections.Generic;

namespace CyveZo.Fuse.Common
{
    /// <summary>
    /// UI Feature Id of TSG profiles
    /// </summary>
    public class TsgProfileIds
    {
        /// <summary>
        /// The first four profiles use names as IDs, while the remaining ones use numeric strings.
        /// </summary>
        public const string HighToneNoise = "HighToneNoise";
        /// <summary>
        /// The member name is spelled WhilteNoise but the value is "WhiteNoise"; code refers to the
        /// member name.
        /// </summary>
        public const string WhilteNoise = "WhiteNoise";
        public const string SpeechNoise = "SpeechNoise";
        public const string PinkNoise = "PinkNoise";
        /// <summary>
        /// The numeric IDs skip "8613", so no profile is defined for it.
        /// </summary>
        public const string StandardTSG = "8611";
        public const string NaturalSounds = "8612";
        public const string BeachWaves = "8614";
        public const string Brook = "8615";
        public const string IdyllicBeach = "8616";
        public const string OceanSurf = "8617";
        public const string WavesOnShore = "8618";
        public const string OceanWaves = "8619";
        
        /// <summary>
        /// List of NS feature Ids (GUIDs)
        /// </summary>
        public static List<string> NaturalSoundIDs = new List<string> { OceanWaves, BeachWaves, IdyllicBeach, OceanSurf, WavesOnShore, Brook };

        /// <summary>
        /// Mapping of natural sounds by user faceing names, base on the List of NS feature Ids (GUIDs)
        /// </summary>
        public static Dictionary<string, string> NSIDsByFeatures = new Dictionary<string, string> { 
                { "OceanWaves",         OceanWaves }, 
                { "BeachWavesOnRock",   BeachWaves }, 
                { "IdyllicBeach",       IdyllicBeach }, 
                { "OceanSurf",          OceanSurf}, 
                { "OceanWavesOnShore",  WavesOnShore}, 
                { "Brook",              Brook }
            };
    }
}
