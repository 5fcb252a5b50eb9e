/*
 * Shared string constants, most of whose values equal their own names, together with two
 * coupler-type defaults and one settable flag. The strings fall into families: AutoREMDevices
 * entries, DevOps entries, Previous entries paired with current ones, and path and folder names. A
 * few values differ from their constant names, so search by value when tracing where a key is read
 * or written.
 */
using CyveZo.XPlatform.Common;
namespace CyveZo.Fuse3.Shared.Common
{
    public static class ConfigConstants
    {
        /// <summary>
        /// Both coupler values are compile-time enum constants, so code that reads them gets the
        /// member fixed here with no runtime lookup.
        /// </summary>
        public const CouplerTypes DefaultCouplerType = CouplerTypes.EarSimulator;
        /// <summary>
        /// A separate constant from DefaultCouplerType, so the two can be set to different coupler
        /// types independently.
        /// </summary>
        public const CouplerTypes OESConversionCouplerType = CouplerTypes.Illumigear;

        /// <summary>
        /// C# const values are inlined into each referencing assembly at compile time, so changing
        /// a value here takes effect elsewhere only after those assemblies are rebuilt.
        /// </summary>
        public const string AccessoryUpdater = "AccessoryUpdater";
        public const string AdobeDownLoadAddress = "AdobeDownLoadAddress";
        public const string AirLinkTestToolPath = "AirLinkTestToolPath";
        public const string AllowOnlineFeatureFlags = "AllowOnlineFeatureFlags";
        public const string AllowRemoteServices = "AllowRemoteServices";
        public const string AllowWebUpdates = "AllowWebUpdates";
        public const string AnimationsPath = "AnimationsPath";
        public const string AssistAppVersionInfo = "AssistAppVersionInfo";
        /// <summary>
        /// The String suffix appears only in the constant name; the value omits it, and the same
        /// holds for MainPicturesString, ShellString and ThumbnailString.
        /// </summary>
        public const string AttachmentsString = "Attachments";
        public const string AudioFolder = "AudioFolder";
        public const string AuricalFreeFitWizardConfigFile = "AuricalFreeFitWizardConfigFile";
        public const string AuricalPlusLeftCalFile = "AuricalPlusLeftCalFile";
        public const string AuricalPlusRightCalFile = "AuricalPlusRightCalFile";
        /// <summary>
        /// One AutoREMDevices key per suffix; each value equals its constant name, so adding a
        /// family member means adding another constant of the same shape.
        /// </summary>
        public const string AutoREMDevicesAffinity = "AutoREMDevicesAffinity";
        public const string AutoREMDevicesAvant = "AutoREMDevicesAvant";
        public const string AutoREMDevicesCallisto = "AutoREMDevicesCallisto";
        public const string AutoREMDevicesIMCCompliance = "AutoREMDevicesIMCCompliance";
        public const string AutoREMDevicesMaestro = "AutoREMDevicesMaestro";
        public const string AutoREMDevicesMeasure = "AutoREMDevicesMeasure";
        public const string AutoREMDevicesOtoPad = "AutoREMDevicesOtoPad";
        public const string AutoREMDevicesZalriVio = "AutoREMDevicesZalriVio";
        public const string AutoREMDevicesPrimus = "AutoREMDevicesPrimus";
        public const string AutoREMDevicesStudio = "AutoREMDevicesStudio";
        public const string AutoREMDevicesUnity = "AutoREMDevicesUnity";
        public const string BinPath = "BinPath";
        public const string Brand = "Brand";
        public const string BrandRegistryKey = "BrandRegistryKey";
        public const string CableHelpFilesPath = "CableHelpFilesPath";
        public const string CDIPath = "CDIPath";
        public const string CloudAgentLicence = "CloudAgentLicence";
        public const string CloudAgentProdLicence = "CloudAgentProdLicence";
        public const string CommonPath = "CommonPath";
        public const string CounselingToolRegPath = "CounselingToolRegPath";
        public const string CurveConfiguration = "CurveConfiguration";
        public const string DataGlobalPath = "DataGlobalPath";
        public const string DataPath = "DataPath";
        public const string DefaultHostProvider = "DefaultHostProvider";
        public const string DefaultLanguage = "DefaultLanguage";
        public const string DeveloperProductDataCommonBrandPath = "DeveloperProductDataCommonBrandPath";
        public const string DeveloperProductDataCommonPath = "DeveloperProductDataCommonPath";
        /// <summary>
        /// The DevOps keys form one family of identifiers, sizes, names, versions and dates, with a
        /// parallel MarketDb subset further down.
        /// </summary>
        public const string DevOpsEventId = "DevOpsEventId";
        public const string DevOpsKey = "DevOpsKey";
        public const string DevOpsUpdateDisplayName = "DevOpsUpdateDisplayName";
        public const string DevOpsUpdatedProductVersion = "DevOpsUpdatedProductVersion";
        public const string DevOpsUpdatedMarketDbVersion = "DevOpsUpdatedMarketDbVersion";
        public const string DevOpsUpdateReleaseDate = "DevOpsUpdateReleaseDate";
        public const string DevOpsURI = "DevOpsURI";
        public const string DevOpsZipLength = "DevOpsZipLength";
        public const string DevOpsZipName = "DevOpsZipName";
        public const string DevOpsMarketDb = "DevOpsMarketDb";
        public const string DevOpsMarketEventId = "DevOpsMarketEventId";
        public const string DevOpsMarketDbVersion = "DevOpsMarketDbVersion";
        public const string DisplayName = "DisplayName";
        public const string DisplayNameFull = "DisplayNameFull";
        /// <summary>
        /// The value is DisplayTimerEnabled, which omits Operation from the constant name.
        /// </summary>
        public const string DisplayOperationTimerEnabled = "DisplayTimerEnabled";
        public const string ExceptionShowUI = "ExceptionShowUI";
        public const string IxdetorEnvironment = "IxdetorEnvironment";
        public const string GTIN = "GTIN";
        public const string HasLegacyProducts = "HasLegacyProducts";
        public const string HierarchyFile = "HierarchyFile";
        public const string HLSimEnglishPath = "HLSimEnglishPath";
        public const string HLSimLanguageIndependentPath = "HLSimLanguageIndependentPath";
        public const string HLSimPath = "HLSimPath";
        /// <summary>
        /// The constant name differs from its value, IgnorePrivateLabelCheck, and does not follow
        /// the naming pattern of the other constants.
        /// </summary>
        public const string IGNORE_PLCODE_CHECK = "IgnorePrivateLabelCheck";
        public const string ImagePath = "ImagePath";
        public const string ImagesFolder = "ImagesFolder";
        public const string InEarPicturesPath = "InEarPicturesPath";
        public const string InternationalLanguageID = "InternationalLanguageID";
        public const string LanguagePath = "LanguagePath";
        public const string LogLevel = "LogLevel";
        public const string MainPicturesPath = "MainPicturesPath";
        public const string MainPicturesString = "MainPictures";
        public const string ManufacturingDate = "ManufacturingDate";
        public const string Market = "Market";
        public const string MarketFilesPath = "MarketFilesPath";
        public const string MarketDbPath = "MarketDbPath";
        public const string MarketingThumbnailsPath = "MarketingThumbnailsPath";
        public const string MultiMediaFilePath = "MultiMediaFilePath";
        public const string NoahHostModuleName = "NoahHostModuleName";
        /// <summary>
        /// These two values drop the Noah prefix and use Id in place of ID, so the stored key text
        /// is ManufacturerId and ModuleId.
        /// </summary>
        public const string NoahManufacturerID = "ManufacturerId";
        public const string NoahModuleID = "ModuleId";
        public const string NordicMarkets = "NordicMarkets";
        public const string OverlayPicturePath = "OverlayPicturePath";
        /// <summary>
        /// Each Previous key mirrors a current key by name, such as PreviousGTIN and GTIN or
        /// PreviousXMLHostFile and XMLHostFile; when a key is renamed, its pair should be checked
        /// as well.
        /// </summary>
        public const string PreviousCommonAppDataUnit = "PreviousCommonAppDataUnit";
        public const string PreviousDisplayNameFull = "PreviousDisplayNameFull";
        public const string PreviousGTIN = "PreviousGTIN";
        public const string PreviousProcessName = "PreviousProcessName";
        public const string PreviousSWDataFilesPath = "PreviousSWDataFilesPath";
        public const string PreviousSWInEarPicturesPath = "PreviousSWInEarPicturesPath";
        public const string PreviousSWMainPicturesPath = "PreviousSWMainPicturesPath";
        public const string PreviousSWMarketFilesPath = "PreviousSWMarketFilesPath";
        public const string PreviousSWSpecFilesPath = "PreviousSWSpecFilesPath";
        public const string PreviousXMLHostFile = "PreviousXMLHostFile";
        public const string ProcessName = "ProcessName";
        public const string ProductCode = "ProductCode";
        public const string ProductSupportURL = "ProductSupportURL";
        public const string ProductVersion = "ProductVersion";
        public const string ReadyToInstall = "ReadyToInstall";       
        /// <summary>
        /// These three values share a RemoteDebugging: prefix with a colon separator, unlike the
        /// flat names elsewhere, so the key text has to keep the colon.
        /// </summary>
        public const string RemoteDebugging_Allow = "RemoteDebugging:Allow";
        public const string RemoteDebugging_CefPort = "RemoteDebugging:CefPort";
        public const string RemoteDebugging_WebView2Port = "RemoteDebugging:WebView2Port";
        public const string SenderAlias = "SenderAlias";
        public const string ShellString = "Shell";
        public const string SpecFilesPath = "SpecFilesPath";
        public const string SpeedLinkTestToolPath = "SpeedLinkTestToolPath";
        public const string StandaloneDatabasePath = "StandaloneDatabasePath";
        public const string StringFilesPath = "StringFilesPath";
        public const string TeleAudiologyUnsupportedDevices = "TeleAudiologyUnsupportedDevices";
        public const string ThumbnailsPath = "ThumbnailsPath";
        public const string ThumbnailString = "Thumbnail";
        public const string UserHelpFilesPath = "UserHelpFilesPath";
        public const string VideoFolder = "VideoFolder";
        public const string VideoPath = "VideoPath";
        public const string WebUpdateServerURL = "WebUpdateServerURL";
        public const string XMLHostFile = "XMLHostFile";

        /// <summary>
        /// The only mutable member: a static auto-property with no synchronization, so one value is
        /// shared by all code in the process and any assignment is seen everywhere.
        /// </summary>
        public static bool IsDeleteCPD { get; set; }
    }
}
