using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.AdvancedFeatures;
using CyveZo.Fuse2.AdvancedFeatures.Models;
using CyveZo.Fuse2.AdvancedFeatures.ViewModels;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService;
using CyveZo.Fuse2.UI.FeaturesModels;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Common;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Unity;
using Xunit;
using static JALLERIX.Tests.LandingPageViewModelTests;

namespace JALLERIX.Tests
{
    [Collection(nameof(ContainerLocator))]
    public class AdvancedFeaturesTests
    {
        [Fact]
        public void AdvancedFeaturesShipsAndItsRegistrationsResolveItsMenuAndPageViewModels()
        {
            ModuleCatalogTests.Shipped(typeof(AdvancedFeaturesModule));

            var registry = BeepsVCTests.Registrations(Fake.Of<IFittingAPIFeaturesHandler>(), null);
            registry.RegisterInstance(Fake.Of<IFittingAPIGainHandler>());
            var container = ContainerLocator.Container;

            // RegisterTypes registers the menu provider and the noise tracker dialog (a WPF view,
            // whose view model asks WPF for design mode as it is built), so they are followed
            // through the code; the module and its menu provider take only the start's registrations.
            Assert.NotNull(container.Resolve<AdvancedFeaturesModule>());
            Assert.NotNull(container.Resolve<AdvancedFeaturesMenuProvider>());
            // The page and its sections; the speech and comfort views' view model builds its
            // feature lists on WPF's dispatcher, so it is followed through the code.
            Assert.NotNull(container.Resolve<AdvancedFeaturesPageViewModel>());
            Assert.NotNull(container.Resolve<AdvancedFeaturesSectionsViewModel>());
        }

        [Theory]
        [InlineData(EarSide.Both, CurveCompressionMode.WDRC, true)]
        [InlineData(EarSide.Both, CurveCompressionMode.Linear, false)]
        [InlineData(EarSide.Right, CurveCompressionMode.WDRC, false)]
        public void BothEarsStartLinkedOnlyInABinauralSessionWithOneCompressionMode(EarSide active, CurveCompressionMode left, bool linked)
        {
            // The shared fitting context lives on the main system content region.
            var region = Fake.Of<IRegion>();
            var regions = Fake.Of<IRegionCollection>(new()
            {
                ["ContainsRegionWithName"] = _ => true,
                ["get_Item"] = _ => region,
            });
            var session = Fake.Of<IFittingAPISessionPropertiesHandler>(new() { ["GetActiveProductSide"] = _ => active });
            var gains = Fake.Of<IFittingAPIGainHandler>(new()
            {
                ["GetCurrentProgramCompressionMode"] = a => (EarSide)a[0] == EarSide.Left ? left : CurveCompressionMode.WDRC,
            });
            var sections = new AdvancedFeaturesSectionsViewModel(session, Fake.Of<IRegionManager>(new() { ["get_Regions"] = _ => regions }), gains);

            sections.Initialize();

            Assert.Equal(linked, sections.FittingContext.IsUILinked);
        }

        [Fact]
        public async Task ASliderFeatureMovedOnOneEarOfALinkedPageIsWrittenToBothEarsCurrentPrograms()
        {
            static Feature Expansion() => Slider("Expansion", "Off", "Low", "High");
            var written = new List<(EarSide, string, string)>();
            var features = Fake.Of<IFittingAPIFeaturesHandler>(new()
            {
                ["GetCurrentProgramFeatures"] = a => a[1] is UICategories ? Task.FromResult(new List<IFeature> { Expansion() }) : new List<IFeature>(),
                ["SetFeatureOnCurrentProgram"] = a => { written.Add(((EarSide)a[0], (string)a[1], ((FeatureValue)a[2]).FeatureValueId)); return Task.CompletedTask; },
            });
            var manager = await FeaturesPage(features);

            var expansion = manager.CombinedFeatures.Single();
            ((SingleSideSliderFeature)expansion.LeftFeature).FeatureValueIndex = 3;

            Assert.Equal(3, ((SingleSideSliderFeature)expansion.RightFeature).FeatureValueIndex);
            Assert.Equal(new[] { (EarSide.Left, "Expansion", "High"), (EarSide.Right, "Expansion", "High") }, written.OrderBy(w => w.Item1));
        }

        [Fact]
        public async Task ALinearProgramsPageHidesAGCIAndKeepsTheCompressionLimit()
        {
            var mode = Slider("JALLERIX.CompressionMode", "WDRC", "Linear");
            mode.FeatureValue = mode.FeatureValues[1];
            var features = Fake.Of<IFittingAPIFeaturesHandler>(new()
            {
                ["GetCurrentProgramFeatures"] = a => a[1] is UICategories
                    ? Task.FromResult(new List<IFeature> { Slider("AGCI", "Off", "On"), Slider("CompressionLimitMode", "Off", "On"), mode }) : new List<IFeature>(),
            });

            var manager = await FeaturesPage(features);

            Assert.Equal(new[] { "CompressionLimitMode" }, manager.CombinedFeatures.Select(f => f.FeatureID));
        }

        private static Feature Slider(string id, params string[] values) => new Feature
        {
            FeatureID = id, IsVisible = true, Enabled = true, FeatureValues = values.Select(v => new FeatureValue { FeatureValueId = v }).ToList(),
        };

        /// <summary>The advanced features page's feature list as its view model builds it, on a binaural page of one compression mode.</summary>
        private static async Task<CombinedFeaturesManager> FeaturesPage(IFittingAPIFeaturesHandler features)
        {
            // The program's container, which the features' analytics commands ask.
            ContainerLocator.ResetContainer();
            ContainerLocator.SetContainerExtension(() => new UnityContainerExtension());
            var config = Fake.Of<IConfigMan>(new() { ["get_StrServiceManager"] = _ => new StringServiceManager() });
            // The page's context as the program hands it on: the sections' view model shares the main system content's,
            // which the adjustments region takes from it (AdvancedFeaturesSectionsView.xaml:23, binding WPF runs) and
            // hands to the page's view model, which builds this manager on it.
            Assert.Contains("FittingContext", NoahSessionTests.Baml(typeof(AdvancedFeaturesModule).Assembly, "advancedfeaturessectionsview"));
            var regions = Fake.Of<IRegionCollection>(new() { ["ContainsRegionWithName"] = _ => true, ["get_Item"] = _ => Fake.Of<IRegion>() });
            var session = Fake.Of<IFittingAPISessionPropertiesHandler>(new() { ["GetActiveProductSide"] = _ => EarSide.Both });
            var sections = new AdvancedFeaturesSectionsViewModel(session, Fake.Of<IRegionManager>(new() { ["get_Regions"] = _ => regions }), Fake.Of<IFittingAPIGainHandler>());
            sections.Initialize();
            var manager = new CombinedFeaturesManager(features, Fake.Of<IFittingAPIEarToEarHandler>(), session,
                Fake.Of<IFittingAPIProgramsHandler>(), Fake.Of<IFittingAPISpeechInNoiseConverterHandler>(), CyveZoLogger.Instance, null,
                sections.FittingContext, new EventAggregator(), config, null, null);
            await manager.InitializeAsync();
            return manager;
        }
    }
}
