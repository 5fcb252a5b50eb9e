using System;
using System.Threading.Tasks;
using CyveZo.Fuse2.Connection;
using CyveZo.Fuse2.Connection.ViewModels;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse2.Connection.ConnectLostStateMachine;
using CyveZo.Fuse2.Connection.ConnectionStateMachine;
using CyveZo.Fuse2.Connection.ConnectionStateMachine.States;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingAPI.Interfaces.Support;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UICommon.Interfaces;
using CyveZo.Fuse2.UndoRedoService.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using DRANOZA.Fitting.Preferences;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Xunit;
using static JALLERIX.Tests.LandingPageViewModelTests;

namespace JALLERIX.Tests
{
    [Collection(nameof(ContainerLocator))]
    public class ConnectionTests
    {
        // The flow's first state with the window title left out (it is set on WPF's dispatcher).
        internal sealed class Initiate : InitiateConnectionSuperState
        {
            public Initiate(IConnectionContext context, ICyveZoLogger logger, IRegionManager regionManager, ICyveZoWindow window, IConfigMan configMan, ISystemStateService systemState)
                : base(context, logger, regionManager, window, configMan, systemState) { }

            public override Task Initialize() => Task.CompletedTask;
        }

        // The screen that takes the session's settings into the connected instruments, its view's navigation left out.
        private sealed class FromSession : InitializeFittingFromSessionState
        {
            public FromSession(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connection, IFittingAPIHostHandler host, IRegionManager regionManager, ISystemStateService systemState, IFittingAPISessionPropertiesHandler session)
                : base(context, logger, connection, host, regionManager, systemState, session) { }

            protected override void HandleMainViewNavigation() { }
        }

        // The screen that updates the session from the instruments, its view's navigation left out.
        private sealed class UpdateFromDevice : SessionUpdateFromDeviceState
        {
            public UpdateFromDevice(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connection, IFittingAPIHostHandler host, IRegionManager regionManager, ISystemStateService systemState, IFittingAPISessionPropertiesHandler session)
                : base(context, logger, connection, host, regionManager, systemState, session) { }

            protected override void HandleMainViewNavigation() { }
        }

        // The instruments' calibration screen, its view's navigation left out.
        private sealed class Calibration : DFSCalibrationState
        {
            public Calibration(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connection, IFittingAPIHostHandler host, IRegionManager regionManager, ISystemStateService systemState, IFittingAPISessionPropertiesHandler session)
                : base(context, logger, connection, host, regionManager, systemState, session) { }

            protected override void HandleMainViewNavigation() { }
        }

        // The missing-devices screen with its view's navigation left out (the view is a WPF control).
        private sealed class DevicesMissing : DetectedDevicesMissingState
        {
            public DevicesMissing(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connection, IFittingAPIHostHandler host, IRegionManager regionManager, ISystemStateService systemState, IFittingAPISessionPropertiesHandler session)
                : base(context, logger, connection, host, regionManager, systemState, session) { }

            protected override void HandleMainViewNavigation() { }
        }

        // The missing-devices screen's view model shown on the flow's context, its side panels (WPF) left out.
        private sealed class MissingScreen : DetectedDevicesMissingViewModel
        {
            public MissingScreen(IStringServiceManager stringService, ICyveZoDialogService dialogService, IStateMachineScreenLayout screenLayout,
                IStatemachinePresentationFactory presentationFactory, IFittingAPISessionPropertiesHandler session, IFittingAPIConnectionHandler connection,
                ISystemStateService systemState, IFittingAPIConnectionValidation validation)
                : base(stringService, dialogService, screenLayout, null, presentationFactory, session, connection, systemState, validation) { }

            public async Task ShowAndContinue(IFuseContext context)
            {
                OnNavigatedTo(new NavigationContext(null, new Uri("DetectedDevicesMissingView", UriKind.Relative), new NavigationParameters { { "Context", context } }));
                await InitializeParametersAsync();
                SetConcernedSide();
                await CreateUserIteractionContentsCollection();
                await OnContinue();
            }

