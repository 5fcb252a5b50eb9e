/*
 * Declares public string constants only, with no state or methods, grouped under comment headers
 * by area. Code that uses a constant receives its text value, not the identifier. In many entries
 * the two differ in spelling, casing, number or wording, so a key seen in stored data must be
 * searched for by its value. These are const fields, so C# copies each value into every calling
 * assembly at compile time; a changed value reaches a caller only once that caller is rebuilt.
 * Most values are plain words, four end in ':0', and two are relative paths.
 */
using System;

namespace CyveZo.Fuse3.Shared.Common
{
    /// <summary>
    /// Holds the string IDs for preference options
    /// </summary>
    public static class PreferenceIDs
    {
        // General Preferences
        public const string ShowADLObservations = "ShowADLObservations";
        /// <summary>
        /// ShowADLAfterRead and ShowADLDemoData share the ShowADL prefix with ShowADLObservations
        /// above but are separate keys with their own text.
        /// </summary>
        public const string ShowADLAfterRead = "ShowADLAfterRead";
        public const string ShowADLDemoData = "ShowADLDemoData";

        public const string ShowAudiogramPhonemes = "ShowAudiogramPhonemes";
        
        public const string ClinicName = "ClinicName";
        public const string ClinicAddress = "ClinicAddress";
        public const string ClinicPhone = "ClinicPhone";
        public const string ClinicLogo = "ClinicLogo";

        // Communications Preferences
        public const string CommDevices = "CommDevices";
        /// <summary>
        /// Hipro and HiproUSB differ only by the ':0' suffix, so an exact string match tells them
        /// apart while a match on the prefix 'Hipro' alone does not.
        /// </summary>
        public const string Hipro = "Hipro";
        public const string HiproUSB = "Hipro:0";
        /// <summary>
        /// NoahLink has no ':0' suffix, unlike the other three device keys around it.
        /// </summary>
        public const string NoahLink = "NoahLink";
        public const string SpeedLink = "SpeedLink:0";
        /// <summary>
        /// The identifier says Wireless, but the key text is 'FittingDongle:0'; searches in stored
        /// data must use that text.
        /// </summary>
        public const string Wireless = "FittingDongle:0";
        public const string WebLink = "WebLink:0";
        /// <summary>
        /// This key writes 'Noahlink' with a lower-case l, unlike the NoahLink key above, so a
        /// case-sensitive comparison treats the two spellings as different words.
        /// </summary>
        public const string ShowNoahlinkWireless = "ShowNoahlinkWireless";
        public const string ShowCommDevicesTestButton = "ShowCommDevicesTestButton";

        //        Settings Fitting
        public const string ShowMenuStyleCustom = "ShowMenuStyleCustom";
        /// <summary>
        /// The ShowMenuStyle and ShowMenuOther keys are six separate entries, and each value equals
        /// its identifier.
        /// </summary>
        public const string ShowMenuStyleRIE = "ShowMenuStyleRIE";
        public const string ShowMenuStyleMIH = "ShowMenuStyleMIH";
        public const string ShowMenuOtherE2E = "ShowMenuOtherE2E";
        public const string ShowMenuOtherMFI = "ShowMenuOtherMFI";
        public const string ShowMenuOtherWireless = "ShowMenuOtherWireless";
        public const string IsAlrezaCounselingToolUsed = "IsAlrezaCounselingToolUsed";
        //        Fitting
        public const string CouplerType = "CouplerType";

        // Database Conversion Settings
        public const string MigrateToSQLite = "MigrateToSQLite";
        /// <summary>
        /// The text of MigrateToSQLiteSAVersion begins with the full text of MigrateToSQLite, but
        /// the two are distinct keys, so only an exact match separates them.
        /// </summary>
        public const string MigrateToSQLiteSAVersion = "MigrateToSQLiteSAVersion"; 
       
