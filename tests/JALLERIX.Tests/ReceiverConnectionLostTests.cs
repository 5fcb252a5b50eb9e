using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.ReceiverConnectionLost;
using CyveZo.Fuse2.ReceiverConnectionLost.ViewModels;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;
using Prism.Regions;
using static JALLERIX.Tests.LandingPageViewModelTests;
using Prism.Events;
using Prism.Ioc;
using Prism.Unity;
using Unity;
using Xunit;

namespace JALLERIX.Tests
{
    [Collection(nameof(ContainerLocator))]
    public class ReceiverConnectionLostTests
    {
        private class CountingInvoker : IReceiverConnectionLostInvoker
        {
            public int Begun;

            public Task BeginReceiverConnectionLost()
            {
                Begun++;
                return Task.CompletedTask;
            }
        }

        [Fact]
        public void AReceiverDropStartsTheRecoveryFlowOnlyWhileMonitoring()
        {
            ContainerLocator.ResetContainer();
            ContainerLocator.SetContainerExtension(() => new UnityContainerExtension());
            var invoker = new CountingInvoker();
            ContainerLocator.Container.GetContainer().RegisterInstance<IReceiverConnectionLostInvoker>(invoker);
            var events = new EventAggregator();
            var monitor = new ReceiverConnectionMonitor(events);

            events.GetEvent<ReceiverConnectionStatusChangedEvent>().Publish(EarSide.Left);
            monitor.MonitorReceiverConnectionLoss();
            monitor.MonitorReceiverConnectionLoss();
            events.GetEvent<ReceiverConnectionStatusChangedEvent>().Publish(EarSide.Left);
            Assert.Equal(1, invoker.Begun);

            monitor.StopMonitoringReceiverConnectionLoss();
            events.GetEvent<ReceiverConnectionStatusChangedEvent>().Publish(EarSide.Right);
            Assert.Equal(1, invoker.Begun);
        }

        /// <summary>
        /// The receiver-lost screen with the steps of its initialisation that need no WPF: the side
        /// panels and the screen's upper layout (a WPF snackbar) are left out, and so is the side
        /// content provider, whose base creates a WPF snackbar.
        /// </summary>
        private sealed class LostScreen : ReceiverConnectionLostViewModel
        {
            public LostScreen(IStringServiceManager stringService, ICyveZoDialogService dialogService, IStateMachineScreenLayout screenLayout,
                IStatemachinePresentationFactory statemachinePresentationFactory, IFittingAPIConnectionHandler connectionHandler,
                IEventAggregator eventAggregator, IPresentationFactory presentationFactory, IComponentFactory componentFactory,
                IBindableFactory bindableFactory, IFittingAPISessionPropertiesHandler sessionHandler,
                IFittingAPIPhysicalPropertiesHandler physicalProperties, IFittingAPIReconfigurationHandler reconfigurationHandler, IConfigMan configMan)
                : base(stringService, dialogService, screenLayout, null, statemachinePresentationFactory, connectionHandler, eventAggregator,
                      presentationFactory, componentFactory, bindableFactory, sessionHandler, physicalProperties, reconfigurationHandler, configMan)
            {
            }

            public async Task Show(IFuseContext context)
            {
                OnNavigatedTo(new NavigationContext(null, new Uri("ReceiverConnectionLostView", UriKind.Relative), new NavigationParameters { { "Context", context } }));
                await InitializeParametersAsync();
                SetConcernedSide();
                await CreateUserIteractionContentsCollection();
                SetUpFooter();
                SubscribeToEvents();
            }
        }

        /// <summary>
        /// The incompatible-receiver screen, initialised as the receiver-lost screen above.
        /// </summary>
        private sealed class NonCompatibleScreen : ReceiverNonCompatibleViewModel
        {
            public NonCompatibleScreen(IStringServiceManager stringService, ICyveZoDialogService dialogService, IStateMachineScreenLayout screenLayout,
                IStatemachinePresentationFactory statemachinePresentationFactory, IFittingAPIConnectionHandler connectionHandler,
                IEventAggregator eventAggregator, IPresentationFactory presentationFactory, IComponentFactory componentFactory,
                IBindableFactory bindableFactory, IFittingAPIPhysicalPropertiesHandler physicalProperties,
                IFittingAPIReconfigurationHandler reconfigurationHandler, IConfigMan configMan)
                : base(stringService, dialogService, screenLayout, null, statemachinePresentationFactory, connectionHandler, eventAggregator,
                      presentationFactory, componentFactory, bindableFactory, physicalProperties, reconfigurationHandler, configMan)
            {
            }

