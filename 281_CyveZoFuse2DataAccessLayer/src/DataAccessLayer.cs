using DRANOZA.Fitting.Preferences;
using DRANOZA.Steganography.Common;
using DRANOZA.Steganography.Extensions;
using DRANOZA.Steganography.Interfaces;
using CyveZo.Fuse2.DataAccessLayer.DataModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.MultiMedia.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Category = CyveZo.XPlatform.Logging.Interfaces.Category;
using Task = System.Threading.Tasks.Task;

namespace CyveZo.Fuse2.DataAccessLayer
{
    /// <summary>
    /// Provides support for loading data
    /// </summary>
    public partial class DataAccessLayer : IDataAccessLayer
    {

        #region Constants

        private const short _FREQ_8k = 8000;

        private const string FILE_EXT_SUPER_PRODUCT = "spd";
        private const string XML_SPD_FILE_ID = "FileId";
        private const string XML_SPD_STANDARD_FILES_NODE = "StandardSPDFiles";
        private const string SpecFileExtension = ".Spec";
        private const string MediaSoundFileFolder = "MSND";
        private const string JALLERIXGlobalFile = "JALLERIXGlobalData.xml";
        private const string JALLERIXBrandFile = "JALLERIXBrandData.xml";
        private const string FittedDisplayOnConnectPlusProductsFile = "FittedDisplayOnConnectPlusProducts.json";

        private const string SPDProperties = "Properties";
        private const string AlgoPackage = "AlgoPackage";

        private const string TBWSolutionFile = "TextBasedWizardSolutions.TBW";

        private const string LongPushDownButtonEventFeatureID = "Os.VolumeDownLongEvent";
        private const string LongPushUpButtonEventFeatureID = "Os.VolumeUpLongEvent";
        private const string FlightModeFeatureID = "Os.WirelessMode";
        private const string BatteryRechargeable = "9887";
        private const string CableRechargeable = "9971";
        private const string StringMaRIEAbbreviation = "10450";
        private const string StringIDMaRIE = "10451";
        private const string MaRIEConfigShortName = "MM";
        private const string EnvironmentalOptimizer2_TopPP = "EnvironmentalOptimizer2";
        private const string EnvironmentalOptimizer_NonTopPP = "EnvironmentalOptimizer";

        private const Category LogCategory = Category.Fuse2DAL;

        private const string SPDS_FOLDER_NAME = "SPDs";

        private const string StringIDUltraFocus = "10445";
        private const string StringIDFrontFocus = "10835";
        private const string StringIDUltraFocusDescription = "10444";
        private const string StringIDFrontFocusDescription = "10838";
        private const string StringIDRestaurantName = "769";
        private const string StringIDRestaurantDescription = "5000";
        private const string StringIDDisplayName = "8309";
        #endregion


        #region private variables

        private readonly List<string> _HEARINNOISE_MARKETING_FEATURES = new List<string>()
        {
            "IntelligentFocus",
            "ClearFocus",
            "FrontFocus",
            "UltraFocus"
        };

        private readonly List<string> _HEARINNOISE_BASS6_BASS5_FEATURES = new List<string>()
        {
            "Bass6",
            "Bass5",
            "Bass4"
        };

        private readonly List<string> _NOVC_NOT_SUPPORTED_FEATURE_VALUES = new List<string>()
        {
            "Off",
            "VolumeControl",
            "VolumeControlEnv"
        };

        private readonly AssemblyInfo _AssemblyInfo;
        private Dictionary<string, List<string>> _SpdDataListCurrent = new Dictionary<string, List<string>>();
        private Dictionary<string, List<string>> _OldSWAlgoSpds = new Dictionary<string, List<string>>();
        private readonly List<string> _SoundFileList = new List<String>();
        private readonly List<string> _DoNotProcessXMLElements = new List<string>()
        {
            "FuseGlobals", 
            "SPDProductData", 
            "Version", 
            XML_SPD_STANDARD_FILES_NODE, 
            "FormFactor"
        };

        private readonly List<Product> _MasterProductList = new List<Product>();
        private readonly List<Family> _ProductFamilies = new List<Family>();
        
        private List<FittedDisplayOnConnectPlusProduct> _FittedDisplayOnConnectPlusProducts = new List<FittedDisplayOnConnectPlusProduct>();

        private TBWCategories _TBWCategories;
        private string _XmlPath;

        private bool? _UseBass3MarketingFeature;
        private List<DomeSize> _PreviousGenerationDomeSizes;