        public const string CurrentnHLtoEHL = "CurrentnHLtoEHL";
        //Checkboxes
        public const string AudiogramTransducer = "Transducer";
        public const string AudiometricMeasurement = "AudiometricMeasurement";
        public const string MeasurementMethod = "MeasurementMethod";
        public const string RecdTransducer = "RecdTransducer";
        public const string ReugTransducer = "ReugTransducer";
        public const string UseLectureEnvironment = "UseLectureEnvironment";
        public const string UseDemoEnvironment = "UseDemoEnvironment";
        public const string ExperienceLevel = "ExperienceLevel";
        public const string HIExperience = "HIExperience";
        public const string TypeOfCircuit = "TypeOfCircuit";
        /// <summary>
        /// The identifier is singular, but the key text ends in 'Updates'.
        /// </summary>
        public const string ForceInstrumentUpdate = "ForceInstrumentUpdates";
        /// <summary>
        /// Here the reverse holds: the identifier ends in 'Targets' while the key text ends in
        /// 'Target'.
        /// </summary>
        public const string ApplyEnvOffsetsToTargets = "ApplyEnvOffsetsToTarget";
        public const string AutorelateSaveOption = "AutorelateSaveOption";
        /// <summary>
        /// BiModalFitting holds the text 'Bimodal', and ShowBiModalFitting holds
        /// 'ShowBimodalFitting' with a lower-case m, so the capital M in the identifiers appears in
        /// neither key.
        /// </summary>
        public const string BiModalFitting = "Bimodal";
        public const string ShowBiModalFitting = "ShowBimodalFitting";
        public const string ShowBinauralCorrection = "ShowBinauralCorrection";
        /// <summary>
        /// TypeOfBinauralCorrection maps to 'BinauralCorrection' without the TypeOf prefix, while
        /// ShowBinauralCorrection keeps its full name as its text.
        /// </summary>
        public const string TypeOfBinauralCorrection = "BinauralCorrection";
        /// <summary>
        /// The ByDefault part of the identifier is absent from the key text 'CheckVentCorrection'.
        /// </summary>
        public const string CheckVentCorrectionByDefault = "CheckVentCorrection";
        public const string MuteHIWhenFitting = "MuteHIWhenFitting";
        /// <summary>
        /// PercentGain and PercentGainForComfortUser are separate keys; the longer text starts with
        /// the shorter one, so only an exact match keeps them apart.
        /// </summary>
        public const string PercentGain = "PercentGain";
        public const string PercentGainForComfortUser = "PercentGainForComfortUser";
        /// <summary>
        /// PowerbandPreference shares no words with its key text 'PreferFitting', so searching
        /// stored data for the identifier finds nothing.
        /// </summary>
        public const string PowerbandPreference = "PreferFitting";
        public const string ReadOnConnect = "ReadOnConnect";
        public const string RecalculateAllPrograms = "RecalculateAllPrograms";
        public const string SpeechTestPreference = "SpeechTestPreference";
        public const string StimulusType = "StimulusType";
        public const string TargetRule = "TargetRule";
        public const string EnableSafeFitMPO = "EnableSafeFitMPO";
        public const string ShowInSituForCustom = "ShowInSituForCustom";
        /// <summary>
        /// TypeOfInSituForCustom maps to 'InSituForCustom', while the neighbouring
        /// ShowInSituForCustom keeps its Show prefix in the text.
        /// </summary>
        public const string TypeOfInSituForCustom = "InSituForCustom";
        public const string ShowToolsBrandGuide = "ShowToolsBrandGuide";
        public const string ShowFeatureDemo = "ShowFeatureDemo";
        public const string ShowCustomTargetRules = "ShowCustomTargetRules";
        public const string ShowSoundShaper = "ShowSoundShaper";
        public const string Use20or16GainHandlers = "Use20or16GainHandlers";
        /// <summary>
        /// The identifier calls this a coefficient, but the key text ends in 'Percent'. Both curve
        /// keys also carry a 'SuperPower' prefix that the identifiers leave out.
        /// </summary>
        public const string LOUD_TARGET_CURVE_COEF = "SuperPowerLoudTargetCurvePercent";
        public const string SOFT_TARGET_CURVE_COEF = "SuperPowerSoftTargetCurvePercent";
        
