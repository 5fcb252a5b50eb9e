/*
 * Defines the string keys for user preferences and, in separate classes, the strings those
 * preferences can hold, including fitting-rule codes, gain toggle levels, tone lengths and speech
 * test choices. Keys and values are compared as text, so a value is only meaningful under the key
 * it is stored with. The same text appears in more than one place, such as 'None' twice in
 * PreferenceValueIDs and 'Prompt' in both PreferenceValueIDs and BassPreferenceValues.
 */
namespace CyveZo.Fuse.Common
{
    public class PreferenceIDs
    {
        public const string SpeechTestPreference = "SpeechTestPreference";
        public const string ExperienceLevel = "ExperienceLevel";
        public const string CounselingToolRegPath = "CounselingToolRegPath";
        /// <summary>
        /// Several keys differ from their constant names: BinaryPath is stored as 'BinPath',
        /// MainPicturePath as 'MainPicturesPath', WirelessTestToolPath as 'AirLinkTestToolPath' and
        /// Specs as 'SpecType'; go by the string.
        /// </summary>
        public const string BinaryPath = "BinPath";
        public const string MainPicturePath = "MainPicturesPath";
        public const string OverlayPicturePath = "OverlayPicturePath";
        /// <summary>
        /// The Wireless, SpeedLink and HiproUSB keys end in ':0' while NoahLink and Hipro do not;
        /// the suffix is part of the key and must be kept when reading or writing.
        /// </summary>
        public const string Wireless = "FittingDongle:0";
        public const string ShowADLAfterRead = "ShowADLAfterRead";
        public const string ShowADLObservations = "ShowADLObservations";
        public const string ShowADLDemoData = "ShowADLDemoData";
        public const string SpeedLink = "SpeedLink:0";
        public const string NoahLink = "NoahLink";
        public const string Hipro = "Hipro";
        public const string HiproUSB = "Hipro:0";
        public const string ShowPHHA = "ShowPHHA";
        public const string Lifestyle = "Lifestyle";
        public const string LifestyleWithPHHA = "LifestyleWithPHHA";
        public const string HIExperience = "HIExperience";
        public const string TypeOfCircuit = "TypeOfCircuit";
        public const string FrequentEnvironments = "FrequentEnvironments";
        public const string FrequentEnvironments1 = "FrequentEnvironments1";
        public const string FrequentEnvironments2 = "FrequentEnvironments2";
        public const string FrequentEnvironments3 = "FrequentEnvironments3";
        public const string FrequentEnvironments4 = "FrequentEnvironments4";
        public const string WirelessTestToolPath = "AirLinkTestToolPath";
        public const string SpeedLinkTestToolPath = "SpeedLinkTestToolPath";
        public const string HostFittingTimestamp = "HostFittingTimestamp";
        public const string Specs = "SpecType";
        public const string ShowInSituKeyboardShortCuts = "ShowInSituKeyboardShortCuts";
        /// <summary>
        /// The four FittingRule members hold digits rather than a name, '2', '5', '6' and '7';
        /// compare them as strings, since '5' and '05' are different text.
        /// </summary>
        public const string FittingRuleNAL_NL1 = "2";
        public const string FittingRuleNAL_NL2 = "5";
        public const string FittingRuleDSLV5Ped = "6";
        public const string FittingRuleDSLV5Adult = "7";
        public const string RecalculateAllPrograms = "RecalculateAllPrograms";
        public const string AuricalPlusLeftCalibrationFile = "AuricalPlusLeftCalFile";
        public const string AuricalPlusRightCalibrationFile = "AuricalPlusRightCalFile";
        public const string AuricalFreeFitWizardConfigFile = "AuricalFreeFitWizardConfigFile";
        public const string BinauralCorrectAllRules = "BinauralCorrectAllRules";
        public const string PreferFitting = "PreferFitting";
        public const string InSituToneType = "InSituToneType";
        public const string IsAlrezaCounselingToolUsed = "IsAlrezaCounselingToolUsed";
        public const string InSituToneLength = "InSituToneLength";
        public const string IsJournalSubjectEditable = "IsJournalSubjectEditable";
        public const string DefaultDelayAnimation = "DefaultDelayAnimation";
        public const string SupportThreeGainHandles = "SupportThreeGainHandles";
        public const string LeftGainToggle = "LeftGainToggle";
        public const string RightGainToggle = "RightGainToggle";
    }

    /// <summary>
    /// None and HIExperienceNone both hold 'None', so a stored 'None' cannot tell which constant
    /// wrote it.
    /// </summary>
    public class PreferenceValueIDs
    {
        public const string DAIPlusM = "DAIPlusM";
        public const string DAI = "DAI";
        public const string Default = "Default";
        public const string FOG = "FOG";
        public const string TFOG = "TFOG";
        public const string RefANSI = "RefANSI";
        public const string TRefANSI = "TRefANSI";
        public const string RefIEC = "RefIEC";
        public const string TRefIEC = "TRefIEC";
        public const string None = "None";
        public const string Basic = "Basic";
        public const string Concert = "Concert";
        public const string Prompt = "Prompt";
        public const string Yes = "Yes";
        public const string No = "No";
        public const string PureTone = "PureTone";
        public const string WarbleTone = "WarbleTone";
        public const string Manual = "Manual";
        /// <summary>
        /// Tone lengths are text such as '1.5sec'; turning one into a duration means removing the
        /// trailing 'sec' and parsing the number with '.' as the decimal separator.
        /// </summary>
        public const string OneSec = "1sec";
        public const string OnePointFiveSec = "1.5sec";
        public const string TwoSec = "2sec";
        public const string ThreeSec = "3sec";
        /// <summary>
        /// HIExperienceExperienced is stored as 'AllWakingHours', not as its own name.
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
        public const string GainToggleMax = "MaxNumber";
        public const string GainToggleMid = "MidNumber";
        public const string GainToggleMin = "MinNumber";
        public const string TelecoilPhone = "TelecoilPhone";
        public const string TelecoilLoopMPlusT = "TelecoilLoopMPlusT";
    }

    public class PreferFittingPreferenceValues
    {
        public const string TwoPowerBands_5080 = "TwoPowerBands_5080";
        public const string ThreePowerBands_506580 = "ThreePowerBands_506580";
    }

    public class BassPreferenceValues
    {
        public const string P1AsNaturalDirectionality = "P1AsNaturalDirectionality";
        public const string P1AsBasic = "P1AsBasic";
        /// <summary>
        /// 'Prompt' here equals PreferenceValueIDs.Prompt, so either constant matches the same
        /// stored value.
        /// </summary>
        public const string Prompt = "Prompt";
    }


    public class SpeechTestPreferenceValues
    {
        public const string SNR = "SNR";
        public const string WRN = "WRN";
    }
}
