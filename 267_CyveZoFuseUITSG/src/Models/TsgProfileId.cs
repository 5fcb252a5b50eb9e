/*
 * String ids for TSG profile values. CorrelationLogic selects Custom when the current values match
 * no preset definition.
 */
namespace CyveZo.Fuse.UI.Tsg.Models
{
    public static class TsgProfileId
    {
        public const string Custom = "Custom";
        public const string HighToneNoise = "HighToneNoise";
        public const string WhiteNoise = "WhiteNoise";
        public const string SpeechNoise = "SpeechNoise";
        public const string PinkNoise = "PinkNoise";
    }
}
