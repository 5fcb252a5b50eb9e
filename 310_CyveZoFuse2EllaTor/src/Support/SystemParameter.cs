/*
 * Key names for the context's Parameters collection, kept as constants so that the code writing a
 * value and the code reading it use the same string. WebUpdateState, for example, adds
 * LaunchedForWebUpdate with the value true during activation. Each value here is spelled exactly
 * like its field name.
 */
namespace CyveZo.Fuse2.EllaTor.Support
{
    /// <summary>
    /// Class SystemParameter.
    /// </summary>
    public static class SystemParameter
    {
        #region Public Fields

        public const string LaunchArg = "LaunchArg";
        public const string VersionArg = "VersionArg";
        /// <summary>
        /// This is the same string as LegacyArgument.PatientID, so a value stored under either
        /// constant uses one key.
        /// </summary>
        public const string PatientID = "PatientID";
        public const string SessionID = "SessionID";
        public const string RsrID = "RsrID";
        public const string Host = "Host";
        public const string Guid = "Guid";
        public const string SelectInstrument = "SelectInstrument";
        public const string LeftProduct = "LeftProduct";
        public const string RightProduct = "RightProduct";
        public const string ConnectionRequested = "ConnectionRequested";
        /// <summary>
        /// This matches LegacyArgument.IsExpressFit character for character, so both constants name
        /// the same key.
        /// </summary>
        public const string IsExpressFit = "IsExpressFit";
        public const string InsituRequested = "InsituRequested";
        public const string InsituDone = "InsituDone";
        public const string InsituNotPerformed = "InsituNotPerformed";
        public const string ExpressFitProcess = "ExpressFitProcess";
        public const string LegacyExitConditions = "LegacyExitConditions";
        public const string InsituCancelled = "InsituCancelled";
        /// <summary>
        /// LeftSerialNumber and RightSerialNumber are also identical to the LegacyArgument keys of
        /// the same names.
        /// </summary>
        public const string LeftSerialNumber = "LeftSerialNumber";
        public const string RightSerialNumber = "RightSerialNumber";
        public const string SessionActiveProductSideBeforeConnect = "SessionActiveProductSideBeforeConnect";
        public const string LegacySavePerformed = "LegacySavePerformed";
        public const string ShouldReloadFromHost = "ShouldReloadFromHost";
        public const string ShutdownRequested = "ShutdownRequested";
        public const string AccessoriesRequested = "AccessoriesRequested";
        public const string StartFromLaunchPad = "StartFromLaunchPad";
        public const string LaunchedFromStandAlone = "LaunchedFromStandAlone";
        public const string LaunchedFromNoah = "LaunchedFromNoah";
        public const string NavigateToTimeLine = "NavigateToTimeLine";
        public const string ShutDownCancelled = "ShutDownCancelled";
        public const string IsInstrumentsChange = "IsInstrumentsChange";
        public const string IsTransparentLaunch = "IsTransparentLaunch";
        public const string IsFirstFitNavigationDone = "IsFirstFitNavigationDone";
        public const string ExitOptions = "ExitOptions";
        public const string StandAloneSessionTick = "StandAloneSessionTick";
        public const string JALLERIXStarted = "JALLERIXStarted";
        public const string FsNotify = "FsNotify";
        /// <summary>
        /// WebUpdateState sets this to true before it raises the Ready event.
        /// </summary>
        public const string LaunchedForWebUpdate = "LaunchedForWebUpdate";
        public const string JALLERIX_SA_EXIT_REQUESTED = "JALLERIX_SA_EXIT_REQUESTED";
        public const string InitializeFittingFromSessionSide = "InitializeFittingFromSessionSide";
        /// <summary>
        /// This differs in case from the command line argument name peerId in LaunchArguments, so
        /// the two are distinct strings under ordinal comparison.
        /// </summary>
        public const string PeerId = "PeerId";
        public const string StandAlonePatientInfo = "StandAlonePatientInfo";
        public const string IsNoPatientLaunch = "IsNoPatientLaunch";
        public const string HostExitWithoutPatient = "HostExitWithoutPatient";
        public const string ShowSavePrompt = "ShowSavePrompt";
        public const string FetchRfusMarket = "FetchRfusMarket";
        public const string HasBeenBroughtToFront = "HasBeenBroughtToFront";

        #endregion Public Fields
    }
}
