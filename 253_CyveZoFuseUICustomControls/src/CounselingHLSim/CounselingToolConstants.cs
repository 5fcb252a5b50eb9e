namespace CyveZo.Fuse.UI.CustomControls.CounselingHLSim
{
    /// <summary>
    /// Constants used across the HL simulation and related controls
    /// </summary>
    public class CounselingToolConstants
    {
        /// <summary>
        /// Key to read the path of the HLSim file
        /// </summary>
        public static string HLSIM_PATH = "HLSimPath";

        /// <summary>
        /// Value which gives the hlsim file name
        /// </summary>
        public static string hlSimFile = "HLSim.xml";

        /// <summary>
        /// Constant indicating the name of the audioasset
        /// </summary>
        public static string SoundAsset = "SoundAsset";

        /// <summary>
        /// Key to read the path of the HLSim audio sources that is independent of the current language
        /// </summary>
        public static string HLSIM_LANGUAGE_INDEPENDENT_PATH = "HLSimLanguageIndependentPath";

        /// <summary>
        /// To read the Audiograms of HL Simulation module
        /// </summary>
        public static string AUDIOGRAMS_PATH = "CounselingAudiograms.xml";
    }
}
