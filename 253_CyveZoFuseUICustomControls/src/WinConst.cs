namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// Defines the <see cref="WinConst" />
    /// </summary>
    public class WinConst
    {
        /// <summary>
        /// Defines the PRO_COUNCEL_PATH
        /// </summary>
        public const string PRO_COUNCEL_PATH = @"C:\Program Files\CyveZo\Pro-Counsel\ProCounsel.exe";

        /// <summary>
        /// Defines the DATA_PATH
        /// </summary>
        public const string DATA_PATH = "DataPath";

        /// <summary>
        /// Defines the BIN_PATH
        /// </summary>
        public const string BIN_PATH = "BinPath";

        /// <summary>
        /// Defines the TALRELIO_DATA_FILE
        /// </summary>
        public const string TALRELIO_DATA_FILE = "Talrelio.xml";

        /// <summary>
        /// Defines the PRINT
        /// </summary>
        public const string PRINT = "Print";

        /// <summary>
        /// Defines the PRINT_PREF
        /// </summary>
        public const string PRINT_PREF = "PrintPref";
        /// <summary>
        /// Defines the DummyWirelessNotifFeatureID
        /// </summary>
        public const string DummyWirelessNotifFeatureID = "DummyWirelessControlID";

        /// <summary>
        /// Defines the DummyCategory
        /// </summary>
        public const string DummyCategory = "DummyCategory";

    }

    /// <summary>
    /// Defines the <see cref="PreferenceKeys" />
    /// </summary>
    public class PreferenceKeys
    {
        /// <summary>
        /// Defines the StartScreenNew
        /// </summary>
        public const string StartScreenNew = "StartScrn_NewFitting";

        /// <summary>
        /// Defines the StartScreenTune
        /// </summary>
        public const string StartScreenTune = "StartScrn_FineTune";

        /// <summary>
        /// Defines the MuteHIWhenFitting
        /// </summary>
        public const string MuteHIWhenFitting = "MuteHIWhenFitting";

        /// <summary>
        /// Defines the GainToggle
        /// </summary>
        public const string GainToggle = "GainToggle";

        /// <summary>
        /// Defines the GainToggleIncrement
        /// </summary>
        public const string GainToggleIncrement = "GainToggleIncrementInDB";

        /// <summary>
        /// Defines the AutorelateSaveOption
        /// </summary>
        public const string AutorelateSaveOption = "AutorelateSaveOption";

        /// <summary>
        /// Defines the ShowADLAfterRead
        /// </summary>
        public const string ShowADLAfterRead = "ShowADLAfterRead";

        /// <summary>
        /// Defines the ADLView
        /// </summary>
        public const string ADLView = "ADLView";

        /// <summary>
        /// Defines the ClinicName
        /// </summary>
        public const string ClinicName = "ClinicName";

        /// <summary>
        /// Defines the ClinicAddress
        /// </summary>
        public const string ClinicAddress = "ClinicAddress";

        /// <summary>
        /// Defines the ClinicPhone
        /// </summary>
        public const string ClinicPhone = "ClinicPhone";

        /// <summary>
        /// Defines the ClinicLogo
        /// </summary>
        public const string ClinicLogo = "ClinicLogo";

        /// <summary>
        /// Defines the UpdatesCheckOnSchedule
        /// </summary>
        public const string UpdatesCheckOnSchedule = "UpdatesCheckOnSchedule";

        /// <summary>
        /// Defines the UpdatesDownloadAutomatically
        /// </summary>
        public const string UpdatesDownloadAutomatically = "UpdatesDownloadAutomatically";

        /// <summary>
        /// Defines the UpdatesFrequency
        /// </summary>
        public const string UpdatesFrequency = "UpdatesFrequency";

        /// <summary>
        /// Defines the UpdatesReminderDate
        /// </summary>
        public const string UpdatesReminderDate = "UpdatesReminderDate";

        /// <summary>
        /// Defines the UpdatesNextCheckDate
        /// </summary>
        public const string UpdatesNextCheckDate = "UpdatesNextCheckDate";

        /// <summary>
        /// Defines the Specs
        /// </summary>
        public const string Specs = "SpecType";

        /// <summary>
        /// Defines the DoNotShowClassifierSync
        /// </summary>
        public const string DoNotShowClassifierSync = "DoNotShowClassifierSync";
    }
}