        // FrequentEnvironments
        public const string ShowFrequentEnvironments = "ShowFrequentEnvironments";
        /// <summary>
        /// FrequentEnvironments1 to 4 extend the text 'FrequentEnvironments', which is also the
        /// exact value of FrequentEnvironmentQuestionID below, so a prefix search on that text
        /// returns all five keys.
        /// </summary>
        public const string FrequentEnvironments1 = "FrequentEnvironments1";
        public const string FrequentEnvironments2 = "FrequentEnvironments2";
        public const string FrequentEnvironments3 = "FrequentEnvironments3";
        public const string FrequentEnvironments4 = "FrequentEnvironments4";

        // FrequentEnvironmentQuestions       
        // CAUTION!!!: DO NOT USE it blindly for local pref since it is no more pref now, 
        // only for distributed pref.  
        public const string FrequentEnvironmentQuestionID = "FrequentEnvironments";
               
        // DFS
        public const string IsDFSGainClampingPreferenceVisibleToUser = "IsDFSGainClampingPreferenceVisibleToUser";
        /// <summary>
        /// This is a separate key from IsDFSGainClampingPreferenceVisibleToUser above; nothing in
        /// this class links their values.
        /// </summary>
        public const string DFSGainClampingEnabled = "DFSGainClampingEnabled";

        public const string GainToggle = "GainToggle";
        /// <summary>
        /// The key text adds 'InDB' to the identifier. It is the only hint of a unit in this group.
        /// </summary>
        public const string GainToggleIncrement = "GainToggleIncrementInDB";
        public const string IsMaxGainHandle = "IsMaxGainHandle";
        /// <summary>
        /// LeftGainToggle and RightGainToggle are keys of their own next to the unsided GainToggle,
        /// not parts of it.
        /// </summary>
        public const string LeftGainToggle = "LeftGainToggle";
        public const string RightGainToggle = "RightGainToggle";
        public const string SupportThreeGainHandles = "SupportThreeGainHandles";

        /// <summary>
        /// The value is only the key name; no address is held in this class.
        /// </summary>
        public const string AdobeDownloadAddress = "AdobeDownloadAddress";
        /// <summary>
        /// CableGuidesAsPDF and UserGuidesAsPDF have Cable and User counterparts in
        /// CableHelpFilesPath and UserHelpFilesPath further down, and each of the four is its own
        /// key.
        /// </summary>
        public const string CableGuidesAsPDF = "CableGuidesAsPDF";
        public const string UserGuidesAsPDF = "UserGuidesAsPDF";
        /// <summary>
        /// The six ShowHelp keys that follow are independent entries, each value equal to its
        /// identifier.
        /// </summary>
        public const string ShowHelpConnectionsAssist = "ShowHelpConnectionsAssist";
        public const string ShowHelpFeatureDemos = "ShowHelpFeatureDemos";
        public const string ShowHelpFirmwareUpdate = "ShowHelpFirmwareUpdate";
        public const string ShowHelpTestDevice = "ShowHelpTestDevice";
        public const string ShowHelpAboutDSL = "ShowHelpAboutDSL";
        public const string ShowHelpAboutBrand = "ShowHelpAboutBrand";

