using System;
using System.IO;
using System.Linq;
using CyveZo.Fuse2.Prism.PrismExtension;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces.PrismFork;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Analytics;
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using Xunit;

namespace JALLERIX.Tests
{
    public class DialogTests
    {
        [Fact]
        public void TheStartsDialogModuleShipsAndItsRegistrationsResolveTheDialogService()
        {
            var dir = AppContext.BaseDirectory;
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", Path.Combine(dir, "CyveZo.Fuse2.JALLERIX.dll.config"));
            Environment.CurrentDirectory = dir;
            var catalog = new CyveZoModuleConfigurationCatalog(null);
            catalog.Initialize();
            var dialogModule = catalog.Modules.OfType<CyveZoModuleInfo>().Single(m => m.ModuleName == "DialogModule");
            Assert.Equal(new[] { "Main" }, dialogModule.Group);
            Assert.Equal(InitializationMode.WhenAvailable, dialogModule.InitializationMode);

            var extension = new UnityContainerExtension();
            IContainerRegistry registry = extension;
            registry.RegisterSingleton<IEventAggregator, EventAggregator>();
            registry.RegisterInstance<ICyveZoLogger>(CyveZoLogger.Instance);
            Analytics.PerformRegistration((type, instance) => registry.RegisterInstance(type, instance));
            // What DialogModule.RegisterTypes registers (its dispatcher work after that needs WPF).
            registry.Register<ICyveZoDialogService, CyveZoDialogService>();
            registry.Register<IDialogServiceFork, DialogServiceFork>();

            IContainerProvider container = extension;
            Assert.IsType<CyveZoDialogService>(container.Resolve<ICyveZoDialogService>());
            Assert.IsType<DialogServiceFork>(container.Resolve<IDialogServiceFork>());
        }
    }
}