            public async Task Show(IFuseContext context)
            {
                OnNavigatedTo(new NavigationContext(null, new Uri("ReceiverNonCompatibleView", UriKind.Relative), new NavigationParameters { { "Context", context } }));
                await InitializeParametersAsync();
                SetConcernedSide();
                await CreateUserIteractionContentsCollection();
                SubscribeToEvents();
            }
        }

        /// <summary>
        /// The missing-receiver screen up to the side it concerns, without the side content provider.
        /// </summary>
        private sealed class MissingScreen : MissingReceiverViewModel
        {
            public MissingScreen(IStringServiceManager stringService, ICyveZoDialogService dialogService, IStateMachineScreenLayout screenLayout,
                IStatemachinePresentationFactory statemachinePresentationFactory, IFittingAPIConnectionHandler connectionHandler,
                IEventAggregator eventAggregator, IPresentationFactory presentationFactory, IComponentFactory componentFactory,
                IBindableFactory bindableFactory, IFittingAPIPhysicalPropertiesHandler physicalProperties,
                IFittingAPIReconfigurationHandler reconfigurationHandler, IConfigMan configMan)
                : base(stringService, dialogService, screenLayout, null, statemachinePresentationFactory, connectionHandler, eventAggregator,
                      presentationFactory, componentFactory, bindableFactory, physicalProperties, reconfigurationHandler, configMan)
            {
            }

            public async Task<EarSide> Concern(IFuseContext context)
            {
                OnNavigatedTo(new NavigationContext(null, new Uri("MissingReceiverView", UriKind.Relative), new NavigationParameters { { "Context", context } }));
                await InitializeParametersAsync();
                SetConcernedSide();
                return ConcernedSide;
            }
        }

        private sealed class Flow
        {
            public IFuseContext Context;
            public IEventAggregator Events;
            public readonly List<EarSide> Accepted = new();
            public readonly List<ParameterCollection> Raised = new();
        }

        /// <summary>
        /// A connected left instrument's flow, on the registrations of the start and of the
        /// presentation module; the framework's handlers and the dialog service are fakes.
        /// </summary>
        private static Flow StartFlow(ParameterCollection parameters)
        {
            ContainerLocator.ResetContainer();
            ContainerLocator.SetContainerExtension(() => new UnityContainerExtension());
            var registry = (IContainerRegistry)ContainerLocator.Current;
            var flow = new Flow { Events = new EventAggregator() };
            registry.RegisterInstance(flow.Events);
            SessionScreensTests.RegisterAppTypes(registry);
            registry.RegisterInstance(Fake.Of<IFittingAPIConnectionHandler>(new() { ["get_ConnectedSide"] = _ => EarSide.Left }));
            registry.RegisterInstance(Fake.Of<IFittingAPIReconfigurationHandler>(new()
            {
                ["SetAcceptedDetectableReceiverDataOnDevice"] = args => { flow.Accepted.Add((EarSide)args[0]); return Task.CompletedTask; }
            }));
            registry.RegisterInstance(Fake.Of<IFittingAPIPhysicalPropertiesHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPISessionPropertiesHandler>());
            new StatemachinePresentationModule(CyveZoLogger.Instance).RegisterTypes(registry);
            flow.Context = Fake.Of<IFuseContext>(new()
            {
                ["get_Parameters"] = _ => parameters,
                ["RaiseActionPerformed"] = args => { flow.Raised.Add((ParameterCollection)args[0]); return Task.CompletedTask; }
            });
            return flow;
        }

        /// <summary>
        /// The receiver-lost screen for a connected left instrument whose receiver went missing.
        /// </summary>
        private static async Task<(Flow, LostScreen)> ShowReceiverLostOnTheLeft(Product product, DetectableReceiverData receiver)
        {
            var flow = StartFlow(new ParameterCollection
            {
                { "LeftProduct", product },
                { "LeftDeviceInformation", Fake.Of<IDeviceInformation>(new() { ["get_ReceiverData"] = _ => receiver }) },
            });
            var screen = ContainerLocator.Container.Resolve<LostScreen>();
            await screen.Show(flow.Context);
            return (flow, screen);
        }

        private static ReceiverData Receiver(ulong serialNumber, ReceiverType type) =>
            new ReceiverData { SerialNumber = serialNumber, ReceiverType = type, Side = TransducerSide.Left, PowerLevel = CyveZo.XPlatform.HardwareExtensions.PowerLevel.Normal };

        private static readonly ReceiverStatus Attached = new ReceiverStatus { IsReceiverAttached = true, IsCRCValid = true };

