/*
 * Ids for menu items across the application's menus, kept as strings so registration and look-up
 * share one spelling. Older entries use upper-case field names with PascalCase literal values,
 * while later ones mostly use nameof; in both styles the value, not the field name, is what
 * matching sees. Several values are shared with NavigationItemIds, so a menu item and a navigation
 * item can carry the same id text.
 */
namespace CyveZo.Fuse2.UICommon
{
    public static class MenuIDs
    {
        public const string EXIT = "Exit";
        public const string HOME = "Home";
        /// <summary>
        /// HOME_FILE_SEPARATOR has its own id, "HomeFileSeparator", distinct from the shared
        /// "separator" value below.
        /// </summary>
        public const string HOME_FILE_SEPARATOR = "HomeFileSeparator";
        public const string FILE = "File";
        public const string EDIT = "Edit";
        public const string VIEW = "View";
        public const string HELP = "Help";
        public const string SAVE = "Save";
        public const string INSTRUMENT = "Instrument";
        public const string FITTING = "Fitting";
        public const string PRINT = "Print";
        public const string UNDO = "Undo";
        public const string REDO = "Redo";
        /// <summary>
        /// COUPLER's value is "CouplerType", not "Coupler".
        /// </summary>
        public const string COUPLER = "CouplerType";
        public const string ABOUT = "About";
        public const string BRAND_HELP = "BrandHelp";
        /// <summary>
        /// "Accessories" is also the value of NavigationItemIds.InstrumentAccessoryPairing.
        /// </summary>
        public const string ACCESSORIES = "Accessories";
        public const string WIRELESS_ACCESSORIES = "WirelessAccessories";
        /// <summary>
        /// BLE_ACCESSORIES's value is "BLEDevices".
        /// </summary>
        public const string BLE_ACCESSORIES = "BLEDevices";
        public const string TwoCCcoupler = "2ccCouler";
        public const string OESCoupler = nameof(OESCoupler);
        public const string CableGuide = nameof(CableGuide);
        public const string ConnectionAssistance = nameof(ConnectionAssistance);
        public const string FeatureDemos = nameof(FeatureDemos);
        public const string BrandWebSite = nameof(BrandWebSite);
        /// <summary>
        /// Value is "BrandeCademy", with a lower-case e and a capital C, unlike the field name.
        /// </summary>
        public const string BrandEcademy = "BrandeCademy";
        public const string BrandeCommerce = nameof(BrandeCommerce);
        public const string CheckForUpdates = nameof(CheckForUpdates);
        public const string Language = nameof(Language);
        public const string StimulusType = nameof(StimulusType);
        public const string Measurement = nameof(Measurement);
        public const string SpeechWeightedNoise = nameof(SpeechWeightedNoise);
        public const string PureTone = nameof(PureTone);
        public const string AudiogramCounseling = nameof(AudiogramCounseling);
        public const string In_SituAudiometry = nameof(In_SituAudiometry);
        public const string UniteAccessories = nameof(UniteAccessories);
        public const string Tools = nameof(Tools);
        /// <summary>
        /// Value "ImportThresholds" differs from DialogNames.DialogImportThresholds, so the menu id
        /// and the dialog name are not interchangeable.
        /// </summary>
        public const string ImportThresholds = nameof(ImportThresholds);
        public const string EnableSafeFitting = nameof(EnableSafeFitting);
        /// <summary>
        /// Same text as NavigationItemIds.AutoREM.
        /// </summary>
        public const string AutoREM = nameof(AutoREM);
        public const string AutoREMReset = nameof(AutoREMReset);
        public const string UseUCL = nameof(UseUCL);
        public const string UseBoneConduction = nameof(UseBoneConduction);
        public const string ReadFromDatabase = nameof(ReadFromDatabase);
        public const string FittingCustomTargetRule = nameof(FittingCustomTargetRule);
        public const string BinauralCorrection = nameof(BinauralCorrection);
        public const string Autorelate = nameof(Autorelate);
        /// <summary>
        /// Value ends in "InitialFitting" with a capital F, while the field name has a lower-case
        /// f.
        /// </summary>
        public const string ResetToInitialfitting = "ResetToInitialFitting";
        public const string FittingTargetRule = nameof(FittingTargetRule);
        public const string GainAdjustments = nameof(GainAdjustments);
        /// <summary>
        /// Same text as NavigationItemIds.AdvancedFeatures.
        /// </summary>
        public const string AdvancedFeatures = nameof(AdvancedFeatures);
        /// <summary>
        /// Same text as NavigationItemIds.InstrumentPhysicalProperties.
        /// </summary>
        public const string PhysicalProperties = nameof(PhysicalProperties);
        public const string TalrelioGuide = nameof(TalrelioGuide);
        /// <summary>
        /// Same text as NavigationItemIds.DataLogging.
        /// </summary>
        public const string DataLogging = nameof(DataLogging);
        /// <summary>
        /// Same text as NavigationItemIds.FittingEVFT, whose field name differs.
        /// </summary>
        public const string EnvironmentalOptimizer = nameof(EnvironmentalOptimizer);
        public const string TinnitusSoundGenerator = nameof(TinnitusSoundGenerator);
        public const string BeepsVC = nameof(BeepsVC);
        /// <summary>
        /// A literal with the same text nameof would give.
        /// </summary>
        public const string Preferences = "Preferences";
        public const string InsertionGain = nameof(InsertionGain);
        public const string Read = nameof(Read);
        public const string Reconfigure = nameof(Reconfigure);
        public const string CalibrateDFS = nameof(CalibrateDFS);
        public const string Ear2EarCommunication = nameof(Ear2EarCommunication);
        public const string HITestMode = nameof(HITestMode);
        /// <summary>
        /// Same text as MainViewNames.TestDeviceParentPage.
        /// </summary>
        public const string TestDevice = nameof(TestDevice);
        public const string Reset = nameof(Reset);
        public const string UserConsent = nameof(UserConsent);
        public const string Notifications = nameof(Notifications);
        public const string SoundPlayer = nameof(SoundPlayer);
        public const string AccessoryUpdate = nameof(AccessoryUpdate);
        public const string ApplyInitialFitMenu = nameof(ApplyInitialFitMenu);
        public const string AutoFit = nameof(AutoFit);
        public const string OpenLeftREM = nameof(OpenLeftREM);
        public const string REMonTOP = nameof(REMonTOP);
        public const string SavetoNoah = nameof(SavetoNoah);
        public const string OpenRightREM = nameof(OpenRightREM);
        public const string Connect = nameof(Connect);
        public const string Restore = nameof(Restore);
        public const string Update = nameof(Update);
        public const string TargetRuleParameters = nameof(TargetRuleParameters);