        //reserved Pref name for Products as a Batch of Settings
        public const string P1 = "P1";
        /// <summary>
        /// P2 to P4 continue the P1 series. Each value equals its short identifier, so any new key
        /// with such text could not be told apart from these.
        /// </summary>
        public const string P2 = "P2";
        public const string P3 = "P3";
        public const string P4 = "P4";
        //Instrument Control
        public const string ShowInstrumentE2EComm = "ShowInstrumentE2EComm";
        public const string ShowInstrumentManageAccessories = "ShowInstrumentManageAccessories";
        public const string DefaultDelayAnimation = "DefaultDelayAnimation";
        public const string PlayHoverAnimation = "PlayHoverAnimation";
        public const string InSituToneType = "InSituToneType";
        public const string InSituToneLength = "InSituToneLength";
        public const string ShowInSituKeyboardShortCuts = "ShowInSituKeyboardShortCuts";
        public const string ExperienceImprovementAgreement = "ExperienceImprovementAgreement";
        public const string ShowPHHA = "ShowPHHA";
        /// <summary>
        /// Lifestyle and LifestyleWithPHHA are two keys, and the second's text begins with the
        /// first's.
        /// </summary>
        public const string Lifestyle = "Lifestyle";
        public const string LifestyleWithPHHA = "LifestyleWithPHHA";
        /// <summary>
        /// From AidQuantities to Vent the keys are short single words with no group prefix, so a
        /// new key must be checked against these exact texts to avoid a clash.
        /// </summary>
        public const string AidQuantities = "AidQuantities";
        public const string Channels = "Channels";
        public const string Limiting = "Limiting";
        public const string MicPosition = "MicPosition";
        public const string Orientation = "Orientation";
        public const string Tubing = "Tubing";
        public const string Vent = "Vent";
        
        public const string CalculateCRUsingCompGains = "CalculateCRUsingCompGains";
        
        //Pediatrics
        public const string ClientType = "ClientType";
        public const string Depth = "Depth";
        public const string Gender = "Gender";
        public const string NL2Language = "NL2Language";
        public const string CompressionSpeed = "CompressionSpeed";

        //WebLauncher
        public const string CableHelpFilesPath = "CableHelpFilesPath";
        public const string UserHelpFilesPath = "UserHelpFilesPath";
        /// <summary>
        /// Unlike the keys around it, this value is a relative path. As a verbatim string its
        /// backslash is literal, and it points one level up to HelpFilesBimodal in Windows
        /// separator style.
        /// </summary>
        public const string BimodalHelpFilesRelativePath = @"..\HelpFilesBimodal";
        /// <summary>
        /// Same form as the line above; it resolves to PDFs one level above whatever base it is
        /// combined with.
        /// </summary>
        public const string PdfFilesRelativePath = @"..\PDFs";


        public const string ShowPatientEducation = "ShowPatientEducation";
        public const string ShowPatientHearingLosssSimulator = "ShowPatientHearingLosssSimulator";
        public const string ClientFittingMode = "ClientFittingMode";


        //Pediatric setup preferences
        public const string IsPediatricFittingEnabled = "IsPediatricFittingEnabled";
        public const string PediatricAgeCorrection = "PediatricAgeCorrection";
        public const string PediatricTargetRule = "PediatricTargetRule";
        /// <summary>
        /// The identifier ends in 'ModeSelection', but the key text stops at
        /// 'RecommendPediatricFitting'.
        /// </summary>
        public const string RecommendPediatricFittingModeSelection = "RecommendPediatricFitting";
        public const string ShowPediatricFittingRules = "ShowPediatricFittingRules";

        //RE Measurement preferences
        public const string AudiometerHeadPhone = "AudiometerHeadPhone";
        public const string RemDriverType = "RemDriverType";
        public const string SpeakerConfig = "SpeakerConfig";
        public const string AutoREMAppliedFrequencies = "AutoREMAppliedFrequencies";
        public const string AutoREMOpenTolerance = "AutoREMOpenTolerance";
        public const string AutoREMStandardTolerance = "AutoREMStandardTolerance";
        public const string AutoREMEnablePredictedREUG = "AutoREMEnablePredictedREUG";

