using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Accessories.Accessories.Models;
using CyveZo.Fuse2.Accessories.Accessories.Support;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using Prism.Events;

namespace CyveZo.Fuse2.Accessories.Accessories.ViewModels
{
	/// <summary>
	/// Builds the accessory features strip for the current session. It rebuilds the strip on
	/// product, fitting, session and transmitter-side events, and keeps the region's current item
	/// on a listed entry.
	/// </summary>
	public class AccessoryFeaturesStripViewModel : BaseViewModel
	{
		/// <summary>
		/// Accessory types grouped under the device-to-device streaming tab.
		/// </summary>
		private static readonly List<FuseAccessoryType> _BtbTypeAccessories = new List<FuseAccessoryType>
		{
			FuseAccessoryType.BTB
		};
		/// <summary>
		/// Accessory types grouped under the multi, mini and micro microphones tab.
		/// </summary>
		private static readonly List<FuseAccessoryType> _MicrophoneTypeAccessories = new List<FuseAccessoryType>
		{
			FuseAccessoryType.SpouseMicrophone,
			FuseAccessoryType.SpouseMicrophone2,
			FuseAccessoryType.SpouseMicrophone2Pro,
			FuseAccessoryType.SpouseMicrophone2Micro
		};
		/// <summary>
		/// This lock is static, so every instance of this view model synchronizes its collection on
		/// the same object.
		/// </summary>
		private static object _AccessoryFeaturesDisplayItemsLock = new object();

		private readonly ICyveZoLogger _Logger;
		private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
		private readonly IFittingAPICrosBiCrosHandler _CrosHandler;
		private readonly IEventAggregator _EventAggregator;

		private AccessoriesContext _RegionContext;
		private ObservableCollection<NavigationItem> _AccessoryFeaturesDisplayItems;

		/// <summary>
		/// Context of the accessories region
		/// </summary>
		public AccessoriesContext RegionContext
		{
			get { return _RegionContext; }
			set { SetProperty(ref _RegionContext, value); }
		}

