/*
 * Drives the screen shown after the connection to one or both instruments drops during a test. It
 * builds a status tile per concerned side, a shared connection-lost notice and a footer with
 * Cancel and Reconnect Devices. Each side's status lives in its own tile field, created while
 * interaction contents are built. SetConnectionProgress then updates those tiles from the initial
 * build, the ConnectionLostEvent handler and the reconnect flow. InitializeAsync rebuilds the
 * footer, whose items the enable and disable helpers look up by key, and subscribes the two event
 * handlers that Dispose removes. A shutdown request with unsaved session data cancels the shutdown
 * and hands control to a save-on-exit choice, whose callbacks either run the cleanup action before
 * saving or exiting, or resume listening.
 */
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.HITest.ViewModels.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using Unity.Resolution;
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Ioc;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
namespace CyveZo.Fuse2.HITest.ViewModels
{
    /// <summary>
    /// Connection-lost screen; shares state with its base through ConcernedSide, Context,
    /// RegionContext and the presentation factory.
    /// </summary>
    public class LostConnectionViewModel : HITestBaseViewModel, ILostConnectionViewModel
    {
        #region Members

        private readonly ICyveZoWindow _CyvezoWindow;

        private readonly IEventAggregator _EventAggregator;

        private readonly ISystemStateService _SystemStateService;

        private readonly ISaveInvoker _SaveInvoker;

        private readonly IFittingAPIConnectionHandler _ConnectionHandler;

        private readonly IFittingAPITestDeviceHandler _TestDeviceHandler;

        private readonly IFittingAPISessionPropertiesHandler _SessionProperties;

        /// <summary>
        /// Left-side status tile. It stays null until AddInteractionContentForSide builds the left
        /// side, and SetConnectionProgress skips the left side while it is null.
        /// </summary>
        private IBindableContentControlViewModel<ILayoutViewModel> _ConnectionStateLeft;

        /// <summary>
        /// Right-side status tile, with the same null rule as the left one.
        /// </summary>
        private IBindableContentControlViewModel<ILayoutViewModel> _ConnectionStateRight;

        private readonly IBindableFactory _BindableFactory;

        /// <summary>
        /// Set once RestoreAndSave or RestoreAndExit has run its cleanup; while true,
        /// OnShutdownRequested does nothing. ContinueTesting clears it again.
        /// </summary>
        private bool _IsShuttingDown;

        protected IDictionary<CyveZo.XPlatform.Common.EarSide, CyveZo.Fuse3.DomainSupport.Interfaces.IProduct> SessionProducts { get; private set; }

        #endregion

        #region Construction
        public LostConnectionViewModel(
              IStringServiceManager stringService
            , ICyveZoDialogService cyvezoDialogService
            , IStateMachineScreenLayout screenLayout
            , IInstrumentSideContentProvider sideContentProvider
            , IFittingAPITestDeviceHandler testDeviceHandler
            , IFittingAPIConnectionHandler connectionHandler
            , IStatemachinePresentationFactory presentationFactory
            , IBindableFactory bindableFactory
            , ICyveZoWindow cyvezoWindow
            , IEventAggregator eventAggregator
            , ISystemStateService systemStateService
            , ISaveInvoker saveInvoker
            , IFittingAPISessionPropertiesHandler sessionProperties)
            : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, true)
        {
            _EventAggregator = eventAggregator;
            _ConnectionHandler = connectionHandler;
            _TestDeviceHandler = testDeviceHandler;
            _SystemStateService = systemStateService;
            _SaveInvoker = saveInvoker;
            _SessionProperties = sessionProperties;
            _BindableFactory = bindableFactory;
            _CyvezoWindow = cyvezoWindow;
            _IsShuttingDown = false;

        }
        /// <summary>
        /// The footer is rebuilt only after base initialization has completed. Both subscriptions
        /// use method groups so that Dispose can unsubscribe the same delegates.
        /// </summary>
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            SetUpFooter();