        //Teleaudiology preferences
        public const string RemoteFineTune = "RemoteFineTune";
        public const string RemoteFirmwareUpdate = "RemoteFirmwareUpdate";
        public const string AllowRFT = "AllowRFT";
        public const string AllowRFU = "AllowRFU";
        /// <summary>
        /// EnableFirmwareUpdates and ShowFirmwareUpdates are two keys; nothing here makes one
        /// depend on the other.
        /// </summary>
        public const string EnableFirmwareUpdates = "EnableFirmwareUpdates";
        public const string ShowFirmwareUpdates = "ShowFirmwareUpdates";
        public const string PatientFineTuneInitialStatus = "PatientFineTuneInitialStatus";
        public const string PatientFirmwareUpdateInitialStatus = "PatientFirmwareUpdateInitialStatus";
        public const string TeleaudiologyStatus = "TeleaudiologyStatus";
        /// <summary>
        /// MicrophoneDevice and VideoDevice are distinct from the PrefferedAudioDevice and
        /// PrefferedVideoDevice keys further down.
        /// </summary>
        public const string MicrophoneDevice = "MicrophoneDevice";
        public const string VideoDevice = "VideoDevice";
        public const string ShowMicrophoneDevice = "ShowMicrophoneDevice";
        public const string ShowVideoDevice = "ShowVideoDevice";

        public const string ShouldBase64Encode = "ShouldBase64Encode";
        public const string EnableTeleaudiologyWithoutRFT = "EnableTeleaudiologyWithoutRFT";
        public const string PinCode = "PinCode";
        public const string PinCodePeriod = "PinCodePeriod";
        /// <summary>
        /// UsePinCode, UsePLCode and UsePasscode are three separate switches, each with its own key
        /// text.
        /// </summary>
        public const string UsePinCode = "UsePinCode";
        public const string PinCodeTrialDays = "PinCodeTrialDays";
        public const string PLCode = "PLCode";
        public const string UsePLCode = "UsePLCode";
        public const string UsePasscode = "UsePasscode";
        public const string ShowManageProgramNames = "ShowManageProgramNames";
        public const string ShowTSGMenuItem = "ShowTSGMenuItem";

        //The Tsg Setup Preference setting in Juice. It is a Tuple (string, bool). 
        //It needs when the current instrument does not support TSG. Thus user still can go back to Juice in the fitting
        //After TSG turns OFF
        public const string UseFactorySettings = "UseFactorySettings";

        //DookuTSG only
        public const string UseBoneConduction = "UseBoneConduction";

        // UCL is only valid on Tsg Setup window, the default value is Cold. If a valid UCL pervious saved in FCPU and the user want to reset UCL, eg. reset the fcpu TSG file,
        // We will uses the setting on the preference to do so.
        public const string UseUCLData = "UseUCL";

        public const string AlwaysPromptCalibration = "AlwaysPromptCalibration";
        /// <summary>
        /// DoNotShowAgainMessages is a single key. The per-message DoNotShowAgain keys further down
        /// are separate entries.
        /// </summary>
        public const string DoNotShowAgainMessages = "DoNotShowAgainMessages";

        //Miscellaneous options
        public const string IsRightToLeftSupported = "IsRightToLeftSupported";
        public const string Language = "Language";
        public const string NavigatingToFitting = "NavigatingToFitting";
        public const string ShowSurroundSound = "ShowSurroundSound";
        /// <summary>
        /// StartScreenNew and StartScreenTune share the abbreviated 'StartScrn_' prefix; they are
        /// the only values in this class that contain an underscore.
        /// </summary>
        public const string StartScreenNew = "StartScrn_NewFitting";
        public const string StartScreenTune = "StartScrn_FineTune";
        public const string WPFSoftwareRender = "WPFSoftwareRender";
        public const string SidebarState = "SidebarState";

        public const string ShowFeaturesWithOneValue = "ShowFeaturesWithOneValue"; //CyveZo-14214

        // WebBrand options
        public const string ShowCableGuideMenu = "ShowCableGuideMenu";
        /// <summary>
        /// ShoweCademyMenu writes 'eCademy' while EcademyWebSite below writes 'Ecademy', and
        /// 'eCommerce' stands against 'ECommerce'; each text must be matched as written.
        /// </summary>
        public const string ShoweCademyMenu = "ShoweCademyMenu";
        public const string ShoweCommerceMenu = "ShoweCommerceMenu";
        public const string ShowBrandWebsiteMenu = "ShowBrandWebsiteMenu";
        public const string FeaturesAndSpecsAsPDF = "FeaturesAndSpecsAsPDF";
        public const string ShowInputGesturesInMenuBar = "ShowInputGesturesInMenuBar";

