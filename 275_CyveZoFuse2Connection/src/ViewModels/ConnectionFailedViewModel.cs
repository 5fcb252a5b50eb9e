/*
 * Shows the connection-failed screen and decides how the flow continues. InitializeAsync
 * disconnects ConcernedSide as soon as base initialization is done. The error content and footer
 * depend on whether the session handler reports a TA session. In a session the screen shows
 * live-assist text and has no Try Again button. Outside a session it shows reboot guidance plus a
 * Try Again button that raises RetryRequested. Continue and Exit share one path: they simulate
 * device information for ConcernedSide and raise Simulate.
 */
using CyveZo.Fuse2.Connection.Common;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.Connection;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class ConnectionFailedViewModel : ConnectionBaseViewModel, IConnectionFailedViewModel
    {
        private readonly IFittingAPISimulationHandler _SimulationHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IComponentFactory _ComponentFactory;
        private readonly IEventAggregator _EventAggregator;
        private readonly ICyveZoLogger _Logger;

        public ConnectionFailedViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, IStateMachineScreenLayout screenLayout,
            IInstrumentSideContentProvider sideContentProvider, ISystemStateService systemStateService, IStatemachinePresentationFactory presentationFactory, IFittingAPISessionPropertiesHandler sessionHandler,
            IFittingAPISimulationHandler simulationHandler, IEventAggregator eventAggregator, IFittingAPIConnectionHandler connectionHandler, IComponentFactory componentFactory, ICyveZoLogger logger) : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, systemStateService)
        {
            _ComponentFactory = componentFactory;
            _SessionHandler = sessionHandler;
            _ConnectionHandler = connectionHandler;
            _EventAggregator = eventAggregator;
            _Logger = logger;
            _SimulationHandler = simulationHandler;
        }

        public override async Task InitializeAsync()
        {
            await base.InitializeAsync().ConfigureAwait(false);
            // Disconnects the concerned side so any connection left from the failed attempt is
            // dropped before the user chooses retry or simulation.
            await _ConnectionHandler.DisconnectAsync(base.ConcernedSide).ConfigureAwait(false);
        }

        protected override string GetConcernedSideParameter()
        {
            return ConnectionParameter.ConnectSide;
        }

        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            if (interactionContentsPerSide is not null)
            {
                var errorItemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
                errorItemsViewModel.Orientation = ItemOrientation.Vertical;

                AddInteractionContents(errorItemsViewModel);
                interactionContentsPerSide.Add(EarSide.Both, errorItemsViewModel);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Used for both Continue and Exit, so either button moves on into simulation rather than
        /// leaving the flow without it.
        /// </summary>
        protected override Task OnContinue()
        {
            CyveZoLogger.Instance.Log($"Workflow:: Continue from Connection failed screen", Category.Info);
            // A null session handler counts as not in session, so the remote-channel failure event
            // is published only during a TA session.
            if (_SessionHandler?.IsTAInSession ?? false)
            {
                _EventAggregator?.GetEvent<RemoteChannelStatusChangedEvent>().Publish(RemoteChannelStatus.Failed);
            }

            // Simulated device information is created for ConcernedSide before the mismatch state
            // is set, and only then is Simulate raised for the next step.
            _SimulationHandler.SimulateDeviceInformation(ConcernedSide);
            _SessionHandler.SetActiveProductsStateForSessionMisMatch(ConcernedSide);
            ParameterCollection parameterCollection = new()
            {
                {ConnectionParameter.Simulate, true }
            };
            return Context.RaiseActionPerformed(parameterCollection);
        }

        protected override Task OnExit()
        {
            return OnContinue();
        }

        /// <summary>
        /// Starts from the base footer items. Outside a TA session, Try Again is inserted at index
        /// 0 so it comes before the inherited buttons.
        /// </summary>
        protected override IList<IBindableUIElementViewModel> GetFooterItems()
        {
            var footerItems = base.GetFooterItems();
            var inSession = _SessionHandler.IsTAInSession;
            if (!inSession)
            {
                var footerTryAgainButton = PresentationFactory.CreateFooterItem(new DelegateCommand(() => OnTryAgainRequested().Await()), GetString(RuntimeStrings.TryAgain));
                footerItems.Insert(0, footerTryAgainButton);
            }

            return footerItems;
        }

        /// <summary>
        /// An empty list so that this screen shows no secondary items.
        /// </summary>
        protected override IList<IBindableUIElementViewModel> GeSecondaryItems()
        {
            return Enumerable.Empty<IBindableUIElementViewModel>().ToList();
        }

        /// <summary>
        /// Raises only RetryRequested and leaves it to the context's handling of that action to go
        /// back to connecting.
        /// </summary>
        private Task OnTryAgainRequested()
        {
            CyveZoLogger.Instance.Log($"Workflow:: Try again on Connection failed screen", Category.Info);
            return Context.RaiseActionPerformed(new() { { ConnectionParameter.RetryRequested, true } });
        }

        private void AddInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel is not null)
            {
                var layoutPart = PresentationFactory.CreateLayoutContentViewModel<IItemsViewModel<ITextViewModel>>(LayoutTypes.Footnote);
                layoutPart.Title.Text = GetString(RuntimeStrings.Title);
                layoutPart.Title.AutomationId = ConnectionAutomationIds.ConnectHIErrorTitle;
                layoutPart.Thumbnail.Content = ProgressStates.Error;
                layoutPart.Content = _ComponentFactory.CreateItemsViewModel<ITextViewModel>();
                layoutPart.Content.Spacing = Fuse3.Material.MaterialAllSizes.Size012;

                ITextViewModel connectionHICredentialsMessage = PresentationFactory.CreateTextViewModel();
                connectionHICredentialsMessage.AutomationId = ConnectionAutomationIds.ConnectHIErrorMessage;
                ObjectName connectionHICredentialsMessageText = GetString(RuntimeStrings.SupportingText);
                // In a TA session, GetString receives the supporting text with a newline and the
                // live-assist text as arguments. Otherwise only the reboot text is added.
                if (_SessionHandler?.IsTAInSession ?? false)
                {
                    connectionHICredentialsMessage.Text = this.StringService.GetString(connectionHICredentialsMessageText, System.Environment.NewLine, GetString(RuntimeStrings.LiveAssistSupportingText));
                    layoutPart.Content.AddContent(connectionHICredentialsMessage);
                }
                else
                {
                    var rebootDevicesText = PresentationFactory.CreateTextViewModel();
                    ObjectName rebootDevicesMessageText = GetString(RuntimeStrings.RebootDevicesText);
                    rebootDevicesText.Text = rebootDevicesMessageText;
                    layoutPart.Content.AddContent(rebootDevicesText);
                }

                var item = PresentationFactory.CreateBindableContentControlViewModel(layoutPart);
                itemsViewModel.AddContent(item);
            }
        }

        #region RuntimeString
        /// <summary>
        /// String keys resolved through GetString; TryAgain uses the same key as the
        /// wireless-device error screen.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string Title = "4158";
            public const string SupportingText = "2172";
            public const string LiveAssistSupportingText = "10464";
            public const string RebootDevicesText = "11047";
            public const string TryAgain = "7610";
        }
        #endregion
    }
}
