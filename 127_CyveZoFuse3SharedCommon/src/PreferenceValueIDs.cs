/*
 * Declares option value strings as compile-time constants. Every value is text, including the ones
 * that look numeric, so comparisons are string comparisons and '60' never equals the integer 60.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public static class PreferenceValueIDs
    {
        public const string ADL = "ADL";
        public const string DAIPlusM = "DAIPlusM";
        public const string DAI = "DAI";
        public const string Default = "Default";

        public const string FOG = "FOG";
        /// <summary>
        /// Each of FOG, RefANSI and RefIEC has a twin with a leading T, and each twin is a separate
        /// value.
        /// </summary>
        public const string TFOG = "TFOG";
        public const string RefANSI = "RefANSI";
        public const string TRefANSI = "TRefANSI";
        public const string RefIEC = "RefIEC";
        public const string TRefIEC = "TRefIEC";
        

        /// <summary>
        /// None and HIExperienceNone below both hold 'None', so a stored 'None' cannot show which
        /// constant produced it.
        /// </summary>
        public const string None = "None";

        public const string Basic = "Basic";
        public const string Concert = "Concert";
        public const string Prompt = "Prompt";
        public const string Yes = "Yes";


        //Audiogram stimulus type  

        public const string Speech = "Speech";
        public const string PureTone = "PureTone";
        public const string WarbleTone = "WarbleTone";


        public const string Manual = "Manual";

        /// <summary>
        /// These durations are text with a 'sec' suffix, and one holds a decimal point, so they do
        /// not parse as numbers as they stand.
        /// </summary>
        public const string OneSec = "1sec";
        public const string OnePointFiveSec = "1.5sec";
        public const string TwoSec = "2sec";
        public const string ThreeSec = "3sec";

        /// <summary>
        /// HIExperienceExperienced maps to 'AllWakingHours', not to a word from its own name.
        /// </summary>
        public const string HIExperienceExperienced = "AllWakingHours";
        public const string HIExperienceNone = "None";
        public const string HIExperiencePartOfEveryDay = "PartOfEveryDay";

        public const string ExperienceLevelExpNonLinear = "ExperienceNonLinear";
        public const string ExperienceLevelExpLinear = "ExperienceLinear";
        public const string ExperienceLevelFirstTimeUser = "FirstTimeUser";
        public const string ExperienceLevelComfortUser = "ComfortUser";
        
        public const string CircuitTypeNonLinear = "NonLinear";
        public const string CircuitTypeLinear = "Linear";
        public const string CircuitTypeDoNotKnow = "DoNotKnow";
        
        public const string Other = "Other";

        //Gain toggle
        public const string GainToggleMax = "MaxNumber";
        public const string GainToggleMid = "MidNumber";
        public const string GainToggleMin = "MinNumber";

        //Telecoil instr and loudness
        public const string TelecoilPhone = "TelecoilPhone";
        public const string TelecoilLoopMPlusT = "TelecoilLoopMPlusT";

        // CloudDataUpdate Frequency
        public const string OneWeek = "OneWeek";
        public const string TwoWeeks = "TwoWeeks";
        public const string ThreeWeeks = "ThreeWeeks";
        public const string FourWeeks = "FourWeeks";
        public const string Never = "Never";

        // Compression Speed
        public const string Sixty = "60";
        /// <summary>
        /// Sixty to HundredTen are numeric text in steps of ten, from 60 to 110.
        /// </summary>
        public const string Seventy = "70";
        public const string Eighty = "80";
        public const string Ninety = "90";
        public const string OneHundred = "100";
        public const string HundredTen = "110";

        // Fitting Workflow Switches
        public const string FitScreen = "Fit";
        /// <summary>
        /// PatientInformation holds 'Start' and FitScreen holds 'Fit', so neither value matches its
        /// identifier.
        /// </summary>
        public const string PatientInformation = "Start";

        //fitting rule
        public const string FittingRuleNAL_NL1 = "2";
        /// <summary>
        /// The fitting-rule codes are digit strings with gaps (2, 5, 6, 7), so they cannot be
        /// treated as a contiguous range.
        /// </summary>
        public const string FittingRuleNAL_NL2 = "5";
        public const string FittingRuleDSLV5Adult = "6";
        public const string FittingRuleDSLV5Ped = "7";
        //End fitting rule

        public const string SimulationMode = "SimulationMode";
        public const string ConnectHI = "ConnectHI";

        //Bimodal Binaural
        public const string PromptEachTime = "PromptEachTime";

        //Empty
        public const string Empty = "Empty";

    }
}
