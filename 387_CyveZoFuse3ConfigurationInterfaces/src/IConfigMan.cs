using CyveZo.XPlatform.BleIdentifier;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Curves;
using System.Threading.Tasks;
using System.Collections.Generic;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.MultiMedia.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Configuration.Interfaces
{
    /// <summary>
    /// The program's configuration: its application preferences and the string service of the
    /// current language.
    /// </summary>
    public interface IConfigMan
    {
        IStringServiceManager StrServiceManager { get; set; }

        DRANOZA.Fitting.Preferences.IPreferenceService PreferenceServiceNew { get; }

        int CurveConfiguration { get; }

        CyveZo.Fuse3.AutomatedPreference.Interfaces.IAutomatedPreferenceService AutomatedPrefServiceManager { get; set; }

        string GetApplicationPreference(string sPrefName);

        bool LoadMultiMediaFiles(IMultiMedia mediaInstance);

        bool LoadMultiMediaFiles(IMultiMedia mediaInstance, bool isCommon, bool isSpecific);

        StringVersion GetProductCdiDriver(string productId, int customerCode = 0);

        List<Product> MasterProductList { get; }

        List<Family> ProductFamilies { get; }

        IProduct GetProduct(string productId, int customerCode = 0, bool ignoreCustomerCode = false);

        FactorySetting LoadFactorySettings(IProduct product);

        IEnumerable<Product> GetFlexDevicesForProductId(string productId, int customerCode);

        bool IsFittedDisplayOnConnectPlusProduct(Product product);

        void LoadSpecifications(ISimpleProduct simpleProduct);

        void LoadSpecifications(IDeviceCalibration deviceCalibration, ISimpleProduct product);

        void PopulateMarketingFeatures(ISimpleProduct simpleProduct);

        List<MarketingFeature> GetAllMarketingFeatures();

        bool AllowWebUpdates { get; }

        int NoahModuleId { get; }

        void InitializeNoahModuleId();

        bool IsRftServiceEnabled();

        bool AllowRemoteServices();

        bool IsLiveAssistEnabled();

        bool AddToFittedDisplayOnConnectPlusProducts(Product product);

        CanFitBinaural CanDevicesBeFitBinaurally(IProduct product1, IProduct product2);

        string DocumentsPath { get; }

        string GetAlternateEnvironmentID(string originalEnvID);

        string GetAlternateEnvironmentID(short originalEnvID);

        string GetProductCdiName(string productId, int customerCode = 0);

        Task<string> GetProductUpdatePackageAsync(IProduct product);

        DomainCurve GetVentOffsetCurve(string ratatoskId);

        bool HasSameAccessories(IProduct productLeft, IProduct productRight);

        bool IsCICWireless(IProduct product);

        bool IsRfuServiceEnabled();

        bool IsProductUpdateEnabled();

        bool HasLegacyProducts();

        List<string> GetRfuFolders(bool includeInstall = true, bool includeDownloaded = true);

        string GetRfuDownloadPath();

        List<DomainEnvironment> LoadEnvironments(Product product, int currentMajorFWVersion = -1);

        List<Feature> LoadInstrumentFeatures(Product product, int currentMajorFWVersion = -1);

        bool IsFeatureSupportedByMajorVersion(IProduct product, string featureId, int currentMajorFWVersion);

        List<Feature> LoadPhysicalPropertyFeatures(EarSide side, IProduct product, DeviceConfiguration deviceConfig);

        Dictionary<AlgoPackage, List<SoundInputLevel>> LoadSpeechWeightedNoiseOffsetData();

        Dictionary<AlgoPackage, List<SoundInputLevel>> LoadSpeechWeightedNoiseOutputOffsetData();

        List<TBWCategory> LoadTextBasedWizardSolutions(ISimpleProduct product);

        Task SaveFittedDisplayOnConnectPlusProducts();

        void UpdateVentFeatureValueAttributes(IVentFeatureValue ventFeatureValue);
    }
}
