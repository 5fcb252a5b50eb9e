/*
 * Runs a notifications popup. It loads messages through the message manager and wraps each one in
 * a MessageViewModel inside an observable collection. That collection is shown through a
 * ListCollectionView that filters on a shared FilterStatus and sorts descending on the message
 * date path. Loads start from the constructor, a DispatcherTimer, sign-in changes or the commands,
 * and their results come back through MessageManagerEvent. That handler maps each outcome to
 * warning and error bar states and rebuilds the page. Filter setters change FilterStatus and raise
 * property changes; PopupViewModel_PropertyChanged reacts to those by rebuilding the list or
 * re-evaluating command CanExecute. The class also resolves a Brand for a message from its label,
 * brand id, customer code and assist app version, and supplies patient name matches for
 * autocomplete.
 */
using Prism.Commands;
using Prism.Events;
using CyveZo.Fuse2.FSNotify.Events;
using CyveZo.Fuse2.FSNotify.Support;
using CyveZo.Fuse2.FSNotify.AutoComplete;
using CyveZo.Fuse2.MessageService.Interfaces;
using CyveZo.Fuse2.MessageService.Models;
using CyveZo.Fuse2.MessageService.Support;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.RemoteFineTuning.Enums;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Brand = CyveZo.Fuse2.FSNotify.Support.Brand;

namespace CyveZo.Fuse2.FSNotify.ViewModels
{
    public class PopupViewModel : BaseViewModel, IAutoCompleteDataProvider
    {
        

        
        /// <summary>
        /// Keys into the string service, registered through AddStrings in InitializePopup and
        /// resolved through GetString; the values are lookup keys, not display text.
        /// </summary>
        private static class RunTimeStringIDs
        {
            public const string MarkAllAsRead = "9141";
            public const string GNNotifications = "9142";
            public const string InternetConnectionErrorMessage = "9144";
            public const string GNCloudNotAvailable = "9826";
            public const string LoadMoreNotifications = "9145";
            public const string TryAgain = "3299";
            public const string All = "3503";
            public const string Unread = "9146";
            public const string Filter = "9147";
            public const string CloseFilter = "9148";
            public const string HCP = "9149";
            public const string State = "3698";
            public const string Patient = "3243";
            public const string Loading = "3650";
            public const string Type = "9150";
            public const string SignInNeeded = "9322";
            public const string PatientName = "9432";
            public const string NewNotificationCount = "9138";
            public const string UpdateErrorConsent = "9840";
        }

        /// <summary>
        /// Property path on MessageViewModel used as the view's only sort key, applied in
        /// descending order in the constructor.
        /// </summary>
        private const string DEFAULT_FILTER = "Message.MessageDate";
        /// <summary>
        /// Labels compared with a message's BrandLabel in GetByBrandLabel; AP_LABEL is used only to
        /// exclude a brand in GetAlternateGartaVanBrand.
        /// </summary>
        private const string DORRIDOR_LABEL = "SP";
        private const string DRALARIXLTD_LABEL = "RL";
        private const string TORVINOR_LABEL = "HA";
        private const string GARRADEX_LABEL = "NH";
        private const string AP_LABEL = "AP";
        private readonly ICyveZoLogger _Logger;

        private IMessageManager _MessageManager;
        /// <summary>
        /// Created, retargeted or dropped only by UpdateTimer; TryPollUpdates and GetNotifyMessages
        /// stop and restart it around their work.
        /// </summary>
        private DispatcherTimer _Timer;
        /// <summary>
        /// Page counter passed to GetPagedMessages and PrepareToFilter; it is set to 1 by
        /// InitializePopup and FilterAllMessages and raised by one for each LoadMorePagesList.
        /// </summary>
        private int _CurrentPage;
        /// <summary>
        /// True from the moment OnMessageUpdateStarted sends an update until
        /// ProceedAfterMessageUpdate handles "MessagesUpdated"; while true, timer ticks skip
        /// reloading for signed-in users and new MessageViewModels are created with the updating
        /// flag set.
        /// </summary>
        private bool _IsUpdatingMessage;
        /// <summary>
        /// Single filter state shared by the filter setters, OnFilterMessage and the two
        /// list-rebuild methods.
        /// </summary>
        private FilterStatus _FilterStatus;

        private IMessageUpdater _MessageUpdater;
        /// <summary>
        /// Written by OnMessageUpdateWithPayload and read by OnMessageUpdateStarted, so a later
        /// payload replaces an earlier one.
        /// </summary>
        private UpdateMessageLoad _MessageUpdatePayload;
        /// <summary>
        /// Becomes true when a connection check fails and false after ReConnectExec reloads;
        /// CanReconnect returns it directly.
        /// </summary>
        private bool _CanReconnect;

        private PrefSettings _PrefSettings;
        private BrandsCollection _Brands;
        private ObservableCollection<MessageViewModel> _PagedMessages;
        /// <summary>
        /// Null until the first read of TimeToPollforWebUpdates, the first timer tick with
        /// supported entries, or the first call to ResetTimeToPollforWebUpdates.
        /// </summary>
        private bool? _TimeToPollforWebUpdates = null;

        #region Properties
 
        /// <summary>
        /// Runs the action at once when called on the application dispatcher's thread; otherwise it
        /// queues the action with BeginInvoke and returns without waiting, so callers off that
        /// thread continue before the action has run. A null action is ignored.
        /// </summary>
        private static void RunOnUIThread(Action action, DispatcherPriority priority = DispatcherPriority.DataBind)
        {
            if (action != null)
            {
                if (!Application.Current.Dispatcher.CheckAccess())
                {
                    Application.Current.Dispatcher.BeginInvoke(action, priority);
                }
                else
                {
                    action();
                }
            }
        }


        public ICommand SearchChangedCommand { get; private set; }
        public ICommand PatientFilterSelectedCommand { get; private set; }
        public ICommand LoadMoreMessagesCommand { get; private set; }
        public ICommand LaunchWebPage { get; private set; }
        public ICommand MarkAllReadCommand { get; private set; }
        public ICommand ReloadCommand { get; private set; }
        public ICommand ReConnectCommand { get; private set; }

        public IEventAggregator EventAggregator { get; private set; }
        public ICloudServices CloudServices { get; private set; }

