namespace CyveZo.Fuse3.AutomatedPreference
{
    /// <summary>
    /// Constants class
    /// </summary>
    public class Constants
    {
        #region FILE NAMES

        /// <summary>
        /// 'Automated preferences json' file name
        /// </summary>
        public const string JSON_FILE_NAME = "automated.json";

        #endregion FILE NAMES

        #region FITSTATUS

        /// <summary>
        /// Constant for FitStatus 'Start Selection'
        /// </summary>
        public const string START_SELECTION = "STARTSELECTION";

        /// <summary>
        /// Constant for FitStatus 'Start simulate'
        /// </summary>
        public const string START_SELECTION_SIMULATE = "STARTSELECTION_SIMULATE";

        /// <summary>
        /// Constant for FitStatus 'Start AutoFit'
        /// </summary>
        public const string START_SELECTION_AUTOFIT = "STARTSELECTION_AUTOFIT";

        #endregion FITSTATUS
    }
}