            public Task ShowOptions(IFuseContext context)
            {
                OnNavigatedTo(new NavigationContext(null, new Uri("DetectedDevicesMissingView", UriKind.Relative), new NavigationParameters { { "Context", context } }));
                SetConcernedSide();
                return AddInteractionContentsForConcernedSide(new ItemsViewModelPerSide());
            }
        }

        private static IConnectionContext ConnectionFlow(IFittingAPIConnectionHandler connection, EarSide sessionSide = EarSide.None, ISystemStateService systemState = null)
        {
            var registry = StateMachineTests.FlowRegistrations();
            registry.RegisterInstance(systemState ?? Fake.Of<ISystemStateService>());
            registry.RegisterInstance(Fake.Of<IUndoRedoService>());
            registry.RegisterSingleton<IConnectionMonitor, ConnectionMonitor>();
            registry.RegisterInstance(Fake.Of<ICyveZoWindow>());
            registry.RegisterInstance(Fake.Of<IConfigMan>());
            registry.RegisterInstance(Fake.Of<IWebpageActionRequest>());
            registry.RegisterInstance(Fake.Of<IFittingAPISessionPropertiesHandler>(new() { ["GetSessionOrHostProductSide"] = _ => sessionSide }));
            registry.RegisterInstance(Fake.Of<IFittingAPIHostHandler>(new() { ["get_HasFittingData"] = _ => Task.FromResult(false) }));
            registry.RegisterInstance(Fake.Of<IFittingAPISimulationHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPIConnectionValidation>());
            registry.RegisterInstance(connection);
            registry.RegisterInstance(Fake.Of<IFittingAPIDeviceReadHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPITransferSettingsHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPICrosBiCrosHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPISatisfyHandler>(new() { ["SatisfyCompletionCheck"] = _ => Task.FromResult(default(CommunicationStatusMessage)) }));
            registry.RegisterInstance(Fake.Of<IPreferenceService>());
            registry.Register<IConnectionInvoker, ConnectionInvoker>();
            registry.RegisterInstance(Fake.Of<IFittingAPIFirmwareUpdateHandler>(new()
            {
                ["EvaluateFirmwareUpdateAction"] = _ => Task.FromResult(FirmwareUpdateActionResult.ContinueToFitting)
            }));
            registry.Register<IConnectionContext, ConnectionContext>();
            registry.Register<InitiateConnectionSuperState, Initiate>();
            registry.Register<DetectedDevicesMissingState, DevicesMissing>();
            registry.Register<InitializeFittingFromSessionState, FromSession>();
            registry.Register<SessionUpdateFromDeviceState, UpdateFromDevice>();
            registry.Register<DFSCalibrationState, Calibration>();
            return ContainerLocator.Container.Resolve<IConnectionContext>();
        }

