using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.EllaTor;
using CyveZo.Fuse2.EllaTor.States;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Dispatch.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Prism.Unity;
using Unity;
using Unity.Lifetime;
using Xunit;
using static JALLERIX.Tests.LandingPageViewModelTests;

namespace JALLERIX.Tests
{
    [Collection(nameof(ContainerLocator))]
    public class StartPhasesTests
    {
        /// <summary>
        /// The program's Prism start (its required types, then what App.RegisterTypes registers) to the module
        /// manager's run over the shipped catalog, which loads the Main group. WPF's region manager and dialog
        /// windows do not run here (the region manager and the dialog service DialogModule registers are fakes); the
        /// errors the run reports are returned, but those of WPF's assemblies missing.
        /// </summary>
        private static (IContainerExtension, List<Exception>) StartPrism(ConfigMan configMan)
        {
            ContainerLocator.ResetContainer();
            ContainerLocator.SetContainerExtension(() => new UnityContainerExtension());
            var extension = ContainerLocator.Current;
            var registry = (IContainerRegistry)extension;
            registry.RegisterInstance<IContainerExtension>(extension);
            registry.RegisterInstance<IModuleCatalog>(ModuleCatalogTests.ShippedCatalog());
            registry.RegisterSingleton<IModuleInitializer, ModuleInitializer>();
            registry.RegisterSingleton<IModuleManager, ModuleManager>();
            registry.RegisterInstance<IEventAggregator>(new EventAggregator());
            registry.RegisterInstance(Fake.Of<IRegionManager>());
            registry.RegisterInstance(Fake.Of<ICyveZoDialogService>());
            registry.RegisterInstance<ICyveZoLogger>(CyveZoLogger.Instance);
            registry.RegisterInstance<CyveZo.XPlatform.Logging.Interfaces.ILogger>(CyveZoLogger.Instance);
            CyveZo.Fuse3.Logging.Analytics.Analytics.PerformRegistration((t, o) => registry.RegisterInstance(t, o));
            registry.RegisterInstance<IConfigMan>(configMan);
            configMan.RegisterServices((type, instance) => registry.RegisterInstance(type, instance), (service, implementation) => registry.Register(service, implementation));

            var errors = new List<Exception>();
            var manager = extension.Resolve<IModuleManager>();
            manager.LoadModuleCompleted += (sender, e) =>
            {
                e.IsErrorHandled = true;
                if (e.Error != null && !IsWpfMissing(e.Error))
                    errors.Add(e.Error);
            };
            manager.Run();
            return (extension, errors);
        }

        private static bool IsWpfMissing(Exception error)
        {
            for (var e = error; e != null; e = e.InnerException)
            {
                if (e is FileNotFoundException missing && (missing.FileName?.StartsWith("Presentation") == true || missing.FileName?.StartsWith("WindowsBase") == true))
                    return true;
            }

            return false;
        }

        [Fact]
        public async Task TheBackgroundPhasesOfAStartWithNoArgumentRunThroughToPostStartup()
        {
            // As App starts: the background service, ConfigMan registering its start-up actions (a fresh one, as in
            // ConfigManTests), the Prism start, then the state machine with no argument and phase 1.
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            JALLERIXBackgroundService.Initialize(null);
            var configMan = (ConfigMan)Activator.CreateInstance(typeof(ConfigMan), nonPublic: true);
            var (extension, errors) = StartPrism(configMan);
            Assert.Empty(errors);
            var container = extension.GetContainer();
            container.RegisterInstance<IDispatcher>(new StateMachineTests.InlineDispatcher());
            SystemStateService.InitializeTypes((t1, t2) => container.RegisterType(t1, t2, new ContainerControlledLifetimeManager()));
            container.RegisterType<ISystemStateService, SystemStateService>(new ContainerControlledLifetimeManager());
            try
            {
                await container.Resolve<ISystemStateService>().StartFittingSoftware(string.Empty);
            }
            catch (Exception e) when (IsWpfMissing(e))
            {
                // The launch pad brings its WPF window to the front, then raises Ready.
            }

            Assert.IsType<LaunchPadNoPatientState>(container.Resolve<ISystemContext>().CurrentState);
            await JALLERIXBackgroundService.ExecutePhase1();

            // Ready: the pending phases run, Immediately's framework initialization waiting for Essential68's registrations.
            await JALLERIXBackgroundService.Phase1.ContinueWith(t => JALLERIXBackgroundService.ExecutePendingPhases()).Unwrap().WaitAsync(TimeSpan.FromSeconds(60));
            foreach (var name in new[] { "HandleFrameworkInitialization", "InitializeSessionTask" })
                Assert.True(JALLERIXBackgroundService.GetTask(name).Status == TaskStatus.RanToCompletion, name);
        }
    }
}