        /// <summary>
        /// Patient list owned by the message manager, read by SearchChanged and GetMatches.
        /// </summary>
        private List<Name> Patients { get => _MessageManager.Patients; }
        public ObservableCollection<Name> Dispensers { get => _MessageManager.Dispensers; }
        /// <summary>
        /// Default view over _PagedMessages, given its filter predicate and sort in the
        /// constructor.
        /// </summary>
        public ListCollectionView FilteredMessagesView { get; private set; }

        public string Language
        {
            get => _PrefSettings?.DefaultLocale;
        }

        /// <summary>
        /// Reading this has a side effect: when no value is held yet, ResetTimeToPollforWebUpdates
        /// runs, which may save a poll time in preferences. After that reset the field always holds
        /// a value, so the true fallback does not apply.
        /// </summary>
        private bool TimeToPollforWebUpdates
        {
            get
            {
                if (!_TimeToPollforWebUpdates.HasValue)
                {
                    _Logger?.Log("Initial ResetTimeToPollforWebUpdates call", Category.Info);
                    ResetTimeToPollforWebUpdates();
                }
                return _TimeToPollforWebUpdates.GetValueOrDefault(true);

            }
        }

        #endregion

        #region Message List Properties

        private bool _IsSearchFieldEmpty;
        public bool IsSearchFieldEmpty
        {
            get => _IsSearchFieldEmpty;
            set => SetProperty(ref _IsSearchFieldEmpty, value);
        }

        private string _NewMessageNumber;
        public string NewMessageNumber
        {
            get => _NewMessageNumber;
            set
            {
                // SetProperty returns true only on a real change, so the count event and tooltip
                // refresh fire only when the text differs.
                if (SetProperty(ref _NewMessageNumber, value))
                {
                    OnNewMessageNumberUpdated();
                }
            }
        }

        /// <summary>
        /// No equality check here, so every assignment raises a change, and
        /// PopupViewModel_PropertyChanged rebuilds the list each time.
        /// </summary>
        public TypeFilter SelectedTypeFilterItem
        {
            get => _FilterStatus.Type;
            set
            {
                _FilterStatus.Type = value;
                RaisePropertyChanged("SelectedTypeFilterItem");
            }
        }
        /// <summary>
        /// Same as the type filter: every assignment raises a change and triggers a full rebuild
        /// through the property-changed handler.
        /// </summary>
        public StateFilter SelectedStateFilterItem
        {
            get => _FilterStatus.State;
            set 
            { 
                _FilterStatus.State = value;
                RaisePropertyChanged("SelectedStateFilterItem");
            }
        }

        /// <summary>
        /// Localized label for the catch-all dispenser entry; InitializeFilters adds a Name with
        /// this text to Dispensers, and SelectedHCPFilterItem compares against it.
        /// </summary>
        public ObjectName AllDispensers { get; private set; }

        private int _SelectedHCPIndex;
        public int SelectedHCPIndex
        {
            get => _SelectedHCPIndex;
            set => SetProperty(ref _SelectedHCPIndex, value);
        }

        private Name _SelectedHCPFilterItem;
        /// <summary>
        /// Only a value found in Dispensers becomes the dispenser filter; anything else stores null
        /// there. Null resets the type filter to All, and a value other than the "All" entry
        /// switches it to Patient. Each type change raises its own notification before this one, so
        /// one assignment can rebuild the list twice.
        /// </summary>
        public Name SelectedHCPFilterItem
        {
            get => _SelectedHCPFilterItem;
            set
            {
                if (value != SelectedHCPFilterItem)
                {
                    _SelectedHCPFilterItem = value;
                    _FilterStatus.Dispenser = Dispensers.Contains(value) ? value : null;
                    if (value == null)
                    {
                        if (_FilterStatus.Type != TypeFilter.All)
                        {
                            _FilterStatus.Type = TypeFilter.All;
                            RaisePropertyChanged("SelectedTypeFilterItem");
                        }
                    }
                    else
                    {
                        if (value?.FullName != AllDispensers?.StringValue && _FilterStatus.Type != TypeFilter.Patient)
                        {
                            _FilterStatus.Type = TypeFilter.Patient;
                            RaisePropertyChanged("SelectedTypeFilterItem");
                        }
                    }
                    RaisePropertyChanged("SelectedHCPFilterItem");
                }
            }
        }

        /// <summary>
        /// Forces the type filter to Patient without raising SelectedTypeFilterItem; no handler
        /// reacts to this name, so the view is rebuilt only by later filter changes or commands.
        /// </summary>
        public Name SelectedPatient
        {
            get => _FilterStatus.Patient;
            set
            {
                if (value != _FilterStatus.Patient)
                {
                    _FilterStatus.Patient = value;
                    _FilterStatus.Type = TypeFilter.Patient;
                    RaisePropertyChanged("SelectedPatient");
                }
            }
        }

        public string PatientFilterText
        {
            get => _FilterStatus.PatientFilter;
            // The setter raises the change before calling FilterAllMessages. For an empty or null
            // value the handler also calls FilterAllMessages, so the list is rebuilt twice in that
            // case.
            set
            {
                if (value != _FilterStatus.PatientFilter)
                {
                    _FilterStatus.PatientFilter = value;
                    _FilterStatus.Type = TypeFilter.Patient;
                    RaisePropertyChanged("PatientFilterText");
                    FilterAllMessages();
                }
            }
        }

        private bool _IsDownloadActive;
        public bool IsDownloadActive
        {
            get => _IsDownloadActive;
            set => SetProperty(ref _IsDownloadActive, value);
        }


        /// <summary>
        /// Starts true and is set back to true only on "InitialLoadComplete"; a failed connection
        /// check clears it, which disables MarkAllReadCommand.
        /// </summary>
        private bool _IsInternetConnected = true;
        private bool _IsSignedIn = true;

        public bool IsSignedIn
        {
            get => _IsSignedIn;
            set => SetProperty(ref _IsSignedIn, value);
        }

        private WarningBarState _CurrentWarningBarState;
        /// <summary>
        /// The warning text is recomputed only on a real change; the property change also makes the
        /// handler re-evaluate the Mark all read and Reload commands.
        /// </summary>
        public WarningBarState CurrentWarningBarState
        {
            get => _CurrentWarningBarState;
            set
            {
                if (SetProperty(ref _CurrentWarningBarState, value))
                {
                    UpdateWarningMessage();
                }
            }
        }