        [Fact]
        public async Task TheInvokersFlowConnectsIntoTheFittingSessionAndOnceItCompletesALostConnectionStartsTheConnectionLostFlow()
        {
            var losses = 0;
            var fittingSessionActivated = false;
            ConnectionFlow(Fake.Of<IFittingAPIConnectionHandler>(new()
            {
                ["get_DetectedSide"] = _ => EarSide.Both,
                ["get_ConnectedSide"] = _ => EarSide.Both,
                ["get_IsConnected"] = _ => true,
            }), systemState: Fake.Of<ISystemStateService>(new() { ["ActivateFittingSession"] = _ => { fittingSessionActivated = true; return Task.CompletedTask; } }));
            ((IContainerRegistry)ContainerLocator.Current).RegisterInstance(Fake.Of<IConnectionLostContext>(new() { ["InitiateConnectionLoss"] = _ => { losses++; return Task.CompletedTask; } }));
            var events = ContainerLocator.Container.Resolve<IEventAggregator>();

            // The program's connect (the launch pad's button, a reconnection) hands back the flow it started.
            IConnectionContext flow = await ContainerLocator.Container.Resolve<IConnectionInvoker>().BeginConnection();
            Assert.IsType<DeviceDetectionWirelessState>(flow.CurrentState);

            // While the flow runs, a lost connection is the flow's own; once it completes, the monitor takes it.
            Assert.False(ContainerLocator.Container.Resolve<IConnectionMonitor>().IsMonitoringConnectionLoss);
            await flow.RaiseActionPerformed(new ParameterCollection());
            // Both instruments found and connected: the session's settings, the update from the instruments and their
            // calibration, each a screen the user goes on from; the completed connection opens the fitting session.
            Assert.IsType<FromSession>(flow.CurrentState);
            await flow.RaiseActionPerformed(new ParameterCollection());
            Assert.IsType<UpdateFromDevice>(flow.CurrentState);
            await flow.RaiseActionPerformed(new ParameterCollection());
            Assert.IsType<Calibration>(flow.CurrentState);
            await flow.RaiseActionPerformed(new ParameterCollection());
            Assert.IsType<ConnectionCompletedState>(flow.CurrentState);
            Assert.True(fittingSessionActivated);
            events.GetEvent<ConnectionLostEvent>().Publish(EarSide.Left);
            Assert.Equal(1, losses);
        }

        // The calibration screen's gain charts (the providers' base creates a WPF snackbar, and their interface names it,
        // so no proxy fakes it): the panel the screen adds its calibration controls to.
        private sealed class ChartContent : ReconfigurationTests.ScreenSideContent, IMSGChartSideContentProvider
        {
            public IChartDataProvider ChartDataProvider => null;
            public IChartViewModel LeftChartViewModel { get; set; }
            public IChartViewModel RightChartViewModel { get; set; }
            public IChartViewModel GetSideChartViewModel(EarSide side) => null;
            public IMSGChartViewModel GetMSGChartViewModelForSide(EarSide side) => null;
            public Func<EarSide, bool> ShouldAddMsgCurvesForSide { get; set; }
            public void UpdateMsgCurves(EarSide side) { }
            public void UpdateTargetCurves(EarSide side, System.Collections.Generic.Dictionary<InputLevel, bool> targetCurvesOptions) { }
            public void DisplayTargetCurve(InputLevel inputLevel) { }
            public void HideTargetCurve(InputLevel inputLevel) { }
            public bool IsTargetCurveDisplayed(InputLevel inputLevel) => false;
        }

        // The calibration screen's view model on the flow's context.
        private sealed class CalibrationScreen : DFSCalibrationViewModel
        {
            public CalibrationScreen(IFittingAPISessionPropertiesHandler session)
                : base(Fake.Of<IStringServiceManager>(), null, null, new ChartContent { ItemsViewModel = Fake.Of<CyveZo.Fuse3.Component.Interfaces.IObjectItemsViewModel>() }, session, Fake.Of<IStatemachinePresentationFactory>(),
                      Fake.Of<IFittingAPIDfsCalibrationHandler>(), new EventAggregator(), Fake.Of<IDFSControlsViewModel>(), null, Fake.Of<IFittingAPISatisfyHandler>(), null, session, null, null, null, null) { }

            public Task Exit(IFuseContext context)
            {
                OnNavigatedTo(new NavigationContext(null, new Uri("DFSCalibrationView", UriKind.Relative), new NavigationParameters { { "Context", context } }));
                return OnExit();
            }
        }