        [Fact]
        public async Task TheSameReceiverBackOnTheLostSideIsAcceptedAndTheFlowGoesOn()
        {
            var receiver = new DetectableReceiverData(null, new ReceiverStatus(), Receiver(1001, ReceiverType.RIE));
            var (flow, screen) = await ShowReceiverLostOnTheLeft(new Product(), receiver);
            Assert.Equal(EarSide.Left, screen.ConcernedSide);

            receiver.SetCurrentDetectableReceiverData(Receiver(1001, ReceiverType.RIE), Attached);
            flow.Events.GetEvent<ReceiverConnectionStatusChangedEvent>().Publish(EarSide.Left);

            Assert.Equal(EarSide.None, screen.ConcernedSide);
            Assert.Equal(new[] { EarSide.Left }, flow.Accepted);
            Assert.True(Assert.Single(flow.Raised)["ReceiversConnected"].GetValueAs<bool>());
        }

        [Fact]
        public async Task AnotherMaRIEReceiverOnAProductWithoutMaRIESupportIsNotAcceptedButTakenToTheIncompatibleScreen()
        {
            var receiver = new DetectableReceiverData(null, new ReceiverStatus(), Receiver(1001, ReceiverType.RIE));
            var (flow, screen) = await ShowReceiverLostOnTheLeft(new Product { IsMaRIEReceiverSupported = false }, receiver);

            receiver.SetCurrentDetectableReceiverData(Receiver(2002, ReceiverType.MaRIE), Attached);
            flow.Events.GetEvent<ReceiverConnectionStatusChangedEvent>().Publish(EarSide.Left);

            Assert.Empty(flow.Accepted);
            Assert.True(Assert.Single(flow.Raised)["NotCompatibleReceiver"].GetValueAs<bool>());
        }

        [Fact]
        public async Task AReceiverOfAConfigurationTheOTCProductLacksIsTakenOnceToTheIncompatibleScreen()
        {
            var receiver = new DetectableReceiverData(null, new ReceiverStatus(), Receiver(1001, ReceiverType.RIE));
            var (flow, screen) = await ShowReceiverLostOnTheLeft(new Product { HIClassification = HIClassification.OTC }, receiver);

            receiver.SetCurrentDetectableReceiverData(Receiver(1001, ReceiverType.RIE), Attached);
            flow.Events.GetEvent<ReceiverConnectionStatusChangedEvent>().Publish(EarSide.Left);

            Assert.Empty(flow.Accepted);
            Assert.True(Assert.Single(flow.Raised)["NotCompatibleReceiver"].GetValueAs<bool>());
        }

        [Fact]
        public async Task TheSameReceiverBackOnTheIncompatibleScreenMovesTheFlowOnOnce()
        {
            var receiver = new DetectableReceiverData(null, new ReceiverStatus(), Receiver(1001, ReceiverType.RIE));
            var flow = StartFlow(new ParameterCollection
            {
                { "LeftProduct", new Product() },
                { "LeftDeviceInformation", Fake.Of<IDeviceInformation>(new() { ["get_ReceiverData"] = _ => receiver }) },
                { "NotCompatibleReceiver", true },
            });
            await ContainerLocator.Container.Resolve<NonCompatibleScreen>().Show(flow.Context);

            receiver.SetCurrentDetectableReceiverData(Receiver(1001, ReceiverType.RIE), Attached);
            flow.Events.GetEvent<ReceiverConnectionStatusChangedEvent>().Publish(EarSide.Left);

            Assert.Equal(new[] { EarSide.Left }, flow.Accepted);
            Assert.True(Assert.Single(flow.Raised)["ReceiversConnected"].GetValueAs<bool>());
        }

        [Fact]
        public async Task TheFlowsEndResumesTheViewModelUpdatesItPaused()
        {
            var events = new EventAggregator();
            var resumed = 0;
            events.GetEvent<ConnectionTerminatedEvent>().Subscribe(() => resumed++);
            var context = new ReceiverConnectionLostContext(CyveZoLogger.Instance, null, new ReceiverConnectionMonitor(events),
                Fake.Of<IFittingAPISessionPropertiesHandler>(), Fake.Of<IFittingAPIConnectionHandler>(), Fake.Of<IFittingAPIConnectionValidation>(),
                Fake.Of<ISystemStateService>(), events);

            await context.RequestTermination();
            Assert.Equal(1, resumed);
        }

        [Fact]
        public async Task TheMissingReceiverScreenConcernsOnlyTheSidesWhoseReceiverWasNotDetected()
        {
            var flow = StartFlow(new ParameterCollection
            {
                { "LeftDiscoveredItemError", new DiscoveredItemError(DeviceError.Charging, null) },
                { "RightDiscoveredItemError", new DiscoveredItemError(DeviceError.ReceiverNotDetected, null) },
            });

            Assert.Equal(EarSide.Right, await ContainerLocator.Container.Resolve<MissingScreen>().Concern(flow.Context));
        }
    }
}
