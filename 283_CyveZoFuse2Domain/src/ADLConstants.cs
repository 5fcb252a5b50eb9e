namespace CyveZo.Fuse2.Domain
{
    /// <summary>
    /// Numeric keys of usage-logging observation statements; the trailing comments record the key
    /// text, number and description each one maps to.
    /// </summary>
    public static class ADLObservationStringKey
    {   
        public const int MoreBoots_ThanExpected = 1904; // Boot_Count$1904$More Boots ThanExpected
        public const int NumberOf_PresetSwitches = 1905; // PreSwitchCount$1905$Number of Preset Switches
        /// <summary>
        /// Left and right regular use share 1902, so the two cannot be told apart by key alone.
        /// </summary>
        public const int UsedHIRightRegularly = 1902;   // RightBootCount$1902$Used HIRightRegularly
        public const int UsedHILeftRegularly = 1902;    // LeftBootCount$1902$Used HI Left Regularly
        public const int NumberOfBoots = 1901;          // Boot_Count$1901$-Ignore-[NumberOfBoots / TotalWearTime]

        public const int Quiet_Environments = 1903; // Boot_Count$1903$Quiet Environments

        public const int Noisy_Environments = 1900; // NoisyEnvironments$1900$Noisy Environments

        // MDS - ADL - Hearing Instruments Not Used 
        public const int HINotUsedForADLANotResetMoreThan6Days = 1913; // Observation Statement: 'Pt has not used the device for at least one waking day since last visit'
        /// <summary>
        /// Together with 1913 this splits not-used observations by whether the span is under or
        /// over six days.
        /// </summary>
        public const int HINotUsedForADLANotResetLessThan6Days = 1914; // Observation Statement: 'Pt has not used the device for at least one waking day and less than 6 days since last visit'
        public const int HIInSatisfyLessThanPredicted = 1915; // Observation Statement: 'The patient was wearing hearing instruments in Satisfy mode less than predicted'
        public const int HIInSatisfyMoreThanPredicted = 1916; // Observation Statement: 'The patient was wearing hearing instruments in Satisfy mode more than predicted'

        public const int UsedMostlyHIRightAndNotOpen = 1909; // I-Way_Used_CIC_Preset$1909$Pt mostly Right and Not Open
        public const int UsedMostlyHIRightAndOpen = 1908; // I-Way_Used_Open_Domes_Preset$1908$Pt mostly Right and Open
        public const int UsedMostlyHILeftAndOpen = 1910; // I-Way_Used_Open_Domes_Preset$1910$Pt mostly Left and Open
        public const int UsedMostlyHILeftAndNotOpen = 1911; // I-Way_Used_CIC_Preset$1911$Pt mostly Left and Not Open
        public const int ListeningEnv = 1918; // Observation Statement: 'Listening Environment'
        public const int SpeechEnv = 1917; // Observation Statement: 'Speech Environment'


        public const int PatientDoesNotUseProgramTelecoil = 1940;
        public const int PatientDoesNotUseProgramNotTelecoil = 1944; // Fuse2.Domain.ObservationStatement: '[PatientName] does not use Program [ObservationStatementProgramNumbers]'
        public const int PatientDoesNotUseProgramNotSSActiveNotTelcoil = 1948; // Fuse2.Domain.ObservationStatement: '[PatientName] does not use Program [ObservationStatementProgramNumbers]'

        /// <summary>
        /// Side keys sit in a separate 92xx range from the 19xx observation keys.
        /// </summary>
        public const int LeftSide = 9224;
        public const int RightSide = 9225;
        public const int BothSides = 9226;
    }

    /// <summary>
    /// Shared settings and numeric constants for usage logging.
    /// </summary>
    public static class ADLConstants
    {
        /// <summary>
        /// Settings key deciding whether logged data is kept.
        /// </summary>
        public const string PersistData = "DataLogging.PersistData";

        /// <summary>
        /// Added to ids to place them in a separate range; 1905 becomes 101905.
        /// </summary>
        public const int ID_Offset = 100000;

        /// <summary>
        /// Hours treated as one waking day when converting usage time to days.
        /// </summary>
        public const int HoursPerDay = 14;
    }
}