        [Fact]
        public async Task ExitOnTheCalibrationScreenLeavesTheConnectionInsteadOfCompletingIt()
        {
            var disconnected = EarSide.None;
            ConnectionFlow(Fake.Of<IFittingAPIConnectionHandler>(new()
            {
                ["get_DetectedSide"] = _ => EarSide.Both,
                ["get_ConnectedSide"] = _ => EarSide.Both,
                ["get_IsConnected"] = _ => true,
                ["DisconnectAsync"] = args => { disconnected = (EarSide)args[0]; return Task.CompletedTask; },
            }), systemState: Fake.Of<ISystemStateService>(new() { ["get_IsInFittingSession"] = _ => true }));
            // Connecting from a fitting session whose product is fitted: leaving the flow goes back to that session.
            var session = Fake.Of<IFittingAPISessionPropertiesHandler>(new() { ["HasValidFittedProduct"] = _ => true });
            ((IContainerRegistry)ContainerLocator.Current).RegisterInstance(session);
            IConnectionContext flow = await ContainerLocator.Container.Resolve<IConnectionInvoker>().BeginConnection();
            await flow.RaiseActionPerformed(new ParameterCollection());
            await flow.RaiseActionPerformed(new ParameterCollection());
            await flow.RaiseActionPerformed(new ParameterCollection());
            Assert.IsType<Calibration>(flow.CurrentState);

            // The screen's Exit is the flow's back: the connection ends where it stood and lets the instruments go.
            await new CalibrationScreen(session).Exit(flow);

            Assert.IsType<Calibration>(flow.CurrentState);
            Assert.Equal(EarSide.Both, disconnected);
        }

        [Fact]
        public async Task OnTheMissingDevicesScreenTheUsersRetryTakesTheFlowBackToTheDetection()
        {
            var context = ConnectionFlow(Fake.Of<IFittingAPIConnectionHandler>(new() { ["get_IsConnected"] = _ => true }), EarSide.Both);
            // The screens' registrations, as the start makes them, and the presentation module's.
            var registry = (IContainerRegistry)ContainerLocator.Current;
            SessionScreensTests.RegisterAppTypes(registry);
            new StatemachinePresentationModule(CyveZoLogger.Instance).RegisterTypes(registry);
            await context.InitiateConnection();
            await context.RaiseActionPerformed(new ParameterCollection());
            Assert.IsType<DevicesMissing>(context.CurrentState);
            Assert.Equal(EarSide.Both, context.Parameters["DeviceMissingSide"].GetValueAs<EarSide>());

            // The screen concerns both missing sides; its preselected choice is to retry.
            var screen = ContainerLocator.Container.Resolve<MissingScreen>();
            await screen.ShowAndContinue(context);

            Assert.Equal(EarSide.Both, screen.ConcernedSide);
            Assert.IsType<DeviceDetectionWirelessState>(context.CurrentState);
        }

        [Fact]
        public async Task TheMissingDevicesScreenOffersSimulateForAMissingNewerInstrumentOnly()
        {
            var offered = new System.Collections.Generic.List<string>();
            var factory = Fake.Of<IStatemachinePresentationFactory>(new() { ["CreateRadioActionItem"] = args => { offered.Add((string)args[1]); return null; } });
            var productId = "JALLERIX.P3.RIC";
            var session = Fake.Of<IFittingAPISessionPropertiesHandler>(new()
            {
                ["get_FittingDataFactory"] = _ => Fake.Of<CyveZo.Fuse3.Domain.Interfaces.IFittingDataFactory>(new() { ["get_RightProductID"] = _ => productId })
            });
            var context = Fake.Of<IConnectionContext>(new() { ["get_Parameters"] = _ => new ParameterCollection { { "DeviceMissingSide", EarSide.Right } } });
            var screen = new MissingScreen(Fake.Of<IStringServiceManager>(), null, null, factory, session, null, null, null);

            await screen.ShowOptions(context);
            Assert.Contains("SimulateSide", offered);

            // A product id without a product segment is a legacy instrument: no Simulate, and no failure.
            offered.Clear();
            productId = "P-1";
            await screen.ShowOptions(context);
            Assert.Equal(new[] { "RemoveFromFittingRequested", "Replace", "RetryRequested" }, offered);
        }

