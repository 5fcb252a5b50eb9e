using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using Prism.Events;
using Prism.Ioc;
using Prism.Unity;
using Xunit;

namespace JALLERIX.Tests
{
    [Collection(nameof(ContainerLocator))]
    public class StatemachinePresentationTests
    {
        [Fact]
        public void TheModulesRegistrationsResolveThePresentationFactoryTheStateViewsAreBuiltWith()
        {
            var extension = new UnityContainerExtension();
            IContainerRegistry registry = extension;
            registry.RegisterSingleton<IEventAggregator, EventAggregator>();
            // What App.RegisterTypes registers from the parts that the factory takes.
            registry.RegisterInstance<ICyveZoLogger>(CyveZoLogger.Instance);
            CyveZo.Fuse3.Material.Material.PerformRegistration((from, to) => registry.Register(from, to));
            CyveZo.Fuse3.Bindable.WPF.BindableWPF.PerformRegistration((from, to) => registry.Register(from, to));
            CyveZo.Fuse3.Controls.Extended.ControlsExtended.PerformRegistration((from, to) => registry.Register(from, to));
            CyveZo.Fuse3.Presentation.Presentation.PerformRegistration((from, to) => registry.Register(from, to));
            CyveZo.Fuse3.Component.Component.PerformRegistration((from, to) => registry.Register(from, to));
            ConfigMan.Instance.RegisterServices((type, instance) => registry.RegisterInstance(type, instance), (service, implementation) => registry.Register(service, implementation));
            IContainerProvider container = extension;
            container.Resolve<StatemachinePresentationModule>().RegisterTypes(registry);

            var factory = container.Resolve<IStatemachinePresentationFactory>();
            ITextViewModel footnote = factory.CreateTextViewModel(LayoutTypes.Footnote);
            Assert.Equal(FontSize.Footnote, footnote.FontSize);
            Assert.Equal(FontStyle.Italic, footnote.FontStyle);
        }
    }
}
