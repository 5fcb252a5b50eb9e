using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using CyveZo.Fuse2.AccessoryPairing.ViewModels;
using CyveZo.Fuse2.Accessories.Accessories.Models;
using CyveZo.Fuse2.Accessories.Accessories.ViewModels;
using CyveZo.Fuse2.Cros.ViewModels;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.XPlatform.Common;
using Cyvezo.Fuse2.Instruments.ViewModels.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.EarToEarCommunication;
using CyveZo.Fuse2.Instruments;
using CyveZo.Fuse2.EarToEarCommunication.ViewModels;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using DRANOZA.Fitting.Preferences;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Prism.Services.Dialogs;
using Prism.Unity;
using Unity;
using Xunit;
using static JALLERIX.Tests.LandingPageViewModelTests;

namespace JALLERIX.Tests
{
    /// <summary>
    /// The device-side modules of the config: shipped beside the program, found in its catalog,
    /// and their registrations resolving what their views take.
    /// </summary>
    [Collection(nameof(ContainerLocator))]
    public class DeviceModulesTests
    {
        [Theory]
        [InlineData("EarToEarCommunicationModule")]
        [InlineData("HIFirmwareUpdateModule", "Connection")]
        [InlineData("HITestModeModule")]
        [InlineData("ReconfigurationModule")]
        [InlineData("SimulationModule")]
        [InlineData("InstrumentModule")]
        [InlineData("SmartLauncherModule", "SmartLauncher")]
        [InlineData("AccessoryPairingModule", "Accessories")]
        [InlineData("AccessoriesModule", "Accessories")]
        [InlineData("CrosModule")]
        public void TheModuleShipsAndTheCatalogFindsItInItsGroup(string moduleName, params string[] groups)
        {
            var module = ModuleCatalogTests.ShippedModules()[moduleName];
            Assert.Equal(groups, module.Group);
            Assert.Equal(InitializationMode.OnDemand, module.InitializationMode);
            Assert.True(typeof(IModule).IsAssignableFrom(Type.GetType(module.ModuleType)));
        }

        /// <summary>
        /// A container with the services the device modules' view models take from the start;
        /// the fitting framework's handlers and the dialog service are fakes.
        /// </summary>
        private static UnityContainerExtension Services(IFittingFrameWorkAPI framework)
        {
            var extension = new UnityContainerExtension();
            IContainerRegistry registry = extension;
            registry.RegisterInstance<ICyveZoLogger>(CyveZoLogger.Instance);
            registry.RegisterInstance<IEventAggregator>(new EventAggregator());
            registry.RegisterInstance(Fake.Of<ICyveZoDialogService>());
            registry.RegisterInstance(Fake.Of<IStringServiceManager>());
            registry.RegisterInstance(Fake.Of<IPreferenceService>());
            registry.RegisterInstance(Fake.Of<IMenuService>());
            registry.RegisterInstance(Fake.Of<CyveZo.Fuse3.Configuration.Interfaces.IConfigMan>());
            registry.RegisterInstance(Fake.Of<IFittingAPISessionPropertiesHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPIFeaturesHandler>());
            registry.RegisterInstance(framework);
            return extension;
        }

        [Fact]
        public void TheEarToEarDialogOpensOnTheInstrumentsSynchronisation()
        {
            // The module's RegisterTypes also registers its two dialog views (WPF controls, which do not
            // load here), so the dialog's view model is built by the container as the module's view takes it.
            var handler = Fake.Of<IFittingAPIEarToEarHandler>(new() { ["IsFeatureSynced"] = args => (string)args[0] == "OS.WirelessProgramSync" });
            var extension = Services(Fake.Of<IFittingFrameWorkAPI>(new() { ["get_EarToEar"] = _ => handler }));

            Assert.True(extension.Resolve<EarToEarCommunicationViewModel>().UseE2EFeature);
        }