        [Fact]
        public async Task AnEarReceiverAtPowerLevel3OnAnEarWithoutAProductIsNotTakenForIncompatible()
        {
            var receiver = new DetectableReceiverData(
                new CyveZo.XPlatform.HardwareExtensions.ReceiverData { ReceiverType = CyveZo.XPlatform.HardwareExtensions.ReceiverType.MIE, PowerLevel = CyveZo.XPlatform.HardwareExtensions.PowerLevel.Ultra, Side = CyveZo.XPlatform.HardwareExtensions.TransducerSide.Left },
                new CyveZo.XPlatform.HardwareExtensions.ReceiverStatus { IsReceiverAttached = true, IsCRCValid = true });
            var parameters = new ParameterCollection { { "LeftDeviceInformation", Fake.Of<IDeviceInformation>(new() { ["get_ReceiverData"] = _ => receiver }) } };
            var state = new ReceiverEvaluationSuperState(Fake.Of<IConnectionContext>(new() { ["get_Parameters"] = _ => parameters }), null, Fake.Of<IFittingAPIConnectionHandler>());
            await state.Initialize();

            Assert.False(await System.Linq.Enumerable.Single(state.Transitions, t => t.State == typeof(NonCompatibleReceiverState)).CanTransit());
        }

        // The audiogram-mismatch screen, its content for the concerned ears built as the flow builds it (its side charts are WPF-bound).
        private sealed class AudiogramsScreen : AudiogramMismatchViewModel
        {
            public AudiogramsScreen(IStatemachinePresentationFactory factory, IFittingAPISessionPropertiesHandler session, CyveZo.Fuse3.Bindable.Interfaces.IBindableFactory bindable)
                : base(Fake.Of<IStringServiceManager>(), null, null, null, null, factory, session, null, Fake.Of<CyveZo.Fuse2.Connection.Extensions.IAudiogramInfoProvider>(), null, bindable,
                      Fake.Of<CyveZo.Fuse3.Presentation.Interfaces.IPresentationFactory>(), Fake.Of<CyveZo.Fuse3.Component.Interfaces.IComponentFactory>(), Fake.Of<IFittingAPIConnectionValidation>()) { }

            public Task Show() => AddInteractionContentsForConcernedSide(new ItemsViewModelPerSide());
        }

        [Fact]
        public async Task TheAudiogramHistoryListOfTheMismatchScreenTakesTheItemTemplateSelectorItIsGiven()
        {
            var container = StatemachinePresentationTests.PresentationContainer();
            var presentation = container.Resolve<IStatemachinePresentationFactory>();
            CyveZo.Fuse3.Bindable.Interfaces.IBindableFrameworkElementViewModel historyList = null;
            var factory = Fake.Of<IStatemachinePresentationFactory>(new()
            {
                ["CreateAudiogramsComboBoxActionItem"] = _ => { var item = presentation.CreateAudiogramsComboBoxActionItem(); historyList = item.Content; return item; }
            });
            // Two stored hearing tests of the left ear, so the screen offers them in a list.
            Audiograms Test(int day)
            {
                var airConduction = new AudiogramCurve(AudiogramCurveType.AirConduction);
                airConduction.CurvePoints.Add(new AudiogramPoint(500) { Intensity = 40 });
                airConduction.CurvePoints.Add(new AudiogramPoint(1000) { Intensity = 50 });
                return new Audiograms { [EarSide.Left] = new Audiogram(EarSide.Left) { AirConduction = airConduction, CreationDate = new DateTime(2024, 1, day) } };
            }
            var session = Fake.Of<IFittingAPISessionPropertiesHandler>(new() { ["GetHostAudiograms"] = _ => new System.Collections.Generic.List<Audiograms> { Test(1), Test(2) } });
            var selector = new object();
            var screen = new AudiogramsScreen(factory, session, container.Resolve<CyveZo.Fuse3.Bindable.Interfaces.IBindableFactory>())
            {
                ConcernedSide = EarSide.Left,
                AudiogramItemTemplateSelectorFunction = () => selector,
            };

            await screen.Show();

            Assert.Same(selector, Assert.IsAssignableFrom<CyveZo.Fuse3.Bindable.Interfaces.IComboBoxTag>(historyList.Tag).ItemTemplateSelector);
        }

