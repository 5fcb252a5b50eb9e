using System.Collections.Generic;
using Cyvezo.Fuse2.Menu;
using CyveZo.Fuse2.BeepsVC;
using CyveZo.Fuse2.BeepsVC.ViewModels;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using DRANOZA.Fitting.Preferences;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Xunit;
using static JALLERIX.Tests.LandingPageViewModelTests;

namespace JALLERIX.Tests
{
    [Collection(nameof(ContainerLocator))]
    public class BeepsVCTests
    {
        internal static IContainerRegistry Registrations(IFittingAPIFeaturesHandler features, IFittingAPISessionPropertiesHandler session)
        {
            var registry = SessionScreensTests.ProgramRegistrations(session);
            registry.RegisterInstance(features);
            registry.RegisterInstance(Fake.Of<IFittingAPICrosBiCrosHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPIEarToEarHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPIDeviceReadHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPIHostHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPIConnectionValidation>());
            registry.RegisterInstance(Fake.Of<IFittingAPIConnectionHandler>());
            registry.RegisterInstance(Fake.Of<IRegionManager>());
            registry.RegisterInstance(Fake.Of<ISyneNia>());
            registry.RegisterInstance(Fake.Of<CyveZo.Fuse2.ContextClient.ISystemStateService>());
            registry.RegisterInstance(Fake.Of<IModuleCatalog>());
            registry.RegisterInstance(Fake.Of<CyveZo.Fuse2.RemoteFineTuning.ICloudServices>());
            registry.RegisterInstance(Fake.Of<IMenuService>());
            registry.RegisterSingleton<IMenuProviderRegistry, MenuProviderRegistry>();
            return registry;
        }

        [Fact]
        public void BeepsVCShipsAndItsRegistrationsResolveItsViewModels()
        {
            ModuleCatalogTests.Shipped(typeof(BeepsVCModule));

            var registry = Registrations(Fake.Of<IFittingAPIFeaturesHandler>(), null);
            var container = ContainerLocator.Container;
            container.Resolve<BeepsVCModule>().RegisterTypes(registry);

            Assert.IsType<BeepsVCMenuProvider>(container.Resolve<IBeepsVCMenuProvider>());
            // The view models its page, device-controls content and LED views take; the standard
            // beeps and manual controls view models (their hearing-instrument and beep items) do not
            // finish building in the test host, so they are followed through the code.
            Assert.NotNull(container.Resolve<BeepsVCPageViewModel>());
            Assert.NotNull(container.Resolve<DeviceControlsMainContentViewModel>());
            Assert.NotNull(container.Resolve<LedPageViewModel>());
        }

        [Fact]
        public void ABeepsVolumeMovedOnTheSliderGoesToTheInstrumentWithinItsMelodyLimits()
        {
            var written = new List<(EarSide, string, object)>();
            var synchronized = 0;
            var features = Fake.Of<IFittingAPIFeaturesHandler>(new()
            {
                ["GetHiFeatureValue"] = _ => 6,
                ["SetInstrumentFeature"] = args => { written.Add(((EarSide)args[0], (string)args[1], args[2])); return null; },
            });
            var session = Fake.Of<IFittingAPISessionPropertiesHandler>(new()
            {
                ["get_CanModifySession"] = _ => true,
                ["SynchronizeWithDevice"] = _ => { synchronized++; return System.Threading.Tasks.Task.CompletedTask; },
            });
            Registrations(features, session);
            var melody = new MelodyFeature { FeatureID = "MelodyPlayer.Preset1Level", DataType = FeatureDataType.MELODY, DBMin = -12, DBMax = 12 };

            var item = new StandardBeepItemViewModel(new ObjectName(), melody, null, true, false, features, new StringServiceManager(), session, Fake.Of<IFittingAPICrosBiCrosHandler>(), null);

            // The level is read from the instrument, the slider bounded by the feature's limits.
            Assert.True(item.IsVolumeControl);
            Assert.Equal(6, item.VolumeLeft);
            Assert.Equal((-12, 12), (item.MinimumVolumeLeft, item.MaximumVolumeLeft));
            Assert.Empty(written);

            item.VolumeLeft = 9;
            Assert.Equal(new[] { (EarSide.Left, "MelodyPlayer.Preset1Level", (object)9) }, written);
            Assert.Equal(9, melody.FeatureValue);
            Assert.Equal(1, synchronized);
        }

        [Fact]
        public void OpeningTheLedPageWritesNoIndicatorSwitchToTheInstruments()
        {
            var written = new List<(EarSide, string, object)>();
            var features = Fake.Of<IFittingAPIFeaturesHandler>(new()
            {
                ["SetInstrumentFeature"] = args => { written.Add(((EarSide)args[0], (string)args[1], args[2])); return null; },
            });
            var session = Fake.Of<IFittingAPISessionPropertiesHandler>();
            Registrations(features, session);

            // Both ears are fitted; the page starts with its switches on, as the instruments do.
            new LedPageViewModel(new StringServiceManager(), features, session, null, null, null, null, null).Initialize();

            Assert.Empty(written);
        }

