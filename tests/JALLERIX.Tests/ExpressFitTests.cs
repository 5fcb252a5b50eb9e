using System.Threading.Tasks;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine;
using CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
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
        private static IExpressFitContext ExpressFit(ISystemStateService systemState, IFittingAPIConnectionHandler connection)
        {
            ContainerLocator.ResetContainer();
            ContainerLocator.SetContainerExtension(() => new UnityContainerExtension());
            var registry = (IContainerRegistry)ContainerLocator.Current;
            registry.RegisterInstance<ICyveZoLogger>(CyveZoLogger.Instance);
            registry.RegisterInstance<IEventAggregator>(new EventAggregator());
            registry.RegisterInstance(Fake.Of<IAnalyticsLogger>());
            registry.RegisterInstance(Fake.Of<IRegionManager>());
            registry.RegisterInstance(Fake.Of<ISyneNia>());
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
            return ContainerLocator.Container.Resolve<IExpressFitContext>();
        }

        [Fact]
        public async Task TheExpressFitDetectsAndConnectsTheInstrumentsAndGoesOnToTheInitialFit()
        {
            var context = ExpressFit(Fake.Of<ISystemStateService>(), Fake.Of<IFittingAPIConnectionHandler>());

            await context.BeginExpressFit(false);
            Assert.IsType<DeviceDetectionWirelessState>(context.CurrentState);
            await context.RaiseActionPerformed(new ParameterCollection());
            Assert.IsType<ConnectHearingInstrumentsState>(context.CurrentState);
            await context.RaiseActionPerformed(new ParameterCollection());

            // Connected with matching firmware and no PIN to check: the fitting's first screen.
            Assert.IsType<InitialFitState>(context.CurrentState);
        }

        [Fact]
        public async Task BackFromTheFirstMilestoneEndsTheExpressFitAtTheLaunchPad()
        {
            var launchPad = false;
            var disconnected = EarSide.None;
            var context = ExpressFit(
                Fake.Of<ISystemStateService>(new() { ["RequestLaunchPad"] = _ => { launchPad = true; return Task.CompletedTask; } }),
                Fake.Of<IFittingAPIConnectionHandler>(new() { ["DisconnectAsync"] = a => { disconnected = (EarSide)a[0]; return Task.CompletedTask; } }));

            await context.BeginExpressFit(false);
            await context.RaiseActionPerformed(new ParameterCollection { { "Back", true } });

            // Back from the connection, the milestone after the start, leaves the flow: the instruments are
            // disconnected and the launch pad shows.
            Assert.Null(context.CurrentState);
            Assert.Equal(EarSide.Both, disconnected);
            Assert.True(launchPad);
        }
    }
}
