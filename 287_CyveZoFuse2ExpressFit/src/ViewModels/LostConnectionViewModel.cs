/*
 * Shows a screen reporting that the connection was lost, with one vertical block holding a
 * warning-titled message for both ear sides and two footer buttons. InitializeAsync waits for the
 * base class to initialize and then rebuilds the footer with Reconnect and Cancel. Reconnect
 * disables both buttons and raises an action on the state machine context with a "Reconnect" flag
 * set to true. Cancel goes through OnExit, which requests termination of the context.
 */
namespace CyveZo.Fuse2.ExpressFit.ViewModels
{
    using global::Prism.Commands;
    using CyveZo.Fuse3.Presentation.Interfaces;
    using CyveZo.Fuse2.StatemachinePresentation;
    using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
    using CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces;
    using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
    using CyveZo.Fuse3.Component;
    using CyveZo.Fuse3.Component.Interfaces;
    using CyveZo.Fuse3.Dialogs.Interfaces;
    using CyveZo.Fuse2.StringService.Interfaces;
    using StateMachineCore;
    using System;
    using System.Threading.Tasks;
    using XPlatform.Common;
    using CyveZo.Fuse3.Domain.Interfaces;
    using CyveZo.Fuse3.Bindable.Interfaces;
    using CyveZo.Fuse3.Theme;

    public class LostConnectionViewModel : ExpressFitBaseViewModel, ILostConnectionViewModel
    {
        #region Fields

        /// <summary>
        /// Keeps the same connection handler that the constructor also passes to the base class.
        /// </summary>
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;

        #endregion Fields

        #region Constructors

        public LostConnectionViewModel(
            IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            IStateMachineScreenLayout fullscreenLayout,
            IInstrumentSideContentProvider sideContentProvider,
            IStatemachinePresentationFactory presentationFactory,
            IFittingAPIConnectionHandler connectionHandler)
            : base(stringService, cyvezoDialogService, fullscreenLayout, sideContentProvider, presentationFactory, connectionHandler)
        {
            _ConnectionHandler = connectionHandler;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Footer setup runs only after base initialization has finished, so SetupFooterItems'
        /// RemoveAll also clears any footer items that were added before it.
        /// </summary>
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            this.SetupFooterItems();
        }

        /// <summary>
        /// Numeric keys that GetString resolves into display text. The Reconnect and Cancel keys
        /// are also passed to CreateFooterItem as item identifiers, and OnReconnectRequested uses
        /// them to look the buttons up again.
        /// </summary>
        private static class RuntimeStrings
        {
            #region Constants

            public const string ConnectionLost = "7818";
            public const string Disconnected = "7724";
            public const string DisconnectedMessage = "11048";
            public const string LeftInstrument = "3761";
            public const string RightInstrument = "3760";
            public const string Reconnect = "8292";
            public const string Replace = "5349";
            public const string Exit = "2937";
            public const string Simulate = "7716";
            public const string Cancel = "2190";

            #endregion Constants
        }
        protected override ObjectName GetHeaderTitle()
        {
            return this.GetString(RuntimeStrings.ConnectionLost);
        }

        /// <summary>
        /// Builds a single vertical container and registers it under EarSide.Both, so the same
        /// message is shown whichever side is concerned. No asynchronous work is done, so it
        /// returns an already completed task.
        /// </summary>
        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            var itemsViewModel = this.PresentationFactory.CreateObjectItemsViewModel();
            itemsViewModel.Orientation = ItemOrientation.Vertical;
            this.AddInteractionContents(itemsViewModel);
            interactionContentsPerSide.Add(EarSide.Both, itemsViewModel);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Exiting ends the state machine flow instead of reporting an action. The Cancel footer
        /// button calls this method.
        /// </summary>
        protected override Task OnExit()
        {
            return this.Context.RequestTermination();
        }

        /// <summary>
        /// When the container is null, nothing is added. Otherwise a title layout with a warning
        /// thumbnail is built, the information text is nested as its content, and the whole is
        /// wrapped in a bindable content control before it is added.
        /// </summary>
        private void AddInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel != null)
            {
                var textContentViewModel = this.PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.Title);
                textContentViewModel.Title.Text = this.GetString(RuntimeStrings.Disconnected);
                textContentViewModel.Thumbnail.Content = ProgressStates.Warning;

                var itemViewModel = this.PresentationFactory.CreateTextViewModel(LayoutTypes.Information);
                itemViewModel.Text = this.GetString(RuntimeStrings.DisconnectedMessage);
                textContentViewModel.Content = itemViewModel;

                var contents = this.PresentationFactory.CreateBindableContentControlViewModel(textContentViewModel);
                itemsViewModel.AddContent(contents);
            }
        }
        /// <summary>
        /// Clears every existing footer item before adding the two buttons. Each DelegateCommand
        /// runs its async handler through Await() inside a synchronous delegate.
        /// </summary>
        private void SetupFooterItems()
        {
            this.ScreenLayout.FooterViewModel.RemoveAll();

            var reconnectItem = this.PresentationFactory.CreateFooterItem(new DelegateCommand(() => { this.OnReconnectRequested().Await(); }),
                this.GetString(RuntimeStrings.Reconnect), null, RuntimeStrings.Reconnect, String.Empty, FooterButtonType.Default);
            var cancelItem = this.PresentationFactory.CreateFooterItem(new DelegateCommand(() => { this.OnExit().Await(); }),
                this.GetString(RuntimeStrings.Cancel), null, RuntimeStrings.Cancel, String.Empty, FooterButtonType.Default);

            this.ScreenLayout.FooterViewModel.AddFooterItems(false, reconnectItem, cancelItem);
        }

        /// <summary>
        /// Both buttons are disabled before the action is raised, so neither can be pressed again
        /// while the state machine handles the request. Nothing in this class enables them again.
        /// </summary>
        private Task OnReconnectRequested()
        {
            this.ScreenLayout.FooterViewModel.GetFooterItem(RuntimeStrings.Reconnect, false).IsEnabled = false;
            this.ScreenLayout.FooterViewModel.GetFooterItem(RuntimeStrings.Cancel, false).IsEnabled = false;
            return this.Context.RaiseActionPerformed(new ParameterCollection { { "Reconnect", true } });
        }

        #endregion Methods
    }
}
