/*
 * Holds fixed text IDs for speech-in-noise conversion and info texts and for the ClearFocus and
 * IntelligentFocus texts.
 */
namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
	internal static class SpeechInNoiseStringIDs
	{
		public const string SpeechInNoiseConversionDooku2AndLaterInfoTextId = "10923";
		public const string SpeechInNoiseInfoTextId = "10924";
		public const string SpeechInNoiseConversionP6andD1InfoTextId = "10922";
		public const string ClearFocusTextId = "11240";
		public const string IntelligentFocusTextId = "11192";
	}
}
