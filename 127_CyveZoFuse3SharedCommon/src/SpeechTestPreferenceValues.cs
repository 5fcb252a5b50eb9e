/*
 * Two string constants, each value equal to its identifier.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public static class SpeechTestPreferenceValues
    {
        public const string SNR = "SNR";
        public const string WRN = "WRN";

    }
}