        private ErrorBarState _CurrentErrorBarState;
        public ErrorBarState CurrentErrorBarState
        {
            get => _CurrentErrorBarState;
            // Unlike the warning bar, the error text is recomputed even when the same state is
            // assigned again.
            set
            {
                SetProperty(ref _CurrentErrorBarState, value);
                UpdateErrorMessages();
            }
        }


        private string _ErrorMessage;
        public string ErrorMessage
        {
            get => _ErrorMessage;
            set => SetProperty(ref _ErrorMessage, value);
        }
        private ObjectName _WarningMessage;
        public ObjectName WarningMessage
        {
            get => _WarningMessage;
            set => SetProperty(ref _WarningMessage, value);
        }

        /// <summary>
        /// Shows the count text whenever NewMessageNumber is non-empty. Because
        /// GetNewMessageNumber().ToString() is never empty (zero gives "0"), the warning text
        /// appears only after ClearMessageList has emptied the number.
        /// </summary>
        public string ToolTipText
        {
            get => string.IsNullOrEmpty(NewMessageNumber) ? WarningMessage?.StringValue : GetMessageWithNumber();
        }




        private bool _StaysOpen;
        public bool StaysOpen
        {
            get => _StaysOpen;
            set => SetProperty(ref _StaysOpen, value);
        }
        
        private MessageViewModel _RFUpdateMessageViewModel;
        /// <summary>
        /// StaysOpen mirrors whether a view model is held, changing only when the held reference
        /// changes.
        /// </summary>
        public MessageViewModel RFUpdateMessageViewModel
        {
            get => _RFUpdateMessageViewModel;
            set
            {
                if (SetProperty(ref _RFUpdateMessageViewModel, value))
                {
                    StaysOpen = _RFUpdateMessageViewModel != null;
                }
            }
        }

        public BrandsCollection AvailableBrands
        {
            get => _Brands;
        }


        #endregion

        #region Init


        public PopupViewModel() : this(null, null, null, null, null, null, null, null)
        {
        }

        /// <summary>
        /// The view is configured before InitializePopup starts, so messages added by the first
        /// load already go through the filter and sort. The manager event and PropertyChanged hooks
        /// are attached inside InitializeMessages, while the aggregator subscriptions wait for the
        /// continuation given to Await.
        /// </summary>
        public PopupViewModel(ICloudServices cloudServices,
                               IEventAggregator eventAggregator,
                               IStringServiceManager stringService,
                               IMessageManager messageManager,
                               PrefSettings prefSettings,
                               BrandsCollection brands,
                               IMessageUpdater messageUpdater,
                               ICyveZoLogger logger)
            : base(stringService)
        {
            this.CloudServices = cloudServices;
            this.EventAggregator = eventAggregator;
            _MessageManager = messageManager;
            this.AllDispensers = GetString(RunTimeStringIDs.All);
            _FilterStatus = new FilterStatus();

            this._PrefSettings = prefSettings;
            _Brands = brands;
            CreateCommands();
            _PagedMessages = new ObservableCollection<MessageViewModel>();
            _MessageUpdater = messageUpdater;
            _Logger = logger;

            // GetDefaultView returns the collection's shared default view, so every binding to
            // _PagedMessages sees this same filter and sort.
            FilteredMessagesView = (ListCollectionView)CollectionViewSource.GetDefaultView(_PagedMessages);
            FilteredMessagesView.Filter = OnFilterMessage;
            FilteredMessagesView.SortDescriptions.Add(new System.ComponentModel.SortDescription(DEFAULT_FILTER, System.ComponentModel.ListSortDirection.Descending));
            InitializePopup().Await(() =>
            {
                // FilterStatus needs the All label so it can recognise the catch-all dispenser
                // entry when filtering.
                _FilterStatus.AllDispensers = AllDispensers.StringValue;
                EventAggregator?.GetEvent<MessageUpdateStartedEvent>()?.Subscribe(OnMessageUpdateWithPayload);
                EventAggregator?.GetEvent<SettingsChangedEvent>()?.Subscribe(OnSettingsChanged);
            });
        }

        /// <summary>
        /// A known brand label wins. Otherwise ids are remapped: id 4 becomes id 1 with customer
        /// code 14, and id 7 tries the assist app, then an installed brand 7, then alternates. A
        /// positive customer code is then appended to the id digits. For example, id 4 with no
        /// label becomes 1 and 14, then 114, and brand 114 is looked up; if it is absent,
        /// AddBrand(114, "Unknown brand 4, 14, ") registers a placeholder that is returned.
        /// </summary>
        public Brand Brand(Message message)
        {
            Brand brand = null;
            int brandId = message?.BrandId ?? 0;
            int custCode = message?.BrandCustomerCode ?? 0;
            string label = message?.BrandLabel;
            if (!string.IsNullOrEmpty(label))
            {
                brand = GetByBrandLabel(label);
            }
            if (brand == null)
            {
                if (brandId == 4)
                {
                    brandId = 1;
                    custCode = 14;
                }
                else if (brandId == 7)
                {
                    // For brand id 7 the assist app version is tried first. After that, an
                    // installed brand with id 7 is returned as is, and only then are the
                    // alternates in GetAlternateGartaVanBrand checked.
                    brand = TryGetBrandFromAssistApp(message);

                    if (brand == null)
                    {
                        // An installed brand 7 is returned here directly, so the customer-code
                        // concatenation below is skipped for it.
                        var bm = _Brands.FirstOrDefault(x => x.BrandId == 7);
                        if (bm?.IsInstalled == true)
                            return bm;
                        brand = GetAlternateGartaVanBrand(brandId, custCode);

                    }
                }
                // Runs for every id when no brand has been found yet, including id 7 after its
                // alternates fail; for example, id 7 with code 3 becomes 73.
                if (custCode > 0)
                {
                    brandId = GetBrandId(brandId, custCode);
                }
            }

            // An id of zero or less skips the lookup and goes straight to AddBrand.
            if (brand == null && brandId > 0)
            {
                brand = _Brands.FirstOrDefault(b => b.BrandId == brandId);
            }
            if (brand == null)
            {
                string desc = $"Unknown brand {message?.BrandId ?? 0}, {custCode}, {label}";
                brand = _Brands.AddBrand(brandId, desc);
            }

            return brand;
        }