        /// <summary>
        /// Value is all lower-case: "separator".
        /// </summary>
        public const string Separator = "separator";
        
        /// <summary>
        /// Values use an underscore: "Mute_Left" and "Mute_Right".
        /// </summary>
        public const string MuteLeft = "Mute_Left";
        public const string MuteRight = "Mute_Right";
   
        /// <summary>
        /// The five in-situ values drop the InSitu prefix, so the text is "MarkResponse" rather
        /// than "InSituMarkResponse".
        /// </summary>
        public const string InSituMarkResponse = "MarkResponse";
        public const string InSituNoResponse = "NoResponse";
        public const string InSituRemovePoint = "RemovePoint";
        public const string InSituRemoveAllPoints = "RemoveAllPoints";
        public const string InSituImportACPoint = "ImportACPoint";
        public const string PediatricsMeasurements = nameof(PediatricsMeasurements);
        public const string FirmwareUpdate = nameof(FirmwareUpdate);
        public const string AboutDSLv5 = nameof(AboutDSLv5);
        public const string BrandServiceSupport = nameof(BrandServiceSupport);
        public const string BrandTV = nameof(BrandTV);
        public const string FeaturesAndSpecs = nameof(FeaturesAndSpecs);
        public const string Education = nameof(Education);
        public const string HearingLossSimulator = nameof(HearingLossSimulator);
        /// <summary>
        /// Same text as NavigationItemIds.Counseling.
        /// </summary>
        public const string Counseling = nameof(Counseling);
        /// <summary>
        /// Same text as NavigationItemIds.ChangeFittingType.
        /// </summary>
        public const string ChangeFittingType = nameof(ChangeFittingType);

        public const string Dev = nameof(Dev);
        public const string Dev_Theme = nameof(Dev_Theme);
    }
}
