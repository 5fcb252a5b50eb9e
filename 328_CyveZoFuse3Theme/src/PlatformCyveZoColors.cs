/*
 * Fixed palette of named theme colors, each built once from a string when the class is first used.
 * Fields are static readonly, so unlike the Brand classes nothing here can be reassigned, and the
 * extension helpers, which look for auto-property backing fields, find nothing to match. Entries
 * come in families: a base color plus variants that keep its last six characters and change only
 * the first two, or that use a separate light string.
 */
namespace CyveZo.Fuse3.Theme
{
    public static class PlatformCyveZoColors
    {
        #region Fields

        public static readonly CyveZoColor BlackCyveZoColor = new CyveZoColor("#FF000000");
        public static readonly CyveZoColor WhiteCyveZoColor = new CyveZoColor("#FFFFFFFF");
        /// <summary>
        /// Transparent and Null share their leading pair and differ only in the last six
        /// characters.
        /// </summary>
        public static readonly CyveZoColor TransparentCyveZoColor = new CyveZoColor("#00FFFFFF");
        public static readonly CyveZoColor NullCyveZoColor = new CyveZoColor("#00000000");

        /// <summary>
        /// Hover, Pressed, Dim and SuperDim repeat the base's last six characters with other
        /// leading pairs; SpeechBanana and CurveHighLight reuse SuperDim's exact string and Insitu
        /// reuses the base string, each kept as its own field.
        /// </summary>
        public static readonly CyveZoColor RightEarCyveZoColor = new CyveZoColor("#FFD9000B");
        public static readonly CyveZoColor RightEarCyveZoColorHover = new CyveZoColor("#26D9000B");
        public static readonly CyveZoColor RightEarCyveZoColorPressed = new CyveZoColor("#1AD9000B");
        public static readonly CyveZoColor RightEarDimCyveZoColor = new CyveZoColor("#40D9000B");
        public static readonly CyveZoColor RightEarSuperDimCyveZoColor = new CyveZoColor("#14D9000B");
        public static readonly CyveZoColor RightEarSpeechBananaCyveZoColor = new CyveZoColor("#14D9000B");
        /// <summary>
        /// The UCL color does not share the base's last six characters.
        /// </summary>
        public static readonly CyveZoColor RightEarUCLCyveZoColor = new CyveZoColor("#FFFF0000");
        public static readonly CyveZoColor RightEarInsituCyveZoColor = new CyveZoColor("#FFD9000B");
        public static readonly CyveZoColor RightEarCurveHighLightCyveZoColor = new CyveZoColor("#14D9000B");

        /// <summary>
        /// Mirrors the right-ear set name for name and leading pair for leading pair, with
        /// different last six characters.
        /// </summary>
        public static readonly CyveZoColor LeftEarCyveZoColor = new CyveZoColor("#FF006FC0");
        public static readonly CyveZoColor LeftEarCyveZoColorHover = new CyveZoColor("#26006FC0");
        public static readonly CyveZoColor LeftEarCyveZoColorPressed = new CyveZoColor("#1A006FC0");
        public static readonly CyveZoColor LeftEarDimCyveZoColor = new CyveZoColor("#40006FC0");
        public static readonly CyveZoColor LeftEarSuperDimCyveZoColor = new CyveZoColor("#14006FC0");
        public static readonly CyveZoColor LeftEarSpeechBananaCyveZoColor = new CyveZoColor("#14006FC0");
        public static readonly CyveZoColor LeftEarUCLCyveZoColor = new CyveZoColor("#FF0000FF");
        public static readonly CyveZoColor LeftEarInsituCyveZoColor = new CyveZoColor("#FF006FC0");
        public static readonly CyveZoColor LeftEarCurveHighLightCyveZoColor = new CyveZoColor("#14006FC0");

        /// <summary>
        /// Same string as WhiteCyveZoColor.
        /// </summary>
        public static readonly CyveZoColor EarCyveZoColorForeground = new CyveZoColor("#FFFFFFFF");

        /// <summary>
        /// Shares its last six characters with TSGCyveZoColor.
        /// </summary>
        public static readonly CyveZoColor BothEarsDimCyveZoColor = new CyveZoColor("#40888888");