        /// <summary>
        /// Versions listed in BASE_BRAND_ASSIST are logged as errors and give null. Other versions
        /// are mapped through AssistAppToBrandId, and the first brand with the mapped id is
        /// returned whether or not it is installed. An unmapped version or missing brand also gives
        /// null.
        /// </summary>
        private Brand TryGetBrandFromAssistApp(Message message)
        {
            if (message == null)
            {
                return null;
            }

            Brand brand = null;

            if (!BrandID.BASE_BRAND_ASSIST.Contains(message.AssistAppInfoVersion))
            {
                if (BrandID.AssistAppToBrandId.TryGetValue(message.AssistAppInfoVersion, out var assistAppId))
                {
                    brand = _Brands.FirstOrDefault(x => x.BrandId == assistAppId);
                }
            }
            else
            {
                _Logger?.Log($"Can not get brand for {message.AssistAppInfoVersion} from AssistAppToBrand", Category.Error);
            }

            return brand;
        }

        /// <summary>
        /// Checks installed brands in a fixed order, 8, then 15, then 115 excluding the brand
        /// labelled AP_LABEL, and returns the first match or null.
        /// </summary>
        private Brand GetAlternateGartaVanBrand(int brandId, int customerCode)
        {
            var brand = _Brands.FirstOrDefault(x => x.BrandId == 8 && x.IsInstalled);

            if (brand == null)
            {
                brand = _Brands.FirstOrDefault(x => x.BrandId == 15 && x.IsInstalled);
                if (brand == null)
                {
                    brand = _Brands.FirstOrDefault(x => x.BrandId == 115 && x.IsInstalled && x.Label != PopupViewModel.AP_LABEL);
                }

            }

            return brand;
        }

        /// <summary>
        /// Only the four known labels are matched, each to the first brand carrying the same label;
        /// any other label returns null, so Brand falls back to ids.
        /// </summary>
        private Brand GetByBrandLabel(string label)
        {
            switch (label)
            {
                case DORRIDOR_LABEL:
                    return _Brands.FirstOrDefault(b => b.Label == DORRIDOR_LABEL);
                case DRALARIXLTD_LABEL:
                    return _Brands.FirstOrDefault(b => b.Label == DRALARIXLTD_LABEL);
                case TORVINOR_LABEL:
                    return _Brands.FirstOrDefault(b => b.Label == TORVINOR_LABEL);
                case GARRADEX_LABEL:
                    return _Brands.FirstOrDefault(b => b.Label == GARRADEX_LABEL);
                default:
                    return null;
            }
        }

        #endregion

        #region Base Overrides

        /// <summary>
        /// Does nothing while a download is active. Otherwise the filters are reset, then the state
        /// and type setters each raise a change that rebuilds the list. Every remaining view model
        /// then refreshes its status.
        /// </summary>
        public void ResetFiltersAndGetCurrentList()
        {
            if (!IsDownloadActive)
            {
                InitializeFilters();

                this.SelectedStateFilterItem = StateFilter.All;
                this.SelectedTypeFilterItem = TypeFilter.All;
                _PagedMessages.ToList().ForEach(m => m.UpdateMessageStatus());
            }
        }
        /// <summary>
        /// Collects file names without extension for installed brands, optionally adding "SA";
        /// empty names are skipped and duplicates keep their first position. A brand path ending in
        /// Foo.exe gives "Foo", or "FooSA" with standAloneNames.
        /// </summary>
        public List<string> BrandProcessNames(bool standAloneNames = false)
        {
            List<string> processes = new List<string>();
            _Brands.ForEach((brand) =>
            {
                if (brand?.IsInstalled == true)
                {
                    string brandName = Path.GetFileNameWithoutExtension(brand.BrandPath);
                    if (standAloneNames && !string.IsNullOrEmpty(brandName))
                    {
                        brandName += "SA";
                    }
                    if (!string.IsNullOrEmpty(brandName) && processes.IndexOf(brandName) < 0)
                    {
                        processes.Add(brandName);
                    }
                }
            });
            return processes;
        }


        #endregion

        #region Messages

        /// <summary>
        /// Items that are not MessageViewModels reach IsFilteredMessage as a null message.
        /// </summary>
        private bool OnFilterMessage(object message)
        {
            return _FilterStatus.IsFilteredMessage((message as MessageViewModel)?.Message);
        }

        /// <summary>
        /// Re-applies the filter to the current collection without rebuilding it, after telling
        /// FilterStatus the current page.
        /// </summary>
        private void FilterMessages()
        {
            _FilterStatus.PrepareToFilter(_CurrentPage);
            FilteredMessagesView.Refresh();
        }
        /// <summary>
        /// Unlike GetMessageList, this rebuilds from every message that is not hidden rather than
        /// one page, and returns to page 1. Each new view model takes the current updating flag.
        /// </summary>
        private void FilterAllMessages()
        {
            _PagedMessages.Clear();
            _CurrentPage = 1;
            List<Message> allMessages = _MessageManager.GetAllNotHiddenMessages();
            allMessages.ForEach(item =>
            {
                _PagedMessages.Add(new MessageViewModel(this, item, _MessageUpdater, _Logger, this._IsUpdatingMessage));
            });
            _FilterStatus.PrepareToFilter(_CurrentPage);
            FilteredMessagesView.Refresh();
        }
        #endregion

        #region Private Functions


        /// <summary>
        /// Joins the decimal digits rather than adding them: id 1 and code 14 give "114", which
        /// parses to 114. int.Parse throws OverflowException when the joined digits exceed the int
        /// range, for example id 9 with code 999999999.
        /// </summary>
        private int GetBrandId(int brandId, int customerCode)
        {
            string brandIdToIntage = $"{brandId}{customerCode}";
            return int.Parse(brandIdToIntage);
        }

        /// <summary>
        /// The All label is re-copied into FilterStatus so dispenser matching uses the new
        /// language, and brand labels are refreshed.
        /// </summary>
        protected override void OnLanguageChanged()
        {
            base.OnLanguageChanged();

            _FilterStatus.AllDispensers = AllDispensers.StringValue;
            RaisePropertyChanged(this.ToolTipText);
            _Brands.UpdateBrandLabels();
        }

        #endregion

        #region Commands

