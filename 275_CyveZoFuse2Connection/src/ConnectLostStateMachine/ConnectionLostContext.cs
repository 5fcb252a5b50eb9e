/*
 * Drives the connection-lost flow from start to end. InitiateConnectionLoss stops receiver-loss
 * monitoring, pauses view-model updates, seeds the shared parameters and enters
 * InitiateConnectionLostSuperState. RequestTermination is called by LostConnectionState when the
 * user goes back; it settles the session and resumes monitoring. The states of this flow read and
 * write the same Context.Parameters collection, so keys added here and in the states are visible
 * to all of them.
 */
using System.Threading.Tasks;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Analytics.Interfaces;

namespace CyveZo.Fuse2.Connection.ConnectLostStateMachine
{
	public class ConnectionLostContext : FuseContext, IConnectionLostContext
	{
		/// <summary>
		/// Fewest audiogram points a side needs to keep its fitting; it is passed to
		/// GetMissingAudiogramMinimumPointsSide when the flow terminates.
		/// </summary>
		private const int Minimum_Audiogram_Points = 2;

		private readonly IFittingAPIConnectionValidation _ConnectionValidator;
		private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
		private readonly IFittingAPIConnectionHandler _ConnectionHandler;
		private readonly IReceiverConnectionMonitor _ReceiverConnectionMonitor;
		private readonly Prism.Regions.IRegionManager _RegionManager;
		private readonly ISystemStateService _SystemStateService;
		private readonly Prism.Events.IEventAggregator _EventAggregator;

		public ConnectionLostContext(ICyveZoLogger logger, IAnalyticsLogger analyticsLogger,
			IFittingAPIConnectionValidation connectionValidator,
			IFittingAPISessionPropertiesHandler sessionHandler,
			IFittingAPIConnectionHandler connectionHandler,
			Prism.Regions.IRegionManager regionManager, ISystemStateService systemStateService,
			IReceiverConnectionMonitor receiverConnectionMonitor, Prism.Events.IEventAggregator eventAggregator)
			: base(logger, analyticsLogger)
		{
			_ConnectionValidator = connectionValidator;
			_ConnectionHandler = connectionHandler;
			_SessionHandler = sessionHandler;
			_ReceiverConnectionMonitor = receiverConnectionMonitor;
			_RegionManager = regionManager;
			_SystemStateService = systemStateService;
			_EventAggregator = eventAggregator;
		}

		public Task InitiateConnectionLoss()
		{
			Initialize();
			// Monitoring stays off for the whole flow and is switched back on in
			// RequestTermination through MonitorReceiverConnectionLoss.
			_ReceiverConnectionMonitor.StopMonitoringReceiverConnectionLoss();
			_SystemStateService.SetExitOptions(ExitOptions.Ribbon | ExitOptions.SystemTop);
			// Stored under the key MainRegionName so that the states can read it through
			// Context.Parameters.
			Parameters.Add("MainRegionName", "MainConnectionContent");
			// Publishes true on PauseViewModelUpdatesEvent while the flow runs;
			// ConnectionTerminatedEvent is published at the end of RequestTermination.
			_EventAggregator.GetEvent<PauseViewModelUpdatesEvent>().Publish(true);

			var transition = new Transition(1)
			{
				State = typeof(States.InitiateConnectionLostSuperState),
				TrailLog = "Begin Connection Lost flow"
			};
			return TransitionToState(transition);
		}

		/// <summary>
		/// Runs base termination first and then chooses where the user lands. With any audiogram,
		/// an incomplete side is cleared and the result depends on whether a valid fitted product
		/// remains. Without any audiogram, the in-situ preparation views are shown.
		/// </summary>
		public override async Task RequestTermination()
		{
			await base.RequestTermination();
			if (_SessionHandler.HasAnyAudiogram)
			{
				// Clearing comes before HasValidFittedProduct so that the check sees the session
				// after the incomplete side's fitting is removed.
				await ClearSessionForInvalidAudiogramSide();
				if (!_SessionHandler.HasValidFittedProduct())
				{
					await _SystemStateService.RequestLaunchPad();
				}
				else
				{
					await _SystemStateService.ActivateFittingSession();
				}
			}
			else
			{
				_RegionManager.NavigateTo("InSituMainPreparationView")
					.In("ShellContent")
					.ThenTo("InSituPrepInstrumentView")
					.In("PreparationRegion");
			}

			// These steps run in both branches after navigation; SynchronizeWithDevice is awaited
			// before receivers are verified and the termination event is published.
			_ReceiverConnectionMonitor.MonitorReceiverConnectionLoss();
			await _SessionHandler.SynchronizeWithDevice();
			_ConnectionHandler.VerifyReceiversAfterReconnect();
			_EventAggregator.GetEvent<ConnectionTerminatedEvent>().Publish();
		}

		/// <summary>
		/// Returns an already completed task when no side is short of points. For example, if only
		/// the left audiogram has fewer than 2 points, invalidSide is Left and only that side's
		/// fitting is removed.
		/// </summary>
		private Task ClearSessionForInvalidAudiogramSide()
		{
			Task clearSessionTask = Task.CompletedTask;
			var invalidSide = _ConnectionValidator.GetMissingAudiogramMinimumPointsSide(Minimum_Audiogram_Points);
			if (invalidSide != EarSide.None)
			{
				clearSessionTask = _SessionHandler.RemoveFittingForSideAsync(invalidSide, true, true, true);
			}

			return clearSessionTask;
		}
	}
}
