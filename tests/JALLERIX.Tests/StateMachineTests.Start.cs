using System;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.EllaTor;
using CyveZo.Fuse2.EllaTor.States;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dispatch.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Analytics.Interfaces;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Unity;
using Unity;
using Unity.Lifetime;
using Xunit;
using static JALLERIX.Tests.LandingPageViewModelTests;

namespace JALLERIX.Tests
{
    public partial class StateMachineTests
    {
        internal sealed class InlineDispatcher : IDispatcher
        {
            public bool CheckAccess() => true;
            public void Invoke(Action action) => action();
            public void Invoke(Action action, DispatcherPriority dispatcherPriority) => action();
            public Task BeginInvoke(Action action) { action(); return Task.CompletedTask; }
            public Task BeginInvoke(Action action, DispatcherPriority dispatcherPriority) { action(); return Task.CompletedTask; }
        }

        /// <summary>The start as App.RegisterTypes and "-play" run it, to its waiting PlayGroundState.</summary>
        internal static async Task<(IUnityContainer, ISystemStateService)> StartPlay()
        {
            var container = StartRegistrations();
            var service = container.Resolve<ISystemStateService>();
            // "-play": the one start mode whose waiting state opens no window.
            await service.StartFittingSoftware("-play");
            return (container, service);
        }

        /// <summary>What App.RegisterTypes registers for the start; the WPF dispatcher is replaced by one that runs inline.</summary>
        internal static IUnityContainer StartRegistrations()
        {
            ContainerLocator.ResetContainer();
            ContainerLocator.SetContainerExtension(() => new UnityContainerExtension());
            var container = ((IContainerExtension<IUnityContainer>)ContainerLocator.Current).Instance;
            container.RegisterInstance<ICyveZoLogger>(CyveZoLogger.Instance);
            CyveZo.Fuse3.Logging.Analytics.Analytics.PerformRegistration((t, o) => container.RegisterInstance(t, o));
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            container.RegisterInstance<IDispatcher>(new InlineDispatcher());
            container.RegisterInstance<IConfigMan>(ConfigMan.Instance);
            ConfigMan.Instance.RegisterServices((type, instance) => container.RegisterInstance(type, instance), (service, implementation) => container.RegisterType(service, implementation));
            SystemStateService.InitializeTypes((t1, t2) => container.RegisterType(t1, t2, new ContainerControlledLifetimeManager()));
            container.RegisterType<ISystemStateService, SystemStateService>(new ContainerControlledLifetimeManager());
            container.RegisterType<CyveZo.Fuse2.Hosts.Interfaces.IHostHelper, CyveZo.Fuse2.HostData.HostHelper>(new ContainerControlledLifetimeManager());
            return container;
        }

        /// <summary>
        /// A fresh program container with what every flow's states take: the logger and the events, as App.RegisterTypes
        /// registers them, with the analytics and WPF's regions as fakes.
        /// </summary>
        internal static IContainerRegistry FlowRegistrations()
        {
            ContainerLocator.ResetContainer();
            ContainerLocator.SetContainerExtension(() => new UnityContainerExtension());
            var registry = (IContainerRegistry)ContainerLocator.Current;
            registry.RegisterInstance<ICyveZoLogger>(CyveZoLogger.Instance);
            registry.RegisterInstance<IEventAggregator>(new EventAggregator());
            registry.RegisterInstance(Fake.Of<IAnalyticsLogger>());
            registry.RegisterInstance(Fake.Of<IRegionManager>());
            return registry;
        }

        /// <summary>
        /// What the start's phase Essential68 registers (310's RegistrationState.RegisterRemainingFittingFrameworkServices):
        /// the framework's remaining handlers, each under its interfaces (the background phases are process-wide).
        /// </summary>
        internal static void RegisterRemainingFrameworkHandlers(IUnityContainer container)
        {
            var framework = (CyveZo.Fuse2.FittingFrameWorkAPI.FittingFrameWorkAPI)container.Resolve<IFittingFrameWorkAPI>();
            framework.CreateRemainingHandlers(container.Resolve<CyveZo.Fuse3.Configuration.Interfaces.IConfigMan>());
            foreach (var handler in new object[] { framework.DeviceCommunication, framework.DeviceDetect, framework.Accessories, framework.Connection,
                framework.ConnectionValidation, framework.DeviceRead, framework.DeviceSave, framework.DfsCalibration, framework.Features, framework.Gain,
                framework.InSituPreparationHandler, framework.InSituProgramHandler, framework.Programs, framework.Reconfiguration, framework.DeviceReset,
                framework.Satisfy, framework.Simulation, framework.TestDevice, framework.TransferSettings, framework.RemHandler, framework.PhysicalPropertiesHandler,
                framework.FittingRuleHandler, framework.EarToEar, framework.FittingAPIAutoRelateHandler, framework.FirmwareUpdateHandler,
                framework.CrosBiCrosHandler, framework.SpeechInNoiseConverterHandler, framework.LockUnlockHandler }.Where(h => h != null))
            {
                foreach (var type in handler.GetType().GetInterfaces().Where(i => !i.FullName.StartsWith("System", StringComparison.OrdinalIgnoreCase)))
                {
                    container.RegisterInstance(type, handler);
                }
            }
        }

        [Fact]
        public async Task StartFittingSoftwareRegistersTheFrameworkAndWaitsInTheRequestedMode()
        {
            var (container, service) = await StartPlay();
            var context = container.Resolve<ISystemContext>();
            Assert.IsType<PlayGroundState>(context.CurrentState);
            Assert.IsType<LaunchState>(context.PreviousState);
            Assert.False(service.IsLaunchedFromNoah);
            // RegistrationState put the framework's essential handlers into the container.
            Assert.Same(container.Resolve<IFittingFrameWorkAPI>().HostHandler, container.Resolve<IFittingAPIHostHandler>());
        }
    }
}
