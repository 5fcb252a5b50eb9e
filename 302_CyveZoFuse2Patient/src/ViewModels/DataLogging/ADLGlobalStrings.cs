/*
 * Holds public string constants, each a string of digits, under descriptive names grouped by blank
 * lines. No two constants share a value. Being const, every value is copied into calling code at
 * compile time, so a change here reaches other assemblies only after they are rebuilt, and the
 * constants can serve as attribute arguments and switch case labels.
 */
namespace CyveZo.Fuse2.Patient.ViewModels.DataLogging
{
    public static class ADLGlobalStrings
    {
        public const string DataLogging = "2870";
        public const string Observations = "2872";

        public const string Start = "2890";
        public const string Reset = "2891";
        public const string Off = "2892";

        /// <summary>
        /// The six period constants hold consecutive values, 9211 to 9216, in declaration order.
        /// </summary>
        public const string OneWeek = "9211";
        public const string TwoWeeks = "9212";
        public const string ThreeWeeks = "9213";
        public const string OneMonth = "9214";
        public const string TwoMonths = "9215";
        public const string ThreeMonths = "9216";

        public const string Quiet = "3472";
        public const string SpeechSoft = "3473";
        public const string SpeechLoud = "3474";
        public const string SpeechInNoiseModerate = "3475";
        public const string SpeechInNoiseLoud = "3476";
        public const string NoiseModerate = "3477";
        public const string NoiseLoud = "3478";

        /// <summary>
        /// P1 to P4 run 8257 to 8260 and A1 to A4 run 4008 to 4011, one apart in name order.
        /// </summary>
        public const string P1 = "8257";
        public const string P2 = "8258";
        public const string P3 = "8259";
        public const string P4 = "8260";

        public const string A1 = "4008";
        public const string A2 = "4009";
        public const string A3 = "4010";
        public const string A4 = "4011";

        public const string LeftSide = "9224";
        public const string RightSide = "9225";
        public const string BothSides = "9226";

        public const string DB = "3801";
        public const string Hours = "3807";

        public const string UseTimePerProgramTitle = "1874";
        public const string VolPerProgramTitle = "1877";
        public const string VolChangeOverTime = "1879";
        public const string VolPerEnvTitle = "1882";
        public const string UseTimePerEnvTitle = "4023";

        public const string NoData = "4037";
        public const string NoDataCloud = "9316";
        public const string NotAvailable = "9496";

        public const string Percent = "3804";
        public const string Information = "5038";

        public const string CurrentInstrumentData = "11275";
        public const string CurrentSessionData = "11276";
    }
}
