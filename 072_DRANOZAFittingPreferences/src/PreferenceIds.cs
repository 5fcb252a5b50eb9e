/*
 * Defines the string keys that name preferences, as one static class of public const string fields
 * with no methods and no state. Every value equals its own field name except
 * LOUD_TARGET_CURVE_COEF, whose value repeats another key's string. Because the fields are const,
 * the C# compiler copies each value into every assembly that references it, so a changed value
 * reaches a consumer only after that consumer is recompiled. There is no call order to keep: every
 * field can be read at any time, from any thread.
 */
namespace DRANOZA.Fitting.Preferences
{
    /// <summary>
    /// Being static, the class cannot be instantiated and each key reads as PreferenceIds plus the
    /// field name. Being const, each field can stand wherever C# demands a compile-time constant,
    /// such as a switch case label or an attribute argument, which a static readonly field could
    /// not.
    /// </summary>
    public static class PreferenceIds
    {
        /// <summary>
        /// Renaming a field breaks its callers at compile time, but editing its string value does
        /// not. Callers still build and silently look up the new key, and anything saved under the
        /// old string is no longer reached through this constant.
        /// </summary>
        public const string AccessoriesLearnMoreWebSite = "AccessoriesLearnMoreWebSite";
        public const string AdobeDownloadAddress = "AdobeDownloadAddress";
        public const string AidQuantities = "AidQuantities";
        /// <summary>
        /// These keys are plain strings with no compile-time link to the BrandCloudStatus flags,
        /// even where names such as AllowRFT, AllowRFU and SNS echo flag names; nothing in this
        /// class converts a key into a flag or a flag into a key.
        /// </summary>
        public const string AllowRFT = "AllowRFT";
        public const string AllowRFU = "AllowRFU";
        public const string AlwaysPromptCalibration = "AlwaysPromptCalibration";
        public const string ApplyEnvOffsetsToTarget = "ApplyEnvOffsetsToTarget";
        public const string AudioDevice = "AudioDevice";
        public const string AudiometricMeasurement = "AudiometricMeasurement";
        public const string AutoDetectProxySetting = "AutoDetectProxySetting";
        public const string AutorelateSaveOption = "AutorelateSaveOption";
        public const string Bimodal = "Bimodal";
        public const string BinauralCorrection = "BinauralCorrection";
        public const string CableGuidesAsPDF = "CableGuidesAsPDF";
        public const string CableGuideWebSite = "CableGuideWebSite";
        public const string CableHelpFilesPath = "CableHelpFilesPath";
        public const string CalculateCRUsingCompGains = "CalculateCRUsingCompGains";
        public const string CanApplyProductTargetOffset = "CanApplyProductTargetOffset";
        public const string CatalogBteRieUrl = "CatalogBteRieUrl";
        public const string CatalogItcIteUrl = "CatalogItcIteUrl";
        public const string Channels = "Channels";
        /// <summary>
        /// Channels and Channels_NAL_NL2 are two distinct strings and so name two separate
        /// preferences. Nothing here ties the suffixed key to the plain one beyond the shared stem
        /// of their names.
        /// </summary>
        public const string Channels_NAL_NL2 = "Channels_NAL_NL2";
        public const string CheckHIOnStart = "CheckHIOnStart";
        public const string CheckVentCorrection = "CheckVentCorrection";
        public const string ClientFittingMode = "ClientFittingMode";
        public const string ClientType = "ClientType";
        public const string ClinicAddress = "ClinicAddress";
        public const string ClinicLogo = "ClinicLogo";
        public const string ClinicName = "ClinicName";
        public const string ClinicPhone = "ClinicPhone";
        /// <summary>
        /// The cloud keys run from CloudBaseUri to CloudTenantName_VER. Five of them,
        /// CloudClientId, CloudClientSecretId, CloudLoginUrl, CloudTenant and CloudTenantName, each
        /// have a twin ending in _VER, while CloudBaseUri, CloudInstance, CloudProfile,
        /// CloudRedirectUri and CloudScopes have none. A twin for another key needs its own
        /// constant, since nothing derives one from the other.
        /// </summary>
        public const string CloudBaseUri = "CloudBaseUri";
        public const string CloudClientId = "CloudClientId";
        public const string CloudClientId_VER = "CloudClientId_VER";
        /// <summary>
        /// As with every field here, the constant holds only the key's name, identical to the field
        /// name. Whatever value is stored under that name is kept elsewhere and does not appear in
        /// this class.
        /// </summary>
        public const string CloudClientSecretId = "CloudClientSecretId";
        public const string CloudClientSecretId_VER = "CloudClientSecretId_VER";
        public const string CloudInstance = "CloudInstance";
        public const string CloudLoginUrl = "CloudLoginUrl";
        public const string CloudLoginUrl_VER = "CloudLoginUrl_VER";
        public const string CloudProfile = "CloudProfile";
        public const string CloudRedirectUri = "CloudRedirectUri";
        public const string CloudScopes = "CloudScopes";
        public const string CloudTenant = "CloudTenant";
        public const string CloudTenant_VER = "CloudTenant_VER";
        public const string CloudTenantName = "CloudTenantName";
        public const string CloudTenantName_VER = "CloudTenantName_VER";
        public const string CommDevices = "CommDevices";
        public const string CompressionSpeed = "CompressionSpeed";
        public const string CouplerType = "CouplerType";
        public const string CurrentnHLtoEHL = "CurrentnHLtoEHL";
        public const string DefaultDelayAnimation = "DefaultDelayAnimation";
        public const string DefaultTimeConstant = "DefaultTimeConstant";
        public const string Depth = "Depth";
        public const string DFSGainClampingEnabled = "DFSGainClampingEnabled";
        public const string DisableNLWUpdate = "DisableNLWUpdate";
        public const string DisableTSGOnProgram = "DisableTSGOnProgram";
        public const string DiscoveryTime = "DiscoveryTime";
        public const string DoNotNoahLinkUpdateMessage = "DoNotNoahLinkUpdateMessage";
        /// <summary>
        /// DoNotShowAgainConnectionMessage, DoNotShowAgainLiveAssistConnectMessage and
        /// DoNotShowAgainMessages are three separate keys. The last one, which has no subject, is
        /// its own string. It is not a prefix or group key that covers the other two.
        /// </summary>
        public const string DoNotShowAgainConnectionMessage = "DoNotShowAgainConnectionMessage";
        public const string DoNotShowAgainLiveAssistConnectMessage = "DoNotShowAgainLiveAssistConnectMessage";
        public const string DoNotShowAgainMessages = "DoNotShowAgainMessages";
        public const string DoNotuseProxySetting = "DoNotuseProxySetting";
        /// <summary>
        /// The ordering ignores letter case. EcademyWebSite comes before ECommerceWebSite, and
        /// later ShoweCademyMenu comes before ShowFeatureDemo, although a capital letter sorts
        /// earlier than a lower-case one by raw character code. Place a new key by its letters
        /// alone.
        /// </summary>
        public const string EcademyWebSite = "EcademyWebSite";
        public const string ECommerceWebSite = "ECommerceWebSite";
        public const string EducationUrl = "EducationUrl";
        public const string EnableAnalytics = "EnableAnalytics";
        public const string EnableAnonymization = "EnableAnonymization";
        public const string EnableFastView = "EnableFastView";
        public const string EnableFirmwareUpdates = "EnableFirmwareUpdates";
        public const string OfflineFirmwareUpdateJallerix = "OfflineFirmwareUpdateJallerix";
        public const string EnableSafeFitMPO = "EnableSafeFitMPO";
        public const string EnableTapControl = "EnableTapControl";
        public const string EnableTeleaudiologyWithoutRFT = "EnableTeleaudiologyWithoutRFT";
        public const string EnableUpdates = "EnableUpdates";
        public const string EnableWebUpdates = "EnableWebUpdates";
        public const string ExperienceImprovementAgreement = "ExperienceImprovementAgreement";
        public const string ExperienceLevel = "ExperienceLevel";
        public const string FavoriteInstruments = "FavoriteInstruments";
        public const string FeaturesAndSpecsAsPDF = "FeaturesAndSpecsAsPDF";
        public const string FeedbackCalibrationLevel = "FeedbackCalibrationLevel";
        public const string ForceInstrumentUpdates = "ForceInstrumentUpdates";
        public const string ForgotPasswordUri = "ForgotPasswordUri";
        public const string ForgotUsernameUri = "ForgotUsernameUri";
        /// <summary>
        /// FrequentEnvironments1 through FrequentEnvironments5 are five fixed keys, not an open
        /// indexed family. Any code that builds one of these names from a number must keep the
        /// number within 1 to 5, because a sixth slot has no constant and no matching string here.
        /// </summary>
        public const string FrequentEnvironments1 = "FrequentEnvironments1";
        public const string FrequentEnvironments2 = "FrequentEnvironments2";
        public const string FrequentEnvironments3 = "FrequentEnvironments3";
        public const string FrequentEnvironments4 = "FrequentEnvironments4";
        public const string FrequentEnvironments5 = "FrequentEnvironments5";
        /// <summary>
        /// GainToggle, LeftGainToggle and RightGainToggle are three independent keys. The
        /// case-insensitive sort scatters them under G, L and R, so searching by the common stem
        /// finds them all. GainToggleIncrementInDB is a fourth, separate key.
        /// </summary>
        public const string GainToggle = "GainToggle";
        public const string GainToggleIncrementInDB = "GainToggleIncrementInDB";
        public const string Gender = "Gender";
        public const string AlleRenUrl = "AlleRenUrl";
        public const string IXDETORStatusUrl = "IXDETORStatusUrl";
        public const string HIExperience = "HIExperience";
        public const string Hipro = "Hipro";
        public const string HostFittingTimestamp = "HostFittingTimestamp";
        public const string InSituForCustom = "InSituForCustom";
        public const string InSituToneLength = "InSituToneLength";
        public const string InSituToneType = "InSituToneType";
        public const string IsCloudActive = "IsCloudActive";
        public const string IsAlrezaCounselingToolUsed = "IsAlrezaCounselingToolUsed";
        /// <summary>
        /// The Is prefix files this key under I, far from DFSGainClampingEnabled under D. The two
        /// are unrelated strings despite the shared DFSGainClamping stem.
        /// </summary>
        public const string IsDFSGainClampingPreferenceVisibleToUser = "IsDFSGainClampingPreferenceVisibleToUser";
        public const string IsDookuTsgSupported = "IsDookuTsgSupported";
        public const string IsJournalSubjectEditable = "IsJournalSubjectEditable";
        public const string IsMaxGainHandle = "IsMaxGainHandle";
        public const string IsPediatricFittingEnabled = "IsPediatricFittingEnabled";
        public const string IsRightToLeftSupported = "IsRightToLeftSupported";
        public const string Language = "Language";
        public const string LeftGainToggle = "LeftGainToggle";
        public const string Lifestyle = "Lifestyle";
        public const string LifestyleWithPHHA = "LifestyleWithPHHA";
        public const string Limiting = "Limiting";
        public const string LiveAssistEndSessionPrompt = "LiveAssistEndSessionPrompt";
        /// <summary>
        /// This field is an alias. Its value is the string of SuperPowerLoudTargetCurvePercent
        /// below, not its own name, so reading or writing through either constant reaches one and
        /// the same preference. C# accepts two constants with equal values without a warning.
        /// SuperPowerSoftTargetCurvePercent has no counterpart of this kind. If this key string is
        /// ever changed, edit both fields together, or they will turn into two separate keys.
        /// </summary>
        public const string LOUD_TARGET_CURVE_COEF = "SuperPowerLoudTargetCurvePercent";
        public const string MeasurementMethod = "MeasurementMethod";
        public const string MicPosition = "MicPosition";
        public const string MicroMicAccessoriesWebSite = "MicroMicAccessoriesWebSite";
        public const string MicrophoneDevice = "MicrophoneDevice";
        public const string MigrateToSQLite = "MigrateToSQLite";
        public const string MigrateToSQLiteSAVersion = "MigrateToSQLiteSAVersion";
        public const string MPOTolerance = "MPOTolerance";
        public const string MultiMicAccessoriesWebSite = "MultiMicAccessoriesWebSite";
        public const string MuteHIWhenFitting = "MuteHIWhenFitting";
        public const string NavigatingToFitting = "NavigatingToFitting";
        public const string NL2Language = "NL2Language";
        public const string NoahLink = "NoahLink";
        public const string NoahLinkUpdateUrl = "NoahLinkUpdateUrl";
        public const string Orientation = "Orientation";
        public const string P1 = "P1";
        public const string P2 = "P2";
        public const string P3 = "P3";
        public const string P4 = "P4";
        public const string PairingCompletedWaitTime = "PairingCompletedWaitTime";
        public const string PairingTime = "PairingTime";
        public const string PatientFineTuneInitialStatus = "PatientFineTuneInitialStatus";
        public const string PatientFirmwareUpdateInitialStatus = "PatientFirmwareUpdateInitialStatus";
        public const string PediatricAgeCorrection = "PediatricAgeCorrection";
        public const string PediatricTargetRule = "PediatricTargetRule";
        public const string PercentGain = "PercentGain";
        /// <summary>
        /// PercentGain and PercentGainForComfortUser are distinct keys. The longer one is not read
        /// as a variant of the shorter, because matching is on the whole string.
        /// </summary>
        public const string PercentGainForComfortUser = "PercentGainForComfortUser";
        /// <summary>
        /// The Personal keys here and the Shared keys further down look parallel, but their
        /// suffixes differ. This one ends in MinimumSessions, plural, while SharedMinimumSession is
        /// singular. Code that builds both names from a prefix and one common suffix would reach
        /// only one of them.
        /// </summary>
        public const string PersonalMinimumSessions = "PersonalMinimumSessions";
        public const string PersonalPercentage = "PersonalPercentage";
        public const string PersonalSampleSize = "PersonalSampleSize";
        public const string PhoneClipAccessoriesWebSite = "PhoneClipAccessoriesWebSite";
        public const string PhoneCompatibilityUrl = "PhoneCompatibilityUrl";
        /// <summary>
        /// PinCode, PinCodePeriod and PinCodeTrialDays sort together under P. UsePinCode, UsePLCode
        /// and UsePasscode sit under U, far from PinCode and PLCode, so related keys are not always
        /// adjacent.
        /// </summary>
        public const string PinCode = "PinCode";
        public const string PinCodePeriod = "PinCodePeriod";
        public const string PinCodeTrialDays = "PinCodeTrialDays";
        public const string PlayHoverAnimation = "PlayHoverAnimation";
        /// <summary>
        /// PLCode comes after PlayHoverAnimation because the sort ignores case: comparing
        /// "playhover" with "plcode", the third letters are a and c, so PlayHoverAnimation goes
        /// first.
        /// </summary>
        public const string PLCode = "PLCode";
        public const string PowerbandPreference = "PowerbandPreference";
        public const string PreferenceOptimization = "PreferenceOptimization";
        public const string ShowPreferenceOptimization = "ShowPreferenceOptimization";
        public const string PreferFitting = "PreferFitting";
        public const string PreferredAudioDevice = "PreferredAudioDevice";
        public const string PreferredVideoDevice = "PreferredVideoDevice";
        public const string PushToSelect = "PushToSelect";
        public const string ReadOnConnect = "ReadOnConnect";
        public const string RecalculateAllPrograms = "RecalculateAllPrograms";
        public const string RecdTransducer = "RecdTransducer";
        public const string RecommendPediatricFitting = "RecommendPediatricFitting";
        public const string RemDriverType = "RemDriverType";
        public const string RemoteControlAccessoriesWebSite = "RemoteControlAccessoriesWebSite";
        public const string RemoteFineTune = "RemoteFineTune";
        public const string RemoteFirmwareUpdate = "RemoteFirmwareUpdate";
        public const string ReugTransducer = "ReugTransducer";
        public const string RightGainToggle = "RightGainToggle";
        public const string SaveVAPreFit = "SaveVAPreFit";
        public const string ServiceSupportWebSite = "ServiceSupportWebSite";
        public const string SharedComputer = "SharedComputer";
        public const string SharedMinimumSession = "SharedMinimumSession";
        public const string SharedPercentage = "SharedPercentage";
        public const string SharedSampleSize = "SharedSampleSize";
        public const string ShouldBase64Encode = "ShouldBase64Encode";
        public const string ShowADLAfterRead = "ShowADLAfterRead";
        public const string ShowADLDemoData = "ShowADLDemoData";
        public const string ShowADLObservations = "ShowADLObservations";
        public const string ShowAudiogramPhonemes = "ShowAudiogramPhonemes";
        public const string ShowObrirexWebsiteURL = "ShowObrirexWebsiteURL";
        public const string ShowBimodalFitting = "ShowBimodalFitting";
        public const string ShowBinauralCorrection = "ShowBinauralCorrection";
        public const string ShowBrandWebsiteMenu = "ShowBrandWebsiteMenu";
        public const string ShowCableGuideMenu = "ShowCableGuideMenu";
        public const string ShowCatalogOrder = "ShowCatalogOrder";
        public const string ShowCommDevicesTestButton = "ShowCommDevicesTestButton";
        public const string ShowCustomTargetRules = "ShowCustomTargetRules";
        public const string ShowDummyProgram = "ShowDummyProgram";
        /// <summary>
        /// ShoweCademyMenu and ShoweCommerceMenu keep their lower-case e exactly as written. Key
        /// matching is by string value, so a caller typing the capitalised form as a literal would
        /// name a different key unless the lookup ignores case.
        /// </summary>
        public const string ShoweCademyMenu = "ShoweCademyMenu";
        public const string ShoweCommerceMenu = "ShoweCommerceMenu";
        public const string ShowFeatureDemo = "ShowFeatureDemo";
        public const string ShowFeaturesWithOneValue = "ShowFeaturesWithOneValue";
        public const string ShowFrequentEnvironments = "ShowFrequentEnvironments";
        public const string ShowHandsFree = "ShowHandsFree";
        public const string ShowHelpAboutBrand = "ShowHelpAboutBrand";
        public const string ShowHelpAboutDSL = "ShowHelpAboutDSL";
        public const string ShowHelpConnectionsAssist = "ShowHelpConnectionsAssist";
        public const string ShowHelpFeatureDemos = "ShowHelpFeatureDemos";
        public const string ShowHelpFirmwareUpdate = "ShowHelpFirmwareUpdate";
        public const string ShowHelpTestDevice = "ShowHelpTestDevice";
        public const string ShowInputGesturesInMenuBar = "ShowInputGesturesInMenuBar";
        public const string ShowInSituForCustom = "ShowInSituForCustom";
        public const string ShowInSituKeyboardShortCuts = "ShowInSituKeyboardShortCuts";
        public const string ShowInstrumentE2EComm = "ShowInstrumentE2EComm";
        public const string ShowInstrumentManageAccessories = "ShowInstrumentManageAccessories";
        public const string ShowLockToggle = "ShowLockToggle";
        public const string ShowManageProgramNames = "ShowManageProgramNames";
        public const string ShowMenuOtherE2E = "ShowMenuOtherE2E";
        public const string ShowMenuOtherMFI = "ShowMenuOtherMFI";
        public const string ShowMenuOtherWireless = "ShowMenuOtherWireless";
        public const string ShowMenuStyleCustom = "ShowMenuStyleCustom";
        public const string ShowMenuStyleMIH = "ShowMenuStyleMIH";
        public const string ShowMenuStyleRIE = "ShowMenuStyleRIE";
        public const string ShowMicrophoneDevice = "ShowMicrophoneDevice";
        public const string ShowNoahlinkWireless = "ShowNoahlinkWireless";
        public const string ShowPatientConsentMenu = "ShowPatientConsentMenu";
        public const string ShowPatientEducation = "ShowPatientEducation";
        /// <summary>
        /// The spelling with three s letters in Losss is part of the key string itself. Changing it
        /// in either the field name or the value would break the match between them, and the value
        /// alone decides which preference is reached.
        /// </summary>
        public const string ShowPatientHearingLosssSimulator = "ShowPatientHearingLosssSimulator";
        public const string ShowPediatricFittingRules = "ShowPediatricFittingRules";
        public const string ShowPHHA = "ShowPHHA";
        public const string ShowServiceSupportMenuItem = "ShowServiceSupportMenuItem";
        public const string ShowSoldButton = "ShowSoldButton";
        public const string ShowSoundShaper = "ShowSoundShaper";
        public const string ShowSpeechTestResult = "ShowSpeechTestResult";
        public const string ShowSurroundSound = "ShowSurroundSound";
        public const string ShowTeleaudiologyConsent = "ShowTeleaudiologyConsent";
        public const string ShowToolsBrandGuide = "ShowToolsBrandGuide";
        public const string ShowTSGMenuItem = "ShowTSGMenuItem";
        public const string ShowTVMenuItem = "ShowTVMenuItem";
        public const string ShowVideoDevice = "ShowVideoDevice";
        public const string ShowWebBrandURLPref = "ShowWebBrandURLPref";
        public const string SidebarState = "SidebarState";
        public const string SNS = "SNS";
        public const string SpeakerConfig = "SpeakerConfig";
        public const string SpecType = "SpecType";
        public const string SpeechTestPreference = "SpeechTestPreference";
        /// <summary>
        /// StartScrn_FineTune and StartScrn_NewFitting share a prefix but are two separate keys.
        /// Sorting places the underscore forms ahead of StimulusType.
        /// </summary>
        public const string StartScrn_FineTune = "StartScrn_FineTune";
        public const string StartScrn_NewFitting = "StartScrn_NewFitting";
        public const string StimulusType = "StimulusType";
        public const string Streamer2AccessoriesWebSite = "Streamer2AccessoriesWebSite";
        public const string SubscriptionKey = "SubscriptionKey";
        /// <summary>
        /// This string is also the value of LOUD_TARGET_CURVE_COEF above, so the two fields name
        /// one preference and stay interchangeable only while their values match.
        /// </summary>
        public const string SuperPowerLoudTargetCurvePercent = "SuperPowerLoudTargetCurvePercent";
        /// <summary>
        /// The soft-curve key has no second field sharing its value, unlike its loud counterpart on
        /// the line above.
        /// </summary>
        public const string SuperPowerSoftTargetCurvePercent = "SuperPowerSoftTargetCurvePercent";
        public const string SupportThreeGainHandles = "SupportThreeGainHandles";
        public const string SupportUrl = "SupportUrl";
        public const string SystemAnalyticsDate = "SystemAnalyticsDate";
        public const string TargetRule = "TargetRule";
        public const string TeleaudiologyInitialStatus = "TeleaudiologyInitialStatus";
        public const string TeleaudiologyStatus = "TeleaudiologyStatus";
        public const string Transducer = "Transducer";
        public const string Tubing = "Tubing";
        public const string TVWebSite = "TVWebSite";
        public const string TypeOfCircuit = "TypeOfCircuit";
        /// <summary>
        /// The five Updates keys are independent strings grouped only by prefix. EnableUpdates,
        /// EnableWebUpdates and ForceInstrumentUpdates, sorted under E and F, are separate from
        /// this group even though their names mention updates.
        /// </summary>
        public const string UpdatesCheckOnSchedule = "UpdatesCheckOnSchedule";
        public const string UpdatesDownloadAutomatically = "UpdatesDownloadAutomatically";
        public const string UpdatesFrequency = "UpdatesFrequency";
        public const string UpdatesNextCheckDate = "UpdatesNextCheckDate";
        public const string UpdatesReminderDate = "UpdatesReminderDate";
        public const string Use20or16GainHandlers = "Use20or16GainHandlers";
        /// <summary>
        /// The Use prefix gathers many unrelated keys under U, from UseBoneConduction through
        /// UseUCL. Apart from the Personal and Shared groups, no field in this class is named by a
        /// pattern that code could safely build at run time.
        /// </summary>
        public const string UseBoneConduction = "UseBoneConduction";
        public const string UseDemoEnvironment = "UseDemoEnvironment";
        public const string UseFactorySettings = "UseFactorySettings";
        public const string UseLectureEnvironment = "UseLectureEnvironment";
        public const string UsePasscode = "UsePasscode";
        public const string UsePinCode = "UsePinCode";
        public const string UsePLCode = "UsePLCode";
        public const string UserGuidesAsPDF = "UserGuidesAsPDF";
        public const string UserGuidesUrl = "UserGuidesUrl";
        public const string UserGuideWebSite = "UserGuideWebSite";
        public const string UserHelpFilesPath = "UserHelpFilesPath";
        public const string UseUCL = "UseUCL";
        public const string Vent = "Vent";
        public const string VideoDevice = "VideoDevice";
        public const string VideoUrl = "VideoUrl";
        public const string WebLaunchSite = "WebLaunchSite";
        public const string WhatsNewURL = "WhatsNewURL";
        public const string WPFSoftwareRender = "WPFSoftwareRender";
        /// <summary>
        /// Position carries no meaning. The list is mostly alphabetical, but these last entries and
        /// a few earlier ones, such as OfflineFirmwareUpdateJallerix and ShowPreferenceOptimization, sit
        /// out of order. Keys are matched by string value, so entries can be moved without effect.
        /// </summary>
        public const string AutoREMAppliedFrequencies = "AutoREMAppliedFrequencies";
        /// <summary>
        /// AutoREMAppliedFrequencies, AutoREMOpenTolerance and AutoREMStandardTolerance share the
        /// AutoREM prefix but are three separate keys. In the case-insensitive order used elsewhere
        /// they would fall just after AutorelateSaveOption, since the l of relate sorts before the
        /// m of REM.
        /// </summary>
        public const string AutoREMOpenTolerance = "AutoREMOpenTolerance";
        public const string AutoREMStandardTolerance = "AutoREMStandardTolerance";
        public const string NoahUrl = "NoahUrl";
    }
}
