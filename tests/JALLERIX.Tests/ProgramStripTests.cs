using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.ProgramStrip;
using CyveZo.Fuse2.ProgramStrip.ViewModels;
using CyveZo.Fuse2.UndoRedoService;
using CyveZo.Fuse2.UndoRedoService.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using Prism.Ioc;
using Xunit;
using static JALLERIX.Tests.LandingPageViewModelTests;

namespace JALLERIX.Tests
{
    [Collection(nameof(ContainerLocator))]
    public class ProgramStripTests
    {
        [Fact]
        public void TheProgramStripShipsAndTheStartsRegistrationsBuildItsModuleAndViewModels()
        {
            ModuleCatalogTests.Shipped(typeof(ProgramStripModule));

            // The start's registrations (the fitting framework's handlers as fakes, registered by
            // the start's RegistrationState), then the module and the views' view models.
            var registry = SessionScreensTests.ProgramRegistrations();
            foreach (var handler in new object[] { Fake.Of<IFittingAPIHostHandler>(), Fake.Of<IFittingAPISpeechInNoiseConverterHandler>(),
                Fake.Of<IFittingAPIFeaturesHandler>(), Fake.Of<IFittingAPISatisfyHandler>(), Fake.Of<IFittingAPIAutoRelateHandler>(),
                Fake.Of<IFittingAPIEarToEarHandler>(), Fake.Of<IFittingAPIConnectionHandler>(), Fake.Of<IFittingAPIDfsCalibrationHandler>(),
                Fake.Of<IFittingAPICrosBiCrosHandler>(), Fake.Of<IFittingAPIGainHandler>() })
            {
                registry.RegisterInstance(handler.GetType().GetInterfaces()[0], handler);
            }
            registry.RegisterSingleton<IUndoRedoService, UndoRedoService>();
            registry.RegisterInstance(Fake.Of<Prism.Regions.IRegionManager>());
            registry.RegisterSingleton<CyveZo.Fuse3.Presentation.Interfaces.IMenuProviderRegistry, Cyvezo.Fuse2.Menu.MenuProviderRegistry>();
            var container = ContainerLocator.Container;
            Assert.NotNull(container.Resolve<ProgramStripModule>());
            Assert.NotNull(container.Resolve<ProgramToolBarViewModel>());
            Assert.NotNull(container.Resolve<AutoRelateFullScreenViewModel>());
            var strip = container.Resolve<ProgramStripViewModel>();
            // The strip's program display items are synchronised through WPF's BindingOperations, so
            // an environment chosen on a slot (ChangeEnvironment) is followed through the code.
            Assert.NotNull(strip);

            // 096's CROS page puts the strip and tool bar in its regions; its module's registrations build its menu provider.
            registry.RegisterInstance(Fake.Of<CyveZo.Fuse2.UICommon.ISyneNia>());
            container.Resolve<CyveZo.Fuse2.Cros.CrosModule>().RegisterTypes(registry);
            Assert.IsType<CyveZo.Fuse2.Cros.CrosMenuProvider>(container.Resolve<CyveZo.Fuse2.Cros.ICrosMenuProvider>());
        }
    }
}
