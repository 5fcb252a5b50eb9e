using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Save;
using CyveZo.Fuse2.Save.SaveStateMachine;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Logging.Analytics.Interfaces;
using Prism.Ioc;
using Prism.Modularity;
using Xunit;
using static JALLERIX.Tests.LandingPageViewModelTests;

namespace JALLERIX.Tests
{
    /// <summary>
    /// The save pages (SaveModule, 313): found in the program's module catalog, and the save flow's
    /// invoker built on its own context through the module's and the program's registrations.
    /// </summary>
    [Collection(nameof(ContainerLocator))]
    public class SaveTests
    {
        [Fact]
        public void TheSaveModuleShipsAndRegistersTheSaveFlow()
        {
            var save = ModuleCatalogTests.ShippedModules()["SaveModule"];
            Assert.Empty(save.Group);
            Assert.Equal(InitializationMode.OnDemand, save.InitializationMode);

            var registry = SessionScreensTests.ProgramRegistrations();
            registry.RegisterInstance(Fake.Of<IFittingAPIConnectionHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPIDfsCalibrationHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPILockUnlockHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPIHostHandler>());
            registry.RegisterInstance(Fake.Of<ISystemStateService>());
            registry.RegisterInstance(Fake.Of<IAnalyticsLogger>());
            new SaveModule(null, CyveZoLogger.Instance).RegisterTypes(registry);
            var container = ContainerLocator.Container;

            // A fresh context for each save: the flow starts clean every time.
            Assert.IsType<SaveInvoker>(container.Resolve<ISaveInvoker>());
            Assert.NotSame(container.Resolve<ISaveContext>(), container.Resolve<ISaveContext>());
        }
    }
}
