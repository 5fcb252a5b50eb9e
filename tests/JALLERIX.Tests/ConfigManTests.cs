using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.Shared.Common;
using Prism.Ioc;
using Xunit;

namespace JALLERIX.Tests
{
    // The start's background service is one for the process, so the tests that start it run one at a time.
    [Collection(nameof(ContainerLocator))]
    public class ConfigManTests
    {
        [Fact]
        public async Task TheStartLoadsThePreferencesAndTheDataThatShipWithTheProgram()
        {
            // As the program starts: the data folder relative to its folder, ConfigMan registering its start-up
            // actions (a fresh one, as the singleton may have registered into a service other tests restarted),
            // then phase 1.
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            JALLERIXBackgroundService.Initialize(null);
            var configMan = (ConfigMan)Activator.CreateInstance(typeof(ConfigMan), nonPublic: true);
            await JALLERIXBackgroundService.ExecutePhase1();

            await JALLERIXBackgroundService.GetTask("LoadPreferences");
            Assert.Equal("en-US", configMan.PreferenceServiceNew.GetValue<string>("Language"));
            Assert.Equal("en-US", configMan.StrServiceManager.Language);

            await JALLERIXBackgroundService.GetTask("InitializeConfigMan");
            Assert.True(configMan.IsInitialized);

            // The strings of the DefaultLanguage's file that ships: the start's error message finds its own.
            await JALLERIXBackgroundService.GetTask("InitializeStringService");
            Assert.NotNull(configMan.StrServiceManager.GetString("10808"));
        }

        [Fact]
        public async Task AProductsFactorySettingHoldsTheInstrumentFeaturesOnceHoweverOftenItIsLoaded()
        {
            // The global data as the loader reads it at the start: one factory setting, one instrument-wide feature.
            var data = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(data, "JALLERIXGlobalData.xml"),
                "<FuseGlobals><FactoryDefaults><InstrumentFeatures><Feature FeatureId=\"Beeps\" FeatureValue=\"On\" /></InstrumentFeatures>"
                + "<FactorySettings><FactorySetting FormFactor=\"RecieverInTheEar\" HardWarePlatform=\"Sydney\" MicConfiguration=\"Single\">"
                + "<Features><Feature FeatureId=\"Mode\" FeatureValue=\"Auto\" /></Features></FactorySetting></FactorySettings></FactoryDefaults></FuseGlobals>");
            File.WriteAllText(Path.Combine(data, "JALLERIXBrandData.xml"), "<FuseGlobals />");
            var loader = new CyveZo.Fuse2.DataAccessLayer.DataAccessLayer(null, null, null) { GlobalDataFilesPath = data, DataFilesPath = data };
            await loader.LoadMarketFiles(false);
            var product = new Product { AidType = FormFactor.RecieverInTheEar };

            // Each device reset of the product loads its factory setting again.
            loader.LoadFactorySettings(product);
            var setting = loader.LoadFactorySettings(product);

            Assert.Equal(new[] { "Mode", "Beeps" }, setting.Features.ConvertAll(feature => feature.FeatureId));
        }

        [Fact]
        public void AFeaturesCategoryChosenForOneEnvironmentIsNotCarriedIntoTheNext()
        {
            // A product's SPD feature with its own category, and another for environment 1 (EV bit 1) only.
            var feature = new CyveZo.Fuse2.DataAccessLayer.SPDDataModels.ProductFeature { FeatureID = "Beeps", UICategory = UICategories.AdvancedFeature };
            feature.UICategories.Add(new CyveZo.Fuse2.DataAccessLayer.SPDDataModels.SPDUICategory { lEV = 1, Category = UICategories.VC });
            feature.UICategories.Add(new CyveZo.Fuse2.DataAccessLayer.SPDDataModels.SPDUICategory { lEV = 4, Category = UICategories.TSG });
            var features = new List<CyveZo.Fuse2.DataAccessLayer.SPDDataModels.ProductFeature> { feature };
            var product = new Product { lPP = 1, lFF = 1 };
            var loader = new CyveZo.Fuse2.DataAccessLayer.DataAccessLayer(null, null, null);

            // LoadEnvironments loads the same SPD features for each environment in turn.
            var load = typeof(CyveZo.Fuse2.DataAccessLayer.DataAccessLayer).GetMethod("LoadFeaturesForEnvironment", BindingFlags.NonPublic | BindingFlags.Instance);
            var first = (List<Feature>)load.Invoke(loader, new object[] { features, product, 1L });
            var second = (List<Feature>)load.Invoke(loader, new object[] { features, product, 2L });

            Assert.Equal(UICategories.VC, first[0].UICategory);
            Assert.Equal(UICategories.AdvancedFeature, second[0].UICategory);
        }
    }
}
