using System.Reflection;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.JALLERIX.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Analytics;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Analytics.Interfaces;
using DRANOZA.Fitting.Preferences;
using Prism.Events;
using Prism.Ioc;
using Prism.Unity;
using Xunit;

namespace JALLERIX.Tests
{
    [Collection(nameof(ContainerLocator))]
    public class AppRegistrationTests
    {
        public class IdleSystemState : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args) => null;
        }

        /// <summary>
        /// The Fuse3 layers' own registrations, as App.RegisterTypes makes them.
        /// </summary>
        internal static void RegisterFuse3Layers(IContainerRegistry registry)
        {
            CyveZo.Fuse3.IconPack.IconPack.PerformRegistration((from, to) => registry.Register(from, to));
            CyveZo.Fuse3.Material.Material.PerformRegistration((from, to) => registry.Register(from, to));
            CyveZo.Fuse3.Bindable.WPF.BindableWPF.PerformRegistration((from, to) => registry.Register(from, to));
            CyveZo.Fuse3.Controls.Extended.ControlsExtended.PerformRegistration((from, to) => registry.Register(from, to));
            CyveZo.Fuse3.Presentation.Presentation.PerformRegistration((from, to) => registry.Register(from, to));
            CyveZo.Fuse3.Component.Component.PerformRegistration((from, to) => registry.Register(from, to));
            CyveZo.Fuse3.Pattern.Pattern.PerformRegistration((from, to) => registry.Register(from, to));
        }

        [Fact]
        public void TheStartsRegistrationsResolveTheShellsViewModelAndServices()
        {
            var extension = new UnityContainerExtension();
            IContainerRegistry registry = extension;
            registry.RegisterSingleton<IEventAggregator, EventAggregator>();
            registry.RegisterInstance(DispatchProxy.Create<ISystemStateService, IdleSystemState>());

            // What App.RegisterTypes registers from the parts, in its order.
            registry.RegisterInstance<ICyveZoLogger>(CyveZoLogger.Instance);
            Analytics.PerformRegistration((type, instance) => registry.RegisterInstance(type, instance));
            RegisterFuse3Layers(registry);
            IConfigMan configMan = ConfigMan.Instance;
            registry.RegisterInstance(configMan);
            ConfigMan.Instance.RegisterServices((type, instance) => registry.RegisterInstance(type, instance), (service, implementation) => registry.Register(service, implementation));

            IContainerProvider container = extension;
            var main = container.Resolve<MainViewModel>();
            Assert.Same(configMan.StrServiceManager, main.StringService);
            Assert.Same(configMan.StrServiceManager, container.Resolve<IStringServiceManager>());
            Assert.NotNull(container.Resolve<IPreferenceService>());
            Assert.Same(CyveZoAnalytics.Instance, container.Resolve<IAnalyticsLogger>());
            Assert.IsType<ComponentFactory>(container.Resolve<IComponentFactory>());
        }
    }
}
