using System.Threading.Tasks;
using Cyvezo.Fuse2.Menu;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.HIFirmwareUpdate;
using CyveZo.Fuse2.HIFirmwareUpdate.Common;
using CyveZo.Fuse2.HIFirmwareUpdate.States;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UndoRedoService.Interfaces;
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
    public class HIFirmwareUpdateTests
    {
        // The flow's states with their views' navigation left out (the region navigation needs
        // WPF's dispatcher).
        private sealed class Initiate : InitiateHIFirmwareUpdateSuperState
        {
            public Initiate(IHIFirmwareUpdateContext context, ICyveZoLogger logger, IRegionManager regionManager, IFittingAPIConnectionHandler connectionHandler)
                : base(context, logger, regionManager, connectionHandler) { }

            protected override Task HandleStateActivation() => PerformCurrentActiveTransition();
        }

        private sealed class Available : HIFirmwareUpdateAvailableState
        {
            public Available(IHIFirmwareUpdateContext context, ICyveZoLogger logger, IRegionManager regionManager, ISystemStateService systemState, IFittingAPISessionPropertiesHandler session)
                : base(context, logger, regionManager, systemState, session) { }

            protected override void HandleMainViewNavigation() { }
        }

        private sealed class Updating : HIFirmwareUpdateState
        {
            public Updating(IHIFirmwareUpdateContext context, ICyveZoLogger logger, IRegionManager regionManager, ISystemStateService systemState, IFittingAPISessionPropertiesHandler session)
                : base(context, logger, regionManager, systemState, session) { }

            protected override void HandleMainViewNavigation() { }
        }

        private sealed class Successful : HIFirmwareUpdateSuccessfulState
        {
            public Successful(IHIFirmwareUpdateContext context, ICyveZoLogger logger, IRegionManager regionManager, ISystemStateService systemState, IFittingAPISessionPropertiesHandler session)
                : base(context, logger, regionManager, systemState, session) { }

            protected override void HandleMainViewNavigation() { }
        }

        private sealed class Failed : HIFirmwareUpdateFailedState
        {
            public Failed(IHIFirmwareUpdateContext context, ICyveZoLogger logger, IRegionManager regionManager, ISystemStateService systemState, IFittingAPISessionPropertiesHandler session)
                : base(context, logger, regionManager, systemState, session) { }

            protected override void HandleMainViewNavigation() { }
        }

        /// <summary>
        /// The firmware update flow on the module's registrations, for a session whose left
        /// instrument has an update; the fitting framework's handlers are fakes.
        /// </summary>
        private static async Task<IHIFirmwareUpdateContext> BeginUpdateOfTheLeftInstrument()
        {
            var registry = StateMachineTests.FlowRegistrations();
            registry.RegisterInstance(Fake.Of<ISystemStateService>());
            registry.RegisterInstance(Fake.Of<IUndoRedoService>());
            registry.RegisterInstance(Fake.Of<IFittingAPISessionPropertiesHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPIConnectionHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPIConnectionValidation>(new()
            {
                ["ConnectedDeviceInDFUModeWithoutFirmwareUpdateAvailableSide"] = _ => Task.FromResult(EarSide.None)
            }));
            registry.RegisterInstance(Fake.Of<IFittingAPIFirmwareUpdateHandler>(new()
            {
                ["GetFirmwareUpdateAvailableSide"] = _ => Task.FromResult(EarSide.Left),
                ["GetMajorFirmwareUpdateAvailableSide"] = _ => Task.FromResult(EarSide.None)
            }));
            var container = ContainerLocator.Container.GetContainer();
            new HIFirmwareUpdateModule(Fake.Of<IRegionManager>(), CyveZoLogger.Instance, new MenuProviderRegistry(container)).RegisterTypes(registry);

            registry.Register<InitiateHIFirmwareUpdateSuperState, Initiate>();
            registry.Register<HIFirmwareUpdateAvailableState, Available>();
            registry.Register<HIFirmwareUpdateState, Updating>();
            registry.Register<HIFirmwareUpdateSuccessfulState, Successful>();
            registry.Register<HIFirmwareUpdateFailedState, Failed>();

            var context = ContainerLocator.Container.Resolve<IHIFirmwareUpdateContext>();
            await new HIFirmwareUpdateInvoker(context).BeginHIFirmwareUpdate();
            return context;
        }

        [Fact]
        public async Task TheUpdateOfferedIsMadeAndEndsOnTheSuccessfulScreen()
        {
            var context = await BeginUpdateOfTheLeftInstrument();
            Assert.IsType<Available>(context.CurrentState);
            Assert.Equal(EarSide.Left, context.Parameters[HIFirmwareUpdateParameter.FirmwareUpdateAvailableSide].GetValueAs<EarSide>());

            // The user chooses to update; the update screen reports no failure.
            await context.RaiseActionPerformed(new ParameterCollection { { HIFirmwareUpdateParameter.UpdateFirmware, true } });
            Assert.IsType<Updating>(context.CurrentState);
            await context.RaiseActionPerformed(new ParameterCollection());
            Assert.IsType<Successful>(context.CurrentState);
        }

        [Fact]
        public async Task AFailedUpdateWithTheInstrumentReconnectedEndsOnTheFailedScreen()
        {
            var context = await BeginUpdateOfTheLeftInstrument();
            await context.RaiseActionPerformed(new ParameterCollection { { HIFirmwareUpdateParameter.UpdateFirmware, true } });

            await context.RaiseActionPerformed(new ParameterCollection { { HIFirmwareUpdateParameter.FirmwareUpdateFailedSide, EarSide.Left } });
            Assert.IsType<Failed>(context.CurrentState);
        }
    }
}
