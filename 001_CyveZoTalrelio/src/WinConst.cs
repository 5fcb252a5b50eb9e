namespace CyveZo.Talrelio
{
    /// <summary>
    /// Constants class for Talrelio
    /// </summary>
    public class WinConst
    {
        /// <summary>
        /// Pro-Counsel registry key path
        /// </summary>
        public const string ProCounselRegKeyPath = "Software\\GN CyveZo\\CounselingTool";

        /// <summary>
        /// Pro-Counsel registry key root path
        /// </summary>
        public const string ProCounselRegRootPath = "RootPath";

        /// <summary>
        /// Pro-Counsel registry key executable path
        /// </summary>
        public const string ProCounselRegFilePath = "Exe";

        /// <summary>
        /// DataPath from config.
        /// </summary>
        public const string DATA_PATH = "DataPath";

        /// <summary>
        /// BinPath from config.
        /// </summary>
        public const string BIN_PATH = "BinPath";

        /// <summary>
        /// config nav file.
        /// </summary>
        public const string TALRELIO_DATA_FILE = "Talrelio.xml";

        /// <summary>
        /// config print file.
        /// </summary>
        public const string TALRELIO_PRINT_FILE = "Machine.pref";

        /// <summary>
        /// Talrelio print page.
        /// </summary>
        public const string PRINT = "Print";

        /// <summary>
        /// Talrelio print pref.
        /// </summary>
        public const string PRINT_PREF = "PrintPref";

        /// <summary>
        /// HLSim path.
        /// </summary>
        public const string HLSIM_PATH = "HLSimPath";

        #region HLSim and Fuse culture names.

        /// <summary>
        /// Portugese Brazil.
        /// </summary>
        public const string HL_SIM_BRAZIL_PORTUGESE = "pt-BR";

        /// <summary>
        /// Brazil Market
        /// </summary>
        public const string HL_SIM_MARKET_BR = "BR";

        /// <summary>
        /// Portugalian Market
        /// </summary>
        public const string HL_SIM_MARKET_PORTUGAL = "PT";

        #endregion HLSim and Fuse culture names.

        /// <summary>
        /// HLSim html path.
        /// </summary>
        public const string HLSIM_LANGUAGE_INDEPENDENT_PATH = "HLSimLanguageIndependentPath";

        /// <summary>
        /// const to the dummy feature id used for wireless control
        /// </summary>
        public const string DummyWirelessNotifFeatureID = "DummyWirelessControlID";

        /// <summary>
        /// const to the dummy category used for wireless control
        /// </summary>
        public const string DummyCategory = "DummyCategory";
    }
}
