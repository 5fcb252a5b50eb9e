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

        /// <summary>
        /// The counseling audiogram dialog's width over height, with the simulator closed and open
        /// </summary>
        public static double NORMAL_RATIO = 1.16;
        public static double EXPANDED_RATIO = 28d / 16d;

        /// <summary>
        /// Width the simulator's panel adds to the dialog
        /// </summary>
        public static int HLSIM_WIDTH = 350;

        /// <summary>
        /// Offsets of the left and right drawing areas from the audiogram chart's margin
        /// </summary>
        public static double DRAWINGCANVAS_LEFTMARGIN = 0;
        public static double DRAWINGCANVAS_BOTTOMMARGIN = 0;
    }
}
