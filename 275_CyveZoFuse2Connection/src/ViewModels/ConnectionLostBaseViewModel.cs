/*
 * Base for connection-lost screens that, in a binaural session, take over connection-loss handling
 * from the shared connection monitor. After base initialization it checks the session. If the
 * session is binaural, it stops the monitor's loss monitoring and subscribes the subclass's
 * OnOtherSideConnectionLost to ConnectionLostEvent. Dispose undoes this by restarting monitoring
 * and unsubscribing. Subclasses supply only the reaction to the other side's loss; the header
 * title and the side parameter name are fixed here.
 */
using Prism.Events;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    public abstract class ConnectionLostBaseViewModel : ConnectionBaseViewModel, IConnectionLostViewModel
    {
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IConnectionMonitor _ConnectionMonitor;
        private readonly IEventAggregator _EventAggregator;

        protected ConnectionLostBaseViewModel(IStringServiceManager stringService,
                                              ICyveZoDialogService cyvezoDialogService,
                                              IStateMachineScreenLayout screenLayout,
                                              ISideContentProvider sideContentProvider,
                                              IStatemachinePresentationFactory presentationFactory,
                                              IFittingAPISessionPropertiesHandler sessionPropertiesHandler,
                                              IConnectionMonitor connectionMonitor,
                                              IEventAggregator eventAggregator,
                                              ISystemStateService systemStateService) : base(stringService,
                                                                                       cyvezoDialogService,
                                                                                       screenLayout,
                                                                                       sideContentProvider,
                                                                                       presentationFactory,
                                                                                       systemStateService)
        {
            _SessionHandler = sessionPropertiesHandler;
            _ConnectionMonitor = connectionMonitor;
            _EventAggregator = eventAggregator;
        }

        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            // Must run after base initialization, so the subscription only exists once the screen
            // is set up.
            InterceptConnectionLostEventForBinauralSession();
        }

        /// <summary>
        /// The header shows the localized string registered under RuntimeStrings.ConnectionLost.
        /// </summary>
        protected override ObjectName GetHeaderTitle() => GetString(RuntimeStrings.ConnectionLost);
        /// <summary>
        /// The parameter name for the side whose connection was lost, handed to the base class.
        /// </summary>
        protected override string GetConcernedSideParameter() => "LostConnectionSide";

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The check uses the monitor's shared state, not whether this instance subscribed. If
            // anything else stopped monitoring, this instance still restarts it and unsubscribes,
            // even if it never subscribed.
            if (!_ConnectionMonitor.IsMonitoringConnectionLoss)
            {
                _ConnectionMonitor.MonitorConnectionLoss();
                // In Prism events, unsubscribing a handler that was never subscribed does nothing,
                // so this is harmless for an instance that did not subscribe.
                _EventAggregator.GetEvent<ConnectionLostEvent>().Unsubscribe(OnOtherSideConnectionLost);
            }
        }

        private void InterceptConnectionLostEventForBinauralSession()
        {
            if (_SessionHandler.IsBinaural)
            {
                // Monitoring stays paused while this screen is alive and is resumed in Dispose.
                _ConnectionMonitor.StopMonitoringConnectionLoss();
                _EventAggregator.GetEvent<ConnectionLostEvent>().Subscribe(OnOtherSideConnectionLost);
            }
        }

        /// <summary>
        /// Receives the side carried by ConnectionLostEvent. It is subscribed only in binaural
        /// sessions and only until Dispose.
        /// </summary>
        protected abstract void OnOtherSideConnectionLost(EarSide otherSide);

        private static class RuntimeStrings
        {
            public const string ConnectionLost = "7818";
        }
    }
}
