using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.GainAdjustment;
using CyveZo.Fuse2.GainAdjustment.ViewModels;
using CyveZo.Fuse2.UndoRedoService;
using CyveZo.Fuse2.UndoRedoService.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using Prism.Ioc;
using Xunit;
using static JALLERIX.Tests.LandingPageViewModelTests;

namespace JALLERIX.Tests
{
    [Collection(nameof(ContainerLocator))]
    public class GainAdjustmentTests
    {
        [Fact]
        public void TheFittingModulesShipAndTheirRegistrationsResolveTheirViewModels()
        {
            foreach (var module in new[] { typeof(CyveZo.Fuse2.Fitting.FittingModule), typeof(GainAdustmentModule) })
                ModuleCatalogTests.Shipped(module, "Fitting");

            // The start's registrations: the fitting framework's handlers (fakes here), the undo
            // service App registers, the menu registry MenuModule registers, the shell's regions.
            var registry = BeepsVCTests.Registrations(Fake.Of<IFittingAPIFeaturesHandler>(), null);
            registry.RegisterInstance(Fake.Of<IFittingAPIGainHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPISatisfyHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPIPhysicalPropertiesHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPIDfsCalibrationHandler>());
            registry.RegisterSingleton<IUndoRedoService, UndoRedoService>();
            registry.RegisterInstance(Fake.Of<CyveZo.Fuse2.UICommon.Interfaces.IWebpageActionRequest>());
            var container = ContainerLocator.Container;

            container.Resolve<GainAdustmentModule>().RegisterTypes(registry);

            Assert.IsType<GainAdjustmentMenuProvider>(container.Resolve<IGainAdjustmentMenuProvider>());
            Assert.NotNull(container.Resolve<UndoRedoViewModel>());
            // GainGridView's view model with its two sides; GainChartsViewModel sets its sides'
            // ear at once, which starts WPF's update timer, so only what it takes is resolved.
            var grid = container.Resolve<GainGridViewModel>();
            Assert.NotSame(grid.LeftGridViewModel, grid.RightGridViewModel);
            Assert.NotNull(container.Resolve<ChartSideViewModel>());
            Assert.NotNull(container.Resolve<DisplayOptionsViewModel>());
            Assert.NotNull(container.Resolve<TargetMultipliersViewModel>());
            // FittingModule's RegisterTypes names WPF dialogs (followed through the code): the views it puts
            // in regions take view models the start's registrations make (its main content and sections; FittingPage's view model
            // holds a WPF Visibility and the import dialog's asks WPF for design mode, so those two
            // are followed through the code).
            Assert.NotNull(container.Resolve<CyveZo.Fuse2.Fitting.ViewModels.FittingPageMainContentViewModel>());
            Assert.NotNull(container.Resolve<CyveZo.Fuse2.Fitting.ViewModels.FittingSectionsViewModel>());
        }
    }
}
