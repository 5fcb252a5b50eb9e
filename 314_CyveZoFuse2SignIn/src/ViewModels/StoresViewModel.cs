/*
 * Drives the store-selection step of sign-in: once initialized and holding a token, it fetches the
 * store list, shows it sorted by name and picks a store. The token can come from dialog
 * parameters, navigation parameters or TokenSetEvent, and each route funnels into
 * SafeTryGetStores, which posts TryGetStores to the UI dispatcher. With fewer than two stores
 * Continue runs at once; otherwise the earlier or first store is preselected and the user confirms
 * through ContinueCommand. Continue checks connectivity, then routes to a migration prompt, signs
 * in itself when WillExit was set, or publishes the chosen store with its token. Fetch failures
 * navigate back to SignInView.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Windows;
using DRANOZA.Fitting.Preferences;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.SignIn.Events;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Exceptions;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Logging.Interfaces;
using System.Windows.Threading;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;

namespace CyveZo.Fuse2.SignIn.ViewModels
{
    public sealed class StoresViewModel : BaseViewModel, INavigationAware
    {
        public DelegateCommand ContinueCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }

        /// <summary>
        /// Logged at warning level when the service returns no collection; the catch path builds
        /// its own message with the same prefix.
        /// </summary>
        private const string STORE_LIST_WARNING_MESSAGE = "Store List is null";

        private readonly IEventAggregator _EventAggregator;
        private readonly ICyveZoLogger _Logger;
        private readonly IAuthenticationServices _AuthenticationServices;
        private readonly IRegionManager _RegionManager;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IPreferenceService _PreferenceService;

        /// <summary>
        /// No store fetch starts while this is null.
        /// </summary>
        private SecureToken _Token = null;
        /// <summary>
        /// Follows SelectedStore and is Undefined when nothing is selected; it is sent in
        /// SignInPayload and to UpdateTeleaudiologyStatus.
        /// </summary>
        private TelekeyStatus _TelekeyStatus = TelekeyStatus.Undefined;

        /// <summary>
        /// Read from the WillExit navigation parameter; when true, Continue serializes the token
        /// and signs in here, and the flag is passed back on navigation to SignInView.
        /// </summary>
        private bool _IsShutdownRequested;
        private string _StoreId;
        /// <summary>
        /// True when navigated with Mode=Save; in that mode a failed fetch navigates in
        /// ConnectionFlowRootRegion, the migration prompt is skipped and Continue never closes the
        /// dialog.
        /// </summary>
        private bool _IsInSave;
        private bool _IsClosing;
        private bool _IsInternetDisconnected;
        /// <summary>
        /// True while TryGetStores is loading; CanContinue returns false meanwhile.
        /// </summary>
        private bool _IsStoreListUpdateInProgress;
        private StoreViewModel _SelectedStore;
        private ObservableCollection<StoreViewModel> _DispenserStores;

        public string StoreId
        {
            get
            {
                return _StoreId;
            }
            set
            {
                SetProperty(ref _StoreId, value);
            }
        }

        public bool IsInSave
        {
            get
            {
                return _IsInSave;
            }
            set
            {
                SetProperty(ref _IsInSave, value);
            }
        }

        public bool IsClosing
        {
            get
            {
                return _IsClosing;
            }
            set
            {
                SetProperty(ref _IsClosing, value);
            }
        }

        public bool IsInternetDisconnected
        {
            get
            {
                return _IsInternetDisconnected;
            }
            set
            {
                SetProperty(ref _IsInternetDisconnected, value);
            }
        }

        public bool IsStoreListUpdateInProgress
        {
            get
            {
                return _IsStoreListUpdateInProgress;
            }
            set
            {
                SetProperty(ref _IsStoreListUpdateInProgress, value);
            }
        }

        public StoreViewModel SelectedStore
        {
            get
            {
                return _SelectedStore;
            }
            set
            {
                // StoreId and the status are resynced only when the selection actually changes;
                // clearing the selection empties StoreId, which disables ContinueCommand.
                if (SetProperty(ref _SelectedStore, value))
                {
                    StoreId = SelectedStore?.StoreId ?? string.Empty;
                    _TelekeyStatus = SelectedStore?.TelekeyStatus ?? TelekeyStatus.Undefined;
                }
            }
        }

        public ObservableCollection<StoreViewModel> DispenserStores
        {
            get
            {
                return _DispenserStores;
            }
            set
            {
                SetProperty(ref _DispenserStores, value);
            }
        }

        /// <summary>
        /// Passes null for every service and dependency.
        /// </summary>
        public StoresViewModel() : this(null, null, null, null, null, null, null, null)
        {
        }

        public StoresViewModel(ICyveZoDialogService cyvezoDialogService, IEventAggregator eventAggregator, 
            IStringServiceManager stringService,ICyveZoLogger logger, IAuthenticationServices authenticationServices, IRegionManager regionManager,
            IFittingAPISessionPropertiesHandler sessionHandler, IPreferenceService preferenceService)
            : base(stringService, cyvezoDialogService)
        {
            //设置服务
            _AuthenticationServices = authenticationServices;
            _EventAggregator = eventAggregator;
            _Logger = logger;
            _RegionManager = regionManager;
            _SessionHandler = sessionHandler;
            _PreferenceService = preferenceService;

            //默认配置
            _IsClosing = false;

            // CanContinue is re-evaluated whenever IsStoreListUpdateInProgress or StoreId raises a
            // change, so the button enables only after loading ends with a store chosen.
            ContinueCommand = new DelegateCommand(() => Continue().Await(), CanContinue).ObservesProperty(() => IsStoreListUpdateInProgress).ObservesProperty(() => StoreId);
            CancelCommand = new DelegateCommand(() => CancelCommandExecute().Await());
            DispenserStores = new ObservableCollection<StoreViewModel>();

            // Lets a token delivered later start a store fetch; Dispose removes this subscription.
            _EventAggregator?.GetEvent<TokenSetEvent>().Subscribe(OnTokenSet);
            _IsInSave = false;


            InitializeStrings();
        }

        /// <summary>
        /// Only stores the token; no fetch starts here, since SafeTryGetStores runs from
        /// Initialize, a later token or navigation.
        /// </summary>
        public override Task OnDialogOpened(IDialogParameters parameters)
        {
            if (parameters != null && parameters.ContainsKey("Token"))
            {
                _Token = parameters.GetValue<SecureToken>("Token");
            }

            return base.OnDialogOpened(parameters);
        }

        public override void Initialize()
        {
            // The guard makes this run once; the fetch it starts is dropped if no token is held
            // yet.
            if (!IsInitialized)
            {
                base.Initialize();
                IsClosing = false;
                IsInitialized = true;

                SafeTryGetStores();
            }
        }

        private void InitializeStrings()
        {
            if (IsInDesignMode)
            {
                AddStrings(typeof(DesignTimeStringIDs));
            }
            else
            {
                AddStrings(typeof(RunTimeStringIDs));
            }
        }

        /// <summary>
        /// A null token keeps the previous one but still retries the fetch, which proceeds only if
        /// a token was already held.
        /// </summary>
        private void OnTokenSet(SecureToken token)
        {
            if (token != null)
            {
                _Token = token;
            }

            SafeTryGetStores();
        }

        private void SafeTryGetStores()
        {
            // Both conditions are required, and a call that fails them is dropped, not queued.
            // BeginInvoke at Send priority runs the fetch on the UI thread ahead of other queued
            // work, so the collection and properties are changed on that thread.
            if (IsInitialized && _Token != null)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => TryGetStores().Await(false)), DispatcherPriority.Send);
            }
        }

        private async Task TryGetStores()
        {
            // Remembered before the selection is cleared, because clearing SelectedStore also
            // empties StoreId; it lets a refresh reselect the same store.
            var existingStoreId = this.StoreId;
            this.IsStoreListUpdateInProgress = true;
            this.SelectedStore = null;
            this.ClearDispenserStores();

            StoreCollection storeList = null;
            try
            {
                // ConfigureAwait(true) resumes on the captured UI context so the collection below
                // is replaced on the dispatcher thread.
                storeList = await _AuthenticationServices.GetStoreListAsync().ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                // Any failure is logged and ends the method early; an InternetConnectionException
                // also publishes InternetDisconnectedEvent(true) and logs the full exception.
                _Logger.Log($"Store List is null: {ex.Message}", Category.Warn);
                if (ex is InternetConnectionException)
                {
                    _EventAggregator.GetEvent<InternetDisconnectedEvent>().Publish(true);
                    _Logger.LogException(ex);
                }

                // Outside Save mode SignInView is shown in SignInDialogRegion; in Save mode it is
                // shown in ConnectionFlowRootRegion with Mode=Save. Both carry the WillExit flag.
                if (IsInSave == false)
                {
                    _RegionManager.RequestNavigate("SignInDialogRegion", new Uri("SignInView", UriKind.Relative), NavigationResultCallback,
                        new NavigationParameters { { "WillExit", _IsShutdownRequested } });

                    return;
                }

                this._RegionManager.RequestNavigate("ConnectionFlowRootRegion", new Uri("SignInView", UriKind.Relative), NavigationResultCallback,
                    new NavigationParameters() { { "Mode", "Save" }, { "WillExit", _IsShutdownRequested } });

                return;

            }

            if (storeList != null)
            {
                var list = new List<StoreViewModel>();
                // Null entries are skipped and the rest are sorted by StoreName, so rows named B,
                // A, C show as A, B, C.
                foreach (StoreModel s in storeList.Stores)
                {
                    if (s != null)
                    {
                        list.Add(new StoreViewModel(s.StoreID, s.StoreName, s.Address, s.TelekeyStatus));
                    }
                }

                DispenserStores = new ObservableCollection<StoreViewModel>(list.OrderBy(p => p.StoreName));
                // Hooks each new row so that checking IsSelected on it updates SelectedStore.
                SubscribeStorePropertyChanged();
            }
            else
            {
                _Logger.Log(STORE_LIST_WARNING_MESSAGE, Category.Warn);
                // A null payload reaches StoreSelectedWithTokenEvent subscribers; DispenserStores
                // stays null from ClearDispenserStores, so the count below is 0.
                _EventAggregator?.GetEvent<StoreSelectedWithTokenEvent>().Publish(null);
            }
            this.IsStoreListUpdateInProgress = false;

            // Trace: 0 stores leave SelectedStore null and Continue runs with an empty StoreId; 1
            // store is selected and continued without user input; with 3 stores and a remembered
            // StoreId matching the second, that one is reselected, and with no match the first
            // sorted store is.
            var storesCount = this.DispenserStores?.Count ?? 0;

            if (storesCount < 2)
            {
                this.SelectedStore = this.DispenserStores?.FirstOrDefault();
                await Continue().ConfigureAwait(true);
            }
            else
            {
                StoreViewModel selectedStore = string.IsNullOrEmpty(existingStoreId)
                    ? null
                    : this.DispenserStores.FirstOrDefault(store => store.StoreId == existingStoreId);

                if (selectedStore == null)
                {
                    selectedStore = this.DispenserStores[0];
                    if (selectedStore != null)
                    {
                        // Setting IsSelected marks the row and, through Store_PropertyChanged,
                        // already assigns SelectedStore; the assignment after this branch sets the
                        // same store.
                        selectedStore.IsSelected = true;
                    }
                }
                else
                {
                    selectedStore.IsSelected = true;
                }

                this.SelectedStore = selectedStore;
            }
        }

        /// <summary>
        /// Pairs with UnSubscribeStorePropertyChanged; each call adds one handler per non-null row,
        /// so it runs once per new collection.
        /// </summary>
        private void SubscribeStorePropertyChanged()
        {
            if (DispenserStores?.Any() == true)
            {
                foreach (var store in DispenserStores)
                {
                    if (store != null)
                    {
                        store.PropertyChanged += Store_PropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Run before the rows are discarded so old rows stop updating SelectedStore.
        /// </summary>
        private void UnSubscribeStorePropertyChanged()
        {
            if (DispenserStores?.Any() == true)
            {
                foreach (var store in DispenserStores)
                {
                    if (store != null)
                    {
                        store.PropertyChanged -= Store_PropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Only a row becoming selected changes SelectedStore; unchecking a row leaves the current
        /// selection and StoreId as they are.
        /// </summary>
        private void Store_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(StoreViewModel.IsSelected))
            {
                if (sender is StoreViewModel store && store.IsSelected)
                {
                    SelectedStore = store;
                }
            }
        }

        /// <summary>
        /// After unhooking and clearing, the property is set to null; TryGetStores assigns a fresh
        /// collection when stores arrive, and otherwise it stays null.
        /// </summary>
        private void ClearDispenserStores()
        {
            if (DispenserStores != null)
            {
                UnSubscribeStorePropertyChanged();
                DispenserStores.Clear();
                DispenserStores = null;
            }
        }

        /// <summary>
        /// Closes SignInMainView with a Cancel result, without fetching, publishing or signing in.
        /// </summary>
        private Task CancelCommandExecute()
        {
            DialogResult result = new DialogResult(ButtonResult.Cancel);

            return this.RaiseRequestCloseDialog(result, "SignInMainView");
        }

        /// <summary>
        /// Sets IsClosing, checks connectivity, then takes one of three branches; only the
        /// migration branch returns before the close step at the end.
        /// </summary>
        private async Task Continue()
        {
            IsClosing = true;

            // The check runs on a pool thread, and ConfigureAwait(true) brings the rest of the
            // method back to the UI context.
            bool hasInternet = await Task.Run(async () => await InternetConnectionHelper.CheckInternetConnection()).ConfigureAwait(true);

            if (hasInternet == false)
            {
                // With no connection the warning stays up for 3 seconds, the user is marked signed
                // out, InternetConnectionLostEvent and UserSignedInEvent(false) are published, and
                // IsClosing is reset so the view stays open.
                IsInternetDisconnected = true;

                await Task.Delay(3000); //wait 3 seconds to let user to see the warning

                _SessionHandler.IsUserSignedIn = false;

                if (IsInSave == false)
                {
                    // Outside Save mode the loading flag is also cleared, which lets CanContinue
                    // return true again.
                    IsStoreListUpdateInProgress = false;
                }
                _EventAggregator?.GetEvent<InternetConnectionLostEvent>()?.Publish(null);
                _EventAggregator?.GetEvent<UserSignedInEvent>().Publish(false);

                IsClosing = false;

                return;
            }

            // A nonzero stored integer under this key enables the migration prompt; 0 disables it.
            var migrationPromptOnFirstLoginEnabled = _PreferenceService.GetValue<int>("cloudAdLoginJallerix") != 0;

            // Taken only outside Save mode with a token whose partner user is not activated and
            // the prompt enabled; the store choice is still published, MigrationPromptView
            // receives the token, the dialog title changes, and the dialog stays open.
            if (IsInSave == false && ((_Token != null && !_Token.IsPartnerUserActivated) && migrationPromptOnFirstLoginEnabled))
            {
                SetToken();
                _RegionManager.RequestNavigate("SignInDialogRegion", new Uri("MigrationPromptView", UriKind.Relative), NavigationResultCallback, new NavigationParameters { { "Token", _Token } });

                await CyveZoDialogService.UpdateDialogTitleAsync(GetString(RunTimeStringIDs.IXDETOROnlineServices));

                return;
            }
            else if (_IsShutdownRequested)
            {
                // The name passed to SerializeToken is the token's first and last name joined by a
                // space, so "A" and "B" give "A B"; afterwards the user is marked signed in, the
                // status goes to the session, and UserSignedInEvent(true) is published.
                string storeName = String.Format("{0} {1}", _Token.FirstName, _Token.LastName);

                await _AuthenticationServices.SerializeToken(_Token, storeName, this.StoreId, true, true, _Token?.Email).ConfigureAwait(true);
                _SessionHandler.IsUserSignedIn = true;
                await _SessionHandler.UpdateTeleaudiologyStatus(_TelekeyStatus).ConfigureAwait(true);

                _EventAggregator?.GetEvent<UserSignedInEvent>().Publish(true);

                _Logger.Log($"Token saved and signed in successfully",Category.Info);
            }
            else
            {
                // The default branch only publishes the token with the chosen store and status.
                SetToken();
            }

            // In Save mode the dialog is left open; otherwise it closes with OK after the WillExit
            // or default branch.
            if (IsInSave == false)
            {
                await this.RaiseRequestCloseDialog(new DialogResult(ButtonResult.OK), "SignInMainView");
            }
        }

        private void SetToken()
        {
            // Carries the token, current StoreId and status; StoreId is empty when no store was
            // selected.
            _EventAggregator?.GetEvent<StoreSelectedWithTokenEvent>().Publish(new SignInPayload { Token = _Token, StoreID = StoreId, TelekeyStatus = _TelekeyStatus });
        }

        /// <summary>
        /// Example: while loading, or once loaded with StoreId "", this returns false; with loading
        /// done and a store chosen it returns true.
        /// </summary>
        private bool CanContinue()
        {
            return !IsStoreListUpdateInProgress && !string.IsNullOrEmpty(StoreId);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            IsClosing = false;

            // Matched case-insensitively, so "save" also counts; a null context or missing Mode
            // gives false.
            IsInSave = String.Equals(navigationContext?.Parameters["Mode"] as String, "Save", StringComparison.OrdinalIgnoreCase);
            // When navigationContext is null these reads are skipped and the earlier values stay.
            navigationContext?.Parameters.TryGetValue("WillExit", out _IsShutdownRequested);
            navigationContext?.Parameters.TryGetValue("Token", out _Token);
            // Fetches only when a token is present and no stores are loaded, so returning to a
            // filled view does not refetch.
            if (_Token != null && DispenserStores?.Any() != true)
            {
                SafeTryGetStores();
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true makes Prism reuse this instance for every navigation to this view.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Marks the view as closing when navigation leaves it; OnNavigatedTo resets the flag.
            IsClosing = true;
        }

        /// <summary>
        /// Removes the token subscription first so no fetch starts during teardown, then drops the
        /// selection and unhooks and clears the rows.
        /// </summary>
        public override void Dispose()
        {
            _EventAggregator?.GetEvent<TokenSetEvent>().Unsubscribe(OnTokenSet);
            SelectedStore = null;
            ClearDispenserStores();
            IsClosing = false;
            base.Dispose();
        }

        private void NavigationResultCallback(NavigationResult nr)
        {
            // Navigation errors are only logged; the view stays where it is.
            if (nr.Error != null) _Logger.LogException(nr.Error);
        }

        /// <summary>
        /// Identifiers passed to AddStrings and GetString at run time.
        /// </summary>
        private static class RunTimeStringIDs
        {
            public const string SelectStore = "9040";
            public const string Cancel = "7726";
            public const string ContinueButton = "7575";
            public const string ConnectError = "4158";
            public const string LoadingStore = "9618";
            public const string IXDETOROnlineServices = "9031";
            public const string WebConnectFailedMessage = "9037";
        }

        /// <summary>
        /// Registered instead of the run-time identifiers when IsInDesignMode is true.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> SelectStore = new Tuple<string, ObjectName>("SelectStore", new ObjectName(-1, "SelectStore"));
            public static readonly Tuple<string, ObjectName> ContinueButton = new Tuple<string, ObjectName>("ContinueButton", new ObjectName(-1, "ContinueButton"));
            public static readonly Tuple<string, ObjectName> LoadingStores = new Tuple<string, ObjectName>("LoadingStore", new ObjectName(-1, "LoadingStore"));
            public static readonly Tuple<string, ObjectName> IXDETOROnlineServices = new Tuple<string, ObjectName>("IXDETOROnlineServices", new ObjectName(-1, "IXDETOROnlineServices"));
        }
    }
}
