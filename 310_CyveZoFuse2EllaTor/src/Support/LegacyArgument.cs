namespace CyveZo.Fuse2.EllaTor.Support
{
    /// <summary>
    /// Legacy argument constants.
    /// </summary>
    /// <remarks>
    /// Not mentioned fields are list below also to tell us where their values are coming from.
    /// jtag: -notserial -noah -notfit -notitc -notits2 {USEREMAIL} {PATIENTID} {SESSIONID} {RSRID} {PRODUCTS} {SSTABLE} {LASTSESSION} {USERNAME} {SessionSimulate=false}
    /// Format is:
    /// Legace;nnn=vvvvv;nnn=vvvvv;nn=vvvv;.....
    /// </remarks>
    public static class LegacyArgument
    {
        #region Public Fields

        /// <summary>
        /// Every legacy argument string starts with this prefix, followed by name=value pairs split
        /// by ArgDelimiter.
        /// </summary>
        public const string ArgsPrefix = "Legacy;";


        /// <summary>
        /// Key for '{server:port}' of the server (Host).
        /// </summary>
        public const string Host = "";

        /// <summary>
        /// Key for '{byte Id}' of the Patient.
        /// </summary>
        public const string PatientID = "PatientID";


        /// <summary>
        /// Key for '{string communInterface}'.
        /// </summary>
        public const string CommInterface = "comm";

        /// <summary>
        /// Key for '{bool isExpressFit}'.
        /// </summary>
        public const string IsExpressFit = "IsExpressFit";

        /// <summary>
        /// Key for '{DateTime FittingDate}'. The date of the fitting in the form YYYYMMDDHHMMSS where the time part is in 24 hour format.
        /// </summary>
        public const string FittingDate = "FittingDate";

        /// <summary>
        /// Key for '{ConnectionMode = 'connect'|'simulate'|'disconnect'}'
        /// </summary>
        public const string ConnectionMode = "";

        /// <summary>
        /// Value for 'connected' in ConnectionMode.
        /// </summary>
        public const string Connect = "Connect";

        /// <summary>
        /// Value for 'Simulate' in ConnectionMode.
        /// </summary>
        public const string Simulate = "Simulate";

        #endregion Public Fields

        #region Public Fields - jtag

        // Group delimeters
        public const string ArgDelimiter = ";";

        // Value Delimiter
        public const string ValueDelimiter = "=";

        // What should I start from
        public const string Noah = "-noah"; // IsLaunchedFromLegacyNoah
        /// <summary>
        /// Unlike Noah and StandAlone, this is a key for a name=value pair, not a dash switch.
        /// </summary>
        public const string NoahLaunchActionID = "NoahLaunchActionID";
        /// <summary>
        /// A dash switch, matched as a whole token rather than as a key.
        /// </summary>
        public const string StandAlone = "-sa";

        /// <summary>
        /// Window Handle.
        /// </summary>
        public const string CyveZoWindowHandle = "CyveZoWindowHandle";
        /// <summary>
        /// These keys share their spelling with the matching SystemParameter keys, so one string
        /// can serve both.
        /// </summary>
        public const string Products = "Products";
        public const string LeftSerialNumber = "LeftSerialNumber";
        public const string RightSerialNumber = "RightSerialNumber";
        public const string MainJALLERIX = "MainJALLERIX";
        #endregion Public Fields - jtag
    }
}
