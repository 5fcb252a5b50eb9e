/*
 * Reads application settings from the executable's .config file and turns them into resolved
 * paths, cached flags, product lookups and a check of whether two hearing products can be fitted
 * as a binaural pair. The class is a lazily created singleton. Its constructor opens the config
 * file, logs a startup banner, builds the string, preference and steganography services, and
 * registers background actions: steganography setup, string service setup, preference loading,
 * post-load cleanup and InitializeConfigMan. InitializeConfigMan reads several settings and then
 * builds the data access layer, which most later product, feature and environment methods forward
 * to. Many flags are nullable booleans that are filled on first use and then reused.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using DRANOZA.Fitting.Preferences;
using DRANOZA.Rfu.Service.Client;
using DRANOZA.Rfu.Service.Client.Interfaces;
using DRANOZA.Steganography.Interfaces;
using DRANOZA.Steganography.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CyveZo.Fuse2.DataAccessLayer;
using CyveZo.Fuse2.StringService;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.AutomatedPreference;
using CyveZo.Fuse3.AutomatedPreference.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.MultiMedia.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Configuration;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Encryption;
using CyveZo.XPlatform.Encryption.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.Config
{
    /// <summary>
    /// Holds configuration state for the whole application and is reached through Instance. Members
    /// that forward to _Loader need InitializeDataLoader to have run first, because _Loader stays
    /// null until then.
    /// </summary>
    public class ConfigMan : IConfigMan
    {
        /// <summary>
        /// Upper bound used by GetProduct. Private-label checks on legacy products apply only to
        /// customer codes above this value, so a code of 100 or less never removes a legacy
        /// product.
        /// </summary>
        private const int CustomerPreferedCodeMaxRange = 100;
        private const string ComInterfaceAnimationsFileName = "ComInterfaceAnimations.xml";
        /// <summary>
        /// File name joined to the common application data path in
        /// InitializeAutomatedPreferenceService to give the automated preference store.
        /// </summary>
        private const string AutomatedPreferencesFileName = "AutomatedPreferences.json";
        private const string RfuExtension = ".rfu";
        /// <summary>
        /// Subfolder name appended both to the DataPath setting for installed packages and to the
        /// common application data staging path for downloaded packages.
        /// </summary>
        private const string RfuFolder = "RFU";

        /// <summary>
        /// Built with a null assembly in the constructor. It supplies the data path roots for
        /// DocumentsPath and for the automated preference file.
        /// </summary>
        private readonly AssemblyInfo _AssemblyInfo;

        // Folder paths for Counseling Resources
        private string _DefaultLanguage;
        /// <summary>
        /// Relative folder names read from settings in InitializeCounseling. They are joined to
        /// both the common counseling path and the per-language path, and stay null when counseling
        /// resources are unavailable.
        /// </summary>
        private string _AudioFolder;
        private string _VideoFolder;
        private string _ImagesFolder;

        // The class which will be used to read data from Data Abstraction Layer
        private IDataAccessLayer _Loader = null;
        /// <summary>
        /// Opened from the executing assembly's location in InitializeConfiguration. While it is
        /// null, GetApplicationPreference returns null for every key.
        /// </summary>
        private System.Configuration.Configuration _ConfApp = null;
        /// <summary>
        /// Created in the constructor but not usable until InitializeSteganography or
        /// InitializeCoreServices has awaited its InitializeAsync. It is also handed to the data
        /// access layer and registered in RegisterServices.
        /// </summary>
        private ISteganographyService _SteganographyService = null;

        // Used by global singleton property
        private static ConfigMan _Instance = null;

        // Used to map the RIC devices to process 
        private List<HardwarePlatform> _Cros_MatchingHardwarePlatforms_Palladium = new List<HardwarePlatform>() { HardwarePlatform.Palladium_S, HardwarePlatform.Palladium_TX };
        /// <summary>
        /// Groups of hardware platforms that count as compatible for CROS fitting. Two devices on
        /// different platforms in the same inner list are not treated as a platform mismatch.
        /// </summary>
        private List<HardwarePlatform> _Cros_MatchingHardwarePlatforms_Gallium = new List<HardwarePlatform>() { HardwarePlatform.Gallium, HardwarePlatform.Gallium_TX };
        /// <summary>
        /// Filled by InitializeCrosHardwarePlatforms with the two group lists above, and read by
        /// DevicesHaveCrosHwPlatformMismatch.
        /// </summary>
        private List<List<HardwarePlatform>> _Cros_MatchingHardwarePlatforms = new List<List<HardwarePlatform>>();

        /// <summary>
        /// Lazy caches: null means not yet computed. Each is set on first read and reused after
        /// that, so later changes to settings or preferences are not seen. The exception is the RFT
        /// flag, which a background continuation can overwrite.
        /// </summary>
        private bool? _IsVA = null;
        private bool? _AllowRemoteServices;
        private bool? _IsRftServiceEnabled;
        private bool? _IsRfuServiceEnabled;
        private bool? _IsLiveAssistEnabled;
        private bool? _IsProductUpdateEnabled;
        private bool? _HasLegacyProducts;

        /// <summary>
        /// Indicates if the ConfigMan has been initialized.
        /// </summary>
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Path to the counseling resources common to all languages.
        /// </summary>
        public string CounselingCommonPath { get; private set; }

        /// <summary>
        /// Root of the per-language counseling folders, always ending in a directory separator. It
        /// stays null when counseling resources are unavailable or the LanguagePath setting is
        /// missing, and SetCounselingLocalizedPaths then does nothing.
        /// </summary>
        public string CounselingLanguagePath { get; private set; }

        /// <summary>
        /// Path to the Audio Files for the current language localization
        /// </summary>
        public string CounselingLocalizedAudioPath { get; private set; }

        /// <summary>
        /// Path to the Video Files for the current language localization
        /// </summary>
        public string CounselingLocalizedVideoPath { get; private set; }

        /// <summary>
        /// Path to the Images Files for the current language localization
        /// </summary>
        public string CounselingLocalizedImagesPath { get; private set; }

        /// <summary>
        /// Path to the Audio Files common to all languages
        /// </summary>
        public string CounselingCommonAudioPath { get; private set; }

        /// <summary>
        /// Path to the Video Files common to all languages
        /// </summary>
        public string CounselingCommonVideoPath { get; private set; }

        /// <summary>
        /// Path to the Images Files common to all languages
        /// </summary>
        public string CounselingCommonImagesPath { get; private set; }
        /// <summary>
        /// Path to the Counseling Hierarchy File
        /// </summary>
        public string CounselingHierarchyFile { get; private set; }

        /// <summary>
        /// Computed once in the constructor from the My Documents folder, using major-version and
        /// user subfolders. The flag passed asks for an empty result when the folder does not
        /// exist.
        /// </summary>
        public string DocumentsPath { get; }

        /// <summary>
        /// Indicates whether the Counseling resources (usually supplied by the DistStor)
        /// are available.
        /// </summary>
        public bool CounselingResourcesAvailable { get; private set; }

        /// <summary>
        /// Set by InitializeWebUpdates. It is true when the AllowWebUpdates setting is missing,
        /// empty or exactly "1", and false for any other value.
        /// </summary>
        public bool AllowWebUpdates { get; private set; }

        /// <summary>
        /// Provides access to the shared String Service Manager
        /// </summary>
        public IStringServiceManager StrServiceManager { get; set; }

        /// <summary>
        ///  Provides access to the shared Preference Service
        /// </summary>
        public IPreferenceService PreferenceServiceNew { get; set; }

        /// <summary>
        ///  Get the Assist App Version for setting FWVersion
        /// </summary>
        public int AssistAppVersion { get; private set; }

        /// <summary>
        ///  Indicates whether session timer window displayed or not
        /// </summary>
        public bool IsDisplayTimerEnabled { get; private set; }

        /// <summary>
        /// Contains the full list of Products configurable from JALLERIX.
        /// </summary>
        public List<Fuse3.DomainSupport.Product> MasterProductList
        {
            get
            {
                // Returns null until InitializeDataLoader has created the loader, so callers such
                // as GetProduct check for null before searching.
                return _Loader?.MasterProductList;
            }
        }

        public List<Family> ProductFamilies
        {
            // Unlike MasterProductList, this reads _Loader directly, so it needs
            // InitializeDataLoader to have run.
            get { return _Loader.ProductFamilies; }
        }

        /// <summary>
        /// Curve configuration as a bit pattern - 12 bit bit Pattern
        
        ///bit0 – Live listen for MPO
        ///bit1 – AGCi
        ///bit2 – AGCo
        ///bit3 ? Compressive Encoder Threshold
        ///bit4 ? Compressive Mod Start Threshold
        ///bit5 ? Compression Time Constant
        ///bit6 ? Input Level Threshold
        ///bit7 ? FOP 1 Digi L,
        ///bit8 ? Input level threshold 2 Digi R
        ///bit9 ? Input level threshold 3 VC Digi L
        ///bit10 ? Input level threshold 4 VC Digi R - sound effect threshold
        ///bit11 ? Input level threshold 5 sound effect threshold R
        /// </summary>
        public int CurveConfiguration { get; private set; }

        /// <summary>
        /// Reuses RFT module ID and Manufacture ID
        /// </summary>
        public int NoahModuleId { get; private set; }

        /// <summary>
        /// IgnorePrivateLabelCheck
        /// </summary>
        public bool IgnorePrivateLabelCheck { get; private set; }

        /// <summary>
        /// Replaced each time InitializeConfigMan is called and null before the first call.
        /// Awaiting it waits for the whole initialization sequence, including data loading.
        /// </summary>
        public Task InitializeTask
        {
            get; private set;
        }

        // Application Startup level Service
        public IAutomatedPreferenceService AutomatedPrefServiceManager { get; set; }

        /// <summary>
        /// Raised by SetCounselingLocalizedPaths each time it recomputes the localized audio, video
        /// and image paths, including when it falls back to the default language.
        /// </summary>
        public event EventHandler PathsChanged;

        /// <summary>
        /// Singleton instance accessor
        /// </summary>
        public static ConfigMan Instance
        {
            // The first access runs the private constructor, which opens the config file and
            // registers the background actions. Later accesses return the same object.
            get
            {
                if (_Instance == null)
                {
                    _Instance = new ConfigMan();
                }

                return _Instance;
            }
        }
        // lock object used to test/set the RFT service enabled flag
        private readonly object _rftLock = new object();

        /// <summary>
        /// Private constructor (singleton pattern)
        /// </summary>
        private ConfigMan()
        {
            // Must run first: LogStartupConfigValues and every GetApplicationPreference call read
            // _ConfApp, and would get null for every key without it.
            InitializeConfiguration();

            LogStartupConfigValues();

            // Fills the CROS platform groups used when checking binaural fitting.
            InitializeCrosHardwarePlatforms();

            StrServiceManager = new StringServiceManager();
            PreferenceServiceNew = new DRANOZA.Fitting.Preferences.Implementations.PreferenceService();
            _AssemblyInfo = new AssemblyInfo(assembly: null);

            // Builds the steganography service with the shared configuration object and a new AES
            // encryption instance. Its folders are supplied later, in InitializeAsync.
            _SteganographyService = new SteganographyService(ConfigurationLoader.Configuration, new CyveZoAesEncryption(), new SteganographyDatabaseService(null), null, null);

            // DocumentsPath is get-only, so it can only be assigned here in the constructor.
            DocumentsPath = _AssemblyInfo.GetDataPath(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), includeDateSubfolder: true, includeUsersInSubFolder: true, includeCommon: true, AssemblyInfo.VersionType.MajorVersions, returnEmptyIfNotExists: true);

            // register some actions to be taken on a background thread
            CyveZo.Fuse3.Shared.Common.JALLERIXBackgroundService.RegisterAction(InitializeSteganography, "InitializeSteganography", Phase.Phase1);

            // InitializeStringService is synchronous, so it is wrapped in Task.Run to give the
            // background service a task to track.
            JALLERIXBackgroundService.RegisterAction(
                () => Task.Run(() =>
                {
                    InitializeStringService();
                }),
                "InitializeStringService",
                Phase.Phase1
            );
            JALLERIXBackgroundService.RegisterAction(LoadPreferences, "LoadPreferences");
            JALLERIXBackgroundService.RegisterAction(PostPreferenceLoad, "PostPreferenceLoad", Phase.Phase2);
            JALLERIXBackgroundService.RegisterAction(InitializeConfigMan, "InitializeConfigMan");
        }
        /// <summary>
        /// Writes a banner to the startup log. A missing setting returns null and shows as empty
        /// text in the interpolated lines.
        /// </summary>
        private void LogStartupConfigValues()
        {
            CyveZoLogger.Instance.Log($"========================================================================", CyveZo.XPlatform.Logging.Interfaces.Category.StartUpShutDown);
            CyveZoLogger.Instance.Log($"Date Time: {DateTime.Now}", CyveZo.XPlatform.Logging.Interfaces.Category.StartUpShutDown);
            CyveZoLogger.Instance.Log($"Product: {GetApplicationPreference("DisplayNameFull")}", CyveZo.XPlatform.Logging.Interfaces.Category.StartUpShutDown);
            CyveZoLogger.Instance.Log($"Brand: {GetApplicationPreference("Brand")}", CyveZo.XPlatform.Logging.Interfaces.Category.StartUpShutDown);
            CyveZoLogger.Instance.Log($"Version: {FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion}", CyveZo.XPlatform.Logging.Interfaces.Category.StartUpShutDown);
            CyveZoLogger.Instance.Log($"Market: {GetApplicationPreference("Market")}", CyveZo.XPlatform.Logging.Interfaces.Category.StartUpShutDown);
            CyveZoLogger.Instance.Log($"========================================================================", CyveZo.XPlatform.Logging.Interfaces.Category.StartUpShutDown);
        }
        /// <summary>
        /// Preferences are initialized and cleaned before they are loaded. After loading, the
        /// user's Language preference is pushed to the string service, replacing the
        /// DefaultLanguage value if InitializeStringService ran earlier. Target rules are
        /// initialized last, from the loaded values.
        /// </summary>
        private Task LoadPreferences() => Task.Run(async () =>
        {
            PreferenceServiceNew.InitializePreferences(this);
            PreferenceServiceNew.CleanUserPreferences();
            PreferenceServiceNew.CleanOESCouplerPreferenceIfNeeded(this);
            await PreferenceServiceNew.LoadPreferences();

            var lang = PreferenceServiceNew.GetValue<string>("Language");
            StrServiceManager.Language = lang;

            PreferenceServiceNew.InitializeTargetRules();
            CyveZoLogger.Instance.Log("ConfigMan", "LoadPreferences completed successfully.", Category.StartUpShutDown);
        });

        /// <summary>
        /// Idempotent: the two platform groups are added only when the outer list is null or empty,
        /// so calling it again does not add duplicate groups.
        /// </summary>
        private void InitializeCrosHardwarePlatforms()
        {
            if (_Cros_MatchingHardwarePlatforms == null || _Cros_MatchingHardwarePlatforms.Count == 0)
            {
                if (_Cros_MatchingHardwarePlatforms == null)
                {
                    _Cros_MatchingHardwarePlatforms = new List<List<HardwarePlatform>>();
                }

                _Cros_MatchingHardwarePlatforms.Add(_Cros_MatchingHardwarePlatforms_Palladium);
                _Cros_MatchingHardwarePlatforms.Add(_Cros_MatchingHardwarePlatforms_Gallium);
            }
        }

        /// <summary>
        /// Does the same work as the InitializeSteganography and InitializeStringService background
        /// actions, but in one task, for callers that need both finished before they go on.
        /// </summary>
        public Task InitializeCoreServices()
        {
            return Task.Run(async () =>
            {
                string databaseFolder = GetApplicationPreference("StandaloneDatabasePath");
                // Uses the brand constant that Branding reports, or RS when it reports none, to
                // pick the registry path passed to the steganography service.
                string registryPath = BrandMetadataMapper.GetBrandMetadataByBrandConstant(Branding.GetBrandConstant() ?? BrandConstant.RS).RegistryPath;
                // The StandaloneDatabasePath setting is passed as both the first and the third
                // argument.
                await _SteganographyService.InitializeAsync(databaseFolder, registryPath, databaseFolder);
                InitializeStringService();
            });
        }

        public Task InitializeSteganography()
        {
            return Task.Run(async () =>
            {
                string databaseFolder = GetApplicationPreference("StandaloneDatabasePath");
                string registryPath = BrandMetadataMapper.GetBrandMetadataByBrandConstant(Branding.GetBrandConstant() ?? BrandConstant.RS).RegistryPath;
                await _SteganographyService.InitializeAsync(databaseFolder, registryPath, databaseFolder);
            });
        }

        /// <summary>
        /// Does nothing when registerInstance is null, so no types are registered through
        /// registerType either. Otherwise it loads the shared configuration, without command-line
        /// arguments, from the executing assembly and a named remote fine tuning config file. It
        /// then registers that configuration, the existing service instances and two concrete
        /// types.
        /// </summary>
        public void RegisterServices(Action<Type, object> registerInstance, Action<Type, Type> registerType)
        {
            if (registerInstance != null)
            {
                var loaderOptions = new ConfigurationLoaderOptions
                {
                    AddCommandLine = false,
                };
                loaderOptions.AssemblyList.Add(Assembly.GetExecutingAssembly());
                loaderOptions.AssemblyConfigFileList.Add("CyveZo.Fuse2.RemoteFineTuning.dll.config");
                ConfigurationLoader.Load(new Microsoft.Extensions.Configuration.ConfigurationBuilder(), loaderOptions, CyveZoLogger.Instance);
                registerInstance(typeof(IConfiguration), ConfigurationLoader.Configuration);
                registerInstance(typeof(IStringServiceManager), StrServiceManager);
                registerInstance(typeof(IPreferenceService), PreferenceServiceNew);
                registerType(typeof(ICyveZoAesEncryption), typeof(CyveZoAesEncryption));
                registerType(typeof(ISteganographyDatabaseService), typeof(SteganographyDatabaseService));
                registerInstance(typeof(ISteganographyService), _SteganographyService);
            }
        }

        /// <summary>
        /// The IsInitialized check is made inside the task, so a call after a successful run
        /// finishes without work. IsInitialized becomes true only after every step completes. If a
        /// step throws, the flag stays false and InitializeTask is faulted.
        /// </summary>
        public Task InitializeConfigMan()
        {
            InitializeTask = Task.Run(async () =>
            {
                if (!IsInitialized)
                {
                    InitializeCurveConfiguration();
                    // Counseling must be set up before InitializeDataLoader, because the loader
                    // copies CounselingResourcesAvailable into MarketingFeaturesAvailable.
                    InitializeCounseling();
                    InitializeWebUpdates();
                    InitializeIgnorePLCheck();
                    // The curve configuration is read before this point, so data loaded later
                    // already sees the configured CurveConfiguration.
                    await InitializeDataLoader();
                    SetAssistAppVersionInfo();
                    InitializeDisplayTimer();

                    IsInitialized = true;
                }
            });
            return InitializeTask;
        }
        private void InitializeConfiguration()
        {
            // Converting the assembly location through a Uri yields a local file system path for
            // OpenExeConfiguration.
            string exePath = new Uri(Assembly.GetExecutingAssembly().Location).LocalPath;
            _ConfApp = System.Configuration.ConfigurationManager.OpenExeConfiguration(exePath);
        }
        /// <summary>
        /// Counseling resources count as available only when the CommonPath setting is non-empty
        /// and the hierarchy file exists under it. For example, CommonPath "C:\Res" becomes
        /// "C:\Res\", and HierarchyFile "h.xml" gives "C:\Res\h.xml". Only when that file exists
        /// are the language, audio, video and image paths filled in.
        /// </summary>
        private void InitializeCounseling()
        {
            // Reset first, so that a missing path or hierarchy file leaves the flag false.
            this.CounselingResourcesAvailable = false;

            this.CounselingCommonPath = FixupPath(this.GetApplicationPreference(@"CommonPath"));
            if (!string.IsNullOrEmpty(this.CounselingCommonPath))
            {
                // Check for Counseling Resource by looking for the HierarchyFile
                this.CounselingHierarchyFile = this.GetApplicationPreference("HierarchyFile");
                this.CounselingHierarchyFile =
                    Path.GetFullPath(Path.Combine(this.CounselingCommonPath, this.CounselingHierarchyFile));
                if (File.Exists(this.CounselingHierarchyFile))
                {
                    this.CounselingResourcesAvailable = true;
                }
            }

            if (this.CounselingResourcesAvailable)
            {
                this.CounselingLanguagePath = FixupPath(this.GetApplicationPreference("LanguagePath"));
                _DefaultLanguage = this.GetApplicationPreference("DefaultLanguage");
                _AudioFolder = this.GetApplicationPreference("AudioFolder");
                _VideoFolder = this.GetApplicationPreference("VideoFolder");
                _ImagesFolder = this.GetApplicationPreference("ImagesFolder");

                // For example, common path "C:\Res\" with AudioFolder "Audio" becomes
                // "C:\Res\Audio\". FixupPath adds the trailing separator and GetFullPath
                // normalizes the result.
                this.CounselingCommonAudioPath = Path.GetFullPath(FixupPath(Path.Combine(this.CounselingCommonPath, _AudioFolder)));
                this.CounselingCommonVideoPath = Path.GetFullPath(FixupPath(Path.Combine(this.CounselingCommonPath, _VideoFolder)));
                this.CounselingCommonImagesPath = Path.GetFullPath(FixupPath(Path.Combine(this.CounselingCommonPath, _ImagesFolder)));

                // The localized paths start from the default language. Callers can switch later by
                // calling SetCounselingLocalizedPaths with another language.
                SetCounselingLocalizedPaths(_DefaultLanguage);
            }
        }

        /// <summary>
        /// Defaults to false. Only text that bool.TryParse accepts, such as "true" or "False",
        /// changes it; "1" or "yes" leave it false.
        /// </summary>
        private void InitializeIgnorePLCheck()
        {
            IgnorePrivateLabelCheck = false;
            var strIgnorePlCheck = GetApplicationPreference("IgnorePrivateLabelCheck");
            if (!string.IsNullOrEmpty(strIgnorePlCheck) && bool.TryParse(strIgnorePlCheck, out var ignoreCheck))
            {
                IgnorePrivateLabelCheck = ignoreCheck;
            }
        }

        private void InitializeWebUpdates()
        {
            string allowWebUpdates = GetApplicationPreference(@"AllowWebUpdates");
            // Example: a missing setting or "1" gives true; "0", "true" or "yes" give false,
            // because only the exact text "1" enables updates once a value is present.
            if (string.IsNullOrEmpty(allowWebUpdates) || allowWebUpdates == "1")
            {
                AllowWebUpdates = true;
            }
            else
            {
                AllowWebUpdates = false;
            }
        }

        /// <summary>
        /// Builds the data access layer only once; later calls do nothing. The paths and brand
        /// names from settings, including the previous-software locations, are copied in before any
        /// loading starts. Then the legacy private-label code, the market files, the fitted display
        /// list and the data files are loaded in that order.
        /// </summary>
        public async Task InitializeDataLoader()
        {
            if (this._Loader == null)
            {
                this._Loader = new DataAccessLayer.DataAccessLayer(StrServiceManager, PreferenceServiceNew, _SteganographyService);

                this._Loader.BrandName = this.GetApplicationPreference("ProcessName");
                this._Loader.GlobalDataFilesPath = this.GetApplicationPreference(@"DataGlobalPath");
                this._Loader.MarketFilesPath = this.GetApplicationPreference(@"MarketFilesPath");
                this._Loader.DataFilesPath = this.GetApplicationPreference(@"DataPath");
                this._Loader.MultiMediaFilePath = this.GetApplicationPreference(@"MultiMediaFilePath");
                this._Loader.MarketingThumbnailsPath = this.GetApplicationPreference(@"MarketingThumbnailsPath");
                this._Loader.AnimationsPath = this.GetApplicationPreference(@"AnimationsPath");
                this._Loader.ThumbnailsPath = this.GetApplicationPreference(@"ThumbnailsPath");
                this._Loader.ImagePath = this.GetApplicationPreference(@"ImagePath");
                this._Loader.MainPicturesPath = this.GetApplicationPreference(@"MainPicturesPath");
                this._Loader.MarketingFeaturesAvailable = this.CounselingResourcesAvailable;
                this._Loader.SpecFilePath = this.GetApplicationPreference(@"SpecFilesPath");
                this._Loader.VideoPath = this.GetApplicationPreference(@"VideoPath");

                this._Loader.PreviousSWMarketFilesPath = this.GetApplicationPreference("PreviousSWMarketFilesPath");
                this._Loader.PreviousSWDataFilesPath = this.GetApplicationPreference("PreviousSWDataFilesPath");
                this._Loader.PreviousSWMainPicturesPath = this.GetApplicationPreference("PreviousSWMainPicturesPath");
                this._Loader.PreviousSWSpecFilesPath = this.GetApplicationPreference("PreviousSWSpecFilesPath");
                this._Loader.PreviousCommonAppDataUnit = this.GetApplicationPreference("PreviousCommonAppDataUnit");
                this._Loader.PreviousBrandName = this.GetApplicationPreference("PreviousProcessName");

                // The legacy private-label code is loaded before the market files. GetProduct
                // later compares customer codes against it.
                this._Loader.LoadLegacyUserPLCode();
                // HasLegacyProducts is cached after its first call, so the market file load and
                // InitializeDataFiles get the same value.
                await this._Loader.LoadMarketFiles(HasLegacyProducts());
                await this._Loader.LoadFittedDisplayOnConnectPlusProducts();

                this._Loader.InitializeDataFiles(HasLegacyProducts());
            }
        }
        /// <summary>
        /// Sets the default language and the string file folder. Any exception is logged and not
        /// rethrown, so a bad setting does not fault the background action that calls this.
        /// </summary>
        private void InitializeStringService()
        {
            try
            {
                StrServiceManager.Language = GetApplicationPreference("DefaultLanguage");
                StrServiceManager.SetDataPath(GetApplicationPreference("StringFilesPath"));
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }
        /// <summary>
        /// Returns null when the config file was not opened or the key is absent. Values pass
        /// through ResolveRelativePath, so ".\Data" comes back as an absolute path under the entry
        /// executable's folder, while plain values such as "RS" come back unchanged.
        /// </summary>
        public string GetApplicationPreference(string sPrefName)
        {
            if (_ConfApp != null && _ConfApp.AppSettings.Settings[sPrefName] != null)
            {
                return ResolveRelativePath(_ConfApp.AppSettings.Settings[sPrefName].Value);
            }
            
            return null;
        }
        /// <summary>
        /// Reads the raw Brand value without path resolution and compares it exactly and
        /// case-sensitively with "IS".
        /// </summary>
        public bool IsMitano()
        {
            return _ConfApp?.AppSettings.Settings["Brand"]?.Value == "IS";
        }
        /// <summary>
        /// Computed once. It is true only when Brand is "RS" and the Market.pref file in
        /// MarketFilesPath loads with a root ID attribute equal to "va.mkt", ignoring case. A
        /// missing file or another brand caches false. A load exception is logged and also caches
        /// false, so the file is not read again.
        /// </summary>
        public bool IsVA
        {
            get
            {
                if (!_IsVA.HasValue)
                {
                    var isVa = false;
                    if (GetApplicationPreference("Brand") == "RS")
                    {
                        var marketPath = GetApplicationPreference("MarketFilesPath");
                        var fileName = Path.Combine(marketPath, "Market.pref");
                        if (File.Exists(fileName))
                        {
                            XElement market = null;
                            try
                            {
                                market = XElement.Load(fileName);
                                if (market != null)
                                {
                                    var idAttribute = market.Attributes("ID")?.FirstOrDefault();
                                    if (idAttribute.Value?.ToLowerInvariant() == "va.mkt")
                                    {
                                        isVa = true;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                CyveZoLogger.Instance.LogException(ex);
                            }
                        }
                    }

                    _IsVA = isVa;
                }

                return _IsVA.Value;
            }
        }
        public void LoadPediatricPreferenceData()
        {
        }
        private string OnGetPath(string key)
        {
            return GetApplicationPreference(key);
        }
        /// <summary>
        /// Only a lone dot and backslash-style prefixes are treated as relative, compared ignoring
        /// case. Examples: "." or ".\" gives the entry executable's folder. "..\Data" is combined
        /// with that folder and normalized to its parent's Data folder. "Data", "C:\X" and "./Data"
        /// are returned unchanged.
        /// </summary>
        public static string ResolveRelativePath(string sRelativePath)
        {
            // single dot for current dir resolves to .exe directory, which might not be zero length
            if (sRelativePath == "." || sRelativePath == @".\")
                return GetMainExeDirectory();

            if (sRelativePath.StartsWith("..\\", StringComparison.OrdinalIgnoreCase) || sRelativePath.StartsWith(@".\", StringComparison.OrdinalIgnoreCase))
            {
                string baseDir = GetMainExeDirectory();
                string absoluteDir = Path.Combine(baseDir, sRelativePath);
                return Path.GetFullPath(absoluteDir);
            }

            return sRelativePath;
        }
        /// <summary>
        /// Uses the entry assembly, while InitializeConfiguration opens the config of the executing
        /// assembly. The two differ when this code runs inside a library loaded by another
        /// executable.
        /// </summary>
        public static string GetMainExeDirectory()
        {
            return Path.GetDirectoryName(new Uri(Assembly.GetEntryAssembly().Location).LocalPath);
        }
        public void GetDataFilesVersionInfo()
        {
        }
        /// <summary>
        /// Returns default(T) with success false when the file does not exist or when
        /// deserialization throws for any reason; the exception is discarded. The reader is closed
        /// in finally on every path, which releases the file.
        /// </summary>
        public static T LoadFile<T>(string fileName, out bool success)
        {
            success = false;

            if (File.Exists(fileName))
            {
                StreamReader sr = null;

                try
                {
                    sr = new StreamReader(fileName);
                    XmlSerializer reader = new XmlSerializer(typeof(T));
                    T temp = (T)reader.Deserialize(sr.BaseStream);
                    success = true;
                    return temp;
                }
                catch
                {
                    return default(T);
                }
                finally
                {
                    if (sr != null)
                    {
                        sr.Close();
                    }
                }
            }

            return default(T);
        }
        /// <summary>
        /// Closing the StreamReader also closes the caller's stream, so the stream cannot be reused
        /// after this call, whether or not deserialization succeeded. Failures leave success false
        /// and return default(T).
        /// </summary>
        public static T LoadFile<T>(Stream stream, out bool success)
        {
            T temp = default(T);
            success = false;
            if (stream != null)
            {
                StreamReader sr = null;

                try
                {
                    sr = new StreamReader(stream);
                    XmlSerializer reader = new XmlSerializer(typeof(T));
                    temp = (T)reader.Deserialize(sr.BaseStream);
                    success = true;
                }
                catch
                {
                }
                finally
                {
                    if (sr != null)
                    {
                        sr.Close();
                    }
                }
            }

            return temp;
        }
        /// <summary>
        /// Returns false for a blank name, a missing directory, or when serialization throws.
        /// Missing directories are not created.
        /// </summary>
        public static bool SaveFile<T>(string fileName, T output, XmlWriterSettings settings = null, XmlSerializerNamespaces namespaces = null)
        {
            bool ret = false;
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                XmlWriter writer = null;

                try
                {
                    // A bare file name has no directory part and is written relative to the
                    // current working directory. A path whose directory is missing is skipped, and
                    // false is returned.
                    string fileNameDir = Path.GetDirectoryName(fileName);
                    if (string.IsNullOrEmpty(fileNameDir) || Directory.Exists(fileNameDir))
                    {
                        writer = XmlWriter.Create(fileName, settings);
                        XmlSerializer reader = new XmlSerializer(typeof(T));
                        reader.Serialize(writer, output, namespaces);
                        ret = true;
                    }
                }
                catch (Exception )
                {
                }
                finally
                {
                    if (writer != null)
                    {
                        writer.Close();
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Returns null for null or empty input. Otherwise it ensures a trailing directory
        /// separator: "C:\Res" becomes "C:\Res\", and "C:\Res\" stays the same.
        /// </summary>
        private string FixupPath(string path)
        {
            if (String.IsNullOrEmpty(path)) return null;

            String newPath = path;
            String dirSepAsString = Path.DirectorySeparatorChar.ToString();
            if (!path.EndsWith(dirSepAsString))
            {
                newPath = path + dirSepAsString;
            }

            return newPath;
        }
        /// <summary>
        /// Does nothing when no language root is known. If the requested language folder is
        /// missing, it falls back to the default language folder without checking that one exists.
        /// For example, with root "C:\Lang\" and default "en", a missing "fr" folder gives
        /// "C:\Lang\en\Audio\" and the other paths. PathsChanged is raised after all three paths
        /// are set.
        /// </summary>
        public void SetCounselingLocalizedPaths(string language)
        {
            if (string.IsNullOrEmpty(this.CounselingLanguagePath))
            {
                return;
            }

            var languagePath = Path.Combine(this.CounselingLanguagePath, language);
            languagePath = this.FixupPath(languagePath);
            if (!Directory.Exists(languagePath))
            {
                languagePath = Path.Combine(this.CounselingLanguagePath, this._DefaultLanguage);
                languagePath = this.FixupPath(languagePath);
            }

            this.CounselingLocalizedAudioPath = Path.GetFullPath(this.FixupPath(Path.Combine(languagePath, this._AudioFolder)));
            this.CounselingLocalizedVideoPath = Path.GetFullPath(this.FixupPath(Path.Combine(languagePath, this._VideoFolder)));
            this.CounselingLocalizedImagesPath = Path.GetFullPath(this.FixupPath(Path.Combine(languagePath, this._ImagesFolder)));;
            
            if (this.PathsChanged != null)
            {
                this.PathsChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Loads the specifications for the specified product.
        /// </summary>
        /// <param name="simpleProduct">The product.</param>
        public void LoadSpecifications(ISimpleProduct simpleProduct)
        {
            // A null product is ignored silently rather than passed to the loader.
            if (simpleProduct != null)
            {
                _Loader.LoadSpecifications(simpleProduct);
            }
        }

        public void LoadSpecifications(IDeviceCalibration deviceCalibration, ISimpleProduct product)
        {
            if (deviceCalibration != null)
            {
                _Loader.LoadCalibrationSpecification(deviceCalibration, product);
            }
        }
        /// <summary>
        /// Loads the main marketing features for the specified product.
        /// </summary>
        /// <param name="simpleProduct">The product.</param>
        public void PopulateMarketingFeatures(ISimpleProduct simpleProduct)
        {
            if (simpleProduct != null)
            {
                _Loader.PopulateMarketingFeatures(simpleProduct);
            }
        }

        public List<MarketingFeature> GetAllMarketingFeatures()
        {
            return _Loader.GetAllMarketingFeatures();
        }

        /// <summary>
        /// Returns the file name of the CDI driver.
        /// </summary>
        /// <param name="productId">The product id.</param>
        public string GetProductCdiName(string productId, int customerCode = 0)
        {
            // Returns null when the product cannot be found or has no latest CDI entry.
            var productCDI = GetProductCdiDriver(productId, customerCode);

            return productCDI?.Name;
        }

        public StringVersion GetProductCdiDriver(string productId, int customerCode = 0)
        {
            IProduct product = GetProduct(productId, customerCode);

            return product?.GetLatestCDI();
        }

        /// <summary>
        /// The first search ignores customer code and skips products shown only in Remote mode. For
        /// a legacy private-label product with a customer code above 100, the result is dropped
        /// when IgnorePrivateLabelCheck is set or the code differs from the loader's legacy user
        /// code. Non-legacy products are searched again with an exact customer-code match unless
        /// ignoreCustomerCode is true. Example: legacy private-label, code 150, legacy user code
        /// 150, no ignore flag, so the product is kept; code 40 is kept without any check.
        /// </summary>
        public IProduct GetProduct(string productId, int customerCode = 0, bool ignoreCustomerCode = false)
        {
            Product product = null;
            if (!string.IsNullOrEmpty(productId) && MasterProductList != null && MasterProductList.Count > 0)
            {
                // first try to just find the correct product id and ignore remote. 
                product = MasterProductList.FirstOrDefault((p) => p.ProductID == productId && p.DisplayMode != ProductSelectionDisplayMode.Remote);
                if (product != null)
                {
                    if (product.IsLegacy)
                    {
                        // For legacy products we have to handle the PL cases as customerCode is not part of the ProductId
                        if (product.IsPrivateLabel && customerCode > 0 && customerCode > CustomerPreferedCodeMaxRange)
                        {
                            if(IgnorePrivateLabelCheck || customerCode != _Loader.LegacyUserPLCode)
                            {
                                product = null;
                            }
                        }
                    }
                    // Go back to the master list and fetch the new model based on customer code, unless ignoring the customer code. There can only be one matching product if we use customerCode...
                    else if (!ignoreCustomerCode)
                    {
                        // With the default customerCode of 0, this matches only products whose
                        // CustomerCode is 0, so a caller that omits the code can get null for a
                        // product that exists only with a nonzero code.
                        product = MasterProductList.FirstOrDefault(p => p.ProductID == productId && p.CustomerCode == customerCode && p.DisplayMode != ProductSelectionDisplayMode.Remote);
                    }
                }

                if (product != null)
                {
                    // return a copy to avoid accidental changes to the global data.
                    product = Utils.Clone(product) as Product;
                }
            }

            return product;
        }

        public Task PopulateLegacyMarketProducts()
        {
            return _Loader.PopulateLegacyMarketProducts();
        }
        public void LoadLegacyUserPLCode()
        {
            _Loader.LoadLegacyUserPLCode();
        }
        /// <summary>
        /// Looks up the environment by its XML name, follows its AlternateId to another
        /// environment's EnvironmentID, and returns that environment's XML name. An unknown name
        /// throws before the second lookup.
        /// </summary>
        public string GetAlternateEnvironmentID(string originalEnvID)
        {
            Fuse3.DomainSupport.DomainEnvironment origEnv = _Loader.GlobalEnvironments.FirstOrDefault(e => e.XML_NAME_ID == originalEnvID);
            if (origEnv == null)
                throw new System.ArgumentNullException("Unknown Environment Requested");
            return _Loader.GlobalEnvironments.FirstOrDefault(e => e.EnvironmentID == origEnv.AlternateId).XML_NAME_ID;
        }
        /// <summary>
        /// Same lookup as the string overload, but the starting environment is found by its numeric
        /// EnvironmentID instead of its XML name.
        /// </summary>
        public string GetAlternateEnvironmentID(short originalEnvID)
        {
            Fuse3.DomainSupport.DomainEnvironment origEnv = _Loader.GlobalEnvironments.FirstOrDefault(e => e.EnvironmentID == originalEnvID);
            if (origEnv == null)
                throw new System.ArgumentNullException("Unknown Environment Requested");
            return _Loader.GlobalEnvironments.FirstOrDefault(e => e.EnvironmentID == origEnv.AlternateId).XML_NAME_ID;
        }

        /// <summary>
        /// Loads the curves of the speech weighted noise offset for each product
        /// </summary>
        public Dictionary<AlgoPackage, List<SoundInputLevel>> LoadSpeechWeightedNoiseOffsetData()
        {
            // CurveConfiguration is set by InitializeConfigMan, so calling this before
            // initialization passes 0.
            return _Loader.LoadSpeechWeightedNoiseOffsetData(CurveConfiguration); 
        }

        public Dictionary<AlgoPackage, List<SoundInputLevel>> LoadSpeechWeightedNoiseOutputOffsetData()
        {
            // Like the input offset load, this relies on CurveConfiguration having been set by
            // InitializeConfigMan.
            return _Loader.LoadSpeechWeightedNoiseOutputOffsetData(CurveConfiguration);
        }
        public Fuse3.DomainSupport.FactorySetting LoadFactorySettings(IProduct product)
        {
            return _Loader.LoadFactorySettings(product);
        }

        public List<Fuse3.DomainSupport.LedFeature> LoadLedFeatures()
        {
            return _Loader.LoadLedFeatures();
        }

        /// <summary>
        /// Load the Physical features of the supplied product and side
        /// </summary>
        public List<Fuse3.DomainSupport.Feature> LoadPhysicalPropertyFeatures(EarSide side, IProduct product, DeviceConfiguration deviceConfig)
        {
            return _Loader.LoadPhysicalPropertyFeatures(side, product, deviceConfig);
        }
        public void UpdateVentFeatureValueAttributes(IVentFeatureValue ventFeatureValue)
        {
            _Loader.UpdateVentFeatureValueAttributes(ventFeatureValue);
        }
        public DomainCurve GetVentOffsetCurve(string ratatoskId)
        {
            return _Loader.GetVentOffsetCurve(ratatoskId);
        }

        public List<Fuse3.DomainSupport.SoundInputLevel> LoadProductTargetOffsets(Product product)
        {
            return _Loader.LoadProductTargetOffsets(product);
        }

        public List<string> GetComfortFeatureIds()
        {
            return _Loader.GetComfortFeatureIds();
        }

        public List<string> GetSpeechFeatureIds()
        {
            return _Loader.GetSpeechFeatureIds();
        }

        public bool LoadMultiMediaFiles(IMultiMedia mediaInstance)
        {
            return _Loader.LoadMultiMediaFiles(mediaInstance);
        }

        public bool LoadMultiMediaFiles(IMultiMedia mediaInstance, bool isCommon, bool isSpecific)
        {
            return _Loader.LoadMultiMediaFiles(mediaInstance,isCommon,isSpecific);
        }

        private void SetAssistAppVersionInfo()
        {
            // Stays 0 when the setting is missing or not an integer. GetJALLERIXVersion then uses the
            // assembly's major version.
            AssistAppVersion = 0;
            // The key comes from the AppPreferences constant, which keeps it matched with
            // GetJALLERIXVersion's use of AssistAppVersion. Each outcome, whether set, not an
            // integer or empty, is written to the time log.
            string assistAppVersionStr = GetApplicationPreference(AppPreferences.AssistAppVersionInfo);
            if (!string.IsNullOrEmpty(assistAppVersionStr))
            {
                if (Int32.TryParse(assistAppVersionStr, out var AppVer))
                {
                    AssistAppVersion = AppVer;
                    CyveZoLogger.Instance.Log($"ConfigMan SettAssistApVersionInfo: Assist App Version is set to {AssistAppVersion}", CyveZo.XPlatform.Logging.Interfaces.Category.TimeLog);
                }
                else
                {
                    CyveZoLogger.Instance.Log($"ConfigMan SettAssistApVersionInfo: can not parse " + assistAppVersionStr + " to int", CyveZo.XPlatform.Logging.Interfaces.Category.TimeLog);
                }
            }
            else
            {
                CyveZoLogger.Instance.Log($"ConfigMan SettAssistApVersionInfo: assistAppVersionStr is null or empty", CyveZo.XPlatform.Logging.Interfaces.Category.TimeLog);
            }
        }

        /// <summary>
        /// Defaults to false. Only bool.TryParse text such as "true" or "false" changes it.
        /// </summary>
        private void InitializeDisplayTimer()
        {
            IsDisplayTimerEnabled = false;
            var isTimerWindow = GetApplicationPreference("DisplayTimerEnabled");
            if (!string.IsNullOrEmpty(isTimerWindow) && bool.TryParse(isTimerWindow, out var isDisplayTimer))
            {
                IsDisplayTimerEnabled = isDisplayTimer;
            }
        }

        /// <summary>
        /// Defaults to 11 when the CurveConfiguration setting is missing or not an integer. For
        /// example, "abc" keeps 11 and "7" gives 7.
        /// </summary>
        private void InitializeCurveConfiguration()
        {
            CurveConfiguration = 11;
            var strCurveConfi = GetApplicationPreference("CurveConfiguration");
            if (!string.IsNullOrEmpty(strCurveConfi) && int.TryParse(strCurveConfi, out int curveConfi))
            {
                CurveConfiguration = curveConfi;
            }
        }
        /// <summary>
        /// Runs only when a preference service exists, and first waits for the LoadPreferences
        /// background task, so every adjustment below works on loaded values. It then prunes
        /// pediatric target rules, may clear RemDriverType, and builds the automated preference
        /// service when PreferenceOptimization is true.
        /// </summary>
        public async Task PostPreferenceLoad()
        {
            if (PreferenceServiceNew != null)
            {
                await JALLERIXBackgroundService.GetTask("LoadPreferences");
                var targetRule = PreferenceServiceNew.GetPreference("TargetRule");
                if (targetRule != null)
                {
                    var pediatricsFlagFromJallerix = PreferenceServiceNew.GetValue<bool>("FittingRulesPediatricsJallerix");
                    // When FittingRulesPediatricsJallerix is false, the PediatricTargetRule preference
                    // is removed and the BFLLL, BFULL and DynEVipplATC rules are dropped from the
                    // TargetRule values.
                    if (!pediatricsFlagFromJallerix)
                    {
                        var pedTargetRule = PreferenceServiceNew.GetPreference("PediatricTargetRule");
                        if (pedTargetRule != null)
                        {
                            PreferenceServiceNew.RemovePreference("PediatricTargetRule");
                        }
                        // Only RulePrefValue entries are tested; values of any other type are
                        // always kept. Values being null skips the removal.
                        targetRule.Values?.RemoveAll(p =>
                        {
                            var found = false;
                            if (p is RulePrefValue ruleVal)
                            {
                                var baseType = ruleVal.GetBaseTypeEnum();
                                if (baseType == FittingRuleTypes.BFLLL || baseType == FittingRuleTypes.BFULL || baseType == FittingRuleTypes.DynEVipplATC)
                                {
                                    found = true;
                                }
                            }
                            return found;
                        });
                    }
                }
                var remDriverType = PreferenceServiceNew.GetPreference("RemDriverType");
                if (remDriverType != null)
                {
                    var isAutoremJallerix = PreferenceServiceNew.GetValue<bool>("AutoremJallerix");
                    // When AutoremJallerix is false, all RemDriverType values are cleared.
                    if (!isAutoremJallerix)
                    {
                        // Clears the values list in place, which leaves the RemDriverType
                        // preference present but with no choices.
                        remDriverType.Values.Clear();
                    }
                }
                var isPerfOpt = PreferenceServiceNew.GetValue<bool>("PreferenceOptimization");
                // When optimization is off, AutomatedPrefServiceManager is left as it was; it is
                // public and settable, so it may have been assigned elsewhere.
                if (isPerfOpt)
                {
                    AutomatedPrefServiceManager = new AutomatedPreferenceService(false);
                    await InitializeAutomatedPreferenceService();
                }
            }
        }

        /// <summary>
        /// Chooses shared-computer or personal thresholds based on the SharedComputer preference.
        /// For example, when it is true, SharedMinimumSession, SharedPercentage and
        /// SharedSampleSize are used. The sample size is passed before the session count in the
        /// Initialize call.
        /// </summary>
        private Task InitializeAutomatedPreferenceService()
        {
            string brandName = GetApplicationPreference("Brand");
            var dataPath = this._AssemblyInfo.GetDataPath(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), includeDateSubfolder: true, includeUsersInSubFolder: true, includeCommon: false, AssemblyInfo.VersionType.MajorVersions, returnEmptyIfNotExists: true);
            var fileName = Path.Combine(dataPath, AutomatedPreferencesFileName);

            var isShared = PreferenceServiceNew.GetValue<bool>("SharedComputer");
            var minimumSessions = isShared ? PreferenceServiceNew.GetValue<int>("SharedMinimumSession") : PreferenceServiceNew.GetValue<int>("PersonalMinimumSessions");
            var percentage = isShared ? PreferenceServiceNew.GetValue<int>("SharedPercentage") : PreferenceServiceNew.GetValue<int>("PersonalPercentage");
            var minSampleSize = isShared ? PreferenceServiceNew.GetValue<int>("SharedSampleSize") : PreferenceServiceNew.GetValue<int>("PersonalSampleSize");

            return AutomatedPrefServiceManager.Initialize(brandName, fileName, minSampleSize, minimumSessions, percentage);
        }

        public List<TBWCategory> LoadTextBasedWizardSolutions(ISimpleProduct product)
        {
            return _Loader.LoadTextBasedWizardSolutions(product);
        }
        /// <summary>
        /// Tests run in a fixed order and the first that matches decides the result, so a pair with
        /// a different algorithm package reports MisMatchAlgo even if it would also fail later
        /// tests. Example: one device with CROS and Tx, the other with CROS only, in different
        /// families. CanBeCROSFitted skips the family test, and the CROS branch then checks
        /// platforms; Palladium_S and Palladium_TX share a group, so the result is OK.
        /// </summary>
        public CanFitBinaural CanDevicesBeFitBinaurally(IProduct product1, IProduct product2)
        {
            if (product1 == null)
                throw new ArgumentNullException("product1");

            if (product2 == null)
                throw new ArgumentNullException("product2");

            // Computed before the chain because the family-group branch uses it both in its
            // condition and to pick which mismatch it reports.
            var nonCrosAndTxMismatch = NonCrosAndTxDeviceMismatch(product1, product2);
            CanFitBinaural canFitBinaural = CanFitBinaural.OK;

            //Dedicated bimodal products sides cannot be fit binaurally
            if (product1.IsBimodalDedicatedProduct() || product2.IsBimodalDedicatedProduct())
            {
                canFitBinaural = CanFitBinaural.MisMatchDedicatedBimodal;
            }
            else if (IsCICWireless(product1) != IsCICWireless(product2))
            {
                canFitBinaural = CanFitBinaural.MisMatchCICWireless;
            }
            else if (product1.AlgoPackageName != product2.AlgoPackageName)
            {
                canFitBinaural = CanFitBinaural.MisMatchAlgo;
            }
            else if (product1.IsCrosTxSupported && product2.IsCrosTxSupported)
            {
                // Both devices System & System device will always support CROSStreaming.
                // we do not need any condition check for CROS devices to fit binaurally
                // Custom Bimodal should be allowed as a Bimodal controller.
                canFitBinaural = CanFitBinaural.MisMatchCROSTransmitters;
            }
            else if (HasDevicesFromDifferentFamilyGroups(product1, product2) && !CanBeCROSFitted(product1, product2)
                && (nonCrosAndTxMismatch || DevicesHaveMixInStreamingSupportMismatch(product1, product2) || DevicesHaveCROSSupportMismatch(product1, product2)))
            {
                // MisMatchCROSTransmitters is reported when CROS support differs and at least one
                // device is a transmitter. Any other failing combination in this branch reports
                // MisMatchCROSFittingSupport.
                canFitBinaural = nonCrosAndTxMismatch ? CanFitBinaural.MisMatchCROSTransmitters : CanFitBinaural.MisMatchCROSFittingSupport;
            }
            else if (product1.IsDetectableReceiverSupported != product2.IsDetectableReceiverSupported)
            {
                canFitBinaural = CanFitBinaural.MisMatchReceiverType;
            }
            else if (product1.IsWireless != product2.IsWireless)
            {
                canFitBinaural = CanFitBinaural.MisMatchWireless; // one device is wireless, another one is not
            }
            else if (CanBeCROSFitted(product1, product2))
            {
                // CROS pairs skip the accessory, MFI and further tests below. Their only remaining
                // check is whether the hardware platforms are compatible.
                canFitBinaural = DevicesHaveCrosHwPlatformMismatch(product1, product2) ? CanFitBinaural.MisMatchCROSFittingSupport : CanFitBinaural.OK;
            }
            else if (!HasSameAccessories(product1, product2))
            {
                canFitBinaural = CanFitBinaural.MisMatchAccessories;
            }
            else if (product1.IsMFISupported != product2.IsMFISupported)
            {
                canFitBinaural = CanFitBinaural.MisMatchMFI;
            }
            else if (HaveDooku3Mismatch(product1, product2))
            {
                canFitBinaural = CanFitBinaural.MisMatchCROSFittingSupport;
            }
            else
            {
                canFitBinaural = CanFitBinaural.OK;
            }
            return canFitBinaural;
        }


        /// <summary>
        /// Applies only when both product IDs decode to algorithm package TwentyEight; any other
        /// pair returns false. There is a mismatch when exactly one device is an Essentials model,
        /// or exactly one is on a Dundee2 or Cambridge3 platform.
        /// </summary>
        private bool HaveDooku3Mismatch(IProduct product1, IProduct product2)
        {
            if (product1 == null || product2 == null) return false;

            XPlatform.BleIdentifier.BleIdentifier bleIdenfier = new XPlatform.BleIdentifier.BleIdentifier(product1.ProductID);
            XPlatform.BleIdentifier.BleIdentifier bleIdenfier2 = new XPlatform.BleIdentifier.BleIdentifier(product2.ProductID);
            if (bleIdenfier == null || bleIdenfier.AlgoPackage != AlgoPackage.TwentyEight ||
                bleIdenfier2 == null || bleIdenfier2.AlgoPackage != AlgoPackage.TwentyEight)
            {
                return false;
            }
            return (HaveEssentialsRestriction(bleIdenfier, bleIdenfier2) || HavePremiumRestriction(bleIdenfier, bleIdenfier2));
        }

        private bool HaveEssentialsRestriction(XPlatform.BleIdentifier.BleIdentifier bleIdentifier1, XPlatform.BleIdentifier.BleIdentifier bleIdentifier2)
        {
            // Exclusive or: true only when one device is Essentials and the other is not. Two
            // Essentials devices, or two devices that are not Essentials, pass.
            return (bleIdentifier1.ModelExtension == ModelExtension.Essentials) ^ (bleIdentifier2.ModelExtension == ModelExtension.Essentials);
        }

        private bool HavePremiumRestriction(XPlatform.BleIdentifier.BleIdentifier bleIdentifier1, XPlatform.BleIdentifier.BleIdentifier bleIdentifier2)
        {
            return IsDundee2OrCambridge3(bleIdentifier1) ^ IsDundee2OrCambridge3(bleIdentifier2);
        }

        private bool IsDundee2OrCambridge3(XPlatform.BleIdentifier.BleIdentifier bleIdentifier1)
        {
            return bleIdentifier1.HWPlatform == HardwarePlatform.Cambridge3 || bleIdentifier1.HWPlatform == HardwarePlatform.Dundee2;
        }

        /// <summary>
        /// The same platform is never a mismatch. Different platforms are a mismatch unless some
        /// group in _Cros_MatchingHardwarePlatforms holds both. For example, Gallium and Gallium_TX
        /// pass, while Gallium and Palladium_S do not.
        /// </summary>
        private bool DevicesHaveCrosHwPlatformMismatch(IProduct product1, IProduct product2)
        {
            if (product1 == null || product2 == null)
                return false;

            bool hasMismatch = false;

            FuseProductIdentifier product1Identifier = new FuseProductIdentifier(product1.ProductID, false);
            FuseProductIdentifier product2Identifier = new FuseProductIdentifier(product2.ProductID, false);

            if ((product1Identifier != null && product2Identifier != null) && product1Identifier.HwPlatform != product2Identifier.HwPlatform)
            {
                hasMismatch = true;

                foreach (var list in _Cros_MatchingHardwarePlatforms)
                {
                    if (list.Contains(product1Identifier.HwPlatform) && list.Contains(product2Identifier.HwPlatform))
                    {
                        hasMismatch = false;
                        break;
                    }
                }
            }

            return hasMismatch;
        }

        private bool DevicesHaveMixInStreamingSupportMismatch(IProduct product1, IProduct product2)
        {
            return product1.IsMixInStreamingSupported != product2.IsMixInStreamingSupported;
        }

        /// <summary>
        /// True when the devices differ in CROS/BiCROS support and at least one of them is a
        /// transmitter.
        /// </summary>
        private bool NonCrosAndTxDeviceMismatch(IProduct product1, IProduct product2)
        {
            return DevicesHaveCROSSupportMismatch(product1, product2) && (product1.IsCrosTxSupported || product2.IsCrosTxSupported);
        }

        private bool DevicesHaveCROSSupportMismatch(IProduct product1, IProduct product2)
        {
            return product1.IsCrosBiCrosSupported != product2.IsCrosBiCrosSupported;
        }

        private bool HasDevicesFromDifferentFamilyGroups(ISimpleProduct product1, ISimpleProduct product2)
        {
            return (product1.FamilyGroup != product2.FamilyGroup);
        }

        /// <summary>
        /// In C#, ^ binds tighter than &amp;&amp;. So this requires both devices to support
        /// CROS/BiCROS and exactly one of them to be a transmitter.
        /// </summary>
        private bool CanBeCROSFitted(IProduct product1, IProduct product2)
        {
            return product1.IsCrosBiCrosSupported && product2.IsCrosBiCrosSupported && product1.IsCrosTxSupported ^ product2.IsCrosTxSupported;
        }

        /// <summary>
        /// The range is inclusive at both ends of the CIC wireless gain handle limits.
        /// </summary>
        public bool IsCICWireless(IProduct product)
        {
            if (product.GainHandleMid >= GainHandleMid.CicWirelessMin && product.GainHandleMid <= GainHandleMid.CicWirelessMax)
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Non-wireless pairs always count as matching. For two wireless devices, the accessory
        /// counts must be equal, treating null lists as zero. Then every non-null left accessory
        /// needs a non-null right accessory with the same Type and IsValid. Example: left [A
        /// valid], right [A invalid] has equal counts but fails because IsValid differs.
        /// </summary>
        public bool HasSameAccessories(IProduct productLeft, IProduct productRight)
        {
            bool ret = true;

            if (productLeft != null && productLeft.IsWireless && productRight?.IsWireless == true)
            {
                var totalCountLeft = productLeft.SupportedAccessories?.Count ?? 0;
                ret = totalCountLeft == (productRight.SupportedAccessories?.Count ?? 0);
                if (ret && totalCountLeft > 0) // Don't check if no accessories exist
                {
                    ret = !productLeft.SupportedAccessories.Any(left => left != null &&
                        !productRight.SupportedAccessories.Any(right => right != null &&
                            right.Type == left.Type &&
                            right.IsValid == left.IsValid));
                }
            }

            return ret;
        }

        public List<DomainEnvironment> LoadEnvironments(Product product, int currentMajorFWVersion = -1)
        {
            return _Loader.LoadEnvironments(product, currentMajorFWVersion);
        }

        public List<Fuse3.DomainSupport.Feature> LoadInstrumentFeatures(Fuse3.DomainSupport.Product product, int currentMajorFWVersion = -1)
        {
            return _Loader.LoadInstrumentFeatures(product, currentMajorFWVersion);
        }

        public void FilterFeaturesByMajorVersion(List<Feature> features, List<Feature> allFeatures, int currentMajorFWVersion) {
            _Loader.FilterFeaturesByMajorVersion(features, allFeatures, currentMajorFWVersion);
        }

        public bool IsFeatureSupportedByMajorVersion(IProduct product, string featureId, int currentMajorFWVersion)
        {
            return _Loader.IsFeatureSupportedByMajorVersion(product, featureId, currentMajorFWVersion);
        }

        public uint GetJALLERIXVersion()
        {
            // FitSmartWorks version number is now '[Major].[Minor].[Build].0'
            uint versionNumber = 0;
            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            if (version != null)
            {
                uint majorVersion = (uint)(AssistAppVersion == 0 ? version.Major : AssistAppVersion);
                versionNumber = majorVersion << 24;
                versionNumber += (uint)(version.Minor << 16);
                versionNumber += (uint)(version.Build << 8);
                versionNumber += (uint)version.Revision;
                CyveZoLogger.Instance.Log($"SaveDevice Handler - ConfigMan GetJALLERIXVersion: majorVersion is {majorVersion}", CyveZo.XPlatform.Logging.Interfaces.Category.TimeLog);
            }

            return versionNumber;
        }

        /// <summary>
        /// Generates the product update package name using Product Identifier and returns the name of package name. 
        /// </summary>
        public async Task<string> GetProductUpdatePackageAsync(IProduct product)
        {
            var cdiDriver = product?.GetLatestCDI();
            // Appending ".0.0.0.0" pads the CDI name with zero version parts, so StringVersion can
            // parse it even when the name has fewer parts.
            var latestFirmware = new StringVersion(cdiDriver?.Name + ".0.0.0.0");
            var packageName = latestFirmware?.FullName;

            IRfuClientService service = new RfuClientService(null);
            var rfu = await service.GetProductUpdatePackageAsync(GetRfuFolders(includeInstall: true, includeDownloaded: false), packageName, false, false);
            if (!string.IsNullOrWhiteSpace(rfu))
            {
                packageName = Path.GetFileNameWithoutExtension(rfu);
            }
            else
            {
                // fallback to get from global data
                cdiDriver = product?.GetLatestCDI();
                packageName = cdiDriver?.FullName;
            }

            // The download folder is included only when the EnableFirmwareUpdates preference is
            // true, so with updates disabled this search gets no folders.
            var downloaded = await service.GetProductUpdatePackageAsync(GetRfuFolders(includeInstall: false, includeDownloaded: true), packageName, true, false);
            if (!string.IsNullOrWhiteSpace(downloaded))
            {
                rfu = downloaded;
            }

            return rfu;
        }

        /// <summary>
        /// The manufacturer ID goes in the upper 16 bits and the module ID in the lower bits. The
        /// default gives (79&lt;&lt;16)+3 = 5177347. The settings replace the default only when
        /// both ManufacturerId and ModuleId are present and parse as integers.
        /// </summary>
        public void InitializeNoahModuleId()
        {
            // default via module 3.79
            int manufacture = 79;  
            int module = 3;        
            NoahModuleId = (manufacture << 16) + module;
            var manufactureStr = GetApplicationPreference("ManufacturerId");
            var moduleStr = GetApplicationPreference("ModuleId");
            if (!string.IsNullOrEmpty(manufactureStr) && !string.IsNullOrEmpty(moduleStr) && int.TryParse(manufactureStr, out int m1) && int.TryParse(moduleStr, out int m2))
            {
                NoahModuleId = (m1 << 16) + m2;
            }
        }

        /// <summary>
        /// Computed once. Remote services stay allowed unless the setting parses as the integer 0.
        /// "false" or "no" still give true, because they are not integers.
        /// </summary>
        public bool AllowRemoteServices()
        {
            if (!_AllowRemoteServices.HasValue)
            {
                // default to true
                _AllowRemoteServices = true;
                string value = GetApplicationPreference("AllowRemoteServices");
                int nAllowRemoteServices = 0;

                if (!string.IsNullOrEmpty(value) && int.TryParse(value, out nAllowRemoteServices) && nAllowRemoteServices == 0)
                {
                    _AllowRemoteServices = false;
                }
            }

            return _AllowRemoteServices.Value;
        }

        /// <summary>
        /// The first call returns a value from whatever preferences are loaded at that moment. A
        /// continuation then recomputes it once LoadPreferences finishes successfully. The lock
        /// guards the continuation's write and every read, so callers see either the early value or
        /// the refreshed one. Exceptions from fetching the task are logged.
        /// </summary>
        public bool IsRftServiceEnabled()
        {
            if (!_IsRftServiceEnabled.HasValue)
            {
                // Assume yes...
                _IsRftServiceEnabled = AllowRemoteServices() && PreferenceServiceNew.GetValue<bool>("RemoteFineTune");
                // but check in background when we check
                try
                {
                    JALLERIXBackgroundService.GetTask("LoadPreferences").ContinueWith(t =>
                    {
                        if (t.IsCompletedSuccessfully)
                        {
                            bool bIsRftServiceEnabled = AllowRemoteServices() && PreferenceServiceNew.GetValue<bool>("RemoteFineTune");
                            lock (_rftLock)
                            {
                                _IsRftServiceEnabled = bIsRftServiceEnabled;
                            }
                        }
                    }, TaskScheduler.Default);
                }
                catch (OperationCanceledException ex1)
                {
                    CyveZoLogger.Instance.LogException(ex1);
                }
                catch (Exception ex2)
                {
                    CyveZoLogger.Instance.LogException(ex2);
                }

            }
            lock (_rftLock)
                return _IsRftServiceEnabled.Value;
        }

        /// <summary>
        /// Computed on the first call from AllowRemoteServices and the RemoteFirmwareUpdate
        /// preference, and not refreshed later, so an early call fixes the value seen afterward.
        /// </summary>
        public bool IsRfuServiceEnabled()
        {
            if (!_IsRfuServiceEnabled.HasValue)
            {
                _IsRfuServiceEnabled = AllowRemoteServices() && PreferenceServiceNew.GetValue<bool>("RemoteFirmwareUpdate");
            }

            return _IsRfuServiceEnabled.Value;
        }

        /// <summary>
        /// Computed once from AllowRemoteServices and the TeleaudiologyStatus preference. Later
        /// preference changes are not picked up.
        /// </summary>
        public bool IsLiveAssistEnabled()
        {
            if (!_IsLiveAssistEnabled.HasValue)
            {
                _IsLiveAssistEnabled = AllowRemoteServices() && PreferenceServiceNew.GetValue<bool>("TeleaudiologyStatus");
            }

            return _IsLiveAssistEnabled.Value;
        }

        /// <summary>
        /// Computed once from AllowRemoteServices and the ProductUpdates preference, and then
        /// cached for every later call.
        /// </summary>
        public bool IsProductUpdateEnabled()
        {
            if (!_IsProductUpdateEnabled.HasValue)
            {
                _IsProductUpdateEnabled = AllowRemoteServices() && PreferenceServiceNew.GetValue<bool>("ProductUpdates");
            }

            return _IsProductUpdateEnabled.Value;
        }

        /// <summary>
        /// Computed once. Legacy products stay enabled unless the setting parses as the integer 0.
        /// </summary>
        public bool HasLegacyProducts()
        {
            if (!_HasLegacyProducts.HasValue)
            {
                // defaults to true
                _HasLegacyProducts = true;
                string value = GetApplicationPreference("HasLegacyProducts");
                int hasLegacyProducts = 0;

                if (!string.IsNullOrEmpty(value) && int.TryParse(value, out hasLegacyProducts) && hasLegacyProducts == 0)
                {
                    _HasLegacyProducts = false;
                }
            }

            return _HasLegacyProducts.Value;
        }

        /// <summary>
        /// Returns list of directories containing downloaded and install rfu files.
        /// </summary>
        public List<string> GetRfuFolders(bool includeInstall = true, bool includeDownloaded = true)
        {
            var results = new List<string>();

            if (includeInstall)
            {
                string dataPath;
                dataPath = dataPath = GetApplicationPreference("DataPath");
                
                results.Add(Path.Combine(dataPath, RfuFolder));
            }

            if (includeDownloaded && PreferenceServiceNew.GetValue<bool>("EnableFirmwareUpdates"))
            {
                string downloadPath = GetRfuDownloadPath();
                results.Add(downloadPath);
            }

            return results;
        }

        /// <summary>
        /// Creates the download folder when it is missing. If resolving the data path throws, the
        /// exception is logged and an empty string is returned. If only the folder creation fails,
        /// the combined path is still returned.
        /// </summary>
        public string GetRfuDownloadPath()
        {
            string downloadPath = string.Empty;
            try
            {
                var assemblyInfo = new AssemblyInfo(assembly: null);
                var stagingPath = assemblyInfo.GetDataPath(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), includeDateSubfolder: true, includeUsersInSubFolder: true, includeCommon: false, AssemblyInfo.VersionType.MajorVersions, returnEmptyIfNotExists: true);

                downloadPath = Path.Combine(stagingPath, RfuFolder);
                if (!Directory.Exists(downloadPath))
                {
                    Directory.CreateDirectory(downloadPath);
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }

            return downloadPath;
        }

        /// <summary>
        /// Setting key names. Only AssistAppVersionInfo is read through this class here; the other
        /// names match the string literals that InitializeCounseling passes to
        /// GetApplicationPreference.
        /// </summary>
        public class AppPreferences
        {
            public const string HierarchyFile = "HierarchyFile";
            public const string CommonPath = "CommonPath";
            public const string LanguagePath = "LanguagePath";
            public const string AudioFolder = "AudioFolder";
            public const string VideoFolder = "VideoFolder";
            public const string ImagesFolder = "ImagesFolder";
            public const string DefaultLanguage = "DefaultLanguage";
            public const string AssistAppVersionInfo = "AssistAppVersionInfo";
        }

        /// <summary>
        /// These fitted-display members forward to the loader, so they need InitializeDataLoader to
        /// have run.
        /// </summary>
        public Task LoadFittedDisplayOnConnectPlusProducts()
        {
            return _Loader.LoadFittedDisplayOnConnectPlusProducts();
        }

        public Task SaveFittedDisplayOnConnectPlusProducts()
        {
            return _Loader.SaveFittedDisplayOnConnectPlusProducts();
        }

        public bool AddToFittedDisplayOnConnectPlusProducts(Product product)
        {
            return _Loader.AddToFittedDisplayOnConnectPlusProducts(product);
        }

        public bool IsFittedDisplayOnConnectPlusProduct(Product product)
        {
            return _Loader.IsFittedDisplayOnConnectPlusProduct(product);
        }

        /// <summary>
        /// The product ID must have at least four dot-separated parts, or an empty list is
        /// returned. Candidates must support flex devices, have a product ID starting with the same
        /// brand part, the same algorithm package and full form factor, the exact customer code,
        /// and a Normal or NormalAstutica display mode. They are ordered by price point. Example:
        /// "AB.X.123.RIC" matches on "AB", "X" and "RIC".
        /// </summary>
        public IEnumerable<Fuse3.DomainSupport.Product> GetFlexDevicesForProductId(string productId, int customerCode)
        {
            IEnumerable<Product> result = new List<Product>();
            if (string.IsNullOrEmpty(productId))
            {
                return result;
            }
            string[] productIdParts = productId.Split('.', StringSplitOptions.None);
            if (productIdParts.Length < 4)
            {
                return result;
            }
            string brandID = productIdParts[0];
            string algoPlatform = productIdParts[1];            
            string modelNo = productIdParts[2];            
            string formFactorFull = productIdParts[3];
            // The query is deferred, so it runs against MasterProductList each time it is
            // enumerated, both in the logging loop below and by the caller.
            result = this.MasterProductList.Where(p => p.IsFlexDeviceSupported && p.ProductID.StartsWith(brandID) && p.AlgoPackageName == algoPlatform && p.FormFactorFull == formFactorFull && p.CustomerCode == customerCode && IsFlexDeviceSupportedByDisplayMode(p.DisplayMode)).OrderBy(p => p.PricePoint);
            StringBuilder logIDs = new StringBuilder();
            foreach (Product product in result)
            {
                logIDs.Append($"Product={product.ModelName}, ProductID={product.ProductID}");
                // Adds a line break between log entries but not after the last one.
                if (product != result.Last())
                {
                    logIDs.AppendLine();
                }
            }
            CyveZoLogger.Instance.Log("FlexDevice", $"Flex devices for ProductId={productId}, CustomerCode={customerCode}{Environment.NewLine}{logIDs.ToString()}", Category.StartUpShutDown);
            return result;
        }

        /// <summary>
        /// Flex devices are offered only for products shown in Normal or NormalAstutica mode; every
        /// other display mode returns false.
        /// </summary>
        private bool IsFlexDeviceSupportedByDisplayMode(ProductSelectionDisplayMode displayMode)
        {
            bool isFlexSupported = false;
            isFlexSupported |= displayMode == ProductSelectionDisplayMode.Normal;
            isFlexSupported |= displayMode == ProductSelectionDisplayMode.NormalAstutica;

            return isFlexSupported;
        }
    }
}