        public static readonly CyveZoColor DFSCyveZoColor = new CyveZoColor("#FFECECEC");
        public static readonly CyveZoColor TSGCyveZoColor = new CyveZoColor("#FF888888");
        /// <summary>
        /// Clamping and MSG share one string, as do GainTargets and GainFrequencyLoweringLine.
        /// </summary>
        public static readonly CyveZoColor GainClampingCyveZoColor = new CyveZoColor("#50A0A0A0");
        public static readonly CyveZoColor GainMSGCyveZoColor = new CyveZoColor("#50A0A0A0");
        public static readonly CyveZoColor GainTargetsCyveZoColor = new CyveZoColor("#FF262626");
        public static readonly CyveZoColor GainFrequencyLoweringShadeCyveZoColor = new CyveZoColor("#32999999");
        public static readonly CyveZoColor GainFrequencyLoweringLineCyveZoColor = new CyveZoColor("#FF262626");
        public static readonly CyveZoColor SpeechBananaCyveZoColor = new CyveZoColor("#40FFE207");
        public static readonly CyveZoColor ConventionalAudiogramCyveZoColor = new CyveZoColor("#FFDB7917");
        /// <summary>
        /// Same string as LoudInputLevel and Success below.
        /// </summary>
        public static readonly CyveZoColor CrossHairCyveZoColor = new CyveZoColor("#FF00C058");

        public static readonly CyveZoColor DimCyveZoColor = new CyveZoColor("#B353595E");
        /// <summary>
        /// The three darker dims share trailing zeros and differ only in their leading pair, unlike
        /// DimCyveZoColor above.
        /// </summary>
        public static readonly CyveZoColor DimDarkCyveZoColor = new CyveZoColor("#BF000000");
        public static readonly CyveZoColor DimDarkerCyveZoColor = new CyveZoColor("#9F000000");
        public static readonly CyveZoColor DimDarkestCyveZoColor = new CyveZoColor("#80000000");

        public static readonly CyveZoColor SoftInputLevelCyveZoColor = new CyveZoColor("#FFEA7200");
        public static readonly CyveZoColor MediumInputLevelCyveZoColor = new CyveZoColor("#FF9063CD");
        public static readonly CyveZoColor LoudInputLevelCyveZoColor = new CyveZoColor("#FF00C058");
        public static readonly CyveZoColor MaxGainCyveZoColor = new CyveZoColor("#50999999");
        /// <summary>
        /// Same string as TSGCyveZoColor.
        /// </summary>
        public static readonly CyveZoColor PediatricMeasurementEstimatedCyveZoColor = new CyveZoColor("#FF888888");
        public static readonly CyveZoColor HISideInfoCyveZoColor = new CyveZoColor("#FF33495F");

        /// <summary>
        /// Each status family has base, Dark and Light: Dark keeps the base's last six characters
        /// with another leading pair, while Light uses its own string.
        /// </summary>
        public static readonly CyveZoColor SuccessCyveZoColor = new CyveZoColor("#FF00C058");
        public static readonly CyveZoColor SuccessDarkCyveZoColor = new CyveZoColor("#CC00C058");
        public static readonly CyveZoColor SuccessLightCyveZoColor = new CyveZoColor("#FFB9E3D2");

        public static readonly CyveZoColor ErrorWarningCyveZoColor = new CyveZoColor("#FFFF8B20");
        public static readonly CyveZoColor ErrorWarningDarkCyveZoColor = new CyveZoColor("#CCFF8B20");
        public static readonly CyveZoColor ErrorWarningLightCyveZoColor = new CyveZoColor("#FFF7E7D7");

        public static readonly CyveZoColor WarningCyveZoColor = new CyveZoColor("#FFD0C441");
        public static readonly CyveZoColor WarningDarkCyveZoColor = new CyveZoColor("#CCD0C441");
        public static readonly CyveZoColor WarningLightCyveZoColor = new CyveZoColor("#FFF7F5DC");

        public static readonly CyveZoColor ErrorCyveZoColor = new CyveZoColor("#FFEB3131");
        public static readonly CyveZoColor ErrorDarkCyveZoColor = new CyveZoColor("#CCEB3131");
        public static readonly CyveZoColor ErrorLightCyveZoColor = new CyveZoColor("#FFE8C7CA");

        public static readonly CyveZoColor InformationCyveZoColor = new CyveZoColor("#FF212527");
        public static readonly CyveZoColor InformationDarkCyveZoColor = new CyveZoColor("#E0212527");
        public static readonly CyveZoColor InformationLightCyveZoColor = new CyveZoColor("#FFCACFD2");

        #endregion
    }
}
