using System.Threading.Tasks;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine;
using CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UICommon.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Analytics.Interfaces;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Unity;
using Xunit;
using static JALLERIX.Tests.LandingPageViewModelTests;

namespace JALLERIX.Tests
{
    /// <summary>
    /// The express fit's state machine (287): from its start through detection and connection into the fitting, and back out.
    /// </summary>
    [Collection(nameof(ContainerLocator))]
    public class ExpressFitTests
    {
        // The flow's first state with the window title left out (it is set on WPF's dispatcher).
        private sealed class Initiate : InitiateExpressFitSuperState
        {
            public Initiate(IExpressFitContext context, ICyveZoLogger logger, IRegionManager regionManager, IFittingAPISessionPropertiesHandler session, ICyveZoWindow window, IConfigMan configMan, ISystemStateService systemState)
                : base(context, logger, regionManager, session, window, configMan, systemState) { }

            public override Task Initialize() => Task.CompletedTask;

            // Its main view's navigation left out (WPF's regions).
            protected override Task HandleStateActivation() => PerformCurrentActiveTransition();
        }

        // The connect and initial-fit screens with their views' navigation left out.
        private sealed class Connect : ConnectHearingInstrumentsState
        {
            public Connect(IExpressFitContext context, ICyveZoLogger logger, IRegionManager regionManager, ISyneNia navigation)
                : base(context, logger, regionManager, navigation) { }

            protected override void HandleMainViewNavigation() { }
        }

        private sealed class InitialFit : InitialFitState
        {
            public InitialFit(IExpressFitContext context, ICyveZoLogger logger, IRegionManager regionManager, ISyneNia navigation)
                : base(context, logger, regionManager, navigation) { }

            protected override void HandleMainViewNavigation() { }
        }

        private readonly NavigationItem _Step = new();

        private IExpressFitContext ExpressFit(ISystemStateService systemState, IFittingAPIConnectionHandler connection)
        {
            ContainerLocator.ResetContainer();
            ContainerLocator.SetContainerExtension(() => new UnityContainerExtension());
            var registry = (IContainerRegistry)ContainerLocator.Current;
            registry.RegisterInstance<ICyveZoLogger>(CyveZoLogger.Instance);
            registry.RegisterInstance<IEventAggregator>(new EventAggregator());
            registry.RegisterInstance(Fake.Of<IAnalyticsLogger>());
            registry.RegisterInstance(Fake.Of<IRegionManager>());
            registry.RegisterInstance(Fake.Of<ISyneNia>(new() { ["GetNavigationItem"] = _ => _Step }));
            registry.RegisterInstance(Fake.Of<ICyveZoWindow>());
            registry.RegisterInstance(Fake.Of<IConfigMan>());
            registry.RegisterInstance(Fake.Of<IWebpageActionRequest>());
            registry.RegisterInstance(Fake.Of<IConnectionMonitor>());
            registry.RegisterInstance(Fake.Of<IReceiverConnectionMonitor>());
            registry.RegisterInstance(systemState);
            registry.RegisterInstance(connection);
            registry.RegisterInstance(Fake.Of<IFittingAPISessionPropertiesHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPIConnectionValidation>());
            registry.RegisterInstance(Fake.Of<IFittingAPIFirmwareUpdateHandler>(new() { ["IsConnectedDevicesFirmwareMatching"] = _ => true }));
            registry.Register<IExpressFitContext, ExpressFitContext>();
            registry.Register<InitiateExpressFitSuperState, Initiate>();
            registry.Register<ConnectHearingInstrumentsState, Connect>();
            registry.Register<InitialFitState, InitialFit>();
            return ContainerLocator.Container.Resolve<IExpressFitContext>();
        }

        [Fact]
        public async Task TheExpressFitDetectsAndConnectsTheInstrumentsAndGoesOnToTheInitialFit()
        {
            var context = ExpressFit(Fake.Of<ISystemStateService>(), Fake.Of<IFittingAPIConnectionHandler>());

            await context.BeginExpressFit(false);
            Assert.IsType<DeviceDetectionWirelessState>(context.CurrentState);
            await context.RaiseActionPerformed(new ParameterCollection());
            Assert.IsType<Connect>(context.CurrentState);
            await context.RaiseActionPerformed(new ParameterCollection());

            // Connected with matching firmware and no PIN to check: the fitting's first screen.
            Assert.IsType<InitialFit>(context.CurrentState);
        }

        [Fact]
        public async Task BackFromTheFittingGoesBackToTheConnectionMilestone()
        {
            var context = ExpressFit(Fake.Of<ISystemStateService>(), Fake.Of<IFittingAPIConnectionHandler>());

            await context.BeginExpressFit(false);
            await context.RaiseActionPerformed(new ParameterCollection());
            await context.RaiseActionPerformed(new ParameterCollection());
            Assert.IsType<InitialFit>(context.CurrentState);

            // Back leaves the fitting milestone for the one before it, its step no longer offered in the navigation:
            // the connection starts again at the detection.
            await context.RaiseActionPerformed(new ParameterCollection { { "Back", true } });
            Assert.False(_Step.IsEnabled);
            Assert.IsType<DeviceDetectionWirelessState>(context.CurrentState);
        }
    }
}