        // The paired-accessories screen, its content for the instruments built as the flow builds it (its layout
        // and side content are WPF-bound, and the content takes neither).
        private sealed class AccessoriesScreen : PairedAccessoriesMismatchViewModel
        {
            public AccessoriesScreen(IStringServiceManager strings, IStatemachinePresentationFactory factory, IFittingAPIAccessoriesHandler accessories)
                : base(strings, Fake.Of<ICyveZoDialogService>(), null, null, factory, Fake.Of<ISystemStateService>(), accessories) { }

            public Task Show() => AddInteractionContentsForConcernedSide(new ItemsViewModelPerSide());
        }

        [Fact]
        public async Task ThePairedAccessoriesScreenNamesTheClearedAccessoriesWithTheStreamingOnesAsOneEntryLast()
        {
            object title = null;
            var text = Fake.Of<CyveZo.Fuse3.Presentation.Interfaces.ITextViewModel>(new() { ["set_Text"] = args => title = args[0] });
            var layout = Fake.Of<CyveZo.Fuse3.Component.Interfaces.ILayoutViewModel>(new() { ["get_Title"] = _ => text });
            var factory = Fake.Of<IStatemachinePresentationFactory>(new() { ["CreateLayoutViewModel"] = _ => layout });
            // The screen's title (string 9995) takes the names; every other string shows its id.
            var strings = Fake.Of<IStringServiceManager>(new() { ["GetString"] = args => new CyveZo.XPlatform.Common.ObjectName(-1, (string)args[0] == "9995" ? "{0}" : (string)args[0]) });
            var cleared = new System.Collections.Generic.List<FuseAccessoryType> { FuseAccessoryType.SAS, FuseAccessoryType.RemoteControl, FuseAccessoryType.SpouseMicrophone2Micro };
            var accessories = Fake.Of<IFittingAPIAccessoriesHandler>(new() { ["GetClearedAccessoriesList"] = _ => cleared });

            await new AccessoriesScreen(strings, factory, accessories).Show();

            // The remote control's name (10000), then one streaming-accessory name (10637) for the TV streamer and the mic.
            Assert.Equal("10000, 10637", ((CyveZo.XPlatform.Common.ObjectName)title).StringValue);
        }

        [Fact]
        public async Task ADeviceOperationWaitingOnTheOtherEarStillRunsWhenTheDeviceTasksAreCleanedUp()
        {
            // The left ear's operation holds the device while a binaural one waits for it; the session closes meanwhile.
            var started = new System.Threading.ManualResetEventSlim();
            var release = new System.Threading.ManualResetEventSlim();
            CyveZo.Fuse2.DeviceAccessLayer.DeviceTask.Initialize(null);
            var left = CyveZo.Fuse2.DeviceAccessLayer.DeviceTask.Run(() => { started.Set(); release.Wait(); }, "ReadLeft", EarSide.Left);
            Assert.True(started.Wait(5000));
            var binaural = CyveZo.Fuse2.DeviceAccessLayer.DeviceTask.Run(() => { }, "ReadBoth", EarSide.Both);
            // The binaural queue's thread looks every 250 ms and then waits for the left one.
            await Task.Delay(1000);

            var cleanUp = CyveZo.Fuse2.DeviceAccessLayer.DeviceTask.CleanUp();
            release.Set();

            Assert.True(binaural.Wait(5000));
            await left;
            await cleanUp;
        }
    }
}
