using System;
using System.IO;
using System.Linq;
using CyveZo.Fuse2.EarToEarCommunication;
using CyveZo.Fuse2.EarToEarCommunication.ViewModels;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Prism.PrismExtension;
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
        [InlineData("EarToEarCommunicationModule", "Fitting")]
        [InlineData("HIFirmwareUpdateModule", "Connection")]
        [InlineData("HITestModeModule", "Fitting")]
        public void TheModuleShipsAndTheCatalogFindsItInItsGroup(string moduleName, string group)
        {
            var dir = AppContext.BaseDirectory;
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", Path.Combine(dir, "CyveZo.Fuse2.JALLERIX.dll.config"));
            Environment.CurrentDirectory = dir;
            var catalog = new CyveZoModuleConfigurationCatalog(null);
            catalog.Initialize();

            var module = catalog.Modules.OfType<CyveZoModuleInfo>().Single(m => m.ModuleName == moduleName);
            Assert.Equal(new[] { group }, module.Group);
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
        public void TheEarToEarModuleRegistersItsDialogsTheirViewModelsAndItsMenu()
        {
            var handler = Fake.Of<IFittingAPIEarToEarHandler>(new() { ["IsFeatureSynced"] = args => (string)args[0] == "OS.WirelessProgramSync" });
            var extension = Services(Fake.Of<IFittingFrameWorkAPI>(new() { ["get_EarToEar"] = _ => handler }));
            IContainerRegistry registry = extension;

            // What EarToEarCommunicationModule.RegisterTypes registers besides its two dialog views
            // (WPF controls, which do not load here).
            registry.Register<IEarToEarCommunicationViewModel, EarToEarCommunicationViewModel>();
            registry.Register<IEarToEarConfirmationViewModel, EarToEarConfirmationViewModel>();
            registry.Register<IE2EMenuProvider, E2EMenuProvider>();

            // The dialog opens on the instruments' synchronisation as it stands.
            var dialog = Assert.IsType<EarToEarCommunicationViewModel>(extension.Resolve<IEarToEarCommunicationViewModel>());
            Assert.True(dialog.UseE2EFeature);
            Assert.IsType<EarToEarConfirmationViewModel>(extension.Resolve<IEarToEarConfirmationViewModel>());
            Assert.IsType<E2EMenuProvider>(extension.Resolve<IE2EMenuProvider>());
        }
    }
}