        /// <summary>
        /// The async commands are run through Await. Their CanExecute predicates are re-queried by
        /// RaiseCanLoadExecute when the warning state or download flag changes, and for Reconnect
        /// after a failed connection check or a reconnect.
        /// </summary>
        private void CreateCommands()
        {
            LoadMoreMessagesCommand = new DelegateCommand(LoadMorePagesList);
            LaunchWebPage = new DelegateCommand(StartWebPage);
            ReloadCommand = new DelegateCommand(() => ReloadMessagesExecute().Await(), CanExecuteReload);
            MarkAllReadCommand = new DelegateCommand(() => MarkAllRead().Await(), CanExecuteMarkAllRead);
            SearchChangedCommand = new DelegateCommand<string>(SearchChanged);
            ReConnectCommand = new DelegateCommand(() => ReConnectExec().Await(), CanReconnect);
            PatientFilterSelectedCommand = new DelegateCommand(FilterAllMessages);
        }

        /// <summary>
        /// Strings are registered before the warning bar is set, so the Loading text can be
        /// resolved. The timer is armed before the first load, and the returned task is the load
        /// started by InitializeMessages.
        /// </summary>
        private Task InitializePopup()
        {
            this.AddStrings(typeof(PopupViewModel.RunTimeStringIDs));
            SetInitialWarnigBarState();
            UpdateTimer(_PrefSettings.TimerInterval);
            _CurrentPage = 1;
            return InitializeMessages();
        }

        /// <summary>
        /// The interval is in minutes, so 5 gives a five-minute tick. A positive value creates the
        /// timer or restarts it with the new interval; zero or less stops it and drops it. The
        /// timer uses the calling thread's Dispatcher.CurrentDispatcher, so ticks run on that
        /// thread.
        /// </summary>
        private void UpdateTimer(short timerInterval)
        {
            if (timerInterval > 0)
            {
                var interval = TimeSpan.FromMinutes(timerInterval);
                if (_Timer == null)
                {
                    _Timer = new DispatcherTimer(interval, DispatcherPriority.Normal, TryPollUpdates, Dispatcher.CurrentDispatcher);
                }
                else
                {
                    _Timer.Stop();
                    _Timer.Interval = interval;
                }
                _Timer.Start();
            }
            else
            {
                _Timer?.Stop();
                _Timer = null;
            }
        }

        /// <summary>
        /// Item1 retimes polling when present, and a non-empty Item2 switches both the string
        /// service language and the culture in preferences. A null tuple changes nothing.
        /// </summary>
        private void OnSettingsChanged(Tuple<short?, string> settings)
        {
            if (settings != null)
            {
                if (settings.Item1.HasValue)
                {
                    UpdateTimer(settings.Item1.Value);
                }
            }
            string language = settings?.Item2;
            if (!string.IsNullOrEmpty(language))
            {
                StringServiceManager.Language = language;
                _PrefSettings.SetCultureInfo(language);
            }
        }

        /// <summary>
        /// Reconnect is disabled only after the reload call returns, and RaiseCanExecuteChanged
        /// greys out the command.
        /// </summary>
        private async Task ReConnectExec()
        {
            await ReloadMessagesExecute();
            _CanReconnect = false;
            (ReConnectCommand as DelegateCommand)?.RaiseCanExecuteChanged();
        }
        private bool CanReconnect() => _CanReconnect;
        private bool CanExecuteReload() => !IsDownloadActive;

        /// <summary>
        /// Requires no active download, a connection seen as up, and at least one loaded message.
        /// </summary>
        private bool CanExecuteMarkAllRead() => IsDownloadActive == false && _IsInternetConnected && _PagedMessages?.Any() == true;

        private void SetInitialWarnigBarState()
        {
            WarningMessage = GetString(RunTimeStringIDs.Loading);
            CurrentWarningBarState = WarningBarState.Loading;
        }

