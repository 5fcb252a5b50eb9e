/*
 * Drives the screen shown when a device side loses its connection: it fills the content area with
 * an error title and message and offers footer buttons to reconnect or continue in simulation.
 * InitializeAsync runs the base setup and then builds the footer, while the
 * AddInteractionContentsForConcernedSide override supplies the content panel. Each choice ends
 * either by raising an action on the state-machine Context with a ParameterCollection or by
 * leaving through base.OnExit. Whether a TA session is active changes the message, hides
 * Reconnect, and routes exit through the simulate path, which first tears down the live-assist
 * connection.
 */
using Prism.Commands;
using Prism.Events;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    /// <summary>
    /// Builds on ConnectionLostBaseViewModel, which supplies ScreenLayout, PresentationFactory,
    /// SideContentProvider, Context, IsBusy and ConcernedSide used below.
    /// </summary>
    public class ConnectionFlowLostConnectionViewModel : ConnectionLostBaseViewModel, IConnectionFlowLostConnectionViewModel
    {
        #region Constructor and Fields

        #region Constructor and Fields

        public ConnectionFlowLostConnectionViewModel(
            IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            IStateMachineScreenLayout fullscreenLayout,
            IInstrumentSideContentProvider sideContentProvider,
            IStatemachinePresentationFactory presentationFactory,
            IFittingAPIConnectionHandler connectionHandler,
            IFittingAPISimulationHandler simulationHandler,
            IFittingAPISessionPropertiesHandler sessionPropertiesHandler,
            IEventAggregator eventAggregator,
            IConnectionMonitor connectionMonitor,
            ISystemStateService systemStateService) : base(stringService, cyvezoDialogService, fullscreenLayout, sideContentProvider, presentationFactory, sessionPropertiesHandler, connectionMonitor, eventAggregator, systemStateService)
        {
            // The session handler and event aggregator also go to the base constructor; the copies
            // kept here are the ones used by this class's own handlers.
            _ConnectionHandler = connectionHandler;
            _SimulationHandler = simulationHandler;
            _SessionHandler = sessionPropertiesHandler;
            _EventAggregator = eventAggregator;
        }

        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPISimulationHandler _SimulationHandler;
        private readonly IEventAggregator _EventAggregator;

        #endregion

        #endregion Constructor and Fields

        #region Methods

        #region Setup

        private void AddInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            // Without a TA session the plain disconnected text is shown; with one, StringService
            // combines it with the live-assist notice, separated by a line break.
            var disconnectedMessage = GetString(RuntimeStrings.DisconnectedMessage);
            ObjectName message;

            if (_SessionHandler.IsTAInSession)
            {
                message = StringService.GetString(disconnectedMessage, System.Environment.NewLine, GetString(RuntimeStrings.LiveAssistDisconnectMessage));
            }
            else
            {
                message = disconnectedMessage;
            }

            // With a null container the message is still built but nothing is shown.
            if (itemsViewModel != null)
            {
                // The result is nested: an information text view model sits inside a title view
                // model with an error thumbnail, and that pair is wrapped in a bindable content
                // control.
                var layoutTitleVM = PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.Title);
                layoutTitleVM.Title.Text = GetString(RuntimeStrings.Disconnected);
                layoutTitleVM.Thumbnail.Content = ProgressStates.Error;
                var layoutMessageVM = PresentationFactory.CreateTextViewModel(LayoutTypes.Information);
                layoutMessageVM.Text = message;
                layoutTitleVM.Content = layoutMessageVM;
                var bindableVM = PresentationFactory.CreateBindableContentControlViewModel(layoutTitleVM, true);

                itemsViewModel.AddContent(bindableVM);
            }
        }

        private void SetupFooterItems()
        {
            // Clearing first means a repeated call replaces the buttons instead of adding
            // duplicates.
            ScreenLayout.FooterViewModel.RemoveAll();

            bool isTASession = _SessionHandler.IsTAInSession;

            // Reconnect is offered only outside a TA session; Simulate below is always added. Both
            // commands are disabled while IsBusy is true, and ObservesProperty re-queries
            // CanExecute whenever IsBusy changes.
            if (!isTASession)
            {
                var reconnectFooterItem = PresentationFactory.CreateFooterItem(
                    new DelegateCommand(() => OnReconnectRequested().Await(), () => !IsBusy)
                        .ObservesProperty(() => IsBusy), GetString(RuntimeStrings.Reconnect), null, null,
                    "", FooterButtonType.Default
                );
                ScreenLayout.FooterViewModel.AddFooterItem(reconnectFooterItem, false);
            }
          
            // Despite the variable name, this is the Simulate button, which starts
            // OnSimulateRequested.
            var replaceInstrumentFooterItem = PresentationFactory.CreateFooterItem(
                new DelegateCommand(() => OnSimulateRequested().Await(), () => !IsBusy)
                    .ObservesProperty(() => IsBusy), GetString(RuntimeStrings.Simulate), null, null,
                "", FooterButtonType.Secondary
            );
            ScreenLayout.FooterViewModel.AddFooterItem(replaceInstrumentFooterItem, false);              
            
        }

        private async Task OnCloseLiveAssistRequested()
        {
            // In a binaural session where only one side dropped, the opposite side is disconnected
            // as well, so both sides leave the live link together.
            var disconnectedSide = _ConnectionHandler.DisconnectedSide;
            if (_SessionHandler.IsBinaural && disconnectedSide.IsMonaural())
            {
                await _ConnectionHandler.DisconnectAsync(disconnectedSide.ReturnOppositeSide(), true, true, true, false).ConfigureAwait(false);
            }

            // After the teardown, listeners are told the remote channel failed, and the
            // disconnected side is switched to simulated device data with its products marked as a
            // session mismatch.
            _EventAggregator.GetEvent<RemoteChannelStatusChangedEvent>().Publish(RemoteChannelStatus.Failed);
            _SimulationHandler.SimulateDeviceInformation(_ConnectionHandler.DisconnectedSide);
            _SessionHandler.SetActiveProductsStateForSessionMisMatch(_ConnectionHandler.DisconnectedSide);
        }

        private async Task OnSimulateRequested()
        {
            // When in-situ was requested, no simulation happens: the lost side is cleared and the
            // screen exits.
            bool insituRequested = Context.Parameters["InsituRequested"].GetValueAs<bool>();
            if (!insituRequested)
            {
                // In a TA session the live-assist teardown runs before the lost side is simulated.
                if (_SessionHandler.IsTAInSession)
                {
                    await OnCloseLiveAssistRequested();
                }
                _SimulationHandler.SimulateDeviceInformation(_ConnectionHandler.LostConnectionSide);
                _SessionHandler.SetActiveProductsStateForSessionMisMatch(_ConnectionHandler.LostConnectionSide);
                // Simulation and product state are updated before the action is raised; the action
                // then tells the next state which side is simulated and which one stays connected.
                await Context.RaiseActionPerformed(new CyveZo.Fuse2.StateMachineCore.ParameterCollection
                    {
                        {"Simulate", true},
                        {"SimulateSide", _ConnectionHandler.LostConnectionSide},
                        {"ConnectSide", _ConnectionHandler.ConnectedSide},
                    }
                );
            }
            else
            {
                _ConnectionHandler.ClearLostConnectionSide();
                // base.OnExit is called directly, not the override, because the override routes TA
                // sessions back into this method.
                await base.OnExit();
            }
        }

        private async Task OnReconnectRequested()
        {
            // Setting IsBusy disables both footer commands through their CanExecute.
            IsBusy = true;

            // The lost side is read once, so the same value drives the parameter cleanup and the
            // exclusion from NewActiveProductSide.
            var lostConnectionSide = _ConnectionHandler.LostConnectionSide;
            await _SessionHandler.RemoveFittingForSideAsync(_ConnectionHandler.DisconnectedSide, true, false, false);

            RemoveLostSideParameters(lostConnectionSide);

            var parameters = new CyveZo.Fuse2.StateMachineCore.ParameterCollection
            {
                {"Reconnect", true},
                {"FittingType", _SessionHandler.FittingType},
                {"CrosTxSide", _SessionHandler.GetCrosTxSide()},
            };

            // For example, with NewActiveProductSide Both and a lost Left side, Right is passed
            // on; if the lost side is not included, the parameter is not added.
            var newActiveProductSide = Context.Parameters["NewActiveProductSide"].GetValueAs<EarSide>();
            if (newActiveProductSide.ContainsSide(lostConnectionSide))
            {
                parameters.Add("NewActiveProductSide", newActiveProductSide.ReturnExcluding(lostConnectionSide));
            }

            await Context.RaiseActionPerformed(parameters);
        }

        private void RemoveLostSideParameters(EarSide lostConnectionSide)
        {
            // Only Left selects the Left keys; any other value, Right or Both, selects the Right
            // keys. For example, Left removes LeftProduct, LeftDeviceInformation,
            // LeftDeviceCalibration and LeftPhysicalProperties.
            var instrumentType = lostConnectionSide == EarSide.Left ? "LeftProduct" : "RightProduct";
            var deviceInformation = lostConnectionSide == EarSide.Left ? "LeftDeviceInformation" : "RightDeviceInformation";
            var deviceCalibration = lostConnectionSide == EarSide.Left ? "LeftDeviceCalibration" : "RightDeviceCalibration";
            var physicalProperties = lostConnectionSide == EarSide.Left ? "LeftPhysicalProperties" : "RightPhysicalProperties";

            Context.Parameters.RemoveThese(instrumentType, deviceCalibration, physicalProperties, deviceInformation);
        }

        protected override async Task OnExit()
        {
            // A missing session handler counts as no TA session.
            var isTASession = _SessionHandler?.IsTAInSession ?? false;
            // If TA is still open and no simulation was selected, notify controller to close it.
            // then proceed with the flow
            if (isTASession)
            {
                await OnSimulateRequested();
            }
            else
            {
                _ConnectionHandler.ClearLostConnectionSide();
                await base.OnExit();
            }
        }
        
        /// <summary>
        /// A single horizontal panel is registered under EarSide.Both whatever the concerned side
        /// is. A null container makes this a no-op, and the work is synchronous, so a completed
        /// task is returned.
        /// </summary>
        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            if (interactionContentsPerSide != null)
            {
                IObjectItemsViewModel objectItemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
                objectItemsViewModel.Orientation = ItemOrientation.Horizontal;
                AddInteractionContents(objectItemsViewModel);
                interactionContentsPerSide.Add(EarSide.Both, objectItemsViewModel);
            }

            return Task.CompletedTask;
        }
        
        protected override void OnOtherSideConnectionLost(EarSide otherSide)
        {
            // ConcernedSide is widened to include the other side, so the screen now covers both
            // sides.
            ConcernedSide = ConcernedSide.ReturnIncluding(otherSide);
            // Setup fullname without serial number for both sides as both are disconnected,
            // instead of using <see cref="IInstrumentSideViewModel.SetupViewModel"/> which does not provide a way to send left and right respectively
            SideContentProvider.GetSideViewModel(otherSide).UpdateFullNameOnConnectionLost();
        }

        #endregion

        #region IStateMachineScreenViewModel
        
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            // The footer is built only after base initialization has completed.
            SetupFooterItems();
        }

        #endregion

        #endregion Methods

        #region Constants

        /// <summary>
        /// These are string resource identifiers resolved through GetString, not display text.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string Disconnected = "7724";
            public const string DisconnectedMessage = "11047";
            public const string LeftInstrument = "3761";
            public const string RightInstrument = "3760";
            public const string Reconnect = "8292";
            public const string Replace = "5349";
            public const string Exit = "2937";
            public const string Simulate = "7716";
            public const string CloseLiveAssistSession = "10367";
            public const string LiveAssistDisconnectMessage = "10464";
        }

        #endregion Constants
    }
}