        private readonly IStringServiceManager _StrServiceManager;
        private readonly IPreferenceService _PreferenceService;
        private readonly ISteganographyService _SteganographyService;
        private string _UserAppData;
        private string _CommonAppData;
        private FuseGlobals _FuseGlobals;
        #endregion

        #region Properties

        /// <summary>
        /// Current active brand
        /// </summary>
        public string BrandName { get; set; }

        /// <summary>
        /// Location where header animations are present
        /// </summary>
        public string AnimationsPath { get; set; }

        /// <summary>
        /// common app data path
        /// </summary>
        public string CommonAppData => _CommonAppData;

        /// <summary>
        /// Folder holding current Version SPD structures generated by SPD marketing
        /// </summary>
        public string DataFilesPath { get; set; }

        /// <summary>
        /// SPDs folder path 
        /// <para>
        /// Important: This folder only includes non legacy products
        /// </para>
        /// </summary>
        public string SPDsPath => Path.Combine(DataFilesPath, SPDS_FOLDER_NAME);

        /// <summary>
        /// Folder holding all the XML files
        /// </summary>
        public string GlobalDataFilesPath { get; set; }

        /// <summary>
        /// General Images folder
        /// </summary>
        public string ImagePath { get; set; }

        /// <summary>
        /// Main Pictures Folder
        /// </summary>
        public string MainPicturesPath { get; set; }

        /// <summary>
        /// MarketFiles folder
        /// </summary>
        public string MarketFilesPath { get; set; }

        /// <summary>
        /// CP/CQ Marketing Feature.
        /// </summary>
        public bool MarketingFeaturesAvailable { get; set; }

        /// <summary>
        /// Marketing Thumbnails folder
        /// </summary>
        public string MarketingThumbnailsPath { get; set; }

        /// <summary>
        /// MultiMedia folder
        /// </summary>
        public string MultiMediaFilePath { get; set; }

        /// <summary>
        /// Thumbnails folder
        /// </summary>
        public string ThumbnailsPath { get; set; }

        /// <summary>
        /// Spec file path under user data folder
        /// </summary>
        public string SpecFilePath { get; set; }

        /// <summary>
        /// Video folder
        /// </summary>
        public string VideoPath { get; set; }

        /// <summary>
        /// List of all the products available in market file
        /// </summary>
        public List<Product> MasterProductList => _MasterProductList;

        /// <summary>
        /// List of all the Families available in market file
        /// </summary>
        public List<Family> ProductFamilies => _ProductFamilies;

        /// <summary>
        /// Specific Family record based on the family name,if not null it returns the family object
        /// </summary>
        /// <param name="name">Family Name</param>
        /// <returns>Family Name</returns>
        public Family this[string name]
        {
            // Returns null when no family has this exact, case-sensitive name; with duplicate
            // names the first one wins.
            get { return _ProductFamilies.Find(pf => pf.FamilyName == name); }
        }

        /// <summary>
        /// Returns List of DomainEnvironment
        /// </summary>
        public List<DomainEnvironment> GlobalEnvironments => _FuseGlobals.Environments;

        /// <summary>
        /// Developer product common brand path
        /// </summary>
        public string DeveloperProductDataCommonBrandPath { get; set; }

        /// <summary>
        /// Developer product common path
        /// </summary>
        public string DeveloperProductDataCommonPath { get; set; }
        
        /// <summary>
        /// This property is holds the path of the previous version of JALLERIX in cases when the user has upgrade JALLERIX versions but wants to keep the previous version
        /// </summary>
        public string PreviousSWMarketFilesPath{ get; set; }

        /// <summary>
        /// Holds the SPD file path.
        /// <para>
        /// Important: This path only includes legacy products
        /// </para>
        /// </summary>
        public string PreviousSWDataFilesPath{ get; set; }

        /// <summary>
        /// Holds the previous SW's Main Pictures Path
        /// </summary>
        public string PreviousSWMainPicturesPath{ get; set; }

        /// <summary>
        /// Holds the previous SW's Spec Files Path
        /// </summary>
        public string PreviousSWSpecFilesPath{ get; set; }

        /// <summary>
        /// Holds the previous SW's Common App Data Unit
        /// </summary>
        public string PreviousCommonAppDataUnit{ get; set; }

        /// <summary>
        /// Holds the previous SW's brand name
        /// </summary>
        public string PreviousBrandName { get; set; }

        /// <summary>
        /// Holds the selected Legacy user PL Code
        /// </summary>
        public int LegacyUserPLCode { get; internal set; }

        #endregion

        #region Constructor

