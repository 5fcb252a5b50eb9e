using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine;
using CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UICommon.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using DRANOZA.Fitting.Preferences;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Xunit;
using static JALLERIX.Tests.LandingPageViewModelTests;

namespace JALLERIX.Tests
{
    /// <summary>
    /// The express fit's state machine (287): from its start through detection, connection and the fitting's steps to the
    /// save, and back out of the fitting.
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

        // The fitting's later screens (reconfiguration, physical properties, gain adjustment, DFS calibration, save),
        // their views' navigation left out.
        private sealed class Reconfigure : ReconfigureState
        {
            public Reconfigure(IExpressFitContext c, ICyveZoLogger l, IRegionManager r, ISyneNia n) : base(c, l, r, n) { }
            protected override void HandleMainViewNavigation() { }
        }

        private sealed class PhysicalProperties : PhysicalPropertiesState
        {
            public PhysicalProperties(IExpressFitContext c, ICyveZoLogger l, IRegionManager r, ISyneNia n) : base(c, l, r, n) { }
            protected override void HandleMainViewNavigation() { }
        }

        private sealed class GainAdjustment : GainAdjustmentPropertiesState
        {
            public GainAdjustment(IExpressFitContext c, ICyveZoLogger l, IRegionManager r, ISyneNia n) : base(c, l, r, n) { }
            protected override void HandleMainViewNavigation() { }
        }

        private sealed class DFSCalibration : DFSCalibrationState
        {
            public DFSCalibration(IExpressFitContext c, ICyveZoLogger l, IRegionManager r, ISyneNia n) : base(c, l, r, n) { }
            protected override void HandleMainViewNavigation() { }
        }

        private sealed class Save : SaveState
        {
            public Save(IExpressFitContext c, ICyveZoLogger l, IRegionManager r, ISyneNia n) : base(c, l, r, n) { }
            protected override void HandleMainViewNavigation() { }
        }

        // The receiver-lost screen with its view's navigation left out.
        private sealed class ReceiverLost : ReceiverLostConnectionState
        {
            public ReceiverLost(IFittingAPIDfsCalibrationHandler d, IExpressFitContext c, ICyveZoLogger l, IRegionManager r, ISystemStateService s, ISyneNia n) : base(d, c, l, r, s, n) { }
            protected override void HandleMainViewNavigation() { }
        }

        private readonly NavigationItem _Step = new();

        private async Task<IExpressFitContext> ExpressFit(ISystemStateService systemState, IFittingAPIConnectionHandler connection, IFittingAPISessionPropertiesHandler session = null)
        {
            var registry = StateMachineTests.FlowRegistrations();
            registry.RegisterInstance(Fake.Of<ISyneNia>(new() { ["GetNavigationItem"] = _ => _Step }));
            registry.RegisterInstance(Fake.Of<ICyveZoWindow>());
            registry.RegisterInstance(Fake.Of<IConfigMan>());
            registry.RegisterInstance(Fake.Of<IWebpageActionRequest>());
            registry.RegisterInstance(Fake.Of<IConnectionMonitor>());
            registry.RegisterInstance(Fake.Of<IReceiverConnectionMonitor>());
            registry.RegisterInstance(systemState);
            registry.RegisterInstance(connection);
            registry.RegisterInstance(session ?? Fake.Of<IFittingAPISessionPropertiesHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPIInSituPreparationHandler>());
            registry.RegisterInstance(Fake.Of<IPreferenceService>());
            registry.RegisterInstance(Fake.Of<IFittingAPIConnectionValidation>());
            registry.RegisterInstance(Fake.Of<IFittingAPIFirmwareUpdateHandler>(new() { ["IsConnectedDevicesFirmwareMatching"] = _ => true }));
            registry.Register<IExpressFitContext, ExpressFitContext>();
            registry.Register<InitiateExpressFitSuperState, Initiate>();
            registry.Register<ConnectHearingInstrumentsState, Connect>();
            registry.Register<InitialFitState, InitialFit>();
            registry.Register<ReconfigureState, Reconfigure>();
            registry.Register<PhysicalPropertiesState, PhysicalProperties>();
            registry.Register<GainAdjustmentPropertiesState, GainAdjustment>();
            registry.Register<DFSCalibrationState, DFSCalibration>();
            registry.Register<SaveState, Save>();
            // As App.RegisterTypes registers it; the detection page's AutoFit (091 WebConnectionHandler) starts the flow through it.
            registry.Register<IExpressFitInvoker, CyveZo.Fuse2.ExpressFit.ExpressFitInvoker>();
            return await ContainerLocator.Container.Resolve<IExpressFitInvoker>().BeginExpressFit(false);
        }

