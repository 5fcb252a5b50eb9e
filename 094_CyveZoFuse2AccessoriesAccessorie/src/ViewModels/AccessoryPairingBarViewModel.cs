/*
 * Backs a bar with two pairing commands, one for BLE accessories and one for legacy accessories.
 * Both commands are enabled only while the session reports an active connection. That connection
 * flag is read once at construction and read again whenever a fitting-type or connection-status
 * event arrives. The BLE command also requires a modifiable session, a product that supports the
 * new BLE path, and accessories that are not defeatured. Neither command opens anything itself:
 * each invokes the matching delegate on the region context, or falls back to a completed task when
 * there is no context or delegate.
 */
using System.Windows.Input;
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Commands;
using Prism.Events;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.StringService.Interfaces;
using System.Threading.Tasks;
using CyveZo.Fuse2.Accessories.Accessories.Models;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;

namespace CyveZo.Fuse2.Accessories.Accessories.ViewModels
{
	public class AccessoryPairingBarViewModel : BaseViewModel, IRegionContextAware<AccessoriesContext>
	{
		#region ~~~~~~~~~~~~~~ Fields
		private readonly ICyveZoLogger _Logger;

		private readonly IEventAggregator _EventAggregator;

		private readonly IFittingAPISessionPropertiesHandler _SessionHandler;

		private readonly IConfigMan _ConfigMan;

		private static class StringIDs
		{
			public const string PairBLEAccessory = "10936";
			public const string PairLegacyAccessory = "10946";
			public const string PairAccessories = "9557";
		}

		/// <summary>
		/// Supplied from outside through RegionContext; it carries the popup-opening delegates that
		/// the two commands invoke.
		/// </summary>
		private AccessoriesContext? _RegionContext;
		private bool _IsConnectedActive;
		/// <summary>
		/// True when the session product lacks new BLE support and the configuration also lacks
		/// mix-in streaming support across families. It is computed once in Initialize and no event
		/// refreshes it.
		/// </summary>
		private bool _MixInStreamingNotSupportedInFamilies;
		#endregion

		#region ~~~~~~~~~~~~~~ Properties
		public ICommand OpenBLEAccessoriesPopup { get; }
		public ICommand OpenLegacyAccessoriesPopup { get; }
		public AccessoriesContext? RegionContext { get => _RegionContext; set => SetProperty(ref _RegionContext, value); }
		
		public bool IsConnectedActive
		{
			get => _IsConnectedActive;
			set => SetProperty(ref _IsConnectedActive, value);
		}

		public bool MixInStreamingNotSupportedInFamilies
		{
			get => _MixInStreamingNotSupportedInFamilies;
			set => SetProperty(ref _MixInStreamingNotSupportedInFamilies, value);
		}

		#endregion

		#region ~~~~~~~~~~~~~~ ViewModel Life Cycle
		public AccessoryPairingBarViewModel(IEventAggregator eventAggregator, 
			ICyveZoLogger logger, 
			ICyveZoDialogService cyvezoDialogService,
			IStringServiceManager stringServiceManager,
			CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces.IFittingAPIConnectionHandler connectionHandler,
			IFittingAPISessionPropertiesHandler sessionHandler,
			IConfigMan configMan) : base(stringServiceManager, cyvezoDialogService)
		{
			_Logger = logger;
			_EventAggregator = eventAggregator;
			_SessionHandler = sessionHandler;
			_ConfigMan = configMan;

			// ObservesProperty makes each command re-query its CanExecute whenever
			// IsConnectedActive raises a change notification, so the event handlers only need to
			// update that property.
			OpenLegacyAccessoriesPopup = new DelegateCommand(() => OnOpenLegacyAccessoriesPopup().Await(),
				CanOpenLegacyAccessoriesPopup).ObservesProperty(() => IsConnectedActive);

			OpenBLEAccessoriesPopup = new DelegateCommand(() => OnOpenBLEAccessoriesPopup().Await(),
				CanOpenBLEAccessoriesPopup).ObservesProperty(() => IsConnectedActive);

			// Reading the state before subscribing lets the buttons start out correct even if no
			// event ever fires.
			UpdateIsConnected();
			SubscribeToEvents();
		}

		public override void Initialize()
		{
			base.Initialize();
			AddStrings(typeof(StringIDs));
			MixInStreamingNotSupportedInFamilies = !(AccessoriesHelper.IsSessionProductSupportsNewBLE(_SessionHandler) ||
				AccessoriesHelper.IsMixInStreamingSupportedInFamilies(_ConfigMan));
		}

		public override void Dispose()
		{
			// Unsubscribing first means the aggregator keeps no delegates pointing at this view
			// model after disposal.
			UnsubscribeFromEvents();
			base.Dispose();
		}

		#endregion

		#region ~~~~~~~~~~~~~~ API not part of Lifecycle
		private void SubscribeToEvents()
		{
			if (_EventAggregator != null)
			{
				_EventAggregator.GetEvent<FittingTypeChangedEvent>().Subscribe(OnFittingTypeChangedEven);
				_EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(OnConnectionStatusChanged);
			}
		}

		private void OnFittingTypeChangedEven(EventArgs<FittingTypes, FittingTypes> args)
		{
			UpdateIsConnected();
		}

		private void OnConnectionStatusChanged(EarSide obj)
		{
			UpdateIsConnected();
		}

		/// <summary>
		/// Both event handlers ignore their payload and call this method, which re-reads the state
		/// from the session.
		/// </summary>
		private void UpdateIsConnected()
		{
			IsConnectedActive = AccessoriesHelper.IsConnectedActiveSession(_SessionHandler);
		}

		private void UnsubscribeFromEvents()
		{
			if (_EventAggregator != null)
			{
				_EventAggregator.GetEvent<FittingTypeChangedEvent>().Unsubscribe(OnFittingTypeChangedEven);
				_EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(OnConnectionStatusChanged);
			}
		}

		/// <summary>
		/// Only IsConnectedActive is observed. A change in session modifiability, BLE support or
		/// defeaturing re-evaluates this check only on the next IsConnectedActive change.
		/// </summary>
		private bool CanOpenBLEAccessoriesPopup()
		{
			return _SessionHandler.CanModifySession &&
				AccessoriesHelper.IsSessionProductSupportsNewBLE(_SessionHandler) &&
				IsConnectedActive &&
				!AccessoriesHelper.AreAccessoriesDefeatured(_SessionHandler);
		}

		private bool CanOpenLegacyAccessoriesPopup()
		{
			return IsConnectedActive;
		}

		private Task OnOpenLegacyAccessoriesPopup()
		{
			// With no region context or no delegate, the null-conditional chain yields a completed
			// task, so executing the command does nothing.
			return RegionContext?.RequestOpenLegacyPairingPopup?.Invoke() ?? Task.CompletedTask;
		}

		private Task OnOpenBLEAccessoriesPopup()
		{
			return RegionContext?.RequestOpenBLEPairingPopup?.Invoke() ?? Task.CompletedTask;
		}
		#endregion
	}
}
