using DRANOZA.Web.Invokers;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyvezo.Fuse2.Menu;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.HITest;
using CyveZo.Fuse2.HITest.States;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using Prism.Ioc;
using Prism.Regions;
using Prism.Unity;
using Unity;
using Xunit;
using static JALLERIX.Tests.LandingPageViewModelTests;

namespace JALLERIX.Tests
{
    [Collection(nameof(ContainerLocator))]
    public class HITestModeTests
    {
        // The flow's states with their views' navigation left out (the region navigation needs
        // WPF's dispatcher).
        private sealed class Initiate : InitiateHITestSuperState
        {
            public Initiate(IHITestContext context, ICyveZoLogger logger, IRegionManager regionManager, IFittingAPIConnectionHandler connectionHandler)
                : base(context, logger, regionManager, connectionHandler) { }

            protected override Task HandleStateActivation() => PerformCurrentActiveTransition();
        }

        private sealed class Confirmation : ConfirmationState
        {
            public Confirmation(IHITestContext context, ICyveZoLogger logger, IRegionManager regionManager)
                : base(context, logger, regionManager) { }

            protected override void HandleMainViewNavigation() { }
        }

        private sealed class TestDevice : TestDeviceState
        {
            public TestDevice(IHITestContext context, ICyveZoLogger logger, IRegionManager regionManager, IFittingAPITestDeviceHandler testDeviceHandler, ISystemStateService systemStateService, ISyneNia navigation)
                : base(context, logger, regionManager, testDeviceHandler, systemStateService, navigation) { }

            protected override void HandleMainViewNavigation() { }
        }

        [Fact]
        public async Task TestModeIsEnteredThroughItsConfirmationAndLeftBackToTheFittingSession()
        {
            var registry = StateMachineTests.FlowRegistrations();
            var calls = new List<string>();
            registry.RegisterInstance(Fake.Of<ISyneNia>());
            registry.RegisterInstance(Fake.Of<ISystemStateService>(new() { ["ActivateFittingSession"] = _ => { calls.Add("ActivateFittingSession"); return Task.CompletedTask; } }));
            registry.RegisterInstance(Fake.Of<IConnectionMonitor>(new()
            {
                ["StopMonitoringConnectionLoss"] = _ => { calls.Add("StopMonitoring"); return null; },
                ["MonitorConnectionLoss"] = _ => { calls.Add("Monitor"); return null; }
            }));
            registry.RegisterInstance(Fake.Of<IReceiverConnectionMonitor>());
            registry.RegisterInstance(Fake.Of<IFittingAPISessionPropertiesHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPIHostHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPIConnectionHandler>(new() { ["get_ConnectedSide"] = _ => EarSide.Left }));
            registry.RegisterInstance(Fake.Of<IFittingAPICrosBiCrosHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPITestDeviceHandler>());
            var container = ContainerLocator.Container.GetContainer();
            new HITestModeModule(Fake.Of<IRegionManager>(), Fake.Of<ISyneNia>(), new MenuProviderRegistry(container), CyveZoLogger.Instance).RegisterTypes(registry);
            registry.Register<InitiateHITestSuperState, Initiate>();
            registry.Register<ConfirmationState, Confirmation>();
            registry.Register<TestDeviceState, TestDevice>();

            // Started as the web tools page starts it: its test-device invoker as the module registers it.
            var context = ContainerLocator.Container.Resolve<IHITestContext>();
            registry.RegisterInstance(context);
            await ContainerLocator.Container.Resolve<ITestDeviceInvoker>().BeginTestDevice();
            Assert.IsType<Confirmation>(context.CurrentState);
            Assert.Equal(new[] { "StopMonitoring" }, calls);

            // Confirmed: the instruments are in test mode.
            await context.RaiseActionPerformed(null);
            Assert.IsType<TestDevice>(context.CurrentState);

            // Leaving ends the flow (in the test-device state), monitors the connection again and returns to the fitting.
            await context.RaiseActionPerformed(null);
            Assert.IsType<TestDevice>(context.CurrentState);
            Assert.Equal(new[] { "StopMonitoring", "Monitor", "ActivateFittingSession" }, calls);
        }
    }
}