        [Fact]
        public async Task TheExpressFitRunsFromTheConnectionThroughTheFittingsStepsToTheSaveAndOpensTheSavedFitting()
        {
            var calls = new List<string>();
            // The left instrument's product has band quantities to adjust; in-situ audiometry is not possible here.
            var banded = Fake.Of<IProduct>(new() { ["get_BandQtyList"] = _ => new List<PropertyValue>() });
            var session = Fake.Of<IFittingAPISessionPropertiesHandler>(new()
            {
                ["get_LeftActiveProduct"] = _ => Fake.Of<IActiveProduct>(new() { ["get_ProductStore"] = _ => banded }),
                ["set_IsInAutoFit"] = args => { calls.Add($"IsInAutoFit={args[0]}"); return null; },
                ["SynchronizeWithDevice"] = _ => { calls.Add("SynchronizeWithDevice"); return Task.CompletedTask; },
            });
            var systemState = Fake.Of<ISystemStateService>(new()
            {
                ["ActivateFittingSession"] = _ => { calls.Add("ActivateFittingSession"); return Task.CompletedTask; },
                ["RequestLaunchPad"] = _ => { calls.Add("RequestLaunchPad"); return Task.CompletedTask; },
            });
            var context = await ExpressFit(systemState, Fake.Of<IFittingAPIConnectionHandler>(), session);

            Assert.IsType<DeviceDetectionWirelessState>(context.CurrentState);
            await context.RaiseActionPerformed(new ParameterCollection());
            Assert.IsType<Connect>(context.CurrentState);
            await context.RaiseActionPerformed(new ParameterCollection());

            // Connected with matching firmware and no PIN to check: the fitting's first screen.
            Assert.IsType<InitialFit>(context.CurrentState);

            // Then, each a screen the user goes on from: the reconfiguration (none recommended, one compression mode),
            // the physical properties, the gain adjustment of the banded product, the DFS calibration and, in-situ
            // audiometry being impossible, the save.
            await context.RaiseActionPerformed(new ParameterCollection());
            Assert.IsType<Reconfigure>(context.CurrentState);
            await context.RaiseActionPerformed(new ParameterCollection());
            Assert.IsType<PhysicalProperties>(context.CurrentState);
            await context.RaiseActionPerformed(new ParameterCollection());
            Assert.IsType<GainAdjustment>(context.CurrentState);
            await context.RaiseActionPerformed(new ParameterCollection());
            Assert.IsType<DFSCalibration>(context.CurrentState);
            await context.RaiseActionPerformed(new ParameterCollection());
            Assert.IsType<Save>(context.CurrentState);

            // Saved and gone on (its view model saves to the host and the instruments on WPF's dispatcher): the express
            // fit is completed, leaves the auto fit and opens the fitting session synchronized with the instruments.
            await context.RaiseActionPerformed(null);
            Assert.IsType<ExpressFitCompletedState>(context.CurrentState);
            Assert.Equal(new[] { "IsInAutoFit=False", "ActivateFittingSession", "SynchronizeWithDevice", "IsInAutoFit=False" }, calls);
        }

        [Fact]
        public async Task BackFromTheFittingGoesBackToTheConnectionMilestone()
        {
            var context = await ExpressFit(Fake.Of<ISystemStateService>(), Fake.Of<IFittingAPIConnectionHandler>());

            await context.RaiseActionPerformed(new ParameterCollection());
            await context.RaiseActionPerformed(new ParameterCollection());
            Assert.IsType<InitialFit>(context.CurrentState);

            // Back leaves the fitting milestone for the one before it, its step no longer offered in the navigation:
            // the connection starts again at the detection.
            await context.RaiseActionPerformed(new ParameterCollection { { "Back", true } });
            Assert.False(_Step.IsEnabled);
            Assert.IsType<DeviceDetectionWirelessState>(context.CurrentState);
        }

        [Fact]
        public async Task AnExpressFitStartedAgainAfterOneWasLeftGoesToTheReceiverLostScreenWhenAReceiverIsLost()
        {
            var context = await ExpressFit(Fake.Of<ISystemStateService>(), Fake.Of<IFittingAPIConnectionHandler>());
            var registry = (IContainerRegistry)ContainerLocator.Current;
            registry.RegisterInstance(Fake.Of<IFittingAPIDfsCalibrationHandler>());
            registry.Register<ReceiverLostConnectionState, ReceiverLost>();

            // The first run left at the detection (back to the launch pad), the same context starts the flow again.
            await context.RequestTermination();
            await context.BeginExpressFit(false);
            ContainerLocator.Container.Resolve<IEventAggregator>().GetEvent<ReceiverConnectionStatusChangedEvent>().Publish(CyveZo.XPlatform.Common.EarSide.Left);

            Assert.IsType<ReceiverLost>(context.CurrentState);
        }
    }
}