		/// <summary>
		/// List to hold the feature models
		/// </summary>
		public ObservableCollection<NavigationItem> AccessoryFeaturesDisplayItems
		{
			get
			{
				if (_AccessoryFeaturesDisplayItems == null)
				{
					_AccessoryFeaturesDisplayItems = new ObservableCollection<NavigationItem>();
					// The collection is filled from event handlers that may run off the UI thread.
					// Registering it with WPF's collection synchronization lets the bound view
					// read it under the shared lock instead of throwing on cross-thread changes.
					BindingOperations.EnableCollectionSynchronization(AccessoryFeaturesDisplayItems, _AccessoryFeaturesDisplayItemsLock);
				}

				return _AccessoryFeaturesDisplayItems;
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="logger"></param>
		/// <param name="cyvezoDialogService"></param>
		/// <param name="stringServiceManager"></param>
		/// <param name="sessionHandler"></param>
		/// <param name="crosHandler"></param>
		/// <param name="accessoriesHandler"></param>
		/// <param name="eventAggregator"></param>
		public AccessoryFeaturesStripViewModel(ICyveZoLogger logger,
			ICyveZoDialogService cyvezoDialogService,
			IStringServiceManager stringServiceManager,
			IFittingAPISessionPropertiesHandler sessionHandler,
			IFittingAPICrosBiCrosHandler crosHandler,
			IFittingAPIAccessoriesHandler accessoriesHandler,
			IEventAggregator eventAggregator = null) : base(stringServiceManager, cyvezoDialogService)
		{
			_SessionHandler = sessionHandler;
			_CrosHandler = crosHandler;
			_EventAggregator = eventAggregator;
			_Logger = logger;
		}


		#region Initialize and Dispose

		/// <summary>
		/// Initializes
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();

			// The strings must be registered before the first build, because each entry's header
			// is looked up through GetString.
			AddStrings(typeof(StringIDs));

			// Subscriptions are made before the first build, so events raised later trigger a
			// rebuild.
			SubscribeToEvents();
			
			BuildFeatureDisplayItems();
		}

		/// <summary>
		/// Dispose IBaseViewModel
		/// </summary>
		public override void Dispose()
		{
			// Unsubscribing first stops late events from rebuilding the strip after the context
			// has been cleared.
			UnsubscribeFromEvents();
			// Clearing the context makes any later navigation action do nothing.
			RegionContext = null;
			base.Dispose();
		}

		/// <summary>
		/// Event subscription.
		/// </summary>
		private void SubscribeToEvents()
		{
			// Without an event aggregator the strip is built once in Initialize and never
			// refreshed.
			if (_EventAggregator != null)
			{
				_EventAggregator.GetEvent<ProductClearedEvent>().Subscribe(OnProductActivatedOrCleared);
				_EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Subscribe(OnInstrumentReadCompleted);

				//Refresh the accessory feature strip when
				// - the system or a user instigates a fitting type change
				// - if one or both sides are ready following reading
				// - when the top of house presenter HA has loaded
				// - after an initial fit
				// - following a fresh (no recovery attempt)
				// - following a recovery
				// - after a program has been fitted - in case the mic mode has changed
				// - when a product has been cleared - in case previously selected feature is no longer valid

				_EventAggregator.GetEvent<HostLoadCompletedEvent>().Subscribe(OnHostLoadCompleted);
				_EventAggregator.GetEvent<InitialFitCompletedEvent>().Subscribe(OnInitialFitCompleted);
				_EventAggregator.GetEvent<ProductActivatedEvent>().Subscribe(OnProductActivatedEvent);
				_EventAggregator.GetEvent<DomainDataLoadingEventCompleted>().Subscribe(OnDomainDataLoadingCompletedEvent);
				_EventAggregator.GetEvent<ProductActivatedEvent>().Subscribe(OnProductActivated);
				_EventAggregator.GetEvent<ProgramFittedEvent>().Subscribe(OnProgramFitted);
				_EventAggregator.GetEvent<ProductClearedEvent>().Subscribe(OnProductCleared);
				_EventAggregator.GetEvent<FittingTypeChangedEvent>().Subscribe(OnFittingTypeChanged);
				_EventAggregator.GetEvent<TxSideChangedEvent>().Subscribe(OnTxSideChanged);
			}
		}

		/// <summary>
		/// Removes subscriptions from messages
		/// </summary>
		private void UnsubscribeFromEvents()
		{
			if (_EventAggregator != null)
			{
				_EventAggregator.GetEvent<ProductClearedEvent>().Unsubscribe(OnProductActivatedOrCleared);
				_EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Unsubscribe(OnInstrumentReadCompleted);

				//Refresh the accessory feature strip when
				// - the system or a user instigates a fitting type change
				// - if one or both sides are ready following reading
				// - when the top of house presenter HA has loaded
				// - after an initial fit
				// - following a fresh (no recovery attempt)
				// - following a recovery
				// - after a program has been fitted - in case the mic mode has changed
				// - when a product has been cleared - in case previously selected feature is no longer valid

				_EventAggregator.GetEvent<HostLoadCompletedEvent>().Unsubscribe(OnHostLoadCompleted);
				_EventAggregator.GetEvent<InitialFitCompletedEvent>().Unsubscribe(OnInitialFitCompleted);
				_EventAggregator.GetEvent<ProductActivatedEvent>().Unsubscribe(OnProductActivatedEvent);
				_EventAggregator.GetEvent<DomainDataLoadingEventCompleted>().Unsubscribe(OnDomainDataLoadingCompletedEvent);
				_EventAggregator.GetEvent<ProductActivatedEvent>().Unsubscribe(OnProductActivated);
				_EventAggregator.GetEvent<ProgramFittedEvent>().Unsubscribe(OnProgramFitted);
				_EventAggregator.GetEvent<ProductClearedEvent>().Unsubscribe(OnProductCleared);
				_EventAggregator.GetEvent<FittingTypeChangedEvent>().Unsubscribe(OnFittingTypeChanged);
				_EventAggregator.GetEvent<TxSideChangedEvent>().Unsubscribe(OnTxSideChanged);
			}
		}

		private bool IsCrosSessionWithSASOtherSide()
		{
			// True only when a CROS session also has at least one accessory of type Sas.
			return IsCrosSession() && _SessionHandler.Accessories.Any(f => f.Type == FuseAccessoryType.SAS); ;
		}

		private bool IsCrosSessionWithBTBOtherSide(FuseAccessoryType faType)
		{
			return IsCrosSession() && _SessionHandler.Accessories.Any(f => _BtbTypeAccessories.Contains(faType));
		}

		private bool IsCrosSession()
		{
			// A session counts as CROS whenever a transmitter side is set, meaning any side other
			// than NONE.
			return _SessionHandler.GetCrosTxSide() != XPlatform.Common.EarSide.None;
		}
		#endregion

		private void BuildFeatureDisplayItems()
		{
			// Each rebuild starts from an empty list. Without this, every event would append
			// duplicate entries.
			AccessoryFeaturesDisplayItems?.Clear();

			//SA-81412 Do not surface accessory featuers in SSP
			if (_SessionHandler.Accessories != null)
			{
				bool sessionSupportsAccessories = AccessoriesHelper.AreSessionProductsSupportAccessories(_SessionHandler);
				bool isCrosWithForcedTxSide = _CrosHandler.IsCrosWithForcedTxSide();
				// A CROS fitting with a forced transmitter side shows accessory entries even when
				// the session products do not report accessory support.
				if (sessionSupportsAccessories || isCrosWithForcedTxSide)
				{
                    // Streamer accessories count when they are valid. They also count when this is
                    // a CROS session with an Sas accessory on the other side.
                    IEnumerable<FuseAccessory> streamerAccs = _SessionHandler.Accessories.Where(a => AccessoryTypes.LegacyStreamerTypes.Contains(a.Type) && (a.IsValid || IsCrosSessionWithSASOtherSide()));
                    if (streamerAccs?.Any() == true)
                    {
                        // Every entry gets the same int.MinValue argument, so strip order comes
                        // only from the order in which entries are added.
                        var navigationItem = new NavigationItem(int.MinValue)
                        {
                            Header = GetString(StringIDs.TVStreamers),
                            IsSelectable = true,
                            IsVisible = true,
                            NavigationID = "TVStreamers",
                            NavigateAction = new Action(() => { ChangeCurrentProgram("TVStreamers"); }),
                        };
                        // Only the streamer entry is marked selected, because it is added first
                        // whenever it appears.
                        navigationItem.IsSelected = true; //Auto-select the first Accessory Feature that shows up
                        AccessoryFeaturesDisplayItems.Add(navigationItem);
                        LogNavigationItem(navigationItem);
                    }
					IEnumerable<FuseAccessory> multiMiniMiceAccs = _SessionHandler.Accessories.Where(a => _MicrophoneTypeAccessories.Contains(a.Type) && (a.IsValid || IsCrosSessionWithSASOtherSide()));

                    if (multiMiniMiceAccs?.Any() == true)
					{
						var navigationItem = new NavigationItem(int.MinValue)
						{
							Header = GetString(StringIDs.MultiMiniMicroMics),
							IsSelectable = true,
							IsVisible = true,
							NavigationID = "MultiMiniMicroMics",
							NavigateAction = new Action(() =>
							{
								ChangeCurrentProgram("MultiMiniMicroMics");
							}),
						};

						AccessoryFeaturesDisplayItems.Add(navigationItem);
						LogNavigationItem(navigationItem);
					}

                    IEnumerable<FuseAccessory> btbAccs = _SessionHandler.Accessories.Where(a => IsABTBTabTypeAccessory(a) && (a.IsValid || IsCrosSessionWithBTBOtherSide(a.Type)));
                    if (btbAccs?.Any() == true)
                    {
                        var navigationItem = new NavigationItem(int.MinValue)
                        {
                            Header = GetString(StringIDs.BTBStreaming),
                            IsSelectable = true,
                            IsVisible = true,
                            NavigationID = "BTBStreaming",
                            NavigateAction = new Action(() =>
                            {
                                ChangeCurrentProgram("BTBStreaming");
                            }),
                        };

                        AccessoryFeaturesDisplayItems.Add(navigationItem);
                        LogNavigationItem(navigationItem);
                    }
                }
			}
			//SSP should always have a Mobile Devices Strip
			if (_SessionHandler.IsWirelessSupported)
			{
				var mobileDevicesItem = new NavigationItem(int.MinValue)
				{
					Header = GetString(StringIDs.MobileDevices),
					IsSelectable = true,
					IsVisible = true,
					NavigationID = "MobileDevices",
					NavigateAction = new Action(() =>
					{
						ChangeCurrentProgram("MobileDevices");
					}),
				};

				AccessoryFeaturesDisplayItems.Add(mobileDevicesItem);
				LogNavigationItem(mobileDevicesItem);
			}

			// This count includes the mobile devices entry when it was added.
			_Logger.Log($"{nameof(AccessoryFeaturesStripViewModel)} added {AccessoryFeaturesDisplayItems.Count} Navigation items", Category.Information);

			// The first non-null entry becomes the current item after every rebuild. This keeps
			// the region from pointing at an entry that was just cleared, for example after a
			// product is cleared.
			NavigationItem firstItem = AccessoryFeaturesDisplayItems.FirstOrDefault(navigationItem => navigationItem != null);
			// With no region context, or with nothing added, the current item is left unchanged.
			// An empty strip therefore does not reset a selection made elsewhere.
			if (RegionContext != null && firstItem != null)
			{
				RegionContext.CurrentNavigationItem = firstItem;
			}
		}

		private bool IsABTBTabTypeAccessory(FuseAccessory acc)
			{
				return acc.Type == FuseAccessoryType.BTB;
			}

		private void LogNavigationItem(NavigationItem navItem)
		{
			// Entries whose header did not resolve to text are not logged individually. They are
			// still counted in the summary log line.
			if(!string.IsNullOrEmpty(navItem?.Header?.StringValue))
			{
				_Logger.Log($"{nameof(AccessoryFeaturesStripViewModel)} added {navItem.Header.StringValue} Navigation item", Category.Information);
			}
		}

		/// <summary>
		/// Navigation actions select the entry by its ID string, so the ID used in each action must
		/// match that entry's NavigationID.
		/// </summary>
		private void ChangeCurrentProgram(string navigationId)
		{
			if (RegionContext != null)
			{
				// When no entry has this ID, for example after a rebuild that removed it, the
				// current item becomes null.
				RegionContext.CurrentNavigationItem = AccessoryFeaturesDisplayItems.FirstOrDefault(item => item.NavigationID == navigationId);
			}
		}

		#region Event Handlers

		/// <summary>
		/// this method calls BuildFeatureDisplayItems to redo the feature display item 
		/// </summary>
		/// <param name="obj"></param>
		private void OnHostLoadCompleted(EventArgs obj)
		{
			BuildFeatureDisplayItems();
		}

		/// <summary>
		/// Recalculates features available when an instrument read has completed
		/// </summary>
		private void OnInstrumentReadCompleted(EventArgs obj)
		{
			BuildFeatureDisplayItems();
		}

		/// <summary>
		/// Recalculates features available when a product is cleared
		/// </summary>
		private void OnProductActivatedOrCleared(EventArgs<EarSide> obj)
		{
			BuildFeatureDisplayItems();
		}

		/// <summary>
		/// Recalculates features available when a product is activated
		/// </summary>
		private void OnProductActivatedEvent(EventArgs<EarSide> obj)
		{
			BuildFeatureDisplayItems();
		}

		/// <summary>
		/// Recalculates features available when an initial fit has completed
		/// </summary>
		private void OnInitialFitCompleted(EventArgs<EarSide> obj)
		{
			BuildFeatureDisplayItems();
		}

		/// <summary>
		/// Recalculates features available when a product is cleared
		/// </summary>
		private void OnProductCleared(EventArgs<EarSide> obj)
		{
			BuildFeatureDisplayItems();
		}

		/// <summary>
		/// Recalculates features available when a program has been fitted
		/// </summary>
		private void OnProgramFitted(EventArgs<EarSide, int> obj)
		{
			BuildFeatureDisplayItems();
		}

		/// <summary>
		/// Recalculates features available when a product is activated
		/// </summary>
		private void OnProductActivated(EventArgs<EarSide> obj)
		{
			BuildFeatureDisplayItems();
		}

		/// <summary>
		/// Recalculates features available when domain data loading has completed
		/// </summary>
		private void OnDomainDataLoadingCompletedEvent(EventArgs<EarSide> obj)
		{
			BuildFeatureDisplayItems();
		}

		/// <summary>
		/// Recalculates features available when fitting type is changed
		/// </summary>
		private void OnFittingTypeChanged(EventArgs<FittingTypes, FittingTypes> args)
		{
			BuildFeatureDisplayItems();
		}

		/// <summary>
		/// A change of transmitter side alters the CROS checks, so the strip is rebuilt.
		/// </summary>
		private void OnTxSideChanged(EventArgs<EarSide> obj)
		{
			BuildFeatureDisplayItems();
		}

		#endregion

		#region StringIDs

		private static class StringIDs
		{
			/// <summary>
			/// These are lookup keys passed to GetString, not display text.
			/// </summary>
			public const string TVStreamers = "10839";
			public const string MultiMiniMicroMics = "10840";
			public const string BTBStreaming = "10841";
			public const string MobileDevices = "10842";
		}
		#endregion
	}
}
