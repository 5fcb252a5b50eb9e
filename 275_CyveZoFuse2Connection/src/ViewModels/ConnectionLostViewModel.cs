/*
 * Drives the connection-lost screen: a right and a left progress tile above a footnote saying the
 * instrument is disconnected, with footer buttons to replace, cancel and reconnect. ConcernedSide
 * from the base class decides which tiles show Error or progress, and which side the session is
 * updated for. Reconnect checks the selected communication device for up to 30 seconds, then
 * either requests a new connection or calls ReconnectAsync. Success terminates the state through
 * Context, and failure updates the tiles and message or retries when another side was lost
 * meanwhile. Exit and replace both mark the concerned side as simulated before leaving. IsBusy
 * disables all three commands while a reconnect runs.
 */
using Prism.Commands;
using Prism.Events;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

using Category = CyveZo.XPlatform.Logging.Interfaces.Category;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class ConnectionLostViewModel : ConnectionLostBaseViewModel
    {
        /// <summary>
        /// Source of per-side device information, connected and lost sides, reconnect and
        /// disconnect.
        /// </summary>
        private readonly Fuse2.FittingFrameWorkAPI.Interfaces.IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly Fuse2.FittingFrameWorkAPI.Interfaces.IFittingAPISimulationHandler _SimulationHandler;
        /// <summary>
        /// Tells whether the session is binaural and whether the TA is in session, which decides
        /// the footer buttons and the cancel path.
        /// </summary>
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IEventAggregator _EventAggregator;
        private readonly IConnectionMonitor _ConnectionMonitor;
        private readonly IConnectionInvoker _ConnectionInvoker;
        private readonly ISystemStateService _SystemStateService;

        /// <summary>
        /// Right-side tile; assigned in AddSideProgress during
        /// CreateUserIteractionContentsCollection and needed before SetProgressForConcernedSide or
        /// GetSideProgress can use it.
        /// </summary>
        private IBindableContentControlViewModel<ILayoutViewModel> _RightProgressState;
        private IBindableContentControlViewModel<ILayoutViewModel> _LeftProgressState;

        /// <summary>
        /// Footnote created in AddInteractionContents; its text is later swapped between the
        /// disconnected message and the receivers-changed warning.
        /// </summary>
        private ILayoutContentViewModel<Fuse3.Presentation.Interfaces.ITextViewModel> _LayoutContentViewModel;

        public ConnectionLostViewModel(StringService.Interfaces.IStringServiceManager stringService,
                                       Fuse3.Dialogs.Interfaces.ICyveZoDialogService cyvezoDialogService,
                                       IStateMachineScreenLayout fullscreenLayout,
                                       IInstrumentSideContentProvider sideContentProvider,
                                       IStatemachinePresentationFactory presentationFactory,
                                       Fuse2.FittingFrameWorkAPI.Interfaces.IFittingAPIConnectionHandler connectionHandler,
                                       IFittingAPISessionPropertiesHandler sessionPropertiesHandler,
                                       IEventAggregator eventAggregator,
                                       IConnectionMonitor connectionMonitor,
                                       IConnectionInvoker connectionInvoker,
                                       Fuse2.FittingFrameWorkAPI.Interfaces.IFittingAPISimulationHandler simulationHandler,
                                       ISystemStateService systemStateService) :
            base(stringService, cyvezoDialogService, fullscreenLayout, sideContentProvider, presentationFactory, sessionPropertiesHandler, connectionMonitor, eventAggregator, systemStateService)
        {
            this._ConnectionHandler = connectionHandler;
            this._SessionHandler = sessionPropertiesHandler;
            this._EventAggregator = eventAggregator;
            this._ConnectionMonitor = connectionMonitor;
            this._ConnectionInvoker = connectionInvoker;
            this._SimulationHandler = simulationHandler;
            this._SystemStateService = systemStateService;
        }
        /// <summary>
        /// Values are string-service identifiers resolved through GetString, not display text.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string Disconnected = "7724";
            public const string DisconnectedMessage = "11048";
            public const string LeftInstrument = "3761";
            public const string RightInstrument = "3760";
            public const string Reconnect = "8292";
            public const string Cancel = "7726";
            public const string Replace = "5349";
            public const string ReceiversChangedWarning = "10554";
            public const string CloseLiveAssistSession = "10367";
            public const string Simulate = "7716";
        }

        public async override Task InitializeAsync()
        {
            await base.InitializeAsync();
            // SetupFooterItems clears the footer first, so any footer items the base
            // initialization left behind are replaced by this screen's buttons.
            SetupFooterItems();
        }

        protected async override Task InitializeParametersAsync()
        {
            await base.InitializeParametersAsync();

            // Each side's tile shows the connection handler's current device information for that
            // ear.
            this.RightProductInformation.DeviceInformation = _ConnectionHandler.GetDeviceInformation(EarSide.Right);
            this.LeftProductInformation.DeviceInformation = _ConnectionHandler.GetDeviceInformation(EarSide.Left);
        }

        protected async override Task OnExit()
        {
            CyveZoLogger.Instance.Log("Workflow:: Cancel requested on connection lost screen", Category.UserInteraction);
            // The session is switched to simulated data for the lost side before device activity
            // stops and the base exit runs.
            UpdateSessionForDisconnectedSide();
            await _ConnectionHandler.StopCommunicationDeviceActivity();
            await base.OnExit();
        }

        protected async override Task<IList<IInteractionContentPerSide>> CreateUserIteractionContentsCollection()
        {
            var contents = await base.CreateUserIteractionContentsCollection();
            var contentsPerSide = this.PresentationFactory.CreateInteractionContentsPerSide();
            contentsPerSide.Add(EarSide.Right, this.CreateProgressContentForSide(EarSide.Right));
            contentsPerSide.Add(EarSide.Left, this.CreateProgressContentForSide(EarSide.Left));
            // Inserting at index 0 puts the per-side progress tiles ahead of all contents the base
            // class produced.
            contents.Insert(0, contentsPerSide);

            return contents;
        }
        /// <summary>
        /// Everything goes under EarSide.Both, so the disconnected footnote is shared by both
        /// sides; a null collection means the items are built but not attached.
        /// </summary>
        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            var itemsViewModel = this.PresentationFactory.CreateObjectItemsViewModel();
            itemsViewModel.Orientation = ItemOrientation.Vertical;

            this.AddInteractionContents(itemsViewModel);

            interactionContentsPerSide?.Add(EarSide.Both, itemsViewModel);

            return Task.CompletedTask;
        }

        protected override void OnOtherSideConnectionLost(EarSide otherSide)
        {
            // The newly lost side is combined into ConcernedSide, so later reconnects and session
            // updates cover it too.
            this.ConcernedSide = this.ConcernedSide.ReturnIncluding(otherSide);

            var progressContentViewModel = this.GetSideProgress(otherSide);
            // With the side now in ConcernedSide, GetInitialProgressState returns Error for it
            // when it has a product, or None otherwise.
            progressContentViewModel.Content.Thumbnail.Content = this.GetInitialProgressState(otherSide);
            this.SideContentProvider.GetSideViewModel(otherSide).UpdateFullNameOnConnectionLost();
        }

        /// <summary>
        /// Builds the Disconnected footnote with an Error thumbnail and the message text, and keeps
        /// it in _LayoutContentViewModel for later text changes.
        /// </summary>
        private void AddInteractionContents(Fuse3.Component.Interfaces.IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel != null)
            {
                this._LayoutContentViewModel = this.PresentationFactory.CreateLayoutContentViewModel<Fuse3.Presentation.Interfaces.ITextViewModel>(Fuse2.StatemachinePresentation.LayoutTypes.Footnote);
                this._LayoutContentViewModel.Title.Text = this.GetString(RuntimeStrings.Disconnected);
                this._LayoutContentViewModel.Thumbnail.Content = Fuse3.Theme.ProgressStates.Error;

                var text = this.PresentationFactory.CreateTextViewModel(StatemachinePresentation.LayoutTypes.Footnote);
                text.Text = this.GetString(RuntimeStrings.DisconnectedMessage);

                this._LayoutContentViewModel.Content = text;

                var bindable = this.PresentationFactory.CreateBindableContentControlViewModel<ILayoutContentViewModel<Fuse3.Presentation.Interfaces.ITextViewModel>>(this._LayoutContentViewModel, true);
                itemsViewModel.AddContent(bindable);
            }
        }

        /// <summary>
        /// Stores the tile in the matching side field as well as adding it; any side other than
        /// Right or Left adds nothing.
        /// </summary>
        private void AddSideProgress(Fuse3.Component.Interfaces.IObjectItemsViewModel itemsViewModel, EarSide side)
        {
            IBindableContentControlViewModel<ILayoutViewModel> viewModel = null;

            if (side == EarSide.Right)
                viewModel = this._RightProgressState = this.GetSideConnectionProgressState(EarSide.Right, this.GetString(RuntimeStrings.RightInstrument));
            else if (side == EarSide.Left)
                viewModel = this._LeftProgressState = this.GetSideConnectionProgressState(EarSide.Left, this.GetString(RuntimeStrings.LeftInstrument));

            if (viewModel != null)
                itemsViewModel.AddContent(viewModel);
        }

        /// <summary>
        /// Builds the footer. The replace button appears only outside a TA session, and the cancel
        /// command is shown with the Simulate label. Reconnect is the primary button.
        /// </summary>
        private void SetupFooterItems()
        {
            this.ScreenLayout.FooterViewModel.RemoveAll();

            var replaceFooterItem = this.PresentationFactory.CreateFooterItem(this.GetReplaceCommand(), this.GetString(RuntimeStrings.Replace), null, null, "", Fuse3.Presentation.Interfaces.FooterButtonType.Secondary);
            var cancelFooterItem = this.PresentationFactory.CreateFooterItem(this.GetCancelCommand(), this.GetString(RuntimeStrings.Simulate), null, null, "", Fuse3.Presentation.Interfaces.FooterButtonType.Secondary);
            var reconnectFooterItem = this.PresentationFactory.CreateFooterItem(this.GetReconnectCommand(), this.GetString(RuntimeStrings.Reconnect), null, null, "", Fuse3.Presentation.Interfaces.FooterButtonType.Primary);

            if (!this._SessionHandler.IsTAInSession)
                this.ScreenLayout.FooterViewModel.AddFooterItem(replaceFooterItem, false);

            this.ScreenLayout.FooterViewModel.AddFooterItem(cancelFooterItem, false);
            this.ScreenLayout.FooterViewModel.AddFooterItem(reconnectFooterItem, false);
        }

        private ICommand GetReplaceCommand()
        {
            // CanExecute is false while IsBusy, and ObservesProperty re-queries it whenever IsBusy
            // changes, so the button greys out during a reconnect.
            return new DelegateCommand(() => OnReplaceInstrumentRequested().Await(), () => !this.IsBusy)
                      .ObservesProperty(() => this.IsBusy);
        }

        private ICommand GetReconnectCommand()
        {
            // Outside a TA session the reconnect button runs the replace flow; only in a TA
            // session does it run OnReconnectRequested.
            if (!this._SessionHandler.IsTAInSession)
                return this.GetReplaceCommand();
            else
            {
                var command = new DelegateCommand(() => OnReconnectRequested().Await(), () => !this.IsBusy)
                              .ObservesProperty(() => this.IsBusy);

                return command;
            }
        }

        private ICommand GetCancelCommand()
        {
            return new DelegateCommand(() => OnCancelRequested().Await(), () => !this.IsBusy)
                      .ObservesProperty(() => this.IsBusy);
        }

        private async Task OnCancelRequested()
        {
            // In a TA session cancelling also ends the live-assist connection; otherwise it is a
            // plain exit.
            if (this._SessionHandler.IsTAInSession)
                await this.HandleLiveAssistanceLostConnection().ConfigureAwait(false);
            else
                await OnExit();
        }

        private async Task HandleLiveAssistanceLostConnection()
        {
            // In a binaural session where only one side is concerned, the still-connected opposite
            // side is disconnected too before the remote channel is reported as disconnected.
            if (this._SessionHandler.IsBinaural && this.ConcernedSide.IsMonaural())
                await _ConnectionHandler.DisconnectAsync(this.ConcernedSide.ReturnOppositeSide(), true, true, true, false).ConfigureAwait(false);

            this._EventAggregator.GetEvent<Fuse2.UICommon.RemoteChannelStatusChangedEvent>().Publish(Fuse3.Shared.Common.RemoteChannelStatus.Disconnect);
            await OnExit();
        }

        private Task OnReplaceInstrumentRequested()
        {
            CyveZoLogger.Instance.Log("Workflow:: Replace instrument requested on connection lost screen", Category.UserInteraction);
            UpdateSessionForDisconnectedSide();
            this._SystemStateService.SetIsInstrumentChange();
            // Raises the action with ReplaceInstrument set to true after the session is updated
            // and the instrument change is flagged.
            return base.Context.RaiseActionPerformed(new ParameterCollection() { { "ReplaceInstrument", true } });
        }

        /// <summary>
        /// Order: the lost side gets simulated device information, active products are marked for
        /// the mismatch, then the handler's lost-side record is cleared.
        /// </summary>
        private void UpdateSessionForDisconnectedSide()
        {
            _SimulationHandler.SimulateDeviceInformation(this.ConcernedSide);
            _SessionHandler.SetActiveProductsStateForSessionMisMatch(this.ConcernedSide);
            _ConnectionHandler.ClearLostConnectionSide();
        }

        private async Task OnReconnectRequested()
        {
            CyveZoLogger.Instance.Log("Workflow:: Reconnect requested on connection lost screen", Category.UserInteraction);
            // Concerned tiles switch to the progress state before IsBusy disables the footer
            // commands.
            this.SetProgressForConcernedSide(ProgressStates.Progress);
            this.IsBusy = true;
            // Snapshot used after a failed reconnect to detect that ConcernedSide grew because
            // another side was lost during the attempt.
            var sideBeforeReconnect = this.ConcernedSide;
            // Stays GeneralError unless ReconnectAsync runs and returns a status.
            var status = Fuse3.Shared.Common.CommunicationStatusMessage.GeneralError;
            bool isAvailable = false;

            var availabilityCheckTask = _ConnectionHandler.IsSelectedCommunicationDeviceAvailable();
            // Races the availability check against a 30000 ms delay. If the delay wins,
            // isAvailable stays false and the check task is left unobserved.
            var completedTask = await Task.WhenAny(availabilityCheckTask, Task.Delay(30000)).ConfigureAwait(false);
            if (completedTask == availabilityCheckTask)
            {
                isAvailable = await availabilityCheckTask.ConfigureAwait(false);
            }

            if (isAvailable)
            {
                // Even with the device available, a reconnect is only tried when the handler still
                // records a lost side; EarSide.None falls through to requesting a new connection.
                isAvailable = _ConnectionHandler.LostConnectionSide != EarSide.None;
            }

            if (!isAvailable)
            {
                this._EventAggregator.GetEvent<Fuse2.UICommon.RequestConnectionEvent>().Publish();
            }
            else
            {
                status = await _ConnectionHandler.ReconnectAsync(true, false).ConfigureAwait(false);

                if (status == Fuse3.Shared.Common.CommunicationStatusMessage.Success)
                    await this.Context.RequestTermination();
                else
                {
                    this.UpdateInformationForConnectionError();

                    // Example: ConcernedSide was Left, Right was lost during the attempt, and
                    // OnOtherSideConnectionLost widened ConcernedSide, so the whole reconnect runs
                    // again for the new set.
                    if (sideBeforeReconnect != this.ConcernedSide) //Other side disconnection happend.
                        await TryAgainForNewlyLostConnectionSide();
                    else
                    {
                        this.SetProgressForConcernedSide(ProgressStates.Error);
                        // A serial-number mismatch replaces the message with the receivers-changed
                        // warning; other failures keep the disconnected message.
                        if (status == Fuse3.Shared.Common.CommunicationStatusMessage.DeviceSerialNumberMismatch)
                        {
                            this.UpdateInformationForReceiverChanged();
                        }
                    }
                }
            }

            // After a retry the nested call has already reset IsBusy, and this line resets it
            // again once that call returns.
            this.IsBusy = false;
        }

        private void UpdateInformationForConnectionError()
        {
            this._LayoutContentViewModel.Content.Text = this.GetString(RuntimeStrings.DisconnectedMessage);
        }

        private void UpdateInformationForReceiverChanged()
        {
            this._LayoutContentViewModel.Content.Text = this.GetString(RuntimeStrings.ReceiversChangedWarning);
        }

        /// <summary>
        /// Runs the full reconnect again, including a new availability check with its own 30-second
        /// limit.
        /// </summary>
        private Task TryAgainForNewlyLostConnectionSide()
        {
            return OnReconnectRequested();
        }

        private IBindableContentControlViewModel<ILayoutViewModel> GetSideConnectionProgressState(EarSide side, ObjectName title)
        {
            var layout = this.PresentationFactory.CreateLayoutViewModel(Fuse2.StatemachinePresentation.LayoutTypes.Information);
            layout.Title.Text = title;
            layout.Thumbnail.Content = this.GetInitialProgressState(side);
            // The layout is wrapped in a bindable control so its thumbnail can be changed later
            // through Content.Thumbnail.
            var vm = this.PresentationFactory.CreateBindableContentControlViewModel<ILayoutViewModel>(layout, false);

            return vm;
        }

        /// <summary>
        /// Example: with a product on Left and ConcernedSide Left, Left gets Error. With
        /// ConcernedSide Right and ConnectedSide Left, Left gets Good. With no product on Left, it
        /// gets None.
        /// </summary>
        private Fuse3.Theme.ProgressStates GetInitialProgressState(EarSide side)
        {
            ProgressStates state = Fuse3.Theme.ProgressStates.None;

            if (this.HasProduct(side))
            {
                if (this.ConcernedSide.ContainsSide(side))
                    state = ProgressStates.Error;
                else if (this._ConnectionHandler.ConnectedSide.ContainsSide(side))
                    state = ProgressStates.Good;
            }

            return state;
        }

        /// <summary>
        /// Sets the thumbnail only on tiles for sides inside ConcernedSide; for Both, both tiles
        /// change.
        /// </summary>
        private void SetProgressForConcernedSide(Fuse3.Theme.ProgressStates progressState)
        {
            if (this.ConcernedSide.ContainsSide(EarSide.Left))
                this._LeftProgressState.Content.Thumbnail.Content = progressState;

            if (this.ConcernedSide.ContainsSide(EarSide.Right))
                this._RightProgressState.Content.Thumbnail.Content = progressState;
        }

        private IObjectItemsViewModel CreateProgressContentForSide(EarSide side)
        {
            var itemsViewModel = this.PresentationFactory.CreateObjectItemsViewModel();
            itemsViewModel.Orientation = ItemOrientation.Vertical;

            this.AddSideProgress(itemsViewModel, side);
            return itemsViewModel;
        }

        private void InterceptConnectionLostEventForBinauralSession()
        {
            //If Binaural and one of the channel is already disconnected, then collect the other device connection lost event along with the first one
            if (this._SessionHandler.IsBinaural)
            {
                this._ConnectionMonitor.StopMonitoringConnectionLoss();

                this._EventAggregator.GetEvent<Fuse2.UICommon.ConnectionLostEvent>().Subscribe(OnOtherSideConnectionLost);
            }
        }

        /// <summary>
        /// Any side other than Left, including Both, returns the right tile.
        /// </summary>
        private IBindableContentControlViewModel<ILayoutViewModel> GetSideProgress(EarSide side)
        {
            if (side == EarSide.Left)
                return this._LeftProgressState;
            else
                return this._RightProgressState;
        }
    }
}
