/*
 * Holds legacy environment names as string constants. Most values spell the member name without
 * its Legacy prefix, but several differ, so callers must match on the exact value rather than the
 * name.
 */
using System;


namespace CyveZo.Fuse3.Shared.Common
{
    /// <summary>
    /// String table for environments
    /// </summary>
    public static class EnvironmentIDs
    {
        #region  Legacy Names to be converted to Resource Identifiers
        /// <summary>
        /// These three values differ only in their Plus3 and Minus3 suffixes.
        /// </summary>
        public const string LegacyBasicPlusSoftSwitching = "BasicPlusSoftSwitching";
        public const string LegacyBasicPlusSoftSwitchingPlus3 = "BasicPlusSoftSwitchingPlus3";
        public const string LegacyBasicPlusSoftSwitchingMinus3 = "BasicPlusSoftSwitchingMinus3";
        /// <summary>
        /// Both telecoil values use the spelling Telcoil, unlike the member names, and the phone
        /// variant joins its MT suffix with a hyphen.
        /// </summary>
        public const string LegacyTelecoilLoop = "Telcoil";
        public const string LegacyTelecoilPhone = "Telcoil-MT";
        /// <summary>
        /// The value TelecoilLoopMPlusT orders its words differently from the member name.
        /// </summary>
        public const string LegacyTelCoilLoopPlusMic = "TelecoilLoopMPlusT";
        public const string LegacyChurch = "Church";
        public const string LegacyWind = "Wind";
        public const string LegacyParty = "Party";
        public const string LegacyTraffic = "Traffic";
        public const string LegacyNoise = "Noise";
        /// <summary>
        /// The value contains a hyphen and a lowercase t: Multi-talker.
        /// </summary>
        public const string LegacyMultiTalker = "Multi-talker";
        /// <summary>
        /// The value ends in M where the member name ends in PlusMic.
        /// </summary>
        public const string LegacyDAIPlusMic = "DAIPlusM";
        public const string LegacyStreamerTVRadioPC = "StreamerTVRadioPC";
        public const string LegacyBTBSpeech = "BTBSpeech";
        public const string LegacyAmbientNoise = "AmbientNoise";
        public const string LegacyNaturalDirectionality = "NaturalDirectionality";
        public const string LegacyNature = "Nature";
        public const string LegacyAcousticChurch = "AcousticChurch";
        #endregion
    }
}
