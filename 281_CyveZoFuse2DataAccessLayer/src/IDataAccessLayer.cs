using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.MultiMedia.Interfaces;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.DataAccessLayer
{
    /// <summary>
    /// Loads the market, product, feature and multimedia data the configuration hands out.
    /// </summary>
    public interface IDataAccessLayer
    {
        string BrandName { get; set; }
        string GlobalDataFilesPath { get; set; }
        string MarketFilesPath { get; set; }
        string DataFilesPath { get; set; }
        string MultiMediaFilePath { get; set; }
        string MarketingThumbnailsPath { get; set; }
        string AnimationsPath { get; set; }
        string ThumbnailsPath { get; set; }
        string ImagePath { get; set; }
        string MainPicturesPath { get; set; }
        bool MarketingFeaturesAvailable { get; set; }
        string SpecFilePath { get; set; }
        string VideoPath { get; set; }
        string PreviousSWMarketFilesPath { get; set; }
        string PreviousSWDataFilesPath { get; set; }
        string PreviousSWMainPicturesPath { get; set; }
        string PreviousSWSpecFilesPath { get; set; }
        string PreviousCommonAppDataUnit { get; set; }
        string PreviousBrandName { get; set; }

        int LegacyUserPLCode { get; }
        List<Product> MasterProductList { get; }
        List<Family> ProductFamilies { get; }
        List<DomainEnvironment> GlobalEnvironments { get; }

        void LoadLegacyUserPLCode();
        Task LoadMarketFiles(bool hasLegacyProducts);
        void InitializeDataFiles(bool hasLegacyProducts);
        Task PopulateLegacyMarketProducts();
        Task LoadFittedDisplayOnConnectPlusProducts();
        Task SaveFittedDisplayOnConnectPlusProducts();
        bool AddToFittedDisplayOnConnectPlusProducts(Product product);
        bool IsFittedDisplayOnConnectPlusProduct(Product product);

        void LoadSpecifications(ISimpleProduct simpleProduct);
        void LoadCalibrationSpecification(IDeviceCalibration calibration, ISimpleProduct product);
        void PopulateMarketingFeatures(ISimpleProduct simpleProduct);
        List<MarketingFeature> GetAllMarketingFeatures();
        List<TBWCategory> LoadTextBasedWizardSolutions(ISimpleProduct product);
        Dictionary<AlgoPackage, List<SoundInputLevel>> LoadSpeechWeightedNoiseOffsetData(int curveConfig);
        Dictionary<AlgoPackage, List<SoundInputLevel>> LoadSpeechWeightedNoiseOutputOffsetData(int curveConfig);
        FactorySetting LoadFactorySettings(IProduct product);
        List<LedFeature> LoadLedFeatures();
        List<Feature> LoadPhysicalPropertyFeatures(EarSide side, IProduct product, DeviceConfiguration deviceConfig);
        void UpdateVentFeatureValueAttributes(IVentFeatureValue ventFeatureValue);
        DomainCurve GetVentOffsetCurve(string ratatoskId);
        List<SoundInputLevel> LoadProductTargetOffsets(Product product);
        List<string> GetComfortFeatureIds();
        List<string> GetSpeechFeatureIds();
        bool LoadMultiMediaFiles(IMultiMedia mediaInstance);
        bool LoadMultiMediaFiles(IMultiMedia mediaInstance, bool iscommon, bool isSpecific);
        List<DomainEnvironment> LoadEnvironments(Product product, int currentMajorFWVersion = -1);
        List<Feature> LoadInstrumentFeatures(Product product, int currentMajorFWVersion = -1);
        void FilterFeaturesByMajorVersion(List<Feature> features, List<Feature> allFeatures, int currentMajorFWVersion);
        bool IsFeatureSupportedByMajorVersion(IProduct product, string featureId, int currentMajorFWVersion);
    }
}
