/*
 * Keeps a per-session list of remote optimization items (remote fine tunings, remote service
 * requests and remote firmware updates) fetched from cloud services, and rebuilds it when
 * application events ask for a reload. InitializeSession resolves the session handler and cloud
 * services from the container, creates a dispatcher timer on the UI thread and subscribes to
 * events. Each ReLoad restarts that timer, and its tick runs DoReLoad, which calls
 * PopulateCloudDataAsync and publishes ReadStatusChangedEvent before and after the fetch.
 * DoReLoad, CloseRSR and ChangeRFTStatus share a one-slot semaphore so a status change and a
 * rebuild never interleave, while _LockSync guards the reload flag, status, count and list
 * reference. ClearSession undoes InitializeSession, and Dispose calls it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Prism.Events;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.Patient.Models;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.RemoteFineTuning.Models;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Exceptions;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.CloudAgentDesktop.Models;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Helpers;
using CyveZo.XPlatform.Logging.Interfaces;
using Unity;

namespace CyveZo.Fuse2.Patient.Support
{
   /// <summary>
   /// Manages cloud services for RFT optimizations.
   /// </summary>
   internal sealed class TimelineCloudServices : ITimelineCloudServices, IDisposable
   {
      /// <summary>
      /// Maximum number of consecutive internet connection lost exceptions.
      /// </summary>
      private const int MAX_COUNT = 1;

      /// <summary>
      /// The global nomenclature system
      /// </summary>
      private const string IXDETOR_TAG = "IXDETOR";

      /// <summary>
      /// Localizable strings for run-time error dialogs.
      /// </summary>
      private static class RunTimeStringIDs
      {
         /// <summary>
         /// CheckInternetConnection
         /// </summary>
         public const string CheckInternetConnection = "9597";

         /// <summary>
         /// RemoteSessionError
         /// </summary>
         public const string RemoteSessionError = "9598";

         /// <summary>
         /// OK
         /// </summary>
         public const string OK = "2197";

         /// <summary>
         /// RftInstalledToolTip
         /// </summary>
         public const string RftInstalledToolTip = "11096";
      }

      #region PRIVATE_INSTANCE_FIELDS

      /// <summary>
      /// The container
      /// </summary>
      private readonly IUnityContainer _Container;

      /// <summary>
      /// The event aggregator
      /// </summary>
      private readonly IEventAggregator _EventAggregator;

      /// <summary>
      /// The string manager
      /// </summary>
      private readonly IStringServiceManager _StringManager;

      /// <summary>
      /// The cyvezo dialog service
      /// </summary>
      private readonly ICyveZoDialogService _CyveZoDialogService;

      /// <summary>
      /// Logger.
      /// </summary>
      private readonly ICyveZoLogger _Logger;

      /// <summary>
      /// The cloud services
      /// </summary>
      private ICloudServices _CloudServices;

      /// <summary>
      /// The session properties
      /// </summary>
      private IFittingAPISessionPropertiesHandler _SessionProperties;

      /// <summary>
      /// The semaphore slim
      /// </summary>
      private SemaphoreSlim _SemaphoreSlim;

      /// <summary>
      /// The timer
      /// </summary>
      private DispatcherTimer _Timer;

      /// <summary>
      /// The _lock sync
      /// </summary>
      private readonly object _LockSync = new object();

      /// <summary>
      /// The _can re load
      /// </summary>
      private bool _CanReLoad = true;

      /// <summary>
      /// The ros items
      /// </summary>
      private ROSItemsCollection _ROSItems;

      /// <summary>
      /// The status
      /// </summary>
      private CloudResponseStatus _Status;

      /// <summary>
      /// The notification count
      /// </summary>
      private int _NotificationCount;

      #endregion

      #region CONSTRUCTORS

      /// <summary>
      /// Initializes a new instance of the <see cref="TimelineCloudServices" /> class.
      /// </summary>
      /// <param name="container">The container.</param>
      /// <param name="eventAggregator">The event aggregator.</param>
      /// <param name="stringManager">The string manager.</param>
      /// <param name="cyvezoDialogService">The cyvezo dialog service.</param>
      /// <param name="logger">Logger.</param>
      public TimelineCloudServices(IUnityContainer container, IEventAggregator eventAggregator, IStringServiceManager stringManager, ICyveZoDialogService cyvezoDialogService, ICyveZoLogger logger)
      {
         // Only stores the dependencies. _CloudServices and _SessionProperties stay null until
         // InitializeSession runs, so cloud calls that dereference _CloudServices directly, such
         // as GetToken or GetRSRDetail, need that call first.
         _Container = container;
         _StringManager = stringManager;
         _EventAggregator = eventAggregator;
         _CyveZoDialogService = cyvezoDialogService;
         _Logger = logger;
      }

      #endregion

      #region PROPERTIES

      /// <summary>
      /// if CanReLoad is set to false, the session data gets lost. Use this for small interval freeze.
      /// </summary>
      /// <value>
      /// <c>true</c> if [can re load]; otherwise, <c>false</c>.
      /// </value>
      public bool CanReLoad
      {
         get
         {
            lock (_LockSync)
            {
               // The getter combines the raw flag with the last status. After a load ends in
               // SignInRequired, CloudServicesDown or NoInternetConnection, the getter reports
               // false even though the flag is true, and DoReLoad skips rebuilding until something
               // replaces Status, for example OnUserSignedIn setting Completed.
               return _CanReLoad && _Status != CloudResponseStatus.SignInRequired && _Status != CloudResponseStatus.CloudServicesDown && _Status != CloudResponseStatus.NoInternetConnection;
            }
         }

         set
         {
            lock (_LockSync)
            {
               // The setter only changes the raw flag, so assigning true does not unblock reloads
               // while Status holds one of the blocking values checked in the getter.
               _CanReLoad = value;
            }
         }
      }

      /// <summary>
      /// Gets the ROS items.
      /// </summary>
      /// <value>
      /// The ROS items.
      /// </value>
      public ROSItemsCollection ROSItems
      {
         get
         {
            lock (_LockSync)
            {
               // The lock covers reading the reference only. Callers then enumerate or change the
               // collection outside the lock, so the lock protects swapping the instance, not its
               // contents.
               return _ROSItems;
            }
         }

         private set
         {
            lock (_LockSync)
            {
               // PopulateCloudDataAsync replaces the whole collection at the start of every load,
               // so code holding an older reference keeps the previous, no longer updated
               // instance.
               _ROSItems = value;
            }
         }
      }

      /// <summary>
      /// Gets the status.
      /// </summary>
      /// <value>
      /// The status.
      /// </value>
      public CloudResponseStatus Status
      {
         get
         {
            lock (_LockSync)
            {
               return _Status;
            }
         }

         set
         {
            lock (_LockSync)
            {
               _Status = value;
            }
         }
      }

      /// <summary>
      /// Gets the notification count.
      /// </summary>
      /// <value>
      /// The notification count.
      /// </value>
      public int NotificationCount
      {
         get
         {
            lock (_LockSync)
            {
               // PopulateCloudDataAsync resets this to 0 at the start of a load and adds one per
               // group that has an unread item. ChangeItemReadStatus only reads it.
               return _NotificationCount;
            }
         }

         set
         {
            lock (_LockSync)
            {
               _NotificationCount = value;
            }
         }
      }
      #endregion

      #region PUBLIC_METHODS

      #region Interface IOptimizationCloudServices

      /// <summary>
      /// Initializes the session.
      /// </summary>
      public void InitializeSession()
      {
         // Compares the cached handler with what the container resolves now. Only a different
         // instance rebuilds state, so repeated calls within one session change nothing. The first
         // call compares null with the resolved handler and rebuilds.
         if (_SessionProperties != _Container.Resolve<IFittingAPISessionPropertiesHandler>())
         {
            // Tears down the previous session's timer, subscriptions and semaphore before new ones
            // are made. On the first call _SessionProperties is null, so ClearSession does
            // nothing.
            ClearSession();
            _SessionProperties = _Container.Resolve<IFittingAPISessionPropertiesHandler>();
            _CloudServices = _Container.Resolve<ICloudServices>();

            // A DispatcherTimer raises Tick on the dispatcher of the thread that created it, so it
            // is built on the UI thread. That keeps OnTimer and the start of DoReLoad there. The
            // timer is not started here, and only ReLoad starts it.
            RunOnUIThread(() =>
            {
               _Timer = new DispatcherTimer();
               // With a 1 ms interval the tick comes almost at once after ReLoad starts the timer,
               // and OnTimer stops it on the first tick. Several ReLoad calls before that tick
               // therefore collapse into a single DoReLoad.
               _Timer.Interval = TimeSpan.FromMilliseconds(1);
               _Timer.Tick += OnTimer;
            });

            // Consumers see no list until the first load completes. ClearSession has already
            // emptied the previous collection.
            ROSItems = null;

            // Event-driven reloads only exist when the RFT service is enabled or a teleaudiology
            // status is defined. Otherwise only direct calls to ReLoad trigger a load.
            if (_SessionProperties != null && (_SessionProperties.IsRftServiceEnabled() || _SessionProperties.TeleaudiologyStatus != TeleaudiologyStatus.Undefined))
            {
               SubscribeToEvents();
            }

            // Created last, so DoReLoad, CloseRSR and ChangeRFTStatus run without it until this
            // point. One slot means that at most one of them works on the cloud data at a time.
            _SemaphoreSlim = new SemaphoreSlim(initialCount: 1, maxCount: 1);
         }
      }

      /// <summary>
      /// Clears the session.
      /// </summary>
      public void ClearSession()
      {
         if (_SessionProperties != null)
         {
            // Waits up to 5 seconds for an in-flight load or status change to give up the slot.
            // The result of Wait is not checked, so teardown continues after the timeout as well.
            _SemaphoreSlim?.Wait(TimeSpan.FromSeconds(5));
            if (_Timer != null)
            {
               // Unhooks the handler before stopping so no further tick starts DoReLoad on the
               // session being cleared.
               _Timer.Tick -= OnTimer;
               _Timer.Stop();
               _Timer = null;
            }

            // The ROSItems property takes the same lock again. Monitor locks are re-entrant on one
            // thread, so this nests without blocking. Clear empties the instance that bound views
            // may still hold.
            lock (_LockSync)
            {
               ROSItems?.Clear();
            }

            UnsubscribeFromEvents();
            // With the handler null, ReLoad returns early, and the next InitializeSession sees a
            // changed handler and rebuilds.
            _SessionProperties = null;
            _CloudServices = null;
            if (_SemaphoreSlim != null)
            {
               // Release returns the slot taken by the Wait above before disposal. The field is
               // then nulled, so later callers skip the semaphore through their null checks.
               _SemaphoreSlim.Release();
               _SemaphoreSlim.Dispose();
               _SemaphoreSlim = null;
            }
         }
      }

      /// <summary>
      /// Subscribes to events.
      /// </summary>
      private void SubscribeToEvents()
      {
         if (_EventAggregator != null)
         {
            // The handler delegates given here must be the same ones passed to Unsubscribe in
            // UnsubscribeFromEvents. Most of these handlers end in ReLoad. OnUserSignedOut clears
            // the list instead.
            _EventAggregator.GetEvent<EnableServicesChanged>().Subscribe(OnEnableServicesChanged);
            _EventAggregator.GetEvent<UserSignedInEvent>().Subscribe(OnUserSignedIn);
            _EventAggregator.GetEvent<UserSignedOutEvent>().Subscribe(OnUserSignedOut);
            _EventAggregator.GetEvent<SaveCompletedEvent>().Subscribe(OnSave);
            _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Subscribe(OnHostLoadOrInstrumentReadCompleted);
            // Product activation and product clearing share one handler, as do instrument read and
            // host load below. Each publishes a null ReadStatusChangedEvent and then reloads.
            _EventAggregator.GetEvent<ProductActivatedEvent>().Subscribe(OnProductClearedOrActivated);
            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(OnConnectionStatusChanged);
            _EventAggregator.GetEvent<ProductClearedEvent>().Subscribe(OnProductClearedOrActivated);
            _EventAggregator.GetEvent<HostLoadCompletedEvent>().Subscribe(OnHostLoadOrInstrumentReadCompleted);
         }
      }

      /// <summary>
      /// Unsubscribes from events.
      /// </summary>
      private void UnsubscribeFromEvents()
      {
         if (_EventAggregator != null)
         {
            // Mirrors SubscribeToEvents entry by entry. Any event added there must also be removed
            // here, or its handler stays attached after ClearSession and keeps calling ReLoad.
            _EventAggregator.GetEvent<EnableServicesChanged>().Unsubscribe(OnEnableServicesChanged);
            _EventAggregator.GetEvent<UserSignedInEvent>().Unsubscribe(OnUserSignedIn);
            _EventAggregator.GetEvent<UserSignedOutEvent>().Unsubscribe(OnUserSignedOut);
            _EventAggregator.GetEvent<SaveCompletedEvent>().Unsubscribe(OnSave);
            _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Unsubscribe(OnHostLoadOrInstrumentReadCompleted);
            _EventAggregator.GetEvent<ProductActivatedEvent>().Unsubscribe(OnProductClearedOrActivated);
            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(OnConnectionStatusChanged);
            _EventAggregator.GetEvent<ProductClearedEvent>().Unsubscribe(OnProductClearedOrActivated);
            _EventAggregator.GetEvent<HostLoadCompletedEvent>().Unsubscribe(OnHostLoadOrInstrumentReadCompleted);
         }
      }

      /// <summary>
      /// Reloads all RSR and RFT.
      /// </summary>
      public void ReLoad()
      {
         // A null session counts as true through the null-coalescing operator. Both a missing
         // session and a session with IsTAInSession set skip the reload, and in both cases _Timer
         // is never touched.
         if (_SessionProperties?.IsTAInSession ?? true)
         {
            return;
         }

         lock (_LockSync)
         {
            // Stopping a running timer before Start restarts its interval, so a burst of calls
            // results in one tick after the last call.
            if (_Timer.IsEnabled)
            {
               _Timer.Stop();
            }

            _Timer.Start();
         }
      }

      public Task CheckTeleaudiologyStatusAsync()
      {
         // Public entry point for the same teleaudiology refresh that OnConnectionStatusChanged
         // runs before reloading.
         return UpdateTeleaudiologyStatusAsync();
      }

      /// <summary>
      /// Called when [timer].
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
      private async void OnTimer(object sender, EventArgs e)
      {
         // Stopping first makes the 1 ms timer fire once per ReLoad. The handler is async void, so
         // DoReLoad catches its own exceptions to keep them from reaching the dispatcher.
         _Timer.Stop();
         await DoReLoad().ConfigureAwait(false);
      }

      private void RunOnUIThread(System.Action action)
      {
         if (action == null)
         {
            return;
         }

         // When already on the UI thread the action runs inline. Otherwise Dispatcher.Invoke
         // blocks the caller until the action finishes, so _Timer is assigned before
         // InitializeSession continues.
         if (Application.Current.Dispatcher.CheckAccess())
         {
            action();
         }
         else
         {
            Application.Current.Dispatcher.Invoke(action);
         }
      }

      /// <summary>
      /// Builds the local RSR and RFT lists.
      /// </summary>
      private async Task DoReLoad()
      {
         if (_SemaphoreSlim != null)
         {
            // Waits for the shared slot held by CloseRSR, ChangeRFTStatus or ClearSession. If no
            // session was initialized, the semaphore is null and the load runs without waiting.
            await _SemaphoreSlim.WaitAsync().ConfigureAwait(true);
         }

         if (!CanReLoad)
         {
            // A blocked reload still republishes the current NotificationCount with the flag
            // false, so listeners refresh their badge without a rebuild. It also gives back the
            // slot taken above.
            _EventAggregator.GetEvent<ReadStatusChangedEvent>().Publish(new Tuple<object, int?, bool>(this, NotificationCount, false));
            _SemaphoreSlim?.Release();
            return;
         }

         // Clears the raw flag for the length of the load. A reload attempt that gets past the
         // semaphore in the meantime takes the blocked path above. HandleInternetConnectionLost
         // also returns without a dialog while the flag is false.
         CanReLoad = false;

         try
         {
            Status = CloudResponseStatus.BusyLoading;
            // Listeners first receive a null count with the flag true together with BusyLoading.
            // After the fetch they receive the recomputed count.
            _EventAggregator.GetEvent<ReadStatusChangedEvent>().Publish(new Tuple<object, int?, bool>(this, null, true));

            var cloudResponseStatus = await PopulateCloudDataAsync().ConfigureAwait(true);

            // The status from PopulateCloudDataAsync may be one of the values that make CanReLoad
            // false, so this assignment can block later reloads.
            Status = cloudResponseStatus;
            _EventAggregator.GetEvent<ReadStatusChangedEvent>().Publish(new Tuple<object, int?, bool>(this, NotificationCount, true));
         }
         catch (Exception ex)
         {
            // Logged and swallowed because DoReLoad is awaited only from the async void OnTimer,
            // where an escaping exception would be raised on the dispatcher.
            CyveZoLogger.Instance.LogException(ex);
         }
         finally
         {
            _SemaphoreSlim?.Release();
            // Restores the raw flag on every path out of the try. Whether the next reload runs
            // still depends on the Status just set.
            CanReLoad = true;
         }
      }

      /// <summary>
      /// Changes the item's read status.
      /// </summary>
      /// <param name="item">The item.</param>
      public void ChangeItemReadStatus(IExpanderViewOptimizationViewModel item)
      {
         try
         {
            if (item != null)
            {
               // The cloud update runs on the thread pool and is not awaited, so this method
               // returns at once. The continuation is scheduled on the caller's synchronization
               // context, so the call must come from a thread that has one, such as the UI thread.
               // Without one, FromCurrentSynchronizationContext throws, and the catch below logs
               // it.
               Task.Run(async () => await ChangeItemReadStatusAsync(item).ConfigureAwait(false))
                  .ContinueWith(t =>
                  {
                     // Publishes only after a successful update and while the count is above 0.
                     // The count sent is the current value, because this method does not change
                     // NotificationCount.
                     if (t.Result && NotificationCount > 0)
                     {
                        _EventAggregator.GetEvent<ReadStatusChangedEvent>().Publish(new Tuple<object, int?, bool>(this, NotificationCount, false));
                     }
                  }, TaskScheduler.FromCurrentSynchronizationContext());
            }
         }
         catch (Exception ex)
         {
            CyveZoLogger.Instance.LogXPlatformException(ex);
         }
      }

      /// <summary>
      /// Closes the rsr.
      /// </summary>
      /// <param name="rsr">The rsr.</param>
      public async Task<bool> CloseRSR(RemoteServiceRequestViewModel rsr, string dispenserFirstName, string dispenserlastName)
      {
         if (rsr == null)
            throw new ArgumentNullException(nameof(rsr), "RemoteServiceRequestViewModel cannnot be null");

         // Clears the reload flag before the session check, so a DoReLoad entering meanwhile takes
         // its blocked path. Once the try block is entered, its finally sets the flag back.
         CanReLoad = false;

         if (_SessionProperties == null)
         {
            return false;
         }

         if (_SemaphoreSlim != null)
         {
            await _SemaphoreSlim.WaitAsync().ConfigureAwait(true);
         }

         bool updatedRSR = false;
         // The status is changed on the view model before the cloud call. The saved value lets the
         // finally block restore it whenever updatedRSR ends up false, including after an
         // exception.
         var originalState = rsr.RSRStatus;
         try
         {
            // An RSR that is already closed reports success without any cloud call, and the
            // finally block leaves its status as it is.
            if (rsr.RSRStatus == RSRStatus.ClosedByDispenser)
            {
               updatedRSR = true;
               return updatedRSR; //no status change needed
            }

            // Only Up proceeds. Any other result skips the update, updatedRSR stays false, and the
            // finally block reverts the status.
            var cloudStatus = await CheckCloudStatus(hideException: false).ConfigureAwait(true);

            if (cloudStatus == CloudStatus.Up)
            {
               _Logger.Log($"Close RSR ID: {rsr.ID}, RSR Status: {rsr.RSRStatus}");
               rsr.RSRStatus = RSRStatus.ClosedByDispenser;

               // The code treats Item1 as a connection-lost flag that triggers the connection
               // dialog and Item2 as the update result.
               var sucess = await _CloudServices.RemoteServiceRequestServices.UpdateRemoteServiceRequestStatus(rsr.DataModel).ConfigureAwait(true);

               updatedRSR = sucess.Item2;

               if (sucess.Item1)
               {
                  // The finally block still runs on this return. It reverts the status when Item2
                  // was false and releases the semaphore.
                  await HandleInternetConnectionLost();
                  return updatedRSR;
               }

               if (updatedRSR)
               {
                  // Inserting at index 0 puts the new audit entry first in the parent's history.
                  // The entry carries the dispenser names passed in and the patient names from the
                  // session.
                  rsr.Parent.Items.Insert(0, new HistoryAuditViewModel(new RSRAuditHistory()
                  {
                     RSRStatus = RSRStatus.ClosedByDispenser,
                     StatusChangeDate = DateTimeOffset.UtcNow,
                     ModifiedUserFirstName = dispenserFirstName,
                     ModifiedUserLastName = dispenserlastName
                  }, rsr, _SessionProperties.Patient?.FirstName, _SessionProperties.Patient?.LastName));

                  rsr.Parent.UpdateStatus();
               }
            }
         }
         catch (Exception ex)
         {
            CyveZoLogger.Instance.LogException(ex);
         }
         finally
         {
            if (updatedRSR == false)
            {
               //The update failed, revert to original status
               rsr.RSRStatus = originalState;
            }

            _SemaphoreSlim?.Release();
            CanReLoad = true;
         }

         return updatedRSR;
      }

      /// <summary>
      /// Gets the token.
      /// </summary>
      /// <returns></returns>
      public async Task<SecureToken> GetToken()
      {
         // _CloudServices is dereferenced without a null check, so this needs an initialized
         // session. A missing authentication service yields a null token instead of a failure.
         var serializableCache = await (_CloudServices.AuthenticationServices?.GetSerializedToken() ?? Task.FromResult<SerializableToken>(null));

         return serializableCache?.StoredToken;
      }

      /// <summary>
      /// Changes the status of the rft.
      /// </summary>
      /// <param name="rftId">The rft id.</param>
      /// <param name="notes">The Remote Fine Tuning Notes associated with the status change.</param>
      /// <param name="status">The status.</param>
      public async Task<bool> ChangeRFTStatus(string rftId, string notes, RFTStatus status, string dispenserFirstName, string dispenserlastName)
      {
         // An empty or whitespace ID throws before any session or semaphore work, so nothing needs
         // to be released.
         if (string.IsNullOrWhiteSpace(rftId))
            throw new ArgumentNullException(nameof(rftId), "RFT ID cannot be null or empty string");

         if (_SessionProperties == null)
         {
            return false;
         }

         if (_SemaphoreSlim != null)
         {
            await _SemaphoreSlim.WaitAsync().ConfigureAwait(true);
         }

         var updatedFT = false;

         try
         {
            // Looks up the view model in the locally loaded list. If the RFT is not there, for
            // example because it was filtered out by model, the cloud is still updated but no
            // local view model or history changes.
            var rft = ROSItems?.Find<RemoteFineTuningViewModel>(rftId);

            // A missing view model gives null here, which never equals status, so the call
            // continues. Example: a loaded RFT already in the requested status returns true
            // without contacting the cloud.
            if (rft?.RFTStatus == status)
            {
               updatedFT = true;
               return updatedFT; //no status change needed
            }

            var cloudStatus = await CheckCloudStatus(hideException: false).ConfigureAwait(true);

            if (cloudStatus == CloudStatus.Up)
            {
               // RFTStatus.Undefined stands in for the status in the log when the view model was
               // not found.
               _Logger.Log($"RFT ID: {rftId}, RFT Status: {rft?.RFTStatus ?? RFTStatus.Undefined}, Change status to: {status}");

               updatedFT = await _CloudServices.RemoteFineTuningServices.UpdateRemoteFineTuningStatus(rftId, notes, status).ConfigureAwait(true);

               if (updatedFT && rft != null)
               {
                  rft.RFTStatus = status;
                  // The notes replace the view model's description as well as travelling with the
                  // cloud request.
                  rft.Description = notes;

                  rft.Parent.Items.Insert(0, new HistoryAuditViewModel(new AuditHistory()
                  {
                     RFTStatus = status,
                     StatusChangeDate = DateTimeOffset.UtcNow,
                     ModifiedUserFirstName = dispenserFirstName,
                     ModifiedUserLastName = dispenserlastName
                  }, rft, _SessionProperties.Patient?.FirstName, _SessionProperties.Patient?.LastName));

                  rft.Parent.UpdateStatus();
               }
            }
         }
         catch (InternetConnectionException)
         {
            // Only a lost connection is rethrown to the caller, after the dialog. This method
            // never clears the reload flag, so HandleInternetConnectionLost can show its dialog
            // here. Other exceptions are logged and the method returns false.
            await HandleInternetConnectionLost();
            throw;
         }
         catch (Exception ex)
         {
            CyveZoLogger.Instance.LogException(ex);
         }
         finally
         {
            // No revert is needed here, unlike in CloseRSR, because the local view model changes
            // only after the cloud reports success.
            _SemaphoreSlim?.Release();
         }

         return updatedFT;
      }

      /// <summary>
      /// Gets the detail of a given RSR.
      /// </summary>
      /// <param name="rsrId">The identifier.</param>
      /// <returns></returns>
      public async Task<RemoteServiceRequestDataModel> GetRSRDetail(string rsrId)
      {
         // There is no session guard, so this requires InitializeSession. When Item1 reports a
         // lost connection, the dialog is shown and Item2 is still returned.
         var cloudResult = await _CloudServices.RemoteServiceRequestServices.GetRemoteServiceRequestDetail(rsrId).ConfigureAwait(false);

         if (cloudResult.Item1)
         {
            await HandleInternetConnectionLost();
         }

         return cloudResult.Item2;
      }

      /// <summary>
      /// Deserializes the package.
      /// </summary>
      /// <param name="package">The package.</param>
      /// <returns></returns>
      public RemoteServiceRequestModel DeserializePackage(string package)
      {
         RemoteServiceRequestModel rsrModel = null;

         // Without a session this returns null, because the environment mapper comes from the
         // session handler.
         if (_SessionProperties != null)
         {
            rsrModel = _CloudServices.RemoteServiceRequestServices.DeserializePackage(package, _SessionProperties.CreateEnvironmentMapper());
         }

         return rsrModel;
      }

      /// <summary>
      /// Determines whether [is user signed in].
      /// </summary>
      /// <returns></returns>
      public Task<bool> IsUserSignedIn()
      {
         // Reports false, rather than throwing, when no session services or authentication service
         // are present.
         return _CloudServices?.AuthenticationServices?.IsUserSignedIn() ?? Task.FromResult(false);
      }

      /// <summary>
      /// Checks the cloud status.
      /// </summary>
      /// <param name="hideException">if set to <c>true</c> [hide exception].</param>
      /// <returns></returns>
      public async Task<CloudStatus> CheckCloudStatus(bool hideException = true)
      {
         // The comparison with false lets a null session continue. IsUserSignedIn then returns
         // false, so before InitializeSession this method yields AuthenticationRequired.
         if (_SessionProperties?.IsRftServiceEnabled() == false)
         {
            return CloudStatus.ServicesDisabled;
         }

         var hasUser = await IsUserSignedIn();

         if (!hasUser)
         {
            return CloudStatus.AuthenticationRequired;
         }

         // Down is the default, so an InternetConnectionException raised by the service call also
         // maps to Down.
         var cloudStatus = CloudStatus.Down;

         try
         {
            var result = await _CloudServices.AuthenticationServices.CheckCloudStatus().ConfigureAwait(true);

            cloudStatus = result;

            // The exception thrown here is caught by the catch below, so with either value of
            // hideException the method returns Down rather than throwing. Other exception types
            // from the service do reach the caller.
            if (cloudStatus == CloudStatus.Down && !hideException)
            {
               throw new InternetConnectionException();
            }
         }
         catch (InternetConnectionException)
         {
            cloudStatus = CloudStatus.Down;
         }

         return cloudStatus;
      }

      /// <summary>
      /// Follows the same order as CheckCloudStatus: ServicesDisabled, then AuthenticationRequired,
      /// then the service's answer. It gates on the RFU service flag and asks for the RFU status
      /// instead.
      /// </summary>
      public async Task<CloudStatus> CheckRfuCloudStatus(bool hideException = true)
      {
         if (_SessionProperties?.IsRfuServiceEnabled() == false)
         {
            return CloudStatus.ServicesDisabled;
         }

         var hasUser = await IsUserSignedIn();

         if (!hasUser)
         {
            return CloudStatus.AuthenticationRequired;
         }

         var cloudStatus = CloudStatus.Down;

         try
         {
            var result = await _CloudServices.AuthenticationServices.CheckRfuCloudStatus().ConfigureAwait(true);

            cloudStatus = result;

            if (cloudStatus == CloudStatus.Down && !hideException)
            {
               throw new InternetConnectionException();
            }
         }
         catch (InternetConnectionException)
         {
            cloudStatus = CloudStatus.Down;
         }

         return cloudStatus;
      }

      public async Task<bool> TrySignInSilently()
      {
         var result = false;

         // A null session or a disabled RFT service returns false without trying to sign in and
         // without publishing any event.
         if (_SessionProperties?.IsRftServiceEnabled() ?? false)
         {
            await _CloudServices.AuthenticationServices.SignInSilently();
            // SigningInSilentlyEvent is published before the result is known. UserSignedInEvent
            // follows with the outcome.
            _EventAggregator.GetEvent<SigningInSilentlyEvent>().Publish(null);

            var cloudStatus = await CheckCloudStatus(hideException: true)
               .ConfigureAwait(true);

            if (cloudStatus == CloudStatus.Up)
            {
               //user is signed in
               result = true;
            }
            else
            {
               // The stored token is cleared whenever the status check after silent sign-in is not
               // Up.
               _CloudServices.AuthenticationServices.ClearToken();
               result = false;
            }

            _SessionProperties.IsUserSignedIn = result;

            // Only a defined teleaudiology status is downgraded. An Undefined status stays
            // Undefined after a failed sign-in.
            if (!result && _SessionProperties.TeleaudiologyStatus != TeleaudiologyStatus.Undefined)
            {
               _SessionProperties.TeleaudiologyStatus = TeleaudiologyStatus.InvalidLicensePLink;
            }

            // When the result is true and events are subscribed, OnUserSignedIn calls ReLoad. A
            // call from inside PopulateCloudDataAsync therefore schedules another load, which
            // queues behind the current one on the semaphore.
            _EventAggregator.GetEvent<UserSignedInEvent>().Publish(result);
         }

         return result;
      }

      #endregion

      #endregion

      #region PRIVATE_METHODS

      #region ITimelineCloudServices

      /// <summary>
      /// Populates the cloud data asynchronous.
      /// </summary>
      /// <returns></returns>
      private async Task<CloudResponseStatus> PopulateCloudDataAsync()
      {
         var status = CloudResponseStatus.Failed;

         // The count and the list are reset before any check, so every early return below leaves
         // an empty list and a count of 0.
         NotificationCount = 0;
         _Logger.Log("Start");

         ROSItems = new ROSItemsCollection();

         try
         {
            // A missing session also yields ProductROSDisabled.
            if (!(_SessionProperties?.IsRFTSupportedInProducts() ?? false))
            {
               status = CloudResponseStatus.ProductROSDisabled;
               return status;
            }

            var rftSvcAllowed = _SessionProperties?.IsRftServiceAllowed() ?? false;
            var rfuSvcAllowed = _SessionProperties?.IsRfuServiceAllowed() ?? false;

            // rftSvcCloudStatus receives the RFU endpoint check and rfuSvcCloudStatus the general
            // CheckCloudStatus result. The RFT branch below switches on rfuSvcCloudStatus and the
            // RFU branch on rftSvcCloudStatus.
            var rftSvcCloudStatus = await CheckRfuCloudStatus().ConfigureAwait(true);

            var rfuSvcCloudStatus = await CheckCloudStatus().ConfigureAwait(true);

            // Past this check at least one of the two statuses is Up.
            if (rftSvcCloudStatus != CloudStatus.Up && rfuSvcCloudStatus != CloudStatus.Up)
            {
               status = CloudResponseStatus.CloudServicesDisabled;
               return status;
            }

            var isUserSignedIn = await _CloudServices.AuthenticationServices.IsUserSignedIn().ConfigureAwait(true);

            if (!isUserSignedIn)
            {
               status = CloudResponseStatus.SignInRequired;
               return status;
            }

            //RFT Service
            if (rftSvcAllowed)
            {
               // An Up status matches no case and leaves rftSvcAllowed true.
               // AuthenticationRequired ends the load as SignInRequired. ServicesDisabled and Down
               // switch RFT off for this pass, and Down first tries a silent sign-in.
               switch (rfuSvcCloudStatus)
               {
                  case CloudStatus.AuthenticationRequired:
                     status = CloudResponseStatus.SignInRequired;
                     return status;

                  case CloudStatus.ServicesDisabled:
                     _Logger.Log("PopulateCloudDataAsync: RFT cloud service not available");
                     if (rftSvcCloudStatus != CloudStatus.Up && !rfuSvcAllowed)
                     {
                        status = CloudResponseStatus.CloudServicesDown;
                        return status;
                     }

                     rftSvcAllowed = false;
                     break;

                  case CloudStatus.Down:
                     //Attempt to sign in silently
                     var result = await TrySignInSilently().ConfigureAwait(true);
                     if (result)
                     {
                        _Logger.Log("Silently signingin : ok");
                     }
                     else
                     {
                        _Logger.Log("Silently signingin : failed");
                        status = CloudResponseStatus.SignInRequired;
                        return status;
                     }

                     // Even after a successful silent sign-in, RFT items are not fetched in this
                     // pass. The UserSignedInEvent published by TrySignInSilently can schedule the
                     // next load.
                     rftSvcAllowed = false;
                     break;
               }
            }

            //RFU Service
            if (rfuSvcAllowed)
            {
               // Same decision table as the RFT branch, switched on rftSvcCloudStatus and clearing
               // rfuSvcAllowed.
               switch (rftSvcCloudStatus)
               {
                  case CloudStatus.AuthenticationRequired:
                     status = CloudResponseStatus.SignInRequired;
                     return status;

                  case CloudStatus.ServicesDisabled:
                     _Logger.Log("PopulateCloudDataAsync: RFU cloud service not available");
                     if (rfuSvcCloudStatus == CloudStatus.ServicesDisabled)
                     {
                        status = CloudResponseStatus.CloudServicesDown;
                        return status;
                     }

                     rfuSvcAllowed = false;
                     break;

                  case CloudStatus.Down:
                     //Attempt to sign in silently
                     var result = await TrySignInSilently().ConfigureAwait(true);
                     if (result)
                     {
                        _Logger.Log("Silently signingin : ok");
                     }
                     else
                     {
                        _Logger.Log("Silently signingin : failed");
                        status = CloudResponseStatus.SignInRequired;
                        return status;
                     }

                     rfuSvcAllowed = false;
                     break;
               }
            }

            // If neither service survived the checks above, nothing is fetched.
            if (!rftSvcAllowed && !rfuSvcAllowed)
            {
               status = CloudResponseStatus.CloudServicesDisabled;
               return status;
            }

            if (rftSvcAllowed)
            {
               //Process any pending packages to upload
               _Logger.Log("Process any pending packages to upload");
               // Pending uploads are sent before the lists are fetched, so their results can show
               // up in this load.
               await _CloudServices.RemoteFineTuningServices.UploadPendingPackages().ConfigureAwait(true);
            }
            else
            {
               _Logger.Log("RFT service is off, will not process any pending packages");
            }

            var currentPatientId = _SessionProperties?.Patient?.PatientCloudId;
            _Logger.Log("PatientCloudId: " + currentPatientId);

            // Without a cloud patient ID the load counts as completed with an empty list.
            if (string.IsNullOrEmpty(currentPatientId))
            {
               status = CloudResponseStatus.Completed;
               return status;
            }

            var patientFirstName = _SessionProperties.Patient?.FirstName;
            var patientLastName = _SessionProperties.Patient?.LastName;

            var modelRight = _SessionProperties.GetHearingInstrumentDataModel(EarSide.Right);
            var modelLeft = _SessionProperties.GetHearingInstrumentDataModel(EarSide.Left);

            if (modelRight != null || modelLeft != null)
            {
               // Runs before the parallel fetches so the session holds the cloud firmware versions
               // when at least one side has an instrument model.
               var collection = await _CloudServices.RemoteFirmwareUpdateServices.GetHICloudDetailsAsync(modelRight, modelLeft).ConfigureAwait(true);
               _SessionProperties.SetCloudHIFirmwareVersions(collection);
            }

            var lstTasks = new List<Task>();

            var rsrs = new List<RemoteServiceRequestDataModel>();
            var rfts = new List<RemoteFineTuningDataModel>();
            var rfus = new List<RemoteFirmwareUpdateViewModel>();

            var remoteOptimizationItems = new ObservableCollection<IRemoteOptimizationServiceViewModel>();

            HearingInstrumentDataModel modelRightFail = null, modelLeftFail = null;

            // The active product IDs on each side are the filter keys for AreSameModel below. A
            // null or empty ID means no product is active on that side.
            var rightProductId = _SessionProperties.GetActiveProduct(EarSide.Right)?.ProductStore?.ProductID;
            if (!string.IsNullOrEmpty(rightProductId))
            {
               modelRightFail = new HearingInstrumentDataModel() { DeviceName = rightProductId, EarSide = EarSide.Right };
            }

            var leftProductId = _SessionProperties.GetActiveProduct(EarSide.Left)?.ProductStore?.ProductID;
            if (!string.IsNullOrEmpty(leftProductId))
            {
               modelLeftFail = new HearingInstrumentDataModel() { DeviceName = leftProductId, EarSide = EarSide.Left };
            }

            // Up to three fetches run concurrently on the thread pool. Each fills its own captured
            // list and adds its view models into the shared remoteOptimizationItems collection.
            if (rftSvcAllowed)
            {
               //RFTs
               lstTasks.Add(Task.Run(async () =>
               {
                  var tupleRFT = await _CloudServices.RemoteFineTuningServices.GetAllRemoteFineTuning(currentPatientId).ConfigureAwait(true);
                  rfts = tupleRFT;
                  // Keeps only the RFTs whose hearing instruments match the active products on
                  // both sides.
                  rfts = rfts?
                     .Where(rft => AreSameModel(rft.HearingInstruments, rightProductId, leftProductId)).ToList();
                  CyveZoLogger.Instance.Log($"RFTs for same HI model: {rfts?.Count ?? 0}");

                  rfts?.ForEach(rft =>
                  {
                     // A rating that is not yet Rated is removed, so only finished ratings stay
                     // attached to an RFT.
                     if (rft?.RFTRating != null && rft.RFTRating.Status != RFTRatingsStatus.Rated)
                     {
                        rft.RFTRating = null;
                     }
                  });

                  if (rfts?.Any() ?? false)
                  {
                     // The dispenser type maps to RemoteFineTuningViewModel and any other type to
                     // InOfficeTuningViewModel, the same choice CreateRFTViewModel makes.
                     remoteOptimizationItems.AddRange(rfts.Select(rft => (rft.RFTType == RemotePackageDataTypeRFT.RFTDispenser)
                        ? (FineTuningViewModel)new RemoteFineTuningViewModel(_StringManager, rft)
                        : new InOfficeTuningViewModel(_StringManager, rft)));
                  }
               }));

               //RSRs
               lstTasks.Add(Task.Run(async () =>
               {
                  var tupleRSR = await _CloudServices.RemoteServiceRequestServices.GetAllRemoteServiceRequests(currentPatientId).ConfigureAwait(true);

                  // When Item1 is set, no RSRs are added and no dialog is shown from here.
                  if (!tupleRSR.Item1)
                  {
                     rsrs = tupleRSR.Item2?
                        .Where(rsr => AreSameModel(rsr.HearingInstruments, rightProductId, leftProductId))
                        .ToList();

                     CyveZoLogger.Instance.Log($"RSRs for same HI model: {rsrs?.Count ?? 0}");

                     if (rsrs?.Any() ?? false)
                     {
                        remoteOptimizationItems.AddRange(rsrs
                           .Select(rsr => new RemoteServiceRequestViewModel(_StringManager, rsr, this, patientFirstName, patientLastName)));
                     }
                  }
               }));
            }

            if (rfuSvcAllowed)
            {
               //RFUs
               lstTasks.Add(Task.Run(async () =>
               {
                  var tupleRFU = await _CloudServices.RemoteFirmwareUpdateServices.GetAllRFUs(currentPatientId, modelRight, modelLeft).ConfigureAwait(true);
                  // The raw records are first paired per RFU ID into one view model per update.
                  // The filter then compares each side's instrument model with the active product
                  // IDs.
                  rfus = CreateRFUViewModels(tupleRFU);
                  rfus = rfus != null ? rfus.Where(rfu => AreSameModel(rfu.RFURight?.HIModel, rfu.RFULeft?.HIModel, rightProductId, leftProductId)).ToList() : rfus;
                  CyveZoLogger.Instance.Log($"RFUs for same HI model: {rfus?.Count ?? 0}");

                  if (rfus?.Any() ?? false)
                  {
                     remoteOptimizationItems.AddRange(rfus);
                  }
               }));
            }

            // Awaiting WhenAll rethrows the first failed task's own exception rather than an
            // AggregateException, so an InternetConnectionException from a fetch reaches its own
            // catch below.
            await Task.WhenAll(lstTasks).ConfigureAwait(true);

            // Sorts newest first, groups items by GroupId into chains, then groups the chains by
            // the calendar date of each chain's first, that is newest, item. GroupBy keeps
            // first-appearance order, so date groups also come newest first. Example: a chain with
            // items modified on day 5 and day 3 is listed under day 5.
            var groupedItemByCreationDate = from ros in remoteOptimizationItems
                                            orderby ros.LastModifiedData descending
                                            group ros by ros.GroupId
               into chain
                                            group chain by chain.FirstOrDefault().LastModifiedData.Date;

            foreach (var items in groupedItemByCreationDate)
            {
               var rosItem = new ROSItemViewModel
               {
                  Date = items.Key
               };

               foreach (var item in items)
               {
                  // Items without a GroupId each become their own data item. A named group becomes
                  // a single data item holding the whole chain.
                  if (string.IsNullOrWhiteSpace(item.Key))
                  {
                     rosItem.DataItems.AddRange(item.ToList().Select(i => new ROSDataItemViewModel(rosItem, _StringManager, _SessionProperties, new List<IRemoteOptimizationServiceViewModel> { i }, patientFirstName, patientLastName)));
                  }
                  else
                  {
                     rosItem.DataItems.Add(new ROSDataItemViewModel(rosItem, _StringManager, _SessionProperties, item.ToList(), patientFirstName, patientLastName));
                  }

                  // Counts chains, not items. A chain with three unread items adds 1 to
                  // NotificationCount.
                  if (item.Any(x => x.IsUnread))
                  {
                     rosItem.UpdateIsUnreadStatus();
                     NotificationCount++;
                  }
               }

               rosItem.DataItems.ToList().ForEach(item =>
               {
                  // Runs while ROSItems still lacks the date groups added later in this loop, so
                  // the second pass below repeats it.
                  item.SetProperties(ROSItems);
               });

               ROSItems.Add(rosItem);
            }

            foreach (var rosItem in ROSItems)
            {
               // Second pass, after every date group has been added, so each data item's
               // properties and the current-fitting lookups see the complete collection.
               rosItem?.DataItems?.ToList().ForEach(item => { item.SetProperties(ROSItems); });

               // A date group is current when any of its data items has a current fitting, as
               // decided by HasCurrentFittingInDataItem.
               rosItem.IsCurrent = rosItem.DataItems?.Any(HasCurrentFittingInDataItem) == true;

               if (rosItem.IsCurrent)
               {
                  var rfturDataItems = rosItem.DataItems.SelectMany(x => x.Items.OfType<RemoteFineTuningViewModel>()).ToList();

                  // Marks the group when one of its current remote fine tunings has been accepted
                  // and applied by the app, and shows the installed tooltip for it.
                  rosItem.HasInstalledRFT = rfturDataItems?.Any(x => x.IsCurrent && x.RFTStatus == RFTStatus.AcceptedAndAppliedByApp) == true;

                  if (rosItem.HasInstalledRFT)
                  {
                     rosItem.DateCalloutToolTip = _StringManager.GetString(RunTimeStringIDs.RftInstalledToolTip);
                  }
               }
            }

            status = CloudResponseStatus.Completed;
         }
         catch (AggregateException ex)
         {
            // Only an AggregateException thrown directly maps to SignInRequired. Awaited task
            // failures arrive unwrapped and go to the other catches.
            status = CloudResponseStatus.SignInRequired;
            _Logger.Log("CloudResponseStatus.SignInRequired: " + ex.Message);
         }
         catch (InternetConnectionException)
         {
            // NoInternetConnection makes CanReLoad false until Status changes. The dialog request
            // returns without a dialog while DoReLoad holds the raw flag cleared.
            status = CloudResponseStatus.NoInternetConnection;
            _Logger.Log("CloudResponseStatus.NoInternetConnection");
            await HandleInternetConnectionLost();
         }
         catch (ServiceException ex)
         {
            status = CloudResponseStatus.Failed;
            _Logger.Log("CloudResponseStatus.Failed: " + ex.Message);
            CyveZoLogger.Instance.LogXPlatformException(ex);
         }
         catch (Exception ex)
         {
            status = CloudResponseStatus.Failed;
            _Logger.Log("CloudResponseStatus.Failed: " + ex.Message);
         }
         finally
         {
            _Logger.Log("End");
         }

         return status;
      }

      /// <summary>
      /// Changes the item's read status asynchronous.
      /// </summary>
      /// <param name="item">The item.</param>
      /// <returns></returns>
      private async Task<bool> ChangeItemReadStatusAsync(IExpanderViewOptimizationViewModel item)
      {
         try
         {
            // Uses the default hideException, so a Down status simply ends the call with false.
            var cloudStatus = await CheckCloudStatus().ConfigureAwait(true);

            if (cloudStatus != CloudStatus.Up)
            {
               return false;
            }

            var updatedRsr = false;
            // For an RSR the whole data model is sent, and only Item2, the update result, is used.
            // For a rating the visibility becomes Read. Any other item type returns false.
            if (item is RemoteServiceRequestViewModel vmRsr)
            {
               var sucess = await _CloudServices.RemoteServiceRequestServices.UpdateRemoteServiceRequestStatus(vmRsr.DataModel).ConfigureAwait(true);
               updatedRsr = sucess.Item2;
            }
            else if (item is RemoteFineTuningRatingsViewModel vmRating)
            {
               var updateRatings = await _CloudServices.RemoteFineTuningServices.UpdateFittingRatingVisibilityAsync(vmRating.ID, VisibilityStatus.Read).ConfigureAwait(true);
               updatedRsr = updateRatings;
            }

            return updatedRsr;
         }
         catch (Exception ex)
         {
            CyveZoLogger.Instance.LogXPlatformException(ex);
         }

         return false;
      }

      #endregion

      #region ON EVENTS

      /// <summary>
      /// Called when [user signed in].
      /// </summary>
      /// <param name="isUserSignedIn">if set to <c>true</c> [is user signed in].</param>
      private void OnUserSignedIn(bool isUserSignedIn)
      {
         if (isUserSignedIn)
         {
            // Clears a blocking status so that the DoReLoad started by ReLoad gets past CanReLoad.
            // A running load and the two disabled results are left untouched.
            if (Status != CloudResponseStatus.BusyLoading && Status != CloudResponseStatus.CloudServicesDisabled && Status != CloudResponseStatus.ProductROSDisabled)
            {
               Status = CloudResponseStatus.Completed;
            }

            ReLoad();
         }
      }

      /// <summary>
      /// Called when [user signed out].
      /// </summary>
      private void OnUserSignedOut(bool canReuse)
      {
         // Empties the list and count and sets SignInRequired, which blocks reloads until a later
         // sign-in resets Status. Listeners receive a count of 0.
         ROSItems?.Clear();
         NotificationCount = 0;
         Status = CloudResponseStatus.SignInRequired;

         _EventAggregator.GetEvent<ReadStatusChangedEvent>().Publish(new Tuple<object, int?, bool>(this, NotificationCount, true));
      }

      /// <summary>
      /// Called when [enable services changed].
      /// </summary>
      private void OnEnableServicesChanged()
      {
         ReLoad();
      }

      /// <summary>
      /// Called when incoming connection status changes
      /// </summary>
      /// <param name="side">side affected</param>
      private void OnConnectionStatusChanged(EarSide side)
      {
         // The teleaudiology status is refreshed first, and ReLoad is handed to the Await
         // extension as the follow-up action.
         UpdateTeleaudiologyStatusAsync().Await(() => ReLoad());
      }

      private async Task UpdateTeleaudiologyStatusAsync()
      {
         var serializableCache = await (_CloudServices.AuthenticationServices?.GetSerializedToken() ?? Task.FromResult<SerializableToken>(null));

         // The store ID comes from the serialized token. Without one, the teleaudiology status
         // stays as it is.
         var storeId = serializableCache?.StoreId;

         if (storeId != null)
         {
            // The telekey lookup comes first. The store list is the fallback whenever that lookup
            // yields null, which includes a missing instrument, a missing patient ID or a logged
            // exception.
            var telekeyStatus = await GetTelekeyStatusFromCloudAsync(storeId);

            if (telekeyStatus == null)
            {
               telekeyStatus = await GetTelekeyStatusFromStoreAsync(storeId);
            }

            if (telekeyStatus != null)
            {
               // A missing session turns the update into a completed task.
               await (_SessionProperties?.UpdateTeleaudiologyStatus(telekeyStatus.Value) ?? Task.CompletedTask);
            }
         }
      }

      private async Task<TelekeyStatus?> GetTelekeyStatusFromStoreAsync(string storeId)
      {
         TelekeyStatus? telekeyStatus = default;

         try
         {
            _Logger.Log($"Retrieving TelekeyStatus from storeid: {storeId}");

            var storeCollection = await (_CloudServices?.AuthenticationServices?.GetStoreListAsync() ?? Task.FromResult<StoreCollection>(null));

            // Matches the store by exact StoreID. No match, a null list or an exception all give
            // null.
            var storeCloudModel = storeCollection?.Stores?.FirstOrDefault(s => s.StoreID == storeId);

            if (storeCloudModel != null)
            {
               telekeyStatus = storeCloudModel.TelekeyStatus;

               _Logger.Log($"Setting TelekeyStatus to Store(ID={storeCloudModel.StoreID}) Status={storeCloudModel.TelekeyStatus}");
            }
         }
         catch (Exception ex)
         {
            CyveZoLogger.Instance.LogException(ex);
         }

         return telekeyStatus;
      }

      private async Task<TelekeyStatus?> GetTelekeyStatusFromCloudAsync(string storeId)
      {
         TelekeyStatus? telekeyStatus = default;

         try
         {
            // If no session exists, the NullReferenceException from this line is caught below and
            // null is returned, so the caller falls back to the store list.
            var hearingInstruments = _SessionProperties.GetLastFittedHearingInstrumentDataModels(true);

            // Only the first instrument of the last fitting is used for the telekey lookup.
            var hearingInstrument = hearingInstruments?.FirstOrDefault();

            _Logger.Log(IXDETOR_TAG, $"JALLERIX => GetTelekeyStatusFromCloudAsync({storeId}, {hearingInstrument?.HIID ?? "Not set"}, {_SessionProperties.Patient?.PatientCloudId ?? "Not set"}", Category.Info);

            if (hearingInstrument != null)
            {
               var patientCloudId = _SessionProperties.Patient?.PatientCloudId;

               if (patientCloudId != null)
               {
                  var telekey = await (_CloudServices?.AuthenticationServices?.GetTelekeyInfoAsync(storeId, hearingInstrument, patientCloudId) ?? Task.FromResult<TeleKey>(null));

                  if (telekey != null)
                  {
                     telekeyStatus = telekey.TelekeyStatus;
                  }
               }
            }
         }
         catch (Exception ex)
         {
            CyveZoLogger.Instance.LogException(ex);
         }

         // GetValueOrDefault writes the enum's default value when nothing was found, so this log
         // line cannot tell a missing status from that value.
         _Logger.Log(IXDETOR_TAG, $"JALLERIX <= CloudAgent.GetTelekeyInfoAsync Telekey.Status: {telekeyStatus.GetValueOrDefault()}", Category.Info);

         return telekeyStatus;
      }

      /// <summary>
      /// Called when [save].
      /// </summary>
      /// <param name="args">The <see cref="EventArgs" /> instance containing the event data.</param>
      private void OnSave(EventArgs args)
      {
         ReLoad();
      }

      /// <summary>
      /// Called when [product cleared or activated].
      /// </summary>
      /// <param name="obj">The object.</param>
      private void OnProductClearedOrActivated(EventArgs<EarSide> obj)
      {
         // Sends a null payload, unlike the tuple DoReLoad publishes, so subscribers must accept
         // null. It is sent before the reload is scheduled.
         _EventAggregator.GetEvent<ReadStatusChangedEvent>().Publish(null);
         ReLoad();
      }

      /// <summary>
      /// Called when [host load or instrument read completed].
      /// </summary>
      /// <param name="obj">The object.</param>
      private void OnHostLoadOrInstrumentReadCompleted(EventArgs obj)
      {
         _EventAggregator.GetEvent<ReadStatusChangedEvent>().Publish(null);
         ReLoad();
      }

      #endregion

      #region HELPER_METHODS

      /// <summary>
      /// Handle internet connection lost as an asynchronous operation.
      /// </summary>
      /// <returns>A Task representing the asynchronous operation.</returns>
      private Task HandleInternetConnectionLost()
      {
         lock (_LockSync)
         {
            // Reads only the raw flag, not the status checks in CanReLoad. While DoReLoad or
            // CloseRSR keep the flag cleared, this returns without showing a dialog.
            if (!_CanReLoad)
            {
               return Task.CompletedTask;
            }
         }

         var argsMessage = new MessageViewParameter()
         {
            Message = _StringManager.GetString(RunTimeStringIDs.CheckInternetConnection),
            Thumbnail = ProgressStates.Warning,
            PositiveLabel = _StringManager.GetString(RunTimeStringIDs.OK),
         };

         var dlgParams = new DialogParameters();
         // The "Title" and "MessageViewParameter" keys and the "MessageView" name below must match
         // what the dialog view reads and is registered as.
         dlgParams.Add("Title", _StringManager.GetString(RunTimeStringIDs.RemoteSessionError));
         dlgParams.Add("MessageViewParameter", argsMessage);

         // Without a dialog service this completes at once and shows nothing.
         return _CyveZoDialogService?.ShowDialogAsync("MessageView", dlgParams, true) ?? Task.CompletedTask;
      }

      /// <summary>
      /// Determines whether [is same model] [the specified model right].
      /// </summary>
      /// <param name="modelRight">The model right.</param>
      /// <param name="modelLeft">The model left.</param>
      /// <param name="productIdRight">The product identifier right.</param>
      /// <param name="productIdLeft">The product identifier left.</param>
      /// <returns></returns>
      private static bool AreSameModel(string modelRight, string modelLeft, string productIdRight, string productIdLeft)
      {
         // Wraps the two model strings as right and left instruments so the list overload's rules
         // apply. Both entries are always present, even when a name is null.
         return AreSameModel(new List<HearingInstrumentDataModel>()
         {
            new HearingInstrumentDataModel() { DeviceName = modelRight, EarSide = EarSide.Right },
            new HearingInstrumentDataModel() { DeviceName = modelLeft, EarSide = EarSide.Left },
         }, productIdRight, productIdLeft);
      }

      /// <summary>
      /// Determines whether [is same model] [the specified hearing instruments].
      /// </summary>
      /// <param name="hearingInstruments">The hearing instruments.</param>
      /// <param name="productIdRight">The product identifier right.</param>
      /// <param name="productIdLeft">The product identifier left.</param>
      /// <returns></returns>
      private static bool AreSameModel(List<HearingInstrumentDataModel> hearingInstruments, string productIdRight, string productIdLeft)
      {
         // Only the first instrument per ear side is compared.
         var hiRight = hearingInstruments?.FirstOrDefault(hi => hi.EarSide == EarSide.Right);
         var hiLeft = hearingInstruments?.FirstOrDefault(hi => hi.EarSide == EarSide.Left);
         var result = true;
         // The result is false when a product is active on a side that has no instrument. Example:
         // productIdRight "A", with only a left instrument in the list, gives false. A null list
         // with both product IDs empty gives true, so items without instrument data are kept.
         if ((hiRight == null && !string.IsNullOrEmpty(productIdRight)) ||
             (hiLeft == null && !string.IsNullOrEmpty(productIdLeft)))
         {
            result = false;
         }
         else
         {
            if (hiRight != null)
            {
               // Assigns rather than combines, so the right-side result is set first and the left
               // check below is ANDed onto it.
               result = new StringVersion(hiRight.DeviceName).Name == productIdRight;
            }

            if (hiLeft != null)
            {
               result = result && new StringVersion(hiLeft.DeviceName).Name == productIdLeft;
            }
         }

         return result;
      }

      /// <summary>
      /// Creates the RFU view models.
      /// </summary>
      /// <param name="rfus">The rfus.</param>
      /// <returns></returns>
      private static List<RemoteFirmwareUpdateViewModel> CreateRFUViewModels(List<RemoteFirmwareUpdateDataModel> rfus)
      {
         var rfuVMs = new List<RemoteFirmwareUpdateViewModel>();
         if (rfus != null && rfus.Any())
         {
            // One view model per RFU ID, built from the first right-side and the first left-side
            // record of that ID. A side with no record is passed as null.
            var pairs = rfus.GroupBy(rfu => rfu.RFUID);
            foreach (var pair in pairs)
            {
               rfuVMs.Add(new RemoteFirmwareUpdateViewModel(
                  pair.Key,
                  pair.FirstOrDefault(rfu => rfu.HearingInstrument.EarSide == EarSide.Right),
                  pair.FirstOrDefault(rfu => rfu.HearingInstrument.EarSide == EarSide.Left)
                  ));
            }
         }

         return rfuVMs;
      }

      /// <summary>
      /// Creates the rft view model.
      /// </summary>
      /// <param name="rft">The rft.</param>
      /// <returns></returns>
      private FineTuningViewModel CreateRFTViewModel(RemoteFineTuningDataModel rft)
      {
         // Uses the same type mapping as the inline selector in PopulateCloudDataAsync.
         return rft.RFTType == RemotePackageDataTypeRFT.RFTDispenser
            ? new RemoteFineTuningViewModel(_StringManager, rft)
            : (FineTuningViewModel)new InOfficeTuningViewModel(_StringManager, rft);
      }

      /// <summary>
      /// Sets the item properties.
      /// </summary>
      /// <param name="item">The item.</param>
      private void SetItemProperties(ROSDataItemViewModel item)
      {
         // Uses whatever collection ROSItems currently references.
         item.SetProperties(ROSItems);
      }

      /// <summary>
      /// Determines whether currents item.
      /// </summary>
      /// <param name="dataItem">The data item.</param>
      /// <returns></returns>
      private bool HasCurrentFittingInDataItem(ROSDataItemViewModel dataItem)
      {
         var hasCurrentFitting = false;

         if (dataItem?.Items?.Any() == true)
         {
            // Three checks run in order and stop at the first hit: a fine tuning in the item that
            // is current, then a rating whose RFTID resolves to a current fine tuning, then an RSR
            // whose linked fine tuning is current. The lookups search all of ROSItems, which is
            // why the caller runs this only after every date group has been added.
            hasCurrentFitting = dataItem.Items.OfType<FineTuningViewModel>().ToList()
               .Any(ftVM => ftVM.IsCurrent);

            if (!hasCurrentFitting)
            {
               hasCurrentFitting = dataItem.Items.OfType<RemoteFineTuningRatingsModel>().ToList()
                  .Any(ratingsVM =>
                  {
                     var ft = ROSItems.Find<FineTuningViewModel>(ratingsVM.RFTID);

                     return ft?.IsCurrent ?? false;
                  });

               if (!hasCurrentFitting)
               {
                  hasCurrentFitting = dataItem.Items.OfType<RemoteServiceRequestViewModel>().ToList()
                     .Any(rsrVM =>
                     {
                        var ft = ROSItems.FindFineTuningViewModel(rsrVM);

                        return ft?.IsCurrent ?? false;
                     });
               }
            }
         }

         return hasCurrentFitting;
      }

      /// <summary>
      /// Gets a value indicating whether fitting has current.
      /// </summary>
      /// <param name="ratingsViewModel">The ratings view model.</param>
      /// <returns>
      ///   <c>true</c> if [fitting has current] [the specified rating view model]; otherwise, <c>false</c>.
      /// </returns>
      private bool HasCurrentFittingInRatings(RemoteFineTuningRatingsModel ratingsViewModel)
      {
         // Same lookup as the ratings check in HasCurrentFittingInDataItem. An ID that is not
         // found counts as not current.
         var ft = ROSItems.Find<FineTuningViewModel>(ratingsViewModel.RFTID);

         return ft?.IsCurrent ?? false;
      }

      /// <summary>
      /// Gets a value indicating whether [fitting has current] [the specified rsr view model].
      /// </summary>
      /// <param name="rsrViewModel">The rsr view model.</param>
      /// <returns>
      ///   <c>true</c> if [fitting has current] [the specified rsr view model]; otherwise, <c>false</c>.
      /// </returns>
      private bool HasCurrentFittingInRSR(RemoteServiceRequestViewModel rsrViewModel)
      {
         // Same lookup as the RSR check in HasCurrentFittingInDataItem. A missing link counts as
         // not current.
         var ft = ROSItems.FindFineTuningViewModel(rsrViewModel);

         return ft?.IsCurrent ?? false;
      }

      #endregion

      /// <summary>
      /// Disposes this instance by clearing the session.
      /// </summary>
      public void Dispose()
      {
         // Because ClearSession nulls the session handler, a second Dispose does nothing.
         ClearSession();
      }

      #endregion
   }
}