        /// <summary>
        /// Needs an exact, case-insensitive full-name match; with no match SelectedPatient becomes
        /// null.
        /// </summary>
        private void SearchChanged(string patientName)
        {
            SelectedPatient = Patients.FirstOrDefault(p => string.Equals(p.FullName, patientName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Handlers are removed before being added, so repeated loads keep exactly one subscription
        /// each. Reading TimeToPollforWebUpdates may save a poll time, and the load result arrives
        /// later through MessageManagerEvent.
        /// </summary>
        private Task InitializeMessages()
        {
            IsDownloadActive = true;
            _IsUpdatingMessage = false;
            CurrentWarningBarState = WarningBarState.Loading;
            InitializeFilters();
            _MessageManager.MessageManagerEvent -= OnMessageManagerEvent;
            _MessageManager.MessageManagerEvent += OnMessageManagerEvent;
            PropertyChanged -= PopupViewModel_PropertyChanged;
            PropertyChanged += PopupViewModel_PropertyChanged;
            var webUpdateInfoFromBrands = GetWebUpdateInfoFromBrands();
            return _MessageManager.LoadMessages(TimeToPollforWebUpdates, webUpdateInfoFromBrands);
        }

        /// <summary>
        /// Only installed brands with web updates enabled and allowed are included. A brand whose
        /// directory matches the BrandPath of an already collected entry is not added again; the
        /// first brand for a directory wins and later ones are logged as errors.
        /// </summary>
        private List<WebUpdateInfo> GetWebUpdateInfoFromBrands()
        {
            var webUpdateInfos = new List<WebUpdateInfo>();
            _Brands.ForEach((brand) =>
            {
                if (brand.IsInstalled && brand.IsWebUpdateEnabled() && brand.AreWebUpdatesAllowed)
                {
                    var brandPath = Path.GetDirectoryName(brand.BrandPath);
                    var found = webUpdateInfos.FirstOrDefault(w => w.BrandPath == brandPath);
                    if (found == null)
                    {
                        webUpdateInfos.Add(brand.WebUpdateInfo);
                    }
                    else
                    {
                        // Multiple FSWs pointing to same folder - 
                        // Otherwise it will result in multiple downloads
                        _Logger?.Log("Multiple entries pointing to same JALLERIX location. Remove or Update duplicate entries in your registry and place in JALLERIX exe & config in a different folder.", Category.Error);
                    }
                }
            });

            return webUpdateInfos;
        }

        /// <summary>
        /// Clears the download flag first, then checks the connection again on every event. When
        /// offline, the message text is ignored and the offline state is set. Unknown messages do
        /// nothing. OnNewMessageNumberUpdated runs after every check, online or not.
        /// </summary>
        private void OnMessageManagerEvent(object sender, MessageManagerEventArgs e)
        {
            RunOnUIThread(()=>
            {
                IsDownloadActive = false;
                string message = e?.Message;
                InternetConnectionHelper.CheckInternetConnection().Await(c =>
                {
                    if (c)
                    {
                        switch (message)
                        {
                            case "InitialLoadComplete":
                                _IsInternetConnected = true;
                                GetNotifyMessages();
                                break;
                            case "ThresholdReached":
                                CurrentWarningBarState = WarningBarState.None;
                                break;
                            case "ListReStarted":
                                CurrentWarningBarState = WarningBarState.LoadMoreActive;
                                break;
                            case "ServerError":
                                if (e != null)
                                {
                                    SetStateIfMessagesNull(e.CloudStatus);
                                }
                                break;
                            case "MessagesUpdated":
                                ProceedAfterMessageUpdate(e.AnyUpdateErrors);
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        UpdateStateIfInternetDisconnected();
                    }
                    OnNewMessageNumberUpdated();
                });
            });
        }

        /// <summary>
        /// Besides showing the offline warning, this enables the Reconnect command and, through
        /// _IsInternetConnected, disables Mark all read.
        /// </summary>
        private void UpdateStateIfInternetDisconnected()
        {
            CurrentWarningBarState = WarningBarState.NotConnected;
            _IsInternetConnected = false;
            _CanReconnect = true;
            (ReConnectCommand as DelegateCommand)?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// A null payload is ignored; otherwise the payload is stored for OnMessageUpdateStarted to
        /// read.
        /// </summary>
        private void OnMessageUpdateWithPayload(UpdateMessageLoad messageUpdateStartedPayload)
        {
            if (messageUpdateStartedPayload != null)
            {
                this._MessageUpdatePayload = messageUpdateStartedPayload;
                OnMessageUpdateStarted().Await();
            }
        }

        /// <summary>
        /// Only loaded messages in the New state that support read status get a "ToggleRead"
        /// request. With requests, the refresh comes back through the "MessagesUpdated" event. With
        /// none, the download flag is cleared and the current page is reloaded at once.
        /// _IsUpdatingMessage is not set here.
        /// </summary>
        private async Task MarkAllRead()
        {
            IsDownloadActive = true;
            CurrentWarningBarState = WarningBarState.Loading;
            CurrentErrorBarState = ErrorBarState.None;
            List<UpdateMessageLoad> list = new List<UpdateMessageLoad>();
            foreach (MessageViewModel message in _PagedMessages)
            {
                if (message.CurrentMessageState.Equals(MessageVisualState.New) && 
                                                       message.IsReadStatusSupported)
                {
                    list.Add(new UpdateMessageLoad(message.MessageId, message.MessageType, "ToggleRead"));
                }
            }

            if (list.Any())
            {
                await _MessageManager.UpdateMessages(list);
            }
            else
            {
                IsDownloadActive = false;
                GetMessageList();
            }
        }
        /// <summary>
        /// The timer is stopped while a poll is handled so ticks do not overlap. It is started
        /// again once the tick has been handled, whatever the outcome of the reload.
        /// </summary>
        private async void TryPollUpdates(object sender, EventArgs e)
        {
            _Timer?.Stop();

            if (_Brands.AreThereAnySupportedJALLERIX())
            {
                // A poll is due when the last poll is more than a day old in UTC ticks; a last
                // poll 30 hours ago is earlier than now minus one day, so the flag becomes true.
                var dateTime = DateTime.UtcNow;

                dateTime = dateTime.Subtract(TimeSpan.FromDays(1));

                if (dateTime.Ticks > this._PrefSettings.LastTimeWebUpdatePolled)
                {
                    _Logger?.Log("Time to poll for new web updates....", Category.Info);
                    _TimeToPollforWebUpdates = true;
                }
                else
                {
                    _Logger?.Log("Skipping poll for new web updates. Not Time to poll again...", Category.Info);
                    _TimeToPollforWebUpdates = false;
                }

            }

            // Signed-in users reload on every tick unless a download or single-message update is
            // in progress.
            if (IsSignedIn)
            {
                if (!IsDownloadActive && !_IsUpdatingMessage)
                {
                    _Logger?.Log("Loading updates started", Category.Info);

                    await ReloadMessages();
                }
            }
            else
            {
                // Signed-out users reload only when a web update poll is due; if no value was set
                // above, this read runs ResetTimeToPollforWebUpdates first.
                if (this.TimeToPollforWebUpdates)
                {
                    await ReloadMessages();
                }
            }
            _Timer?.Start();
        }

        /// <summary>
        /// Publishes the count even when empty, then refreshes the tooltip, which falls back to the
        /// warning text when the count is empty.
        /// </summary>
        private void OnNewMessageNumberUpdated()
        {
            EventAggregator?.GetEvent<NewMessageNumberUpdated>().Publish(NewMessageNumber);
            RaisePropertyChanged("ToolTipText");
        }
        /// <summary>
        /// Without a message id and an operation code, only the bars are reset and no update is
        /// sent, so this method leaves the warning bar at Loading. With both, a single-item list is
        /// sent and the updating flag stays set until "MessagesUpdated".
        /// </summary>
        private async Task OnMessageUpdateStarted()
        {
            _Logger?.Log("Message update started", Category.Info);
            CurrentWarningBarState = WarningBarState.Loading;
            CurrentErrorBarState = ErrorBarState.None;
            var messageId = this._MessageUpdatePayload.MessageId;
            var operationCode = this._MessageUpdatePayload.OperationCode;
            var messageType = this._MessageUpdatePayload.MessageType;
            if (_MessageManager != null && !string.IsNullOrEmpty(messageId) && !string.IsNullOrEmpty(operationCode))
            {
                _IsUpdatingMessage = true;
                IsDownloadActive = true;
                var list = new List<UpdateMessageLoad>()
                    {
                        new UpdateMessageLoad(messageId, messageType, operationCode)
                    };

                await _MessageManager.UpdateMessages(list);
            }
        }

        /// <summary>
        /// The user-triggered path clears the error bar and resets the poll flag, which saves a
        /// poll time when supported entries exist; timer reloads skip both steps.
        /// </summary>
        private Task ReloadMessagesExecute()
        {
            _Logger?.Log("Reloading messages", Category.Info);
            this.CurrentErrorBarState = ErrorBarState.None;
            ResetTimeToPollforWebUpdates();
            return ReloadMessages();
        }

        /// <summary>
        /// Saves the poll time only when supported entries exist, so with none the flag is false
        /// and nothing is written.
        /// </summary>
        private void ResetTimeToPollforWebUpdates()
        {
            if (_Brands.AreThereAnySupportedJALLERIX())
            {
               _PrefSettings.SaveWebUpdatePollTime();
               _TimeToPollforWebUpdates = true;
            }
            else
            {
               _TimeToPollforWebUpdates = false;
            }
            _Logger?.Log("ResetTimeToPollforWebUpdates: " + _TimeToPollforWebUpdates, Category.Info);
        }

        /// <summary>
        /// Publishes DownloadStarted before restarting the load, so listeners learn of it before
        /// any manager event arrives.
        /// </summary>
        private Task ReloadMessages()
        {
            IsDownloadActive = true;
            EventAggregator.GetEvent<DownloadStarted>().Publish(true);
            CurrentWarningBarState = WarningBarState.Loading;
            return InitializeMessages();
        }

        private void SetStateIfMessagesNull(CloudStatus status)
        {
            // AuthenticationRequired signs the user out, which starts the sign-in
            // handling in PopupViewModel_PropertyChanged. Every status other than Up
            // empties the list.
            switch (status)
            {
                case CloudStatus.AuthenticationRequired:
                    this.IsSignedIn = false;
                    CurrentWarningBarState = WarningBarState.NotSignedIn;
                    ClearMessageList();
                    break;
                case CloudStatus.ServicesDisabled:
                    CurrentWarningBarState = WarningBarState.CloudNotAvailable;
                    ClearMessageList();
                    break;
                case CloudStatus.Up:
                    CurrentWarningBarState = WarningBarState.None;
                    break;
                default:
                    CurrentWarningBarState = WarningBarState.CloudNotAvailable;
                    ClearMessageList();
                    break;
            }
            // After ClearMessageList the count is empty, so the republished count is empty and the
            // tooltip shows the warning text.
            IsDownloadActive = false;
            OnNewMessageNumberUpdated();
        }

        /// <summary>
        /// Only the consent state has text; every other state clears ErrorMessage.
        /// </summary>
        private void UpdateErrorMessages()
        {
            switch (CurrentErrorBarState)
            {
                case ErrorBarState.UpdateErrorsConsent:
                    ErrorMessage = GetString(RunTimeStringIDs.UpdateErrorConsent).StringValue;
                    break;
                default:
                    ErrorMessage = null;
                    break;
            }
        }

        /// <summary>
        /// Emptying the count rather than setting "0" is what makes ToolTipText fall back to the
        /// warning text.
        /// </summary>
        private void ClearMessageList()
        {
            this.NewMessageNumber = string.Empty;
            _PagedMessages.Clear();
        }
        /// <summary>
        /// The error bar is set before the list is rebuilt, and the updating flag is cleared first
        /// so the new view models are created without it. Clearing before paging means every view
        /// model is rebuilt rather than synced.
        /// </summary>
        private void ProceedAfterMessageUpdate(bool anyErrors)
        {
            if (anyErrors)
            {
                CurrentErrorBarState = ErrorBarState.UpdateErrorsConsent;
            }
            _IsUpdatingMessage = false;
            ClearMessageList();
            GetMessageList();
        }

        /// <summary>
        /// Adds one catch-all entry to Dispensers, compared by full name, so repeated calls do not
        /// duplicate it. Resetting the HCP item to null raises changes, and rebuilds the list, only
        /// when an item was selected.
        /// </summary>
        private void InitializeFilters()
        {
            var allDispencers = new Name() { FullName = AllDispensers?.StringValue };
            if (Dispensers?.Any(d => d.FullName == allDispencers.FullName) == false)
            {
                Dispensers.Add(allDispencers);
            }
            _FilterStatus.Initialize();
            this.SelectedHCPFilterItem = null;
            this.SelectedHCPIndex = 0;
            this.PatientFilterText = null;
        }

        /// <summary>
        /// Loads one more page; the counter is not checked against any upper bound.
        /// </summary>
        private void LoadMorePagesList()
        {
            _Logger?.Log("Load More Pages started", Category.Info);
            CurrentErrorBarState = ErrorBarState.None;
            _CurrentPage += 1;
            GetMessageList();
            _Logger?.Log("Load More Pages finished. CurerntPage #: " + _CurrentPage, Category.Info);
        }

        /// <summary>
        /// Syncs the collection with the page by message id rather than rebuilding it. For example,
        /// with page ids A, B, C and loaded A, D: D is removed, A gets the current updating flag,
        /// and B and C are added. Additions go through RunOnUIThread, so off the UI thread they may
        /// land after the count and filter refresh below.
        /// </summary>
        private void GetMessageList()
        {
            if (_MessageManager != null)
            {
                List<Message> pagedMessages = _MessageManager.GetPagedMessages(_CurrentPage);
                List<MessageViewModel> removeItems = this._PagedMessages.Where(m => !pagedMessages.Any(i => i.MessageId == m.MessageId)).ToList();
                removeItems.ForEach(x => this._PagedMessages.Remove(x));
                this._PagedMessages.ToList().ForEach(m => m.IsUpdating = this._IsUpdatingMessage);
                List<Message> newItems = pagedMessages.Where(m => !_PagedMessages.Any(i => i.MessageId == m.MessageId)).ToList();
                newItems.ForEach(item => RunOnUIThread(() =>
                {
                    _PagedMessages.Add(new MessageViewModel(this, item, _MessageUpdater, _Logger, this._IsUpdatingMessage));
                }));
                this.NewMessageNumber = _MessageManager.GetNewMessageNumber().ToString();
                FilterMessages();

            }
            // The download flag is cleared even when no manager is set.
            IsDownloadActive = false;
        }

        
        /// <summary>
        /// UseShellExecute lets the shell open the portal URL with its registered handler. Any
        /// failure is logged and shown in a message box instead of being raised.
        /// </summary>
        private void StartWebPage()
        {
            try
            {
                Process process = new Process();
                // Configure the process using the StartInfo properties.
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.FileName =CloudServices.IXDETORPortalURL;
                process.Start();
            }
            catch (Exception ex)
            {
                string logMessage = "Can not launch the portal webpage: " + (ex.InnerException?.Message ?? ex.Message);
                _Logger?.Log(logMessage, Category.Info);
                MessageBox.Show(logMessage, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
        }

        /// <summary>
        /// Attached in InitializeMessages. This is an async void handler, so the awaited sign-in
        /// reload finishes after the setter that raised the change has returned.
        /// </summary>
        private async void PopupViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelectedTypeFilterItem":
                case "SelectedStateFilterItem":
                case "SelectedHCPFilterItem":
                    FilterAllMessages();
                    break;
                case "PatientFilterText":
                    if (String.IsNullOrEmpty(PatientFilterText))
                    {
                        FilterAllMessages();
                    }
                    break;
                case "IsSignedIn":
                    _Logger?.Log($"Patient {(IsSignedIn ? "signed in" : "signed out")} ", Category.Info);
                    if (IsSignedIn)
                    {
                        // After signing in, the load is awaited and the current page is pulled at
                        // once, in addition to the page refresh that the manager's
                        // "InitialLoadComplete" event triggers.
                        await InitializeMessages();
                        GetMessageList();
                    }
                    break;
                case "IsSearchFieldEmpty":
                    _Logger?.Log($"Patient filter {(IsSearchFieldEmpty ? "cleared" : "modified")} ", Category.Info);
                    if (IsSearchFieldEmpty)
                    {
                        // Clearing the search also clears the selected patient; the empty filter
                        // text then rebuilds the full list.
                        this.SelectedPatient = null;
                        this.PatientFilterText = string.Empty;
                    }
                    break;
                case "CurrentWarningBarState":
                case "IsDownloadActive":
                    RaiseCanLoadExecute();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only the offline, not-signed-in and cloud-unavailable states get a text; every other
        /// state, Loading included, sets WarningMessage to null.
        /// </summary>
        private void UpdateWarningMessage()
        {
            string message = null;
            switch (CurrentWarningBarState)
            {
                case WarningBarState.NotConnected:
                    message = RunTimeStringIDs.InternetConnectionErrorMessage;
                    break;
                case WarningBarState.NotSignedIn:
                    message = RunTimeStringIDs.SignInNeeded;
                    break;
                case WarningBarState.CloudNotAvailable:
                    message = RunTimeStringIDs.GNCloudNotAvailable;
                    break;
                default:
                    break;
            }
            if (!string.IsNullOrEmpty(message))
            {
                WarningMessage = GetString(message);
            }
            else
            {
                WarningMessage = null;
            }
        }

        /// <summary>
        /// string.Format receives one already joined string and no arguments, so the result is the
        /// resource text, a space and the count, for example the count text followed by " 3".
        /// </summary>
        private string GetMessageWithNumber()
        {
            string messageStatus = string.Empty;
            if (!string.IsNullOrEmpty(NewMessageNumber))
            {
                messageStatus = string.Format(GetString(RunTimeStringIDs.NewNotificationCount).StringValue + " " + NewMessageNumber);
            }
            return messageStatus;
        }

        /// <summary>
        /// Re-queries CanExecute for Mark all read and Reload, whose predicates depend on the
        /// download flag and loaded messages.
        /// </summary>
        private void RaiseCanLoadExecute()
        {
            (MarkAllReadCommand as DelegateCommand)?.RaiseCanExecuteChanged();
            (ReloadCommand as DelegateCommand)?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Called on "InitialLoadComplete"; this restart also resumes polling after TryPollUpdates
        /// stopped the timer for a tick.
        /// </summary>
        private void GetNotifyMessages()
        {
            if (_MessageManager != null)
            {
                // The timer is paused while the list is rebuilt after a load, then started again.
                // This restart also resumes polling after TryPollUpdates stopped it.
                _Timer?.Stop();
                this.NewMessageNumber = _MessageManager.GetNewMessageNumber().ToString();
                GetMessageList();
                _Timer?.Start();
                _Logger?.Log($"Update timer started interval -{_Timer?.Interval}", Category.Info);
            }
        }

        /// <summary>
        /// Undoes each subscription the constructor and InitializeMessages made, and stops the
        /// timer so no tick runs afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _Timer?.Stop();
            _Timer = null;
            EventAggregator?.GetEvent<MessageUpdateStartedEvent>()?.Unsubscribe(OnMessageUpdateWithPayload);
            EventAggregator?.GetEvent<SettingsChangedEvent>()?.Unsubscribe(OnSettingsChanged);
            PropertyChanged -= PopupViewModel_PropertyChanged;
            if (_MessageManager != null)
            {
                _MessageManager.MessageManagerEvent -= OnMessageManagerEvent;
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Returns null for fewer than two characters after trimming, or when there are no
        /// patients. With a space, both parts need two or more characters: "jo sm" matches patients
        /// whose first name contains "jo" and last name contains "sm", while "j smith" returns
        /// null. Without a space, either name may contain the text. The results are full names,
        /// evaluated lazily.
        /// </summary>
        public IEnumerable<object> GetMatches(string filter)
        {
            IEnumerable<Name> patients = null;
            filter = filter?.Trim();
            if ((filter?.Length ?? 0) < 2 || Patients?.Any() != true)
            {
                return null;
            }
            int spaceLocation = filter.IndexOf(' ');
            if (spaceLocation > 0)
            {
                string firstName = filter.Substring(0, spaceLocation);
                string lastName = filter.Substring(spaceLocation + 1).Trim();
                if (firstName.Length > 1 && lastName.Length > 1)
                {
                    patients = Patients.Where(p => p.FirstName.IndexOf(firstName, 0, StringComparison.CurrentCultureIgnoreCase) != -1 && p.LastName.IndexOf(lastName, 0, StringComparison.CurrentCultureIgnoreCase) != -1);
                }
            }
            else
            {
                patients = Patients.Where(p => p.FirstName.IndexOf(filter, 0, StringComparison.CurrentCultureIgnoreCase) != -1 || p.LastName.IndexOf(filter, 0, StringComparison.CurrentCultureIgnoreCase) != -1);
            }
            return patients?.Select(x => x.FullName);
        }

        #endregion
    }
}