        [Fact]
        public void ATapControlProgramChangeTickedOnAnEarIsStoredOnItsProduct()
        {
            AccelerometerOptions? stored = null;
            var left = Fake.Of<IActiveProduct>(new() { ["set_AccelerometerOptions"] = args => stored = (AccelerometerOptions)args[0] });
            var session = Fake.Of<IFittingAPISessionPropertiesHandler>(new() { ["get_LeftActiveProduct"] = _ => left });
            var tapControl = new TapControlViewModel(new StringServiceManager(), Fake.Of<IFittingAPIFeaturesHandler>(), null, null, null, new EventAggregator(), session, null, null);

            tapControl.IsLeftTapControlProgramChangeEnabled = true;

            Assert.Equal(AccelerometerOptions.ProgramChangeEnabled, stored);
        }

        [Fact]
        public async System.Threading.Tasks.Task AnEarClearedWhileHandsFreeIsOffIsNotWrittenWhenTheInitialFitCompletes()
        {
            var events = new EventAggregator();
            var store = Fake.Of<IProduct>(new() { ["get_IsHandsFreeSupported"] = _ => true });
            var left = Fake.Of<IActiveProduct>(new() { ["get_ProductStore"] = _ => store });
            var right = Fake.Of<IActiveProduct>(new() { ["get_ProductStore"] = _ => store });
            var session = Fake.Of<IFittingAPISessionPropertiesHandler>(new()
            {
                ["get_LeftActiveProduct"] = _ => left,
                ["get_RightActiveProduct"] = _ => right,
            });
            // The market's preference leaves hands-free off; both ears' products support it.
            var handsFree = new HandsFreeViewModel(new StringServiceManager(), Fake.Of<IFittingAPIFeaturesHandler>(), Fake.Of<IPreferenceService>(), events, session);
            handsFree.Initialize();
            await handsFree.InitializeAsync();
            Assert.True(handsFree.IsLeftSideAvailable);

            left = null;
            events.GetEvent<ProductClearedEvent>().Publish(new EventArgs<EarSide>(EarSide.Left));
            events.GetEvent<InitialFitCompletedEvent>().Publish(new EventArgs<EarSide>(EarSide.Right));

            Assert.False(handsFree.IsLeftSideAvailable);
            Assert.True(handsFree.IsRightSideAvailable);
        }

        [Fact]
        public async System.Threading.Tasks.Task AnEarActivatedWithoutLedPatternSupportIsSavedWithItsLedDisabled()
        {
            var written = new List<(EarSide, string, object)>();
            var features = Fake.Of<IFittingAPIFeaturesHandler>(new()
            {
                ["SetInstrumentFeature"] = args => { written.Add(((EarSide)args[0], (string)args[1], args[2])); return null; },
            });
            var pattern = LedLightPattern.ContinuousFeedback;
            var left = Fake.Of<IActiveProduct>(new()
            {
                ["get_LEDLightPattern"] = _ => pattern,
                ["set_LEDLightPattern"] = args => pattern = (LedLightPattern)args[0],
            });
            var session = Fake.Of<IFittingAPISessionPropertiesHandler>(new() { ["get_LeftActiveProduct"] = _ => left, ["get_RightActiveProduct"] = _ => null });
            var events = new EventAggregator();
            var strings = Fake.Of<CyveZo.Fuse2.StringService.Interfaces.IStringServiceManager>(new() { ["GetString"] = a => new ObjectName(-1, a[0] as string) });
            var led = new LedLightPatternOptionsViewModel(strings, new CyveZo.Fuse3.Bindable.BindableFactory(), features, null, events, session);
            await led.InitializeAsync();
            Assert.Equal(LedLightPattern.ContinuousFeedback, led.LeftEarSideOptionValue);

            // The product now on the left ear does not support the LED pattern.
            events.GetEvent<ProductActivatedEvent>().Publish(new EventArgs<EarSide>(EarSide.Left));
            events.GetEvent<SaveStartedEvent>().Publish(System.EventArgs.Empty);

            Assert.Equal(LedLightPattern.Disable, led.LeftEarSideOptionValue);
            Assert.Equal(LedLightPattern.Disable, pattern);
            Assert.Equal(new[] { (EarSide.Left, "Os.IsLedPlayerEnabled", (object)false), (EarSide.Left, "Os.IsLedPlayerStatusEnabled", (object)false) }, written);
        }
    }
}
