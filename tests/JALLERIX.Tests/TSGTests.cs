using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StringService;
using CyveZo.Fuse2.TSG;
using CyveZo.Fuse2.TSG.ViewModels;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Dispatch.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Common;
using Prism.Events;
using Prism.Ioc;
using Xunit;
using static JALLERIX.Tests.LandingPageViewModelTests;

namespace JALLERIX.Tests
{
    [Collection(nameof(ContainerLocator))]
    public class TSGTests
    {
        [Fact]
        public void TSGShipsAndItsRegistrationsResolveItsViewModels()
        {
            ModuleCatalogTests.Shipped(typeof(TSGModule));

            var registry = BeepsVCTests.Registrations(Fake.Of<IFittingAPIFeaturesHandler>(), null);
            // The adjustments' view model takes the save module's invoker (SaveModule registers it).
            registry.RegisterInstance(Fake.Of<ISaveInvoker>());
            var container = ContainerLocator.Container;

            // RegisterTypes names the link dialog and the two views it navigates to (WPF), so it is
            // followed through the code; the module, its menu provider and the view models of its
            // main, charts and adjustments views take only the start's registrations.
            Assert.NotNull(container.Resolve<TSGModule>());
            Assert.NotNull(container.Resolve<TSGMenuProvider>());
            Assert.NotNull(container.Resolve<TSGMainViewModel>());
            Assert.NotNull(container.Resolve<TSGChartViewModel>());
            Assert.NotNull(container.Resolve<TSGViewModel>().E2ESyncToggleSwitch);
        }

        private static Feature Values(string id, string current, params string[] values)
        {
            var list = values.Select(v => new FeatureValue { FeatureValueId = v, RatatoskID = v }).ToList();
            return new Feature { FeatureID = id, DataType = FeatureDataType.FeatureValue, FeatureValues = list, FeatureValue = list.First(v => v.FeatureValueId == current) };
        }

        // An ear's TSG program held by a fake features handler, which writes what it is given.
        private static async Task<(EarSideViewModel, List<IFeature>)> Ear(params Feature[] more)
        {
            var program = new List<IFeature>
            {
                new Feature { FeatureID = "TSG.Enabled", DataType = FeatureDataType.Bool, FeatureValue = true },
                new Feature { FeatureID = "TSG.NoiseLevel", DataType = FeatureDataType.Short, FeatureValue = (short)55 },
                Values("TSG.HighPassFilterFreq", "Off", "Off", "F500Hz", "F750Hz"),
                Values("TSG.LowPassFilterFreq", "F8000Hz", "F2000Hz", "F6000Hz", "F8000Hz"),
            };
            program.AddRange(more);
            var features = Fake.Of<IFittingAPIFeaturesHandler>(new()
            {
                ["GetCurrentProgramFeatures"] = args => args[1] is UICategories ? Task.FromResult(program.ToList()) : program.ToList(),
                ["IsTsgEnabled"] = _ => true,
                ["SetFeatureOnCurrentProgram"] = args =>
                {
                    ((Feature)program.First(f => f.FeatureID == (string)args[1])).FeatureValue = args[2];
                    return Task.CompletedTask;
                },
            });
            var session = Fake.Of<IFittingAPISessionPropertiesHandler>(new() { ["get_RightActiveProduct"] = _ => Fake.Of<IActiveProduct>() });
            var registry = BeepsVCTests.Registrations(features, session);
            // WPF's dispatcher, on which the ear selects its ranges, replaced by one that runs inline.
            registry.RegisterInstance<IDispatcher>(new StateMachineTests.InlineDispatcher());
            var container = ContainerLocator.Container;
            var ear = new EarSideViewModel(EarSide.Right, features, session, Fake.Of<IFittingAPICrosBiCrosHandler>(), new StringServiceManager(),
                CyveZoLogger.Instance, container.Resolve<IEventAggregator>(), container.Resolve<IControlsExtendedFactory>());
            ear.Initialize();
            await ear.InitializeAsync();
            return (ear, program);
        }

        private static object Stored(List<IFeature> program, string id)
        {
            var value = program.First(f => f.FeatureID == id).FeatureValue;
            return value is FeatureValue fv ? fv.FeatureValueId : value;
        }

        [Fact]
        public async Task AChosenProfileSetsTheEarsLevelAndRangeAndAMatchingSettingShowsItsProfile()
        {
            var (ear, program) = await Ear(Values("TSG.Profile", "Custom", "Custom", "HighToneNoise", "WhiteNoise", "SpeechNoise", "PinkNoise"));
            // 55 dB from off to 8 kHz is no preset: the custom profile shows.
            Assert.Equal("Custom", ((FeatureValue)ear.TsgProfileOptions.SelectedFeatureValue).FeatureValueId);

            ear.TsgProfileOptions.SelectedFeatureValue = ear.TsgProfileOptions.FeatureValues.First(v => v.FeatureValueId == "HighToneNoise");

            // The high tone preset: 58 dB from 750 Hz to 8 kHz, written to the ear's program;
            // the custom entry leaves the list once a preset matches.
            Assert.Equal((short)58, Stored(program, "TSG.NoiseLevel"));
            Assert.Equal("F750Hz", Stored(program, "TSG.HighPassFilterFreq"));
            Assert.Equal("F8000Hz", Stored(program, "TSG.LowPassFilterFreq"));
            Assert.Equal("HighToneNoise", Stored(program, "TSG.Profile"));
            Assert.DoesNotContain(ear.TsgProfileOptions.FeatureValues, v => v.FeatureValueId == "Custom");
        }

        [Fact]
        public async Task AnEarsValuesGoToItsProgramWithinTheirLimits()
        {
            var (ear, program) = await Ear(
                new Feature { FeatureID = "TSG.MaxVolIncrease", DataType = FeatureDataType.Short, FeatureValue = (short)6 },
                new Feature { FeatureID = "TSG.NSLowGain", DataType = FeatureDataType.Short, FeatureValue = (short)0 });

            // A band cut is shown positive and stored as a whole negative gain.
            ear.LowCutValue = 12.4;
            Assert.Equal((short)-12, Stored(program, "TSG.NSLowGain"));
            Assert.Equal(12, ear.LowCutValue);

            // Level and volume increase stay within 100 dB: at 90 dB an increase of 12 becomes 10.
            ear.TsgNoiseLevelVolume = 90;
            ear.VolumeControlMaxIncrease = 12;
            Assert.Equal((short)10, Stored(program, "TSG.MaxVolIncrease"));
            Assert.Equal(10, ear.VolumeControlMaxIncrease);
        }

        [Fact]
        public void AnEarTheFittingTypeRestrictsShowsNoCurves()
        {
            var restricted = false;
            var session = Fake.Of<IFittingAPISessionPropertiesHandler>(new()
            {
                ["IsSideRestrictedByFittingType"] = _ => restricted,
                ["get_RightAudiogram"] = _ => null,
            });
            var chart = new TSGChartEarSideViewModel(Fake.Of<IFittingAPIProgramsHandler>(), session, null, new StringServiceManager(), Fake.Of<IFittingAPICrosBiCrosHandler>()) { EarSide = EarSide.Right };
            chart.InitializeCurves();
            Assert.NotEmpty(chart.TSGCurves);

            // The fitting type changes and restricts this ear, which still has its program.
            restricted = true;
            chart.InitializeCurves();
            Assert.Empty(chart.TSGCurves);
        }
    }
}