        /// <summary>
        /// The WebSite and Url keys hold only key names; no site address is stored in this class.
        /// </summary>
        public const string CableGuideWebSite = "CableGuideWebSite";
        public const string EcademyWebSite = "EcademyWebSite";
        public const string ECommerceWebSite = "ECommerceWebSite";
        public const string WebLaunchSite = "WebLaunchSite";
        public const string ShowWebBrandURLPref = "ShowWebBrandURLPref";
        public const string ServiceSupportWebSite = "ServiceSupportWebSite";
        public const string TVWebSite = "TVWebSite";
        /// <summary>
        /// ShowServiceSupportMenuItem and ShowTVMenuItem sit beside the ServiceSupportWebSite and
        /// TVWebSite keys but are separate entries.
        /// </summary>
        public const string ShowServiceSupportMenuItem = "ShowServiceSupportMenuItem";
        public const string ShowTVMenuItem = "ShowTVMenuItem";

        public const string CatalogBteRieUrl = "CatalogBteRieUrl";
        public const string CatalogItcIteUrl = "CatalogItcIteUrl";

        public const string UserGuidesUrl = "UserGuidesUrl";

        /// <summary>
        /// Each accessory has its own WebSite key, so adding an accessory here means adding a
        /// constant with new text.
        /// </summary>
        public const string AccessoriesLearnMoreWebSite = "AccessoriesLearnMoreWebSite";
        public const string MicroMicAccessoriesWebSite = "MicroMicAccessoriesWebSite";
        public const string MultiMicAccessoriesWebSite = "MultiMicAccessoriesWebSite";
        public const string PhoneClipAccessoriesWebSite = "PhoneClipAccessoriesWebSite";
        public const string Streamer2AccessoriesWebSite = "Streamer2AccessoriesWebSite";
        public const string RemoteControlAccessoriesWebSite = "RemoteControlAccessoriesWebSite";

        /// <summary>
        /// EnableWebUpdates and EnableUpdates, at the end of this group, are different keys with
        /// different text.
        /// </summary>
        public const string EnableWebUpdates = "EnableWebUpdates";
        public const string UpdatesCheckOnSchedule = "UpdatesCheckOnSchedule";
        public const string UpdatesDownloadAutomatically = "UpdatesDownloadAutomatically";
        public const string UpdatesFrequency = "UpdatesFrequency";
        public const string UpdatesNextCheckDate = "UpdatesNextCheckDate";
        public const string UpdatesReminderDate = "UpdatesReminderDate";
        public const string EnableUpdates = "EnableUpdates";

        // Connection Timeout
        public const string DiscoveryTime = "DiscoveryTime";
        public const string PairingCompletedWaitTime = "PairingCompletedWaitTime";
        public const string PairingTime = "PairingTime";

        // SpecType
        public const string SpecType = "SpecType";

        /// <summary>
        /// host MK fitting timestamp
        /// </summary>
        public const string HostFittingTimestampQuestionID = "HostFittingTimestamp";

        /// <summary>
        /// A value need to be set before creating the journal. Indicate whether allow user to update the journal Subject
        /// </summary>
        public const string IsJournalSubjectEditable = "IsJournalSubjectEditable";

        public const string FavoriteInstruments = "FavoriteInstruments";

        public const string SNS = "SNS";

        public const string IsCloudActive = "IsCloudActive";

        public const string CheckHIOnStart = "CheckHIOnStart";
        public const string DefaultTimeConstant = "DefaultTimeConstant";

        public const string DisableTSGOnProgram = "DisableTSGOnProgram"; //CyveZo-28157

