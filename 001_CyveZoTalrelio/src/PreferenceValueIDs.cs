namespace CyveZo.Talrelio
{
    /// <summary>
    /// Contains all known preference enumerations
    /// </summary>
    public class PreferenceValueIDs
    {
        /// <summary>
        /// ID of the preference value that refers to ADLView Show 
        /// </summary>
        public const string ADLViewShow = "Show";

        /// <summary>
        /// ID of the preference value that refers to ADLView Hide
        /// </summary>
        public const string ADLViewHide = "Hide";

        /// <summary>
        /// ID of the AutoRelate Prompt preference
        /// </summary>
        public const string AutorelatePrompt = "Prompt";

        /// <summary>
        /// ID of the AutoRelate Yes prefernce.
        /// </summary>
        public const string AutorelateYes = "Yes";

        /// <summary>
        /// ID of the AutoRelate No prefernce.
        /// </summary>
        public const string AutorelateNo = "No";

        /// <summary>
        /// ID of the preference value that refers to Gain Toggle By Max Number
        /// </summary>
        public const string GainToggleMax = "MaxNumber";

        /// <summary>
        /// ID of the preference value that refers to Gain Toggle By Min Number
        /// </summary>
        public const string GainToggleMin = "MinNumber";

        /// <summary>
        /// ID of the preference value that refers to the option to MapP1ToNaturalDirectionality
        /// </summary>
        public const string BassP1ToNaturalDirectionality = "P1AsNaturalDirectionality";

        /// <summary>
        /// ID of the preference value that refers to the option defer to the user of which program to map to the b button in bass
        /// </summary>
        public const string BassPrompt = "Prompt";
        
        /// <summary>
        /// ID of the preference value that refers to the option not to map a program to the b button in bass
        /// </summary>
        public const string None = "None";

        /// <summary>
        /// ID of the preference value that refers to the option to map P1 to the basic program
        /// </summary>
        public const string BassP1Basic = "P1AsBasic";

        /// <summary>
        /// ID of the preference value that refers to One Week
        /// </summary>
        public const string OneWeek = "OneWeek";
        
        /// <summary>
        /// ID of the preference value that refers to Two Weeks
        /// </summary>
        public const string TwoWeeks = "TwoWeeks";

        /// <summary>
        /// ID of the preference value that refers to Three Weeks
        /// </summary>
        public const string ThreeWeeks = "ThreeWeeks";

        /// <summary>
        /// ID of the preference value that refers to Four Weeks
        /// </summary>
        public const string FourWeeks = "FourWeeks";

        /// <summary>
        /// ID of the preference value that refers to Never
        /// </summary>
        public const string Never = "Never";

        /// <summary>
        /// ID of the preference value for Ansi specifications
        /// </summary>
        public const string SpecAnsi = "ANSI";

        /// <summary>
        /// ID of the preference value for IEC 0 specifications
        /// </summary>
        public const string SpecIEC0 = "IEC118_0";
        
        /// <summary>
        /// ID of the preference value for IEC 7 specifications
        /// </summary>
        public const string SpecIEC7 = "IEC118_7";

        /// <summary>
        /// ID of the preference value for JIS specifications
        /// </summary>
        public const string SpecJIS = "JIS";

        /// <summary>
        /// ID of the preference value to always connect when starting the application without user intervention.
        /// </summary>
        public const string AlwaysConnectId = "ConnectHI";

        /// <summary>
        /// ID of the preference value to always simulate when starting the application without user intervention.
        /// </summary>
        public const string AlwaysSimulateId = "SimulationMode";

        /// <summary>
        /// ID of the preference value to always connect when starting the application without user intervention.
        /// </summary>
        public const string Yes = "Yes";

        /// <summary>
        /// ID of the twin mic configuration in DAI plus mic mode.
        /// </summary>
        public const string DAIPlusM = "DAIPlusM";

        /// <summary>
        /// ID of the twin mic configuration in DAI mic mode.
        /// </summary>
        public const string DAI = "DAI";

        /// <summary>
        /// ID of the couple link preferences default where each program couples to different side.
        /// </summary>
        public const string Default = "Default";

        /// <summary>
        /// ID of the preference value to link programs bilaterally.
        /// </summary>
        public const string Bilateral = "Bilateral";

        /// <summary>
        /// ID of the preference value to link programs unilaterally.
        /// </summary>
        public const string Unilateral = "Unilateral";
    }
}
