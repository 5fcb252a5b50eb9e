using System;
using System.IO;
using System.Linq;
using CyveZo.Fuse2.StringService;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using Xunit;

namespace JALLERIX.Tests
{
    public class SyneNiaTests
    {
        private class DataPathConfig : IConfigMan
        {
            public IStringServiceManager StrServiceManager { get; set; } = new StringServiceManager();

            public DRANOZA.Fitting.Preferences.IPreferenceService PreferenceServiceNew => null;

            public int CurveConfiguration => 0;

            public CyveZo.Fuse3.AutomatedPreference.Interfaces.IAutomatedPreferenceService AutomatedPrefServiceManager { get; set; }

            public string GetApplicationPreference(string sPrefName) =>
                sPrefName == "DataGlobalPath" ? Path.Combine(AppContext.BaseDirectory, "Data") : null;

            public bool LoadMultiMediaFiles(CyveZo.Fuse3.MultiMedia.Interfaces.IMultiMedia mediaInstance) => false;

            public bool LoadMultiMediaFiles(CyveZo.Fuse3.MultiMedia.Interfaces.IMultiMedia mediaInstance, bool isCommon, bool isSpecific) => false;

            public CyveZo.XPlatform.Common.StringVersion GetProductCdiDriver(string productId, int customerCode = 0) => null;

            public System.Collections.Generic.List<CyveZo.Fuse3.DomainSupport.Product> MasterProductList => null;

            public System.Collections.Generic.List<CyveZo.Fuse3.DomainSupport.Family> ProductFamilies => null;

            public CyveZo.Fuse3.DomainSupport.Interfaces.IProduct GetProduct(string productId, int customerCode = 0, bool ignoreCustomerCode = false) => null;

            public CyveZo.Fuse3.DomainSupport.FactorySetting LoadFactorySettings(CyveZo.Fuse3.DomainSupport.Interfaces.IProduct product) => null;

            public System.Collections.Generic.IEnumerable<CyveZo.Fuse3.DomainSupport.Product> GetFlexDevicesForProductId(string productId, int customerCode) => null;

            public bool IsFittedDisplayOnConnectPlusProduct(CyveZo.Fuse3.DomainSupport.Product product) => false;

            public void LoadSpecifications(CyveZo.Fuse3.DomainSupport.Interfaces.ISimpleProduct simpleProduct) { }
            public void LoadSpecifications(CyveZo.Fuse3.DomainSupport.Interfaces.IDeviceCalibration deviceCalibration, CyveZo.Fuse3.DomainSupport.Interfaces.ISimpleProduct product) { }

            public void PopulateMarketingFeatures(CyveZo.Fuse3.DomainSupport.Interfaces.ISimpleProduct simpleProduct) { }

            public bool AllowWebUpdates => false;

            public int NoahModuleId => 0;

            public void InitializeNoahModuleId() { }

            public bool IsRftServiceEnabled() => false;

            public bool AllowRemoteServices() => false;

            public bool IsLiveAssistEnabled() => false;

            public bool AddToFittedDisplayOnConnectPlusProducts(CyveZo.Fuse3.DomainSupport.Product product) => false;

            public CyveZo.Fuse3.Shared.Common.CanFitBinaural CanDevicesBeFitBinaurally(CyveZo.Fuse3.DomainSupport.Interfaces.IProduct product1, CyveZo.Fuse3.DomainSupport.Interfaces.IProduct product2) => default;

            public string DocumentsPath => null;

            public string GetAlternateEnvironmentID(string originalEnvID) => null;
            public string GetAlternateEnvironmentID(short originalEnvID) => null;

            public string GetProductCdiName(string productId, int customerCode = 0) => null;

            public System.Threading.Tasks.Task<string> GetProductUpdatePackageAsync(CyveZo.Fuse3.DomainSupport.Interfaces.IProduct product) => null;

