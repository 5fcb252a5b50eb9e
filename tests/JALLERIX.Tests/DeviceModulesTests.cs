using System;
using CyveZo.Fuse2.EarToEarCommunication;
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
    }
}
