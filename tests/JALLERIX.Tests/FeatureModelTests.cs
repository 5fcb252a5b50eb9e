using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService;
using CyveZo.Fuse2.UI.FeaturesModels;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Common;
using Prism.Ioc;
using Prism.Unity;
using Xunit;
using static JALLERIX.Tests.LandingPageViewModelTests;

namespace JALLERIX.Tests
{
    [Collection(nameof(ContainerLocator))]
    public class FeatureModelTests
    {
        [Fact]
        public void SwitchingAnOnOffFeatureWritesItOnceToTheSidesCurrentProgram()
        {
            // The program's container, which the feature's analytics command asks.
            ContainerLocator.ResetContainer();
            ContainerLocator.SetContainerExtension(() => new UnityContainerExtension());
            var written = new List<(EarSide, string, object)>();
            var features = Fake.Of<IFittingAPIFeaturesHandler>(new()
            {
                ["SetFeatureOnCurrentProgram"] = args => { written.Add(((EarSide)args[0], (string)args[1], args[2])); return Task.CompletedTask; }
            });
            var feature = new SingleSideOnOffFeature(EarSide.Left, new Feature { FeatureID = "NoiseReduction", FeatureValue = false, IsVisible = true, Enabled = true },
                features, Fake.Of<IFittingAPISessionPropertiesHandler>(), CyveZoLogger.Instance, new StringServiceManager());

            feature.IsSelected = true;
            feature.IsSelected = true;

            Assert.Equal(new[] { (EarSide.Left, "NoiseReduction", (object)true) }, written);
        }

        [Fact]
        public void AnAccessoriesLevelIsWrittenToEachMicLevelFeatureUnderItsOwnId()
        {
            ContainerLocator.ResetContainer();
            ContainerLocator.SetContainerExtension(() => new UnityContainerExtension());
            var written = new List<(string, object)>();
            var features = Fake.Of<IFittingAPIFeaturesHandler>(new()
            {
                ["SetFeatureOnCurrentProgram"] = args => { written.Add(((string)args[1], args[2])); return Task.CompletedTask; }
            });
            var primary = MicLevel("MicLevel");
            var secondary = MicLevel("SecondaryMicLevel");
            var accessories = new SingleSideAccessoriesFeature(EarSide.Left, new List<IFeature> { primary, secondary }, null, features,
                CyveZoLogger.Instance, new StringServiceManager(), Fake.Of<IFittingAPISessionPropertiesHandler>());
            written.Clear();

            accessories.FeatureValueIndex = 2;

            Assert.Equal(new[] { ("MicLevel", (object)primary.FeatureValues[1]), ("SecondaryMicLevel", (object)secondary.FeatureValues[1]) }, written);
            Assert.Same(primary.FeatureValues[1], accessories.FeatureValue);
        }

        [Fact]
        public void ASliderGivenAValueItDoesNotListKeepsItsPositionAndWritesNothing()
        {
            ContainerLocator.ResetContainer();
            ContainerLocator.SetContainerExtension(() => new UnityContainerExtension());
            var written = new List<object>();
            var features = Fake.Of<IFittingAPIFeaturesHandler>(new()
            {
                ["SetFeatureOnCurrentProgram"] = args => { written.Add(args[2]); return Task.CompletedTask; }
            });
            var slider = new SingleSideSliderFeature(EarSide.Left, MicLevel("MicLevel"), features, CyveZoLogger.Instance,
                new StringServiceManager(), Fake.Of<IFittingAPISessionPropertiesHandler>());

            slider.ConvertFeatureValueToIndex(new FeatureValue { FeatureValueId = "MicLevel.Medium" });

            Assert.Equal(1, slider.FeatureValueIndex);
            Assert.Empty(written);
        }

        [Fact]
        public void ATextValueThatMatchesNoneOfTheFeaturesValuesLeavesItsCurrentValue()
        {
            var feature = new Feature { DataType = FeatureDataType.SmartString, FeatureValues = new List<FeatureValue> { new FeatureValue { RatatoskID = "1" } } };
            feature.FeatureValue = "1";

            feature.FeatureValue = "9";

            Assert.Equal("1", feature.CurrentFeatureValue);
        }

        private static Feature MicLevel(string id)
        {
            var values = new List<FeatureValue> { new FeatureValue { FeatureValueId = id + ".Low" }, new FeatureValue { FeatureValueId = id + ".High" } };
            return new Feature { FeatureID = id, DataType = FeatureDataType.FeatureValue, FeatureValues = values, FeatureValue = values[0], IsVisible = true, Enabled = true };
        }
    }
}