        [Fact]
        public async Task TheInstrumentsReadAsksBeforeReadingFromASideNotConnectedAndReadsTheConnectedSides()
        {
            var readableSide = EarSide.Left;
            var dialogs = new List<string>();
            var read = new List<EarSide>();
            var extension = Services(Fake.Of<IFittingFrameWorkAPI>());
            IContainerRegistry registry = extension;
            registry.RegisterInstance(Fake.Of<ICyveZoDialogService>(new() { ["ShowDialogAsync"] = args => { dialogs.Add((string)args[0]); return Task.FromResult<IDialogResult>(null); } }));
            registry.RegisterInstance(Fake.Of<IFittingAPIDeviceReadHandler>(new()
            {
                ["GetReadableSide"] = _ => readableSide,
                ["ReadHearingInstrumentsAsync"] = args => { read.Add((EarSide)args[0]); return Task.FromResult(CyveZo.Fuse3.Shared.Common.CommunicationStatusMessage.Success); }
            }));
            registry.RegisterInstance(Fake.Of<IFittingAPIConnectionHandler>(new() { ["get_ConnectedSide"] = _ => EarSide.Both }));
            registry.RegisterInstance(Fake.Of<IFittingAPIConnectionValidation>(new() { ["IsMonauralReadFromBinaurallyPairedDevice"] = _ => Task.FromResult(false) }));
            registry.RegisterInstance(Fake.Of<IFittingAPIDfsCalibrationHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPIProgramsHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPILockUnlockHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPICrosBiCrosHandler>());
            registry.RegisterInstance(Fake.Of<IRegionManager>());
            registry.RegisterInstance(Fake.Of<ISyneNia>());
            registry.RegisterInstance(Fake.Of<CyveZo.Fuse3.Presentation.Interfaces.IMenuProviderRegistry>());
            registry.RegisterInstance(Fake.Of<ISystemStateService>());
            registry.RegisterInstance(Fake.Of<IConnectionInvoker>());
            registry.RegisterInstance(Fake.Of<ISimulationInvoker>());
            extension.Resolve<InstrumentModule>().RegisterTypes(registry);
            Assert.NotNull(extension.Resolve<IInstrumentsMenuProvider>());
            var reader = extension.Resolve<IHIReadLogicHandler>();

            // Only the left instrument has data to read while both are connected: the user is asked first.
            await reader.OnReadInstrumentsRequested();
            Assert.Equal(new[] { CyveZo.Fuse3.Dialogs.Interfaces.DialogNames.MessageView }, dialogs);
            Assert.Empty(read);

            // Both readable: the connected sides are read without asking.
            readableSide = EarSide.Both;
            await reader.OnReadInstrumentsRequested();
            Assert.Single(dialogs);
            Assert.Equal(new[] { EarSide.Both }, read);
        }

        [Fact]
        public async Task TheCrosPageShowsTheTransmitterSideAndMuteTheInstrumentsReportAndFollowsTheirChange()
        {
            var txSide = EarSide.Left;
            EventHandler<CyveZo.Fuse3.Shared.Common.EventArgs<EarSide>> txSideChanged = null;
            var balances = new List<int>();
            var cros = Fake.Of<IFittingAPICrosBiCrosHandler>(new()
            {
                ["CrosBiCrosEnabled"] = _ => true,
                ["get_TxSide"] = _ => txSide,
                ["GetMicCrosBalance"] = _ => 2,
                ["GetCrosMuteFeatureValue"] = _ => true,
                ["SetMicCrosBalance"] = args => { balances.Add((int)args[0]); return Task.CompletedTask; }
            });
            var domainEvents = Fake.Of<IFittingAPIDomainEventHandler>(new() { ["add_TxSideChanged"] = args => txSideChanged = (EventHandler<CyveZo.Fuse3.Shared.Common.EventArgs<EarSide>>)args[0] });
            object isChecked = null;
            var muteToggle = Fake.Of<IObjectToggleSwitchViewModel>(new() { ["set_IsChecked"] = args => isChecked = args[0], ["get_IsChecked"] = _ => isChecked ?? false });
            var extension = Services(Fake.Of<IFittingFrameWorkAPI>());
            IContainerRegistry registry = extension;
            registry.RegisterInstance(cros);
            registry.RegisterInstance(domainEvents);
            registry.RegisterInstance(Fake.Of<IControlsExtendedFactory>(new() { ["CreateObjectToggleSwitchViewModel"] = _ => muteToggle }));

            var page = extension.Resolve<CrosViewModel>();
            await page.InitializeAsync();
            page.Initialize();
            Assert.True(page.IsCrosEnabled);
            Assert.Equal(EarSide.Left, page.TxSide);
            // The switch shows the instruments' microphone active: on while the CROS mute is off.
            Assert.Equal(false, isChecked);

            // The transmitter moves to the right ear: the page reads it again.
            txSide = EarSide.Right;
            txSideChanged(null, new(EarSide.Right));
            Assert.Equal(EarSide.Right, page.TxSide);
            page.SliderValue = 5;
            Assert.Equal(5, balances[^1]);
        }
        [Fact]
        public void ThePairingPageListsThePlainStreamerAndOtherStreamersOnlyOncePaired()
        {
            var streamer = new CyveZo.Fuse3.Shared.Common.FuseAccessory(FuseAccessoryType.Streamer);
            var bleStreamer = new CyveZo.Fuse3.Shared.Common.FuseAccessory(FuseAccessoryType.BleTvStreamer1);
            var pairedBleStreamer = new CyveZo.Fuse3.Shared.Common.FuseAccessory(FuseAccessoryType.BleTvStreamer1, 1, 42);
            var accessories = new CyveZo.Fuse3.Shared.Common.FuseAccessoriesCollection(new[] { streamer, bleStreamer, pairedBleStreamer });
            var extension = Services(Fake.Of<IFittingFrameWorkAPI>());
            IContainerRegistry registry = extension;
            // No product is fitted on either side, so no group counts as supported.
            registry.RegisterInstance(Fake.Of<IFittingAPISessionPropertiesHandler>(new() { ["get_Accessories"] = _ => accessories, ["get_LeftActiveProduct"] = _ => null, ["get_RightActiveProduct"] = _ => null }));
            registry.RegisterInstance(Fake.Of<IFittingAPIAccessoriesHandler>(new() { ["get_Accessories"] = _ => new CyveZo.Fuse3.Shared.Common.FuseAccessoriesCollection() }));
            // The module's RegisterTypes names its WPF views (which do not load here), so the page's
            // view model is built by the container as the views take it.
            var page = extension.Resolve<AccessoryPairingViewModel>();
            page.Initialize();
            Assert.Equal(new[] { streamer, pairedBleStreamer }, page.Streamers.Accessories.Select(a => a.Accessory));
        }