        /// <summary>
        /// The identifier ends in 'Offsets', but the key text ends in 'Offset'.
        /// </summary>
        public const string CanApplyProductTargetOffsets = "CanApplyProductTargetOffset";
        /// <summary>
        /// CanDisplayDummyProgram holds the key 'ShowDummyProgram', so searching stored data for
        /// 'CanDisplay' finds nothing.
        /// </summary>
        public const string CanDisplayDummyProgram = "ShowDummyProgram";
        public const string ShowSpeechTestResult = "ShowSpeechTestResult";
        public const string ShowSoldButton = "ShowSoldButton"; 

        //Spotlight 24808, LockToggle only avilable for special brand Dooku.
        public const string ShowLockToggle = "ShowLockToggle"; 

        // Dooku -- Fuse IT will not display DookuTsg if the config set Fawlse regardless of instrument and pref settings and only if it is set to 
        // true LLAgent will decided it based on instrument capibility and preferece setting. Since No this pref in DB, thus by default will use
        // the chips and dlls it has.
        // note: based on the comment the name of this pref has nothing to do with dooku itself but to save FittingRun Data as File.
        public const string IsDookuTsgSupported = "IsDookuTsgSupported"; 

        // Fast View can be disabled from Fuse Preference rather than hard coded to true.
        public const string EnableFastView = "EnableFastView";

        /// <summary>
        /// DisableNLWUpdate, DoNotNoahLinkUpdateMessage and NoahLinkUpdateUrl further down are
        /// three distinct keys.
        /// </summary>
        public const string DisableNLWUpdate = "DisableNLWUpdate";
        public const string DoNotNoahLinkUpdateMessage = "DoNotNoahLinkUpdateMessage";

        public const string SaveVAPreFit = "SaveVAPreFit"; /* hidden because default is good enough - pref will be set to false*/

        public const string AcceptableNoiseLevel = "AcceptableNoiseLevel"; /* hidden because default is good enough (global 50 for all client types) - pref will be set to false*/
        public const string DoNotShowAgainLiveAssistConnectMessage = "DoNotShowAgainLiveAssistConnectMessage"; /* hidden because default is "Prompt Each time" - pref will be set to false*/
        public const string LiveAssistEndSessionPrompt = "LiveAssistEndSessionPrompt"; /* hidden because default is "Prompt Each time" - pref will be set to false*/
        /// <summary>
        /// Both keys keep the spelling 'Preffered' in the identifier and the text alike, so lookups
        /// must use it exactly.
        /// </summary>
        public const string PrefferedVideoDevice = "PrefferedVideoDevice";
        public const string PrefferedAudioDevice = "PrefferedAudioDevice";
         /// <summary>
         /// The key text 'DoNotuseProxySetting' has a lower-case 'use' and an added 'Setting', and
         /// an ordinal comparison needs that exact form.
         /// </summary>
         public const string DoNotUseProxy = "DoNotuseProxySetting";
        public const string AutoDetectProxySetting="AutoDetectProxySetting";

        public const string EnableTapControl = "EnableTapControl"; 
        public const string ShowHandsFree = "ShowHandsFree"; 

        public const string EnableAnalytics = "EnableAnalytics";
        public const string SystemAnalyticsDate = "SystemAnalyticsDate";//only available for corporate in cloud settings;
        
        //Spotlight-34240 Per client type
        public const string EnableAnonymization = "EnableAnonymization";

        // CyveZo - 34414
        public const string ShowPreferenceOptimization = "ShowPreferenceOptimization";

        //CyveZo - 42637
        public const string PreferenceOptimization = "PreferenceOptimization";
        /// <summary>
        /// The Personal and Shared keys form parallel sets of three, but their texts differ in
        /// number: 'PersonalMinimumSessions' is plural and 'SharedMinimumSession' is singular.
        /// </summary>
        public const string SharedComputer = "SharedComputer";
        public const string PersonalMinimumSessions = "PersonalMinimumSessions";
        public const string PersonalPercentage = "PersonalPercentage";
        public const string PersonalSampleSize = "PersonalSampleSize";
        public const string SharedMinimumSession = "SharedMinimumSession";
        public const string SharedPercentage = "SharedPercentage";
        public const string SharedSampleSize = "SharedSampleSize";
        public const string PushToSelect = "PushToSelect";