            public CyveZo.XPlatform.Curves.DomainCurve GetVentOffsetCurve(string ratatoskId) => null;

            public bool HasSameAccessories(CyveZo.Fuse3.DomainSupport.Interfaces.IProduct productLeft, CyveZo.Fuse3.DomainSupport.Interfaces.IProduct productRight) => false;

            public bool IsCICWireless(CyveZo.Fuse3.DomainSupport.Interfaces.IProduct product) => false;

            public bool IsRfuServiceEnabled() => false;

            public bool IsProductUpdateEnabled() => false;

            public bool HasLegacyProducts() => false;

            public System.Collections.Generic.List<string> GetRfuFolders(bool includeInstall = true, bool includeDownloaded = true) => null;

            public string GetRfuDownloadPath() => null;

            public System.Collections.Generic.List<CyveZo.Fuse3.DomainSupport.DomainEnvironment> LoadEnvironments(CyveZo.Fuse3.DomainSupport.Product product, int currentMajorFWVersion = -1) => null;

            public System.Collections.Generic.List<CyveZo.Fuse3.DomainSupport.Feature> LoadInstrumentFeatures(CyveZo.Fuse3.DomainSupport.Product product, int currentMajorFWVersion = -1) => null;

            public bool IsFeatureSupportedByMajorVersion(CyveZo.Fuse3.DomainSupport.Interfaces.IProduct product, string featureId, int currentMajorFWVersion) => false;

            public System.Collections.Generic.List<CyveZo.Fuse3.DomainSupport.Feature> LoadPhysicalPropertyFeatures(CyveZo.XPlatform.Common.EarSide side, CyveZo.Fuse3.DomainSupport.Interfaces.IProduct product, CyveZo.XPlatform.BleIdentifier.DeviceConfiguration deviceConfig) => null;

            public System.Collections.Generic.Dictionary<CyveZo.XPlatform.BleIdentifier.AlgoPackage, System.Collections.Generic.List<CyveZo.Fuse3.DomainSupport.SoundInputLevel>> LoadSpeechWeightedNoiseOffsetData() => null;

            public System.Collections.Generic.Dictionary<CyveZo.XPlatform.BleIdentifier.AlgoPackage, System.Collections.Generic.List<CyveZo.Fuse3.DomainSupport.SoundInputLevel>> LoadSpeechWeightedNoiseOutputOffsetData() => null;

            public System.Collections.Generic.List<CyveZo.Fuse3.DomainSupport.TBWCategory> LoadTextBasedWizardSolutions(CyveZo.Fuse3.DomainSupport.Interfaces.ISimpleProduct product) => null;

            public System.Threading.Tasks.Task SaveFittedDisplayOnConnectPlusProducts() => null;

            public void UpdateVentFeatureValueAttributes(CyveZo.Fuse3.DomainSupport.Interfaces.IVentFeatureValue ventFeatureValue) { }
        }

        [Fact]
        public void NavigationTreeIsBuiltFromTheShippedFileAndDrivesNavigation()
        {
            var syneNia = new CyveZo.Fuse2.SyneNia.SyneNia(new DataPathConfig());
            syneNia.Initialize();

            var main = syneNia.GetNavigationItems("MainScreenNavigation").Select(i => i.NavigationID);
            Assert.Equal(new[] { "Patient", "Instruments", "Fitting", "AdvancedFeatures", "DeviceControls", "Summary" }, main);
            var speech = syneNia.GetNavigationItem("Speech");
            Assert.Equal("AdvancedFeatures", speech.ParentID);

            var navigated = false;
            syneNia.SetupNavigationItem("Speech", () => navigated = true, "AdvancedFeaturesSpeechView");
            speech.NavigateCommand.Execute(null);
            Assert.True(navigated);

            syneNia.DisableNavigation();
            Assert.False(syneNia.GetNavigationItem("Patient").IsEnabled);
            Assert.False(speech.IsEnabled);
        }
    }
}