            _EventAggregator.GetEvent<ConnectionLostEvent>().Subscribe(HandleConnectionLost);
            _EventAggregator.GetEvent<ShutDownRequestedEvent>().Subscribe(OnShutdownRequested);
        }

        private void HandleConnectionLost(EarSide side)
        {
            OnOtherSideConnectionLost(side);
        }

        /// <summary>
        /// Does nothing unless the test device handler reports settings to restore. Otherwise it
        /// restores for the concerned side and always shows a message dialog with the outcome,
        /// awaiting the dialog before returning.
        /// </summary>
        protected override async Task OnCleanup()
        {
            if (_TestDeviceHandler.ShouldRestoreSettings)
            {
                var restoreResult = await _TestDeviceHandler.RestoreSettingsAsync(base.ConcernedSide);
                // A true restore counts as complete when any concerned side is connected.
                var anySideConnected = restoreResult && !_SessionProperties.GetConnectedSide().ReturnIntersecting(base.ConcernedSide).IsNoEars();
                // Example: the restore returns true for concerned side Left while only Right is
                // connected. The intersection is then no ears, so the dialog shows the Attention
                // thumbnail and the unable-to-restore text under the caution title.
                var state = anySideConnected ? ProgressStates.Good : ProgressStates.Attention;
                var restorationComplete = anySideConnected ? GetString(RuntimeStrings.SettingsRestored) : GetString(RuntimeStrings.UnableToRestore);
                var caution = anySideConnected ? RuntimeStrings.RestorationComplete : RuntimeStrings.Caution;
                var viewModelParameters = new MessageViewParameter()
                {
                    Message = restorationComplete,
                    Thumbnail = state,
                    PositiveLabel = GetString(RuntimeStrings.OK)
                };
                var parameters = new DialogParameters
                {
                    { "Title", GetString(caution) },
                    { "MessageViewParameter", viewModelParameters },
                };
                await CyveZoDialogService.ShowDialogAsync(CyveZo.Fuse3.Dialogs.Interfaces.DialogNames.MessageView, parameters);
            }

        }


        /// <summary>
        /// Keeps whatever the base builds and appends one more per-side collection that holds only
        /// the connection-lost notice under EarSide.Both.
        /// </summary>
        protected override async Task<IList<IInteractionContentPerSide>> CreateUserIteractionContentsCollection()
        {
            var userIa = await base.CreateUserIteractionContentsCollection();
            var newSideConnectionStatus = PresentationFactory.CreateInteractionContentsPerSide();
            AddInteractionContents(newSideConnectionStatus);
            userIa.Add(newSideConnectionStatus);
            return userIa;

        }

        /// <summary>
        /// Right is built before Left. Each call stores that side's tile in its field, so a side
        /// outside ConcernedSide keeps a null tile and later progress updates leave it alone.
        /// </summary>
        protected override void AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            if (base.ConcernedSide.ContainsSide(EarSide.Right))
            {
                AddInteractionContentForSide(EarSide.Right, interactionContentsPerSide);
            }

            if (base.ConcernedSide.ContainsSide(EarSide.Left))
            {
                AddInteractionContentForSide(EarSide.Left, interactionContentsPerSide);
            }
        }

        /// <summary>
        /// A side with a product gets a title tile whose thumbnail comes from GetProgressState. Any
        /// other side gets a NoInstrumentConnectedViewModel for that side. The result is computed
        /// synchronously and wrapped in a completed task.
        /// </summary>
        protected override Task<object> GetDisplayContentForOtherSide(EarSide side)
        {
            object otherSide = null;

            if (HasProduct(side))
            {
                otherSide = CreateDisplayContentForGoodSide(side);
            }
            else
            {
                otherSide = CreateDisplayContentForNoInstrumentConnectedSide(side);
            }

            return Task.FromResult(otherSide);
        }

        /// <summary>
        /// The null-conditional operators skip the unsubscribe when an event lookup returns null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _EventAggregator.GetEvent<ConnectionLostEvent>()?.Unsubscribe(HandleConnectionLost);
            _EventAggregator.GetEvent<ShutDownRequestedEvent>()?.Unsubscribe(OnShutdownRequested);
        }

        protected override string GetNavigationItemID()
        {
            return string.Empty;
        }

        private IBindableContentControlViewModel<ILayoutViewModel> CreateDisplayContentForGoodSide(EarSide side)
        {
            var layout = base.PresentationFactory.CreateLayoutViewModel(LayoutTypes.Title);
            // The title key depends only on whether the side is Right; every other value,
            // including Left, uses the second key.
            layout.Title.Text = base.GetString(side == EarSide.Right ? "3760" : "3761");
            layout.IsThumbnailSizeRestrictedToTitle = true;
            layout.Thumbnail.SetWidthAndHeight(MaterialAllSizes.Large, MaterialAllSizes.Large);
            layout.Thumbnail.Content = GetProgressState(side);
            var viewmodel = base.PresentationFactory.CreateBindableContentControlViewModel(layout, true);

            return viewmodel;
        }

        /// <summary>
        /// EarSide is assigned after Initialize has run.
        /// </summary>
        private NoInstrumentConnectedViewModel CreateDisplayContentForNoInstrumentConnectedSide(EarSide side)
        {
            var noInstrumentViewModel = new NoInstrumentConnectedViewModel(StringService);
            noInstrumentViewModel.Initialize();
            noInstrumentViewModel.EarSide = side;
            return noInstrumentViewModel;
        }

        /// <summary>
        /// A request is ignored while a restore path is already shutting down. With a dirty
        /// session, the handler unsubscribes itself, so further requests do not reach it until
        /// ContinueTesting resubscribes. It then cancels the system shutdown and blocks until the
        /// save-on-exit choice completes. With a clean session, it only runs the cleanup action, if
        /// one is set, and blocks on it.
        /// </summary>
        private void OnShutdownRequested()
        {
            if (!_IsShuttingDown)
            {

                if (_SessionProperties.IsSessionDirty())
                {
                    _EventAggregator.GetEvent<ShutDownRequestedEvent>().Unsubscribe(OnShutdownRequested);
                    _SystemStateService.CancelShutDown();
                    _SaveInvoker.HandleSaveOnExit(RestoreAndSave, RestoreAndExit, ContinueTesting, ExitOptions.All).Await();
                }
                else
                {
                    RegionContext.CleanupAction?.Invoke().Await();
                }
            }
        }

        private async Task RestoreAndSave()
        {
            //First restore then save
            await (RegionContext.CleanupAction?.Invoke() ?? Task.CompletedTask);
            // The flag is set only after cleanup has finished. The ShutdownRequested context
            // parameter is added before saving starts.
            _IsShuttingDown = true;
            Context.Parameters.Add("ShutdownRequested", true);
            // Saves to both the database and the instrument. Termination is requested only through
            // the callback handed to BeginSave.
            await _SaveInvoker.BeginSave(SaveOptions.Database | SaveOptions.Instrument, () =>
            {
                return Context.RequestTermination();
            });
        }

        /// <summary>
        /// Runs the same cleanup as RestoreAndSave but skips saving and requests termination
        /// directly.
        /// </summary>
        private async Task RestoreAndExit()
        {
            await (RegionContext.CleanupAction?.Invoke() ?? Task.CompletedTask);
            _IsShuttingDown = true;
            await Context.RequestTermination();
        }

        /// <summary>
        /// Undoes the dirty-session branch of OnShutdownRequested: it resubscribes and clears the
        /// flag, so the next shutdown request prompts again.
        /// </summary>
        private Task ContinueTesting()
        {
            _EventAggregator.GetEvent<ShutDownRequestedEvent>().Subscribe(OnShutdownRequested);
            _IsShuttingDown = false;
            return Task.CompletedTask;
        }

        private void OnOtherSideConnectionLost(EarSide otherSide)
        {
            SetConnectionProgress(otherSide, RuntimeStrings.Disconnected, ProgressStates.Attention);
        }

        /// <summary>
        /// Creates an empty Information tile for the side and stores it in the matching field
        /// before calling SetConnectionProgress, which writes through that field. Reversing that
        /// order would leave the tile blank. A side in LostConnectionSide shows Disconnected with
        /// Attention; any other side shows Connected with its GetProgressState value.
        /// </summary>
        private void AddInteractionContentForSide(EarSide side, IInteractionContentPerSide interactionContentsPerSide)
        {
            var itemsViewModel = this.PresentationFactory.CreateObjectItemsViewModel();
            itemsViewModel.Orientation = ItemOrientation.Horizontal;
            var layout = base.PresentationFactory.CreateLayoutViewModel(LayoutTypes.Information);
            var viewModel = base.PresentationFactory.CreateBindableContentControlViewModel(layout, true);

            if (side == EarSide.Left)
            {
                _ConnectionStateLeft = viewModel;
            }

            if (side == EarSide.Right)
            {
                _ConnectionStateRight = viewModel;
            }

            if (_ConnectionHandler.LostConnectionSide.ContainsSide(side))
            {
                SetConnectionProgress(side, RuntimeStrings.Disconnected, ProgressStates.Attention);
            }
            else
            {
                SetConnectionProgress(side, RuntimeStrings.Connected, GetProgressState(side));
            }

            itemsViewModel.AddContent(viewModel);
            interactionContentsPerSide.Add(side, itemsViewModel);
        }

        /// <summary>
        /// Returns None unless the side has a product. Lost connection is checked before connected,
        /// so a side listed in both gets Attention. A product side in neither list stays None.
        /// </summary>
        private ProgressStates GetProgressState(EarSide side)
        {
            var progresState = ProgressStates.None;
            if (HasProduct(side))
            {
                if (_ConnectionHandler.LostConnectionSide.ContainsSide(side))
                    progresState = ProgressStates.Attention;
                else if (_ConnectionHandler.ConnectedSide.ContainsSide(side))
                    progresState = ProgressStates.Good;
            }

            return progresState;
        }


        /// <summary>
        /// Adds a single horizontal list holding the connection-lost notice under EarSide.Both.
        /// </summary>
        private void AddInteractionContents(IInteractionContentPerSide interactionContentsPerSide)
        {
            var itemsViewModel = this.PresentationFactory.CreateObjectItemsViewModel();
            itemsViewModel.Orientation = ItemOrientation.Horizontal;
            itemsViewModel.AddContent(CreateConnectionLostInformation());
            interactionContentsPerSide.Add(EarSide.Both, itemsViewModel);
        }

        protected IBindableContentControlViewModel<ILayoutContentViewModel<ITextViewModel>> CreateConnectionLostInformation()
        {
            var layoutContentViewModel = base.PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.Information);
            layoutContentViewModel.Title.Text = GetString(RuntimeStrings.ConnectionToHILostMessage);
            layoutContentViewModel.Thumbnail.Content = ProgressStates.Attention;
            return base.PresentationFactory.CreateBindableContentControlViewModel(layoutContentViewModel, true);
        }

        /// <summary>
        /// Removes every existing footer item first, then adds Cancel and Reconnect Devices. Each
        /// item's string key is also passed as the key that DisableAllControls and
        /// EnableAllControls hand to GetFooterItem. Cancel raises ActionPerformed with no
        /// parameters and blocks until it completes.
        /// </summary>
        private void SetUpFooter()
        {
            base.ScreenLayout.FooterViewModel.RemoveAll();
            var cancelFooter = base.PresentationFactory.CreateFooterItem(new DelegateCommand(() => base.Context.RaiseActionPerformed(null).Await()), GetString(RuntimeStrings.Cancel), null, RuntimeStrings.Cancel, "");
            base.ScreenLayout.FooterViewModel.AddFooterItem(cancelFooter, false);
            var reconnectFooter = base.PresentationFactory.CreateFooterItem(new DelegateCommand(() => ReconnectDevicesAsync().Await()), GetString(RuntimeStrings.ReconnectDevices), null, RuntimeStrings.ReconnectDevices, "");
            base.ScreenLayout.FooterViewModel.AddFooterItem(reconnectFooter, false);
        }

        /// <summary>
        /// All exits stay disabled for the whole reconnect. Lost sides first show Reconnecting with
        /// no thumbnail state. After ReconnectAsync returns, both tile sets are redrawn from the
        /// handler's current lost and connected sides, whatever the status. Only on Success does it
        /// raise ActionPerformed with Back set to true and restart connection-loss monitoring
        /// through the context cast to IHITestContext. If any awaited call throws,
        /// EnableAllControls is not reached.
        /// </summary>
        private async Task ReconnectDevicesAsync()
        {
            DisableAllControls();
            this.SetConnectionProgress(_ConnectionHandler.LostConnectionSide, RuntimeStrings.Reconnecting, ProgressStates.None);

            // The continuation resumes on the captured context, so the tile and footer updates
            // that follow run there.
            CommunicationStatusMessage status = await _TestDeviceHandler.ReconnectAsync(true).ConfigureAwait(continueOnCapturedContext: true);

            SetConnectionProgress(_ConnectionHandler.LostConnectionSide, RuntimeStrings.Disconnected, ProgressStates.Attention);
            SetConnectionProgress(_ConnectionHandler.ConnectedSide, RuntimeStrings.Connected, ProgressStates.Good);

            if (status == CommunicationStatusMessage.Success)
            {
                await base.Context.RaiseActionPerformed(new ParameterCollection { { "Back", true } });
                (base.Context as IHITestContext).MonitorConnectionLoss();
            }

            EnableAllControls();
        }

        /// <summary>
        /// EarSide.Both is split into a Left call followed by a Right call. Any other value updates
        /// each side it contains whose tile exists, resolving title as a string key. Example: Both
        /// with Disconnected and Attention gives every existing tile the Disconnected text and the
        /// Attention thumbnail.
        /// </summary>
        private void SetConnectionProgress(EarSide side, string title, ProgressStates progress)
        {
            if (side == EarSide.Both)
            {
                SetConnectionProgress(EarSide.Left, title, progress);
                SetConnectionProgress(EarSide.Right, title, progress);
                return;
            }

            if (side.ContainsSide(EarSide.Left))
            {
                if (_ConnectionStateLeft != null)
                {
                    _ConnectionStateLeft.Content.Title.Text = this.GetString(title);
                    _ConnectionStateLeft.Content.Thumbnail.Content = progress;
                }
            }

            if (side.ContainsSide(EarSide.Right))
            {
                if (_ConnectionStateRight != null)
                {
                    _ConnectionStateRight.Content.Title.Text = this.GetString(title);
                    _ConnectionStateRight.Content.Thumbnail.Content = progress;
                }
            }
        }

        /// <summary>
        /// Blocks region exit, window close and both footer buttons while reconnecting;
        /// EnableAllControls reverses each of these four steps.
        /// </summary>
        private void DisableAllControls()
        {
            RegionContext.CanExitAction?.Invoke(false);
            this._CyvezoWindow.IsCloseEnabled = false;
            this.ScreenLayout.FooterViewModel.GetFooterItem(RuntimeStrings.ReconnectDevices, false).IsEnabled = false;
            this.ScreenLayout.FooterViewModel.GetFooterItem(RuntimeStrings.Cancel, false).IsEnabled = false;
        }

        private void EnableAllControls()
        {
            RegionContext.CanExitAction?.Invoke(true);
            this._CyvezoWindow.IsCloseEnabled = true;
            this.ScreenLayout.FooterViewModel.GetFooterItem(RuntimeStrings.ReconnectDevices, false).IsEnabled = true;
            this.ScreenLayout.FooterViewModel.GetFooterItem(RuntimeStrings.Cancel, false).IsEnabled = true;
        }

        /// <summary>
        /// String-service keys resolved through GetString. Cancel and ReconnectDevices also serve
        /// as the footer item keys.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string Cancel = "8305";
            public const string ReconnectDevices = "8292";
            public const string Disconnected = "8294";
            public const string ConnectionToHILostMessage = "11048";
            public const string Connected = "7723";
            public const string Reconnecting = "8402";
            public const string OK = "2197";
            public const string Caution = "11350";
            public const string UnableToRestore = "11351";
            public const string SettingsRestored = "9776";
            public const string RestorationComplete = "9775";
        }

        #endregion
    }
}