        public const string DoNotShowAgainConnectionMessage = "DoNotShowAgainConnectionMessage"; /* hidden because default is "Prompt Each time" - pref will be set to false*/
        public const string MPOTolerance = "MPOTolerance"; // default int 30000

        // External URLS
        public const string NoahUrl = "NoahUrl";
        public const string NoahLinkUpdateUrl = "NoahLinkUpdateUrl";

        //Preferences for dookuTsg
        public const string ShowTSGControls = "ShowTSGControls";


        //JALLERIX
        //Always use local techname instead of ss/db techname to find the jallerix value
        public const string AutoremAvantJallerix = "AutoremAvantJallerix";
        /// <summary>
        /// Each key in this group ends in 'Jallerix', but the casing inside the text does not
        /// always follow the identifier, as the entries below show.
        /// </summary>
        public const string AutoremJallerix = "AutoremJallerix";
        public const string AutoremImcComplianceJallerix = "AutoremImcComplianceJallerix";
        public const string AutoremMaestroJallerix = "AutoremMaestroJallerix";
        public const string AutoremMeasureJallerix = "AutoremMeasureJallerix";
        public const string AutoremNoconnectionJallerix = "AutoremNoconnectionJallerix";
        public const string AutoremNolimiterJallerix = "AutoremNolimiterJallerix";
        public const string AutoremOtopadJallerix = "AutoremOtopadJallerix";
        /// <summary>
        /// Here the text capitalises 'Sensor' where the identifier writes 'Parkingsensor'.
        /// </summary>
        public const string AutoremParkingsensorJallerix = "AutoremParkingSensorJallerix";
        public const string AutoremPrimusJallerix = "AutoremPrimusJallerix";
        public const string AutoremStudioJallerix = "AutoremStudioJallerix";
        public const string AutoremUnityJallerix = "AutoremUnityJallerix";
        /// <summary>
        /// The text writes 'Showserialnumber' in lower case, unlike the identifier.
        /// </summary>
        public const string DetectableReceiverShowSerialNumberJallerix = "DetectableReceiverShowserialnumberJallerix";
        public const string FittingRulesPediatricsJallerix = "FittingRulesPediatricsJallerix";
        /// <summary>
        /// The text writes 'Blendingdata' in lower case where the identifier has 'BlendingData'.
        /// </summary>
        public const string MarieReceiverSaveBlendingDataJallerix = "MarieReceiverSaveBlendingdataJallerix";
        public const string OfflineFirmwareUpdateJallerix = "OfflineFirmwareUpdateJallerix";
        public const string OfflineFirmwareUpdateMajorJallerix = "OfflineFirmwareUpdateMajorJallerix";
        public const string OnlineFirmwareDownloadJallerix = "OnlineFirmwareDownloadJallerix";
        public const string PediatricsJallerix = "PediatricsJallerix";
        /// <summary>
        /// The text has 'Activeproducts' in lower case where the identifier has 'ActiveProducts'.
        /// </summary>
        public const string SaveActiveProductsToFileJallerix = "SaveActiveproductsToFileJallerix";
        public const string SaveDataAnonymizationToFileJallerix = "SaveDataAnonymizationToFileJallerix";
        public const string TeleaudiologyLoggingJallerix = "TeleaudiologyLoggingJallerix";
        public const string TeleaudiologyTsgRestrictedJallerix = "TeleaudiologyTsgRestrictedJallerix";
        /// <summary>
        /// The text has 'Undoredo' where the identifier has 'UndoRedo'.
        /// </summary>
        public const string UndoRedoGainsJallerix = "UndoredoGainsJallerix";

        /// <summary>
        /// Unlike the rest of this group, the text begins with a lower-case 'cloud', a word the
        /// identifier leaves out.
        /// </summary>
        public const string ADLoginJallerix = "cloudAdLoginJallerix";

        //Products update
        public const string ProductUpdates = "ProductUpdates";
    }
}