        [Fact]
        public void TheLegacyPairingListsThePlainStreamerAndTheLegacyStreamersOnlyPairedOrToPairOnTheirChannels()
        {
            CyveZo.Fuse3.Shared.Common.FuseAccessory Acc(FuseAccessoryType type, bool paired = false, FusePairingAction action = FusePairingAction.Ignore)
                => new(type, 1, paired ? 42 : 0) { PairingActionType = action };
            var streamer = Acc(FuseAccessoryType.Streamer);
            var pairedSas = Acc(FuseAccessoryType.SAS, paired: true);
            var unpairedSas = Acc(FuseAccessoryType.SAS);
            var tvToPair = Acc(FuseAccessoryType.TV, action: FusePairingAction.ToPair);
            var session = new CyveZo.Fuse3.Shared.Common.FuseAccessoriesCollection(new[] { streamer, unpairedSas, pairedSas, tvToPair });
            var extension = Services(Fake.Of<IFittingFrameWorkAPI>());
            IContainerRegistry registry = extension;
            // No product is fitted on either side.
            registry.RegisterInstance(Fake.Of<IFittingAPISessionPropertiesHandler>(new() { ["get_Accessories"] = _ => session, ["get_LeftActiveProduct"] = _ => null, ["get_RightActiveProduct"] = _ => null }));
            registry.RegisterInstance(Fake.Of<IFittingAPIAccessoriesHandler>());
            registry.RegisterInstance(Fake.Of<IStringServiceManager>(new() { ["GetString"] = args => new CyveZo.XPlatform.Common.ObjectName(-1, "{0}") }));
            registry.RegisterInstance(Fake.Of<IFittingAPIConnectionHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPIProgramsHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPICrosBiCrosHandler>());
            registry.RegisterInstance(Fake.Of<CyveZo.Fuse3.Component.Interfaces.IComponentFactory>());
            registry.RegisterInstance(Fake.Of<IControlsExtendedFactory>());
            // AccessoriesModule's RegisterTypes names its WPF views, so the view models its views take
            // are built by the container from the start's registrations (the page's holds a WPF brush).
            Assert.NotNull(extension.Resolve<AccessoryFeaturesViewModel>());
            Assert.NotNull(extension.Resolve<AccessoriesCenterViewModel>());
            Assert.NotNull(extension.Resolve<AccessoryToolBarViewModel>());
            var popup = extension.Resolve<LegacyAccessoryPopupViewModel>();
            popup.OnDialogOpened(new Prism.Services.Dialogs.DialogParameters { { "DialogContext", extension.Resolve<AccessoriesContext>() } });
            popup.Initialize();

            Assert.Equal(new[] { streamer, pairedSas, tvToPair }, popup.Streamers.Accessories.Select(a => a.Accessory));
            // The plain streamer takes no channel; the legacy streamers their place in the list.
            Assert.Equal(new[] { -1, 1, 2 }, popup.Streamers.Accessories.Select(a => a.Channel));
        }
    }
}
