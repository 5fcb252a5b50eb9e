using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse3.Bindable.Interfaces;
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
        // The module's registrations over the app's own types.
        internal static IContainerProvider PresentationContainer()
        {
            var extension = new UnityContainerExtension();
            IContainerRegistry registry = extension;
            registry.RegisterSingleton<IEventAggregator, EventAggregator>();
            SessionScreensTests.RegisterAppTypes(registry);
            IContainerProvider container = extension;
            container.Resolve<StatemachinePresentationModule>().RegisterTypes(registry);
            return container;
        }

        [Fact]
        public void TheModulesRegistrationsResolveThePresentationFactoryTheStateViewsAreBuiltWith()
        {
            var factory = PresentationContainer().Resolve<IStatemachinePresentationFactory>();
            ITextViewModel footnote = factory.CreateTextViewModel(LayoutTypes.Footnote);
            Assert.Equal(FontSize.Footnote, footnote.FontSize);
            Assert.Equal(FontStyle.Italic, footnote.FontStyle);
        }
    }
}
