using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyvezo.Fuse2.Menu;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.HIFirmwareUpdate;
using CyveZo.Fuse2.HIFirmwareUpdate.Common;
using CyveZo.Fuse2.HIFirmwareUpdate.States;
using CyveZo.Fuse2.HIFirmwareUpdate.ViewModels;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UndoRedoService.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;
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

        // The failed screen's view model with its contents built as the screen builds them (its
        // layout and side panels are WPF-bound, and the contents take neither).
        private sealed class FailedScreen : HIFirmwareUpdateFailedViewModel
        {
            public FailedScreen(IStringServiceManager strings, IStatemachinePresentationFactory factory, IFittingAPIFirmwareUpdateHandler firmwareUpdate)
                : base(strings, null, null, null, factory, null, firmwareUpdate, null, null, null) { }

            public async Task Show(IFuseContext context)
            {
                OnNavigatedTo(new NavigationContext(null, new Uri("HIFirmwareUpdateFailedView", UriKind.Relative), new NavigationParameters { { "Context", context } }));
                await InitializeParametersAsync();
                SetConcernedSide();
                await CreateUserIteractionContentsCollection();
            }
        }

        [Fact]
        public async Task OnTheFailedScreenTheOtherSideUpdatedSuccessfullyShowsTheGoodThumbnail()
        {
            // Each layout the screen builds, its title and its thumbnail.
            var shown = new List<(object Title, object Thumbnail)>();
            var factory = Fake.Of<IStatemachinePresentationFactory>(new()
            {
                ["CreateInteractionContentsPerSide"] = _ => new ItemsViewModelPerSide(),
                ["CreateLayoutViewModel"] = _ =>
                {
                    var index = shown.Count;
                    shown.Add((null, null));
                    var title = Fake.Of<ITextViewModel>(new() { ["set_Text"] = args => { shown[index] = (args[0], shown[index].Thumbnail); return null; } });
                    var thumbnail = Fake.Of<IMaterialItem>(new() { ["set_Content"] = args => { shown[index] = (shown[index].Title, args[0]); return null; } });
                    return Fake.Of<ILayoutViewModel>(new() { ["get_Title"] = _ => title, ["get_Thumbnail"] = _ => thumbnail });
                }
            });
            // Every string shows its id.
            var strings = Fake.Of<IStringServiceManager>(new() { ["GetString"] = args => new ObjectName(-1, (string)args[0]) });
            var firmwareUpdate = Fake.Of<IFittingAPIFirmwareUpdateHandler>(new() { ["GetJALLERIXDeviceFirmwareVersion"] = _ => Task.FromResult(new Version(2, 1)) });
            // Both sides had an update; the left one failed, the right one was updated.
            var context = Fake.Of<IHIFirmwareUpdateContext>(new()
            {
                ["get_Parameters"] = _ => new ParameterCollection
                {
                    { HIFirmwareUpdateParameter.FirmwareUpdateAvailableSide, EarSide.Both },
                    { HIFirmwareUpdateParameter.FirmwareUpdateFailedSide, EarSide.Left },
                    { "LeftProduct", new Product() },
                    { "RightProduct", new Product() }
                }
            });

            await new FailedScreen(strings, factory, firmwareUpdate).Show(context);

            var updated = Assert.Single(shown, s => s.Title?.ToString() == "10206 2.1");
            Assert.Equal(ProgressStates.Good, updated.Thumbnail);
        }
    }
}