        public DataAccessLayer(IStringServiceManager strManager,IPreferenceService preferenceService, ISteganographyService steganographyService)
        {
            _StrServiceManager = strManager;
            _PreferenceService = preferenceService;
            _SteganographyService = steganographyService;
            _AssemblyInfo = new AssemblyInfo(null);
            // Both data paths are resolved once at construction, so later changes to the
            // environment folders are not seen.
            _UserAppData = _AssemblyInfo.GetDataPath(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), true);
            _CommonAppData = _AssemblyInfo.GetDataPath(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), true);
            // These three dome sizes are fixed at construction and are not read from the market or
            // SPD data.
            _PreviousGenerationDomeSizes = new List<DomeSize>()
            {
                new DomeSize() { FeatureValueId = "DomeSize.5MM"},
                new DomeSize() { FeatureValueId = "DomeSize.7MM"},
                new DomeSize() { FeatureValueId = "DomeSize.10MM"}
            };
        }
        #endregion

        #region PublicMethods

        /// <summary>
        /// Load all the media files from the MultiMedia folder
        /// </summary>
        /// <returns>Returns a boolean based on the success/failure of the operation</returns>
        public bool LoadMultiMediaFiles(IMultiMedia mediaInstance)
        {
            bool Result = true;
            // The shared sound file list is handed to the loader, so loaded sound files accumulate
            // in this instance across calls.
            using (DataAccessLayerMSND dalMSND = new DataAccessLayerMSND(_StrServiceManager, mediaInstance, _SoundFileList, MultiMediaFilePath))
            {
                Result = dalMSND.LoadMultiMediaFiles();
            }
            return Result;
        }

        /// <summary>
        /// Same as the overload above, but passes the iscommon and isSpecific flags through to the
        /// loader.
        /// </summary>
        public bool LoadMultiMediaFiles(IMultiMedia mediaInstance, bool iscommon, bool isSpecific)
        {
            bool Result = true;
            using (DataAccessLayerMSND dalMSND = new DataAccessLayerMSND(_StrServiceManager, mediaInstance, _SoundFileList, MultiMediaFilePath))
            {
                Result = dalMSND.LoadMultiMediaFiles(iscommon, isSpecific);
            }
            return Result;
        }

        /// <summary>
        /// To load legacy user PLCode
        /// </summary>
        public void LoadLegacyUserPLCode()
        {
            //The reason we need to load the old file is because the fitting manager itself is the one who updates the plcode. 
            //The old sound writer reads what plcode are selected from configuration data and from the old fitting manager ( in case of legacy products ), 
            //and determines and updates the value on-air.
            if (!string.IsNullOrEmpty(PreviousCommonAppDataUnit) && !string.IsNullOrEmpty(_CommonAppData))
            {
                // The previous version's common data folder is derived by swapping this product's
                // name inside the current path; if the product name does not occur in the path,
                // the current folder is used unchanged.
                string previousSWCommonAppData = _CommonAppData.Replace(_AssemblyInfo.Product, PreviousCommonAppDataUnit);

                // Replace never returns null and the source was checked non-empty above, so this
                // check always passes.
                if (!string.IsNullOrEmpty(previousSWCommonAppData))
                {
                    string MachinePreferencesFile = Path.Combine(previousSWCommonAppData, "Machine.pref");
                    LegacyUserPLCode = MarketManager.LoadPLCodeFromPreferences(MachinePreferencesFile);
                }
            }
        }

        /// <summary>
        /// to load market&billing files
        /// </summary>
        /// <remarks>
        /// The intent is to load the newest products without using the legacy stuff.
        /// </remarks>
        public async Task LoadMarketFiles(bool hasLegacyProducts)
        {
            try
            {

                LoadFuseGlobals();

                Market newMarket = null;
                byte[] password = null;
                byte[] salt = null;
                // A failure fetching the market key material or building the market is logged and
                // swallowed, leaving newMarket null, so loading continues with no current families
                // or products rather than aborting.
                try
                {
                    password = await _SteganographyService.SteganographyDatabaseService.GetValueAsync(DatabaseSuffix.Password.ToDatabaseKey("Market"));
                    salt = await _SteganographyService.SteganographyDatabaseService.GetValueAsync(DatabaseSuffix.Salt.ToDatabaseKey("Market"));
                    newMarket = await MarketManager.CreateMarketProductList(MarketFilesPath, CommonAppData, BrandName, false, password, salt);
                } 
                catch(Exception ex)
                {
                    CyveZoLogger.Instance.LogException(ex);
                }
                finally
                {
                    // Clear the arrays to avoid keeping any sensitive data in memory.
                    password?.AsSpan().Clear();
                    // Both key arrays are zeroed here whether or not the market load succeeded, so
                    // they must not be used after this block; the null-conditional covers a lookup
                    // that threw before assignment.
                    salt?.AsSpan().Clear();
                }
                
                // Families and products are only appended, never cleared, so calling this method
                // twice duplicates every entry in both lists.
                if (newMarket?.Families != null)
                {
                    _ProductFamilies.AddRange(newMarket.Families);
                    // The master list is the flattened union of every family's products; a product
                    // listed in two families appears twice.
                    _MasterProductList.AddRange(newMarket.Families.SelectMany(family => family.Products, (family, product) => product));
                }

                // Runs over the whole master list, so products added by an earlier call are
                // initialized again.
                _MasterProductList.ForEach(p => InitializeProductPropertiesBasedOnIdentifier(p));

                if (hasLegacyProducts)
                {
                    // Legacy products are added after the current ones are initialized, so the
                    // step above never sees them.
                    await PopulateLegacyMarketProducts();
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
                // Anything thrown outside the inner block, including from LoadFuseGlobals or the
                // legacy population, is logged and rethrown to the caller.
                throw;
            }
            finally
            {
                CyveZoLogger.Instance.Log("LoadMarketFiles Complete.", Category.Shared);
            }
        }

        /// <summary>
        /// Remove Detectable Receivers Products from all families
        /// </summary>
        private void RemoveDetectableReceiversProductsFromFamilies()
        {
            List<Product> removeProducts = new List<Product>();
            // Candidates are gathered first and removed afterwards, because removing from a
            // family's list while enumerating it would throw.
            foreach (var item in ProductFamilies)
            {
                var products = item?.Products;
                // ToList enumerates a copy, and a null family or null product list is skipped.
                products?.ToList().ForEach(p =>
                {
                    if (p.IsDetectableReceiverSupported)
                    {
                        removeProducts.Add(p);
                    }
                });
            }
            // Removed the detectable receivers products from selected family
            if (removeProducts.Any())
            {
                foreach (var p in removeProducts)
                {
                    foreach (var family in ProductFamilies)
                    {
                        // Each collected product is removed from every family, not just the one it
                        // was found in, so a product shared across families disappears from all of
                        // them.
                        family.Products.Remove(p);
                    }
                }
            }
        }

        /// <summary>
        /// to Initialize data files
        /// </summary>
        public void InitializeDataFiles(bool hasLegacyProducts)
        {
            try
            {
                LoadSpdFilesFromFolder(SPDsPath, false);

                // Current product properties are read only when at least one current SPD file was
                // registered by the folder scan.
                if(_SpdDataListCurrent != null && _SpdDataListCurrent.Count > 0)
                {
                    LoadCurrentSWProductsProperties();
                }
                // Load Legacy SPDs to support the Old SW if needed.
                if (hasLegacyProducts)
                {
                    // Legacy SPDs are loaded after the current ones so the current data is in
                    // place first.
                    LoadSpdFilesFromFolder(PreviousSWDataFilesPath, true);
                }
                // Multimedia setup runs even when no SPDs were found; the finally logs completion
                // whether or not an exception escapes.
                InitializeMultiMediaFiles();
            }
            finally
            {
                CyveZoLogger.Instance.Log("InitializeDataFiles Complete.", Category.Shared);
            }
        }

        public void LoadSpecifications(ISimpleProduct simpleProduct)
        {
            if (simpleProduct is Product product)
            {
                // Only calibrations whose customer code matches the product's are loaded;
                // non-Product implementations of ISimpleProduct are skipped entirely.
                foreach (var calibration in product.DevicePowerLevels.Where(dc => dc.CustomerCode == product.CustomerCode))
                {
                    LoadCalibrationSpecification(calibration, product);
                }
            }
        }

        /// <summary>
        /// Load the specifications form the calibration xml file -> .spec file
        /// </summary>
        /// <param name="calibration"></param>
        /// <param name="product"></param>
        public void LoadCalibrationSpecification(IDeviceCalibration calibration, ISimpleProduct product)
        {
            // Extended Bandwidth is not supported.
            // This variable protects the extended bandwidth files to be loaded on the specification tab.
            bool verifyAudiogram = false;
            // The flag is a constant false, so the spec file path is always loaded.
            if (!verifyAudiogram)
            {
                LoadCalibrationSpecification(calibration, calibration.SpecificationFilePath, product as IProduct);
            }
        }

        /// <summary>
        /// Loads the Specifications form the .spec file based on the calibration file path given
        /// </summary>
        /// <param name="calibration">Product calibration</param>
        /// <param name="calibrationFile">Specification file path</param>
        /// <param name="product">Product for which the calibration belongs to</param>
        /// <param name="throwError">Flag to determine if there should be error thrown when calibration file does not exist</param>
        /// <returns>true if loaded the specification successfully</returns>
        private bool LoadCalibrationSpecification(IDeviceCalibration calibration, string calibrationFile, IProduct product, bool throwError = true)
        {
            bool success = false;
            // The path may be replaced by an extended-bandwidth variant before the existence
            // check, so the file tested and loaded can differ from
            // calibration.SpecificationFilePath.
            calibrationFile = GetExtendedBandwidthSpecFile(calibration, product, calibrationFile);

            if (!string.IsNullOrEmpty(calibrationFile))
            {
                if (File.Exists(calibrationFile))
                {
                    try
                    {
                        XElement element = XElement.Load(calibrationFile);
                        if (element != null)
                        {
                            var specifications = element.FromXElement<Specifications>();
                            if (specifications is not null && _StrServiceManager is not null)
                            {
                                List<Specification> specificationList = specifications.Items.ToList();
                                // The first wireless-flagged entry defines which NameId is the
                                // communication-technology parameter; later wireless entries with
                                // other NameIds are not used to decide that.
                                Specification specWireless = specificationList.FirstOrDefault(f => f.IsWirelessSpec);
                                if (specWireless is not null)
                                {
                                    // The first entry with that NameId is the wireless entry
                                    // itself at the latest, so this lookup finds a match whenever
                                    // specWireless does.
                                    Specification technicalSpec = specificationList.FirstOrDefault(sp => sp.NameId == specWireless.NameId);
                                    if (technicalSpec is not null)
                                    {
                                        if (!product.IsWireless)
                                        {
                                            // This removes every wireless-flagged entry, not only
                                            // those sharing specWireless's NameId.
                                            specificationList.RemoveAll((sp) => sp.IsWirelessSpec);
                                            // For non-wireless products, remove the "Hearing Aid / Earphone Communication Technology" parameter entry from the specification list.
                                        }
                                        else
                                        {
                                            // Keeps only the wireless-flagged entries for this
                                            // parameter and drops its non-wireless alternatives;
                                            // other parameters are untouched.
                                            specificationList.RemoveAll((sp) => sp.NameId == specWireless.NameId && !sp.IsWirelessSpec);
                                            // Comment: For wireless product, we will remove "not-selected" options from the "Hearing Aid / Earphone Communication Technology" parameter and let be show the technology which is selected.
                                        }
                                    }
                                } 

                                // removed "Technical Battery Specification" from the specificiation tab
                                string technicalBatteryLifetimeSpecificationID = "3823";
                                // Only the first entry with this NameId is removed; any duplicate
                                // stays in the list.
                                Specification batteryLifetimeSpec = specificationList.FirstOrDefault(s => s.NameId == technicalBatteryLifetimeSpecificationID);
                                if (batteryLifetimeSpec is not null)
                                {
                                    specificationList.Remove(batteryLifetimeSpec);
                                }

                                (calibration as DeviceCalibration).Specifications = specificationList;
                                (calibration as DeviceCalibration).Specifications.ForEach(spec =>
                                {
                                    // Names, units and measurement texts are resolved to display
                                    // strings from their ids after filtering, so only entries that
                                    // remain are looked up.
                                    spec.Name = _StrServiceManager.GetString(spec.NameId);
                                    spec.MeasurementUnit = _StrServiceManager.GetString(spec.MeasurementUnitId);
                                    spec.Measurement = _StrServiceManager.GetString(spec.MeasurementId);
                                });
                            }
                            // Success is reported once the XML loads, even if deserialization gave
                            // null or there was no string service and nothing was assigned.
                            success = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Parse and processing errors are logged and not rethrown, so one bad spec
                        // file does not stop loading other calibrations.
                        CyveZoLogger.Instance.Log($"LoadSpecifications {calibrationFile} failed {ex.Message}", Category.Error);
                    }
                }
                else
                {
                    // A missing file is logged only when throwError is set, and nothing is thrown
                    // either way despite the name; the method just returns false.
                    if (throwError)
                    {
                        CyveZoLogger.Instance.Log($"LoadSpecifications calibration file missing: {calibrationFile}", Category.Shared);
                    }
                }
            }
            return success;
        }

        #endregion
    }

}
