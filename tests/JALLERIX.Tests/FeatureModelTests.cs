using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService;
using CyveZo.Fuse2.UI.FeaturesModels;
using CyveZo.Fuse3.DomainSupport;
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
        public void ATextValueThatMatchesNoneOfTheFeaturesValuesLeavesItsCurrentValue()
        {
            var feature = new Feature { DataType = FeatureDataType.SmartString, FeatureValues = new List<FeatureValue> { new FeatureValue { RatatoskID = "1" } } };
            feature.FeatureValue = "1";

            feature.FeatureValue = "9";

            Assert.Equal("1", feature.CurrentFeatureValue);
        }
    }
}
