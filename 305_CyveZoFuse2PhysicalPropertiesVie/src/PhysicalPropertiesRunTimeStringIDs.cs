namespace CyveZo.Fuse2.PhysicalProperties.ViewModels
{
    /// <summary>
    /// static string enumeration repository
    /// </summary>
    public static class PhysicalPropertiesRunTimeStringIDs
    {
        /// <summary>
        /// Represents the Physical Properties Ear Canal Acoustics dialog Full Screen title
        /// </summary>
        public const string FullScreenTitle = "3052";

        /// <summary>
        /// Represents the Physical Properties Ear Canal Acoustics dialog title
        /// </summary>
        public const string Title = "3052";

        /// <summary>
        /// Represents the Physical Properties Ear Canal Acoustics dialog message - (Interconnect Values Only) 
        /// </summary>
        public const string Message = "2916";

        /// <summary>
        /// Represents the Physical Properties Ear Canal Acoustics dialog Right Ear button - (Interconnect Values Only)
        /// </summary>
        public const string RightEar = "2913";

        /// <summary>
        /// Represents the Physical Properties Ear Canal Acoustics dialog Left Ear - (Interconnect Values Only) 
        /// </summary>
        public const string LeftEar = "2914";

        /// <summary>
        /// Represents the Physical Properties Ear Canal Acoustics dialog Copy button - (Interconnect Values Only)
        /// </summary>
        public const string Copy = "2915";

        /// <summary>
        /// Represents the Dialog OK button
        /// </summary>
        public const string OK = "2197";

        /// <summary>
        /// Represents the Dialog CANCEL button
        /// </summary>
        public const string Cancel = "2190";

        /// <summary>
        /// Represents the Physical Properties information text
        /// </summary>
        public const string PhysicalPropertiesInfo = "8730";

        /// <summary>
        /// Represents the Physical Properties left instrument text
        /// </summary>
        public const string LeftInstrument = "3761";

        /// <summary>
        /// Represents the Physical Properties right ear instrument text
        /// </summary>
        public const string RightInstrument = "3760";

        /// <summary>
        /// Represents the Physical Properties Save button
        /// </summary>
        public const string SAVE = "2184";

        /// <summary>
        /// Represents the calibrate DFS button
        /// </summary>
        public const string CALIBRATE_DFS = "2957";

        /// <summary>
        /// Represents the physical properties No right instrument title
        /// </summary>
        public const string NoRightInstrument = "9531";

        /// <summary>
        /// Represents the physical properties No left instrument title
        /// </summary>
        public const string NoLeftInstrument = "9532";

        /// <summary>
        /// Represents the physical properties RightCopyToolTip
        /// </summary>
        public const string RightCopyToolTip = "9658";

        /// <summary>
        /// Represents the physical properties LeftCopyToolTip
        /// </summary>
        public const string LeftCopyToolTip = "9659";

        /// <summary>
        /// Represents the physical properties SaveChangesMessage
        /// </summary>
        public const string SaveChanges = "9680";

        /// <summary>
        /// Represents the RECONFIGURE
        /// </summary>
        public const string RECONFIGURE = "9692";

        /// <summary>
        /// Represents the back
        /// </summary>
        public const string Back = "7617";

        /// <summary>
        /// Represents the continue
        /// </summary>
        public const string Continue = "7616";

   
        /// <summary>
        /// Represents the Physical Properties Freq - (Interconnect Values Only)
        /// </summary>
        public const string FrequencyTitle = "2836";

        /// <summary>
        /// Represents the Physical Properties dB - (Interconnect Values Only)
        /// </summary>
        public const string DecibleTitle = "9893";


        /// <summary>
        /// Represents the reconfigure tool tip
        /// </summary>
        public const string ReconfigureToolTip = "10545";

        /// <summary>
        /// Represents the Physical Properties Message in MaRIE.
        /// </summary>
        public const string CalibrationRequiredForMaRIEMessage = "10455";

        /// <summary>
        /// Represents the Physical Properties Title in MaRIE dialog.
        /// </summary>
        public const string CalibrRequiredMaRIETitle = "10485";




        /// <summary>
        /// ChangeTechnologyLevel
        /// </summary>
        public const string ChangeTechnologyLevel = "11281";
    }
}
