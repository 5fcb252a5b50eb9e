namespace CyveZo.Talrelio
{
    /// <summary>
    /// Contains all known preference keys
    /// </summary>
    public class TalrelioPreferenceKeys
        {
        /// <summary>
        /// ID of the preference to control the start screen option. 
        /// </summary>
        public const string StartScreenNew = "StartScrn_NewFitting";

        /// <summary>
        /// ID of the preference to control the start screen option. 
        /// </summary>
        public const string StartScreenTune = "StartScrn_FineTune";

        /// <summary>
        /// ID of the preference to control mute behavior. 
        /// </summary>
        public const string MuteHIWhenFitting = "MuteHIWhenFitting";

        /// <summary>
        /// ID of the preference that specifies what toggles gain. 
        /// </summary>
        public const string GainToggle = "GainToggle";

        /// <summary>
        /// ID of the preference that specifies the toggle increment in dBs. 
        /// </summary>
        public const string GainToggleIncrement = "GainToggleIncrementInDB";

        /// <summary>
        /// ID of the preference to control auto relate initial save option. 
        /// </summary>
        public const string AutorelateSaveOption = "AutorelateSaveOption";

        /// <summary>
        /// ID of the preference to control ADL with fitting option. 
        /// </summary>
        public const string ShowADLAfterRead = "ShowADLAfterRead";

        /// <summary>
        /// ID of the preference to control the show ADL option. 
        /// </summary>
        public const string ADLView = "ADLView";

        /// <summary>
        /// ID of the preference to control the show frequent environments option. 
        /// </summary>
        public const string ShowFrequentEnvironments = "ShowFrequentEnvironments";

        /// <summary>
        /// ID of the preference for the first environment. 
        /// </summary>
        public const string FrequentEnvironments1 = "FrequentEnvironments1";

        /// <summary>
        /// ID of the preference for the second environment. 
        /// </summary>
        public const string FrequentEnvironments2 = "FrequentEnvironments2";

        /// <summary>
        /// ID of the preference for the third environment. 
        /// </summary>
        public const string FrequentEnvironments3 = "FrequentEnvironments3";

        /// <summary>
        /// ID of the preference for the forth environment. 
        /// </summary>
        public const string FrequentEnvironments4 = "FrequentEnvironments4";
             
        /// <summary>
        /// ID of the preference for the clinic name. 
        /// </summary>
        public const string ClinicName = "ClinicName";

        /// <summary>
        /// ID of the preference for the clinic address. 
        /// </summary>
        public const string ClinicAddress = "ClinicAddress";

        /// <summary>
        /// ID of the preference for the clinic phone. 
        /// </summary>
        public const string ClinicPhone = "ClinicPhone";

        /// <summary>
        /// ID of the preference for the clinic logo. 
        /// </summary>
        public const string ClinicLogo = "ClinicLogo";

        /// <summary>
        /// ID of the preference that species whether or not to enable web updates. 
        /// </summary>
        public const string EnableWebUpdates = "EnableWebUpdates";

        /// <summary>
        /// ID of the preference that specifies whether updates are on a schedule. 
        /// </summary>
        public const string UpdatesCheckOnSchedule = "UpdatesCheckOnSchedule";

        /// <summary>
        /// ID of the preference that specifies whether udpates should be downloaded autmatically. 
        /// </summary>
        public const string UpdatesDownloadAutomatically = "UpdatesDownloadAutomatically";

        /// <summary>
        /// ID of the preference that specifies the udpates frequency. 
        /// </summary>
        public const string UpdatesFrequency = "UpdatesFrequency";

        /// <summary>
        /// ID of the preference that specifies the next reminder date for updates. 
        /// </summary>
        public const string UpdatesReminderDate = "UpdatesReminderDate";

        /// <summary>
        /// ID of the preference that specifies the next time to check for updates on schedule. 
        /// </summary>
        public const string UpdatesNextCheckDate = "UpdatesNextCheckDate";

        /// <summary>
        /// ID of the preference that specifies the Gain Unit 
        /// </summary>
        public const string Specs = "SpecType";

        /// <summary>
        /// Prevents the user from inadvertantly loading the main page over and over.
        /// </summary>
        public const string NavigatingToFitting = "NavigatingToFitting";

        /// <summary>
        /// ID of the preference to show the menus to apply surround sound test settings.
        /// </summary>
        public const string ShowSurroundSound = "ShowSurroundSound";

        /// <summary>
        /// ID of the preference that specifies if the eCademy menu is visible.
        /// </summary>
        public const string ShoweCademyMenu = "ShoweCademyMenu";

        /// <summary>
        /// ID of the preference that specifies if the eCommerce menu is visible.
        /// </summary>
        public const string ShoweCommerceMenu = "ShoweCommerceMenu";

        /// <summary>
        /// ID of the preference to Show the web brand URL in the browser preferences dialog.
        /// </summary>
        public const string ShowWebBrandURLPref = "ShowWebBrandURLPref";

        /// <summary>
        /// ID of the preference that specifies complex script support.
        /// </summary>
        public const string IsRightToLeftSupported = "IsRightToLeftSupported";

        /// <summary>
        /// ID of the preference to control UI Language. 
        /// </summary>
        public const string Language = "Language";

        /// <summary>
        /// ID of the preference to control DPR (Coupler Type). 
        /// </summary>
        public const string CouplerType = "CouplerType";

        /// <summary>
        /// ID of the preference to control DPR (Stimulus). 
        /// </summary>
        public const string StimulusType = "StimulusType";

        /// <summary>
        /// ID of the preference to control if the cable guide menu option is displayed.
        /// </summary>
        public const string ShowCableGuideMenu = "ShowCableGuideMenu";

        /// <summary>
        /// ID of the preference to control if cable guides are read as PDF.
        /// </summary>
        public const string CableGuidesAsPDF = "CableGuidesAsPDF";

        /// <summary>
        /// ID of the preference to control if the brand website appears under the help menu.
        /// </summary>
        public const string ShowBrandWebsiteMenu = "ShowBrandWebsiteMenu";

        /// <summary>
        /// ID of the preference to control if the pediatric fitting rules appear under custom fitting.
        /// </summary>
        public const string ShowPediatricFittingRules = "ShowPediatricFittingRules";

        /// <summary>
        /// ID of the preference to control disable tsg on specific program.
        /// </summary>
        public const string DisableTSGOnProgram = "DisableTSGOnProgram";

        /// <summary>
        /// Program 1.
        /// </summary>
        public const string P1 = "P1";

        /// <summary>
        /// Program 2
        /// </summary>
        public const string P2 = "P2";

        /// <summary>
        /// Program 3
        /// </summary>
        public const string P3 = "P3";

        /// <summary>
        /// Program 4
        /// </summary>
        public const string P4 = "P4";
    }
}
