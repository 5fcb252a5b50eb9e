/*
 * Shell window view model that turns host, fitting and UI events into dialogs and window state.
 * The constructor stores services and registers string ids. Initialize subscribes handlers on the
 * event aggregator, builds the key-binding command and replays a patient-switch request that
 * arrived early; Dispose removes the same subscriptions. Most Noah host events open a MessageView
 * dialog whose positive, negative or close action calls back into the host handler, the session
 * handler or a shutdown request. Services that the constructor does not receive are resolved
 * lazily from ContainerLocator and cached in fields on first use.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DRANOZA.Fitting.Preferences;
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Modularity;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse2.Prism.PrismExtension;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.Theme.Interfaces;
using CyveZo.XPlatform.Common;
using EventArgs = System.EventArgs;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse3.Analytics.Data;
using CyveZo.Fuse3.Logging.Analytics;
using Prism.Ioc;

namespace CyveZo.Fuse2.JALLERIX.ViewModels
{
    public sealed class ShellViewModel : BaseViewModel
    {
        /// <summary>
        /// Ids of localized strings used by this view model. The constructor passes this type to
        /// AddStrings, and GetString later looks the text up by these ids.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string QuickLinks = "9452";
            public const string NoahHostItemRemovedMessage = "5540";
            public const string AudiogramUpdatedMessage = "6244";
            public const string AudiogramChangedTitle = "6245";
            public const string OkToDisconnect = "6221";
            public const string FittingModuleConflictMessage = "6222";
            public const string OkToSwitchPatient = "6223";
            public const string SwitchPatientConflictMessage = "6224";
            public const string ShutdownConfirmation = "9736";
            public const string Warning = "4994";
            public const string LowBatteryDetected = "4024";
            public const string LowBattery = "6792";
            public const string LowBatteryInRightEar = "7005";
            public const string LowBatteryInLeftEar = "7006";
            public const string LoadingPatient = "10789";
            public const string StartingUp = "11238";
        }
        /// <summary>
        /// Threshold passed to GetMissingAudiogramMinimumPointsSide after an audiogram reload; the
        /// ear it reports has its fitting removed.
        /// </summary>
        private const int Minimum_Audiogram_Points = 2;
        private readonly ICyveZoLogger _Logger;
        private readonly IEventAggregator _EventAggregator;
        private IPreferenceService _PreferenceService;
        private readonly ISystemStateService _SystemStateService;
        private IFittingAPIDfsCalibrationHandler _DfsHandler;
        /// <summary>
        /// Set when a Noah patient-switch request arrives before Initialize has run, so that
        /// Initialize can show the deferred dialog then.
        /// </summary>
        private bool _IsNoahSwitch;
        private IFittingAPISessionPropertiesHandler _SessionPropertiesHandler;
        /// <summary>
        /// Resolved from the container on first access and cached, so the container is queried only
        /// once while the lookup returns non-null.
        /// </summary>
        private IFittingAPISessionPropertiesHandler SessionPropertiesHandler => this._SessionPropertiesHandler ?? (this._SessionPropertiesHandler = ContainerLocator.Container.Resolve<IFittingAPISessionPropertiesHandler>());
        private ISystemMenusProvider _SystemMenusProvider;
        /// <summary>
        /// Resolves only when the container has a registration. Until then it returns null and
        /// tries again on the next access, so every caller must null-check.
        /// </summary>
        private ISystemMenusProvider SystemMenusProvider { get { if (this._SystemMenusProvider == null && ContainerLocator.Container.IsRegistered<ISystemMenusProvider>()) { this._SystemMenusProvider = ContainerLocator.Container.Resolve<ISystemMenusProvider>(); } return this._SystemMenusProvider; } }
        private IMenuService _MenuService;
        private IMenuService MenuService => this._MenuService ?? (this._MenuService = ContainerLocator.Container.Resolve<IMenuService>());
        private IFittingAPIHostHandler _HostHandler;
        private IFittingAPIHostHandler HostHandler => this._HostHandler ?? (this._HostHandler = ContainerLocator.Container.Resolve<IFittingAPIHostHandler>());
        private ICyveZoDialogService _CyveZoDialogService;
        private ICyveZoDialogService CyveZoDialogService => _CyveZoDialogService ?? (_CyveZoDialogService = ContainerLocator.Container.Resolve<ICyveZoDialogService>());
        private string _WindowTitle;
        private bool _IsMenuVisible;
        private bool _IsTAInSession;
        private ICommand _KeyBindingCommand;
        /// <summary>
        /// Starts as true and is flipped only by HandleCriticalOperationInProcess.
        /// </summary>
        private bool _IsCloseEnabled = true;

        public ICommand KeyBindingCommand
        {
            get => this._KeyBindingCommand;
            set => SetProperty(ref this._KeyBindingCommand, value);
        }

        public string WindowTitle
        {
            get => this._WindowTitle;
            set => SetProperty(ref this._WindowTitle, value);
        }
        
        /// <summary>
        /// Null while no string service is set; StringServiceManager_AfterLanguageChange raises
        /// change notification for it.
        /// </summary>
        public string Language => this.StringService?.Language;
        /// <summary>
        /// Null until Initialize assigns OnSlideAnimationCompleted to it.
        /// </summary>
        public Action AnimationCompletedAction { get; set;}
        public bool IsCloseEnabled
        {
            get => this._IsCloseEnabled;
            set => base.SetProperty(ref this._IsCloseEnabled, value);
        }

        public bool IsMenuVisible
        {
            get => _IsMenuVisible;
            set => SetProperty(ref _IsMenuVisible, value);
        }

        public bool IsTAInSession
        {
            get => this._IsTAInSession;
            set => SetProperty(ref this._IsTAInSession, value);
        }

        /// <summary>
        /// Read once from the "DataPath" application preference and never updated afterwards.
        /// </summary>
        public string DataPath { get; }

        /// <summary>
        /// Event subscriptions are made only in Initialize, so no handler runs during construction.
        /// </summary>
        public ShellViewModel(IModuleManager moduleManager, IEventAggregator eventAggregator, ICyveZoLogger logger, ISystemStateService systemStateService, IStringServiceManager stringServiceManager, IModuleCatalog moduleCatalog, IConfigMan configMan) : base(stringServiceManager, null)
        {
            _Logger = logger;
            _EventAggregator = eventAggregator;
            _SystemStateService = systemStateService;
            this.DataPath = configMan.GetApplicationPreference("DataPath");

            AddStrings(typeof(RunTimeStringIDs));

            // If every module has already loaded, a ModulesLoadedEvent published earlier would
            // reach no subscriber, so loading state is cleared directly here.
            if (moduleCatalog is CyveZoModuleConfigurationCatalog catalog && catalog.AreAllModulesLoaded)
            {
                OnModulesLoadedEvent(null);
            }
        }

        /// <summary>
        /// Attaches the language handler to the service passed in; DisposeViewModel later detaches
        /// it from whichever StringService is current at that time.
        /// </summary>
        public void SetStringService(IStringServiceManager stringService)
        {
            StringService = stringService;
            StringService.AfterLanguageChange += StringServiceManager_AfterLanguageChange;
        }

        public void SetPreferenceService(IPreferenceService preferenceService)
        {
            this._PreferenceService = preferenceService;
        }

        /// <summary>
        /// Only disables "Home" when the menu is shown during a teleaudiology session. Hiding the
        /// menu, or showing it with no session, leaves item states unchanged.
        /// </summary>
        private void UpdateMenuVisibility(bool menuVisibility)
        {
            IsMenuVisible = menuVisibility;

            if (menuVisibility && IsTAInSession)
            {
                MenuService?.DisableMenu("Home");
            }
        }

        /// <summary>
        /// A null argument means no session. Any one of the four state flags counts as in session,
        /// e.g. IsSessionConnecting true with the rest false gives true.
        /// </summary>
        private void OnTeleaudiologySession(ITeleAudiologyViewModel  arg)
        {
            IsTAInSession = arg != null && (arg.IsSessionInitializing || arg.IsSessionConnecting || arg.IsSessionInProgress || arg.IsSessionConnected);
        }

        /// <summary>
        /// Blocks closing the window for as long as a critical operation is reported.
        /// </summary>
        private void HandleCriticalOperationInProcess(bool isCriticalOperationInProcess)
        {
            this.IsCloseEnabled = !isCriticalOperationInProcess;
        }

        /// <summary>
        /// Language changes re-sort the language menu when a menu provider is registered.
        /// </summary>
        private void StringServiceManager_AfterLanguageChange(object sender, EventArgs e)
        {   
            this.RaisePropertyChanged(nameof(this.Language));

            if (this.SystemMenusProvider != null)
            {
                this.SystemMenusProvider.SortLanguages();
            }
        }

        /// <summary>
        /// Reached through AnimationCompletedAction and publishes the event with no payload.
        /// </summary>
        private void OnSlideAnimationCompleted()
        {
            this._EventAggregator.GetEvent<ShellAnimationCompleted>().Publish();
        }

        /// <summary>
        /// Each call flips the flag and logs the new value, e.g. false becomes true and "DFSLogging
        /// is set to True" is logged.
        /// </summary>
        internal void ToggleDfsLogging()
        {
            if (this._DfsHandler == null)
            {
                this._DfsHandler = ContainerLocator.Container.Resolve<IFittingAPIDfsCalibrationHandler>();
            }

            if (this._DfsHandler != null)
            {
                this._DfsHandler.IsDFSLogEnabled = !this._DfsHandler.IsDFSLogEnabled;
                _Logger.Log($"DFSCalibration:: DFSLogging is set to {this._DfsHandler.IsDFSLogEnabled}", Category.Info);
            }
        }

        /// <summary>
        /// Only the positive button carries an action, and it requests shutdown. Declining just
        /// closes the dialog.
        /// </summary>
        private void OnHostDataChanged(EventArgs obj)
        {
            IMessageViewParameter messageViewParameter = new MessageViewParameter()
            {
                Message = this.GetString(ShellViewModel.RunTimeStringIDs.ShutdownConfirmation),
                Thumbnail = ProgressStates.None,
                PositiveLabel = this.GetString("843"),
                NegativeLabel = this.GetString("841"),
                PositiveAction = InitializeShutDown
            };

            var dialogParams = new DialogParameters
            {
                { "Title", this.GetString(ShellViewModel.RunTimeStringIDs.Warning) },
                { "MessageViewParameter", messageViewParameter }
            };

            CyveZoDialogService?.ShowDialogAsync("MessageView", dialogParams).Await();
        }

        /// <summary>
        /// A disabled parent blocks the shortcut. Items without a parent are checked only for their
        /// own IsEnabled inside ExecuteKeyBindingCommand.
        /// </summary>
        private void OnKeyBinding(string id)
        {
            // MenuService is evaluated before the argument, so _MenuService has already been
            // filled by the lazy getter when MenuItems is read.
            CyveZoMenuItem menuItem = MenuService?.GetMenuItemById(id, _MenuService.MenuItems) as CyveZoMenuItem;
            var parentMenuItem = menuItem?.Parent as CyveZoMenuItem;

            if (parentMenuItem != null)
            {
                if (parentMenuItem.IsEnabled)
                {
                    ExecuteKeyBindingCommand(menuItem);
                }
            }
            else
            {
                ExecuteKeyBindingCommand(menuItem);
            }
        }

        /// <summary>
        /// Does nothing for a null or disabled item.
        /// </summary>
        private void ExecuteKeyBindingCommand(CyveZoMenuItem menuItem)
        {
            if (menuItem != null && menuItem.IsEnabled)
            {
                // The check state is toggled before the command runs, so the command sees the new
                // value.
                if (menuItem.IsCheckable)
                {
                    menuItem.IsChecked = !menuItem.IsChecked;
                }
                menuItem.Command?.Execute(menuItem.CommandParameter);
            }
        }

        /// <summary>
        /// Returns false when the id matches no menu item or the item has no command; otherwise the
        /// item's own CanExecute decides.
        /// </summary>
        private bool CanKeyBinding(string id)
        {
            var commandItem = MenuService?.GetMenuItemById(id, _MenuService.MenuItems);
            return commandItem?.Command?.CanExecute(commandItem?.CommandParameter) ?? false;
        }

        /// <summary>
        /// A single-button dialog whose only action requests shutdown. Its title is built from the
        /// current WindowTitle rather than from a string id.
        /// </summary>
        private void OnNoahHostItemRemoved(EventArgs obj)
        {
            IMessageViewParameter messageViewParameter = new MessageViewParameter()
            {
                Message = this.GetString(ShellViewModel.RunTimeStringIDs.NoahHostItemRemovedMessage),
                Thumbnail = ProgressStates.Error,
                PositiveLabel = this.GetString("2197"),
                PositiveAction = InitializeShutDown
            };

            var dialogParams = new DialogParameters
            {
                { "Title",  new ObjectName(-1 , this.WindowTitle) },                
                { "MessageViewParameter", messageViewParameter }
            };

            CyveZoDialogService?.ShowDialogAsync("MessageView", dialogParams).Await();
        }

        private void OnNoahHostclosing(EventArgs obj)
        {
        }

        /// <summary>
        /// The affected ear is handed to LowBatteryWarningView as DialogContext, so one view serves
        /// both sides.
        /// </summary>
        public void OnBatteryLowDetected(EarSide ear)
        {
            var dialogParams = new DialogParameters
            {
                { "Title", this.GetString(ShellViewModel.RunTimeStringIDs.LowBatteryDetected) },
                { "DialogContext", ear }
            };

            CyveZoDialogService?.ShowDialogAsync("LowBatteryWarningView", dialogParams).Await();
        }

        /// <summary>
        /// Because the negative action also runs when the dialog is closed, ChangeAudiogramsCancel
        /// runs on every path other than the positive one.
        /// </summary>
        private void OnNoahAudiogramChanged(EventArgs obj)
        {
            IMessageViewParameter messageViewParameter = new MessageViewParameter()
            {
                Message = this.GetString(ShellViewModel.RunTimeStringIDs.AudiogramUpdatedMessage),
                Thumbnail = ProgressStates.Error,
                PositiveLabel = this.GetString("843"),
                NegativeLabel = this.GetString("841"),
                PositiveAction = ChangeAudiograms,
                NegativeAction = ChangeAudiogramsCancel,
                IsNegativeActionTriggeredOnCloseAction = true
            };

            var dialogParams = new DialogParameters
            {
                { "Title", this.GetString(ShellViewModel.RunTimeStringIDs.AudiogramChangedTitle) },
                { "MessageViewParameter", messageViewParameter }
            };

            CyveZoDialogService?.ShowDialogAsync("MessageView", dialogParams).Await();
        }

        /// <summary>
        /// Steps run in order: reload the audiogram from Noah, remove the fitting of an ear that
        /// now falls short, then choose between notifying listeners and returning to the launch
        /// pad.
        /// </summary>
        private async Task ChangeAudiograms()
        {
            await this.HostHandler.ReloadAudiogramFromNoahAsync().ConfigureAwait(false);
            IFittingAPISessionPropertiesHandler sessionHandler = ContainerLocator.Container.Resolve<IFittingAPISessionPropertiesHandler>();
            // Must finish before HasValidFittedProduct is checked, since removing a side changes
            // its answer. E.g. left reloads short and is removed; if right is still fitted, the
            // event is published, otherwise the launch pad is requested.
            await this.ClearSessionForInvalidAudiogramSide().ConfigureAwait(true);

            // With a valid fitted product left, listeners are told the audiogram changed.
            // EarSide.None is passed as the side. Otherwise the launch pad is requested
            // instead.
            if (sessionHandler.HasValidFittedProduct())
            {
                _EventAggregator.GetEvent<SessionAudiogramChangedEvent>().Publish(new EventArgs<EarSide>(EarSide.None));
            }
            else
            {
                await _SystemStateService.RequestLaunchPad().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns a completed task when no ear falls short. Only the fitting of the single side
        /// reported by GetMissingAudiogramMinimumPointsSide is removed.
        /// </summary>
        private Task ClearSessionForInvalidAudiogramSide()
        {
            IFittingAPIConnectionValidation fittingAPIConnection = ContainerLocator.Container.Resolve<IFittingAPIConnectionValidation>();
            IFittingAPISessionPropertiesHandler sessionHandler = ContainerLocator.Container.Resolve<IFittingAPISessionPropertiesHandler>();
            var task = Task.CompletedTask;

            EarSide missingEar = fittingAPIConnection.GetMissingAudiogramMinimumPointsSide(Minimum_Audiogram_Points);

            // EarSide.None means both ears meet the minimum, so no fitting is removed.
            if (missingEar != EarSide.None)
            {
                task = sessionHandler.RemoveFittingForSideAsync(missingEar);
            }

            return task;
        }

        /// <summary>
        /// Clears the host's ProcessingAudiogram flag when the reload is declined or the dialog is
        /// closed.
        /// </summary>
        private Task ChangeAudiogramsCancel()
        {
            INoahHost noahHost = this.HostHandler?.Host as INoahHost;

            noahHost.ProcessingAudiogram = false;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Before initialization only the flag is recorded and no dialog is shown.
        /// </summary>
        private void OnNoahSwitchPatientRequested(EventArgs obj)
        {
            if (this.IsInitialized)
            {
                // Cleared before the dialog is shown so that a later Initialize does not replay
                // the same request.
                _IsNoahSwitch = false;

                IMessageViewParameter messageViewParameter = new MessageViewParameter()
                {
                    Message = this.GetString(ShellViewModel.RunTimeStringIDs.SwitchPatientConflictMessage),
                    Thumbnail = ProgressStates.Question,
                    PositiveLabel = this.GetString("843"),
                    NegativeLabel = this.GetString("841"),
                    PositiveAction = () => HandlePositiveNoahRequest(disconnectRequest: false),
                    NegativeAction = () => HostHandler?.SignalNoahSwitchPatientAccepted(isAccepted: false),
                    IsNegativeActionTriggeredOnCloseAction = true
                };

                var dialogParams = new DialogParameters
                {
                    { "Title", this.GetString(ShellViewModel.RunTimeStringIDs.OkToSwitchPatient) },
                    { "MessageViewParameter", messageViewParameter }
                };

                CyveZoDialogService?.ShowDialogAsync("MessageView", dialogParams).Await();
            }
            else
            {
                // Initialize checks this flag and calls this method again once IsInitialized is
                // true.
                _IsNoahSwitch = true;
            }
        }

        /// <summary>
        /// Shared by the switch-patient and disconnect dialogs. Acceptance is signalled to the host
        /// only when the session is not dirty, or when no session handler resolves; shutdown is
        /// then queued on the dispatcher in both cases.
        /// </summary>
        private async Task HandlePositiveNoahRequest(bool disconnectRequest)
        {
            IFittingAPISessionPropertiesHandler fittingSessionHandler = ContainerLocator.Container.Resolve<IFittingAPISessionPropertiesHandler>();
            // A null handler is treated as a clean session.
            bool sessionIsNotDirty = fittingSessionHandler == null || !fittingSessionHandler.IsSessionDirty();

            if (sessionIsNotDirty)
            {
                if (disconnectRequest)
                {
                    await (HostHandler?.SignalNoahDisconnectAccepted(isAccepted: true)??Task.CompletedTask);
                }
                else
                {
                    await (HostHandler?.SignalNoahSwitchPatientAccepted(isAccepted: true)??Task.CompletedTask);
                }
            }
            // The null-coalescing falls back to a completed task when no dispatcher is available,
            // so the await does not fail on a null.
            await (this.Dispatcher?.BeginInvoke(() =>
            {
                this.InitializeShutDown();
            }) ?? Task.CompletedTask);
        }

        /// <summary>
        /// The negative action, also triggered on close, signals the host that the disconnect is
        /// refused.
        /// </summary>
        private void OnNoahDisconnectRequested(EventArgs obj)
        {
            IMessageViewParameter messageViewParameter = new MessageViewParameter()
            {
                Message = this.GetString(ShellViewModel.RunTimeStringIDs.FittingModuleConflictMessage),
                Thumbnail = ProgressStates.Question,
                PositiveLabel = this.GetString("843"),
                NegativeLabel = this.GetString("841"),
                PositiveAction = () => HandlePositiveNoahRequest(disconnectRequest : true),
                NegativeAction = () => HostHandler?.SignalNoahDisconnectAccepted(isAccepted: false),
                IsNegativeActionTriggeredOnCloseAction = true
            };

            var dialogParams = new DialogParameters
            {
                { "Title", this.GetString(ShellViewModel.RunTimeStringIDs.OkToDisconnect) },
                { "MessageViewParameter", messageViewParameter }
            };

            CyveZoDialogService?.ShowDialogAsync("MessageView", dialogParams).Await();
        }

        /// <summary>
        /// With no aggregator nothing is subscribed. UnsubscribeFromEvents must list the same
        /// events and handlers to undo this.
        /// </summary>
        private void SubscribeToEvents()
        {
            if (this._EventAggregator != null)
            {
                this._EventAggregator.GetEvent<NoahDisconnectRequestedEvent>().Subscribe(this.OnNoahDisconnectRequested);
                this._EventAggregator.GetEvent<NoahSwitchPatientRequestedEvent>().Subscribe(this.OnNoahSwitchPatientRequested);
                this._EventAggregator.GetEvent<NoahAudiogramChangedEvent>().Subscribe(this.OnNoahAudiogramChanged);
                this._EventAggregator.GetEvent<NoahHostClosingEvent>().Subscribe(this.OnNoahHostclosing);
                this._EventAggregator.GetEvent<NoahHostItemRemovedEvent>().Subscribe(this.OnNoahHostItemRemoved);
                this._EventAggregator.GetEvent<HostDataChangedEvent>().Subscribe(this.OnHostDataChanged);
                this._EventAggregator.GetEvent<LowBatteryEvent>().Subscribe(this.OnBatteryLowDetected);
                this._EventAggregator.GetEvent<CriticalOperationInProcess>().Subscribe(this.HandleCriticalOperationInProcess);
                this._EventAggregator.GetEvent<TeleaudiologySessionEvent>().Subscribe(this.OnTeleaudiologySession);
                // The variable holds the event itself; the null-conditional call skips the
                // subscription if GetEvent returns null.
                var task = this._EventAggregator.GetEvent<ModulesLoadedEvent>();
                task?.Subscribe(this.OnModulesLoadedEvent);
                this._EventAggregator.GetEvent<MenuVisibilityEvent>().Subscribe(this.UpdateMenuVisibility);
            }
        }

        /// <summary>
        /// Mirrors SubscribeToEvents with the same method-group handlers, so each subscription is
        /// matched and removed.
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            if (this._EventAggregator != null)
            {
                this._EventAggregator.GetEvent<NoahDisconnectRequestedEvent>().Unsubscribe(this.OnNoahDisconnectRequested);
                this._EventAggregator.GetEvent<NoahSwitchPatientRequestedEvent>().Unsubscribe(this.OnNoahSwitchPatientRequested);
                this._EventAggregator.GetEvent<NoahAudiogramChangedEvent>().Unsubscribe(this.OnNoahAudiogramChanged);
                this._EventAggregator.GetEvent<NoahHostClosingEvent>().Unsubscribe(this.OnNoahHostclosing);
                this._EventAggregator.GetEvent<NoahHostItemRemovedEvent>().Unsubscribe(this.OnNoahHostItemRemoved);
                this._EventAggregator.GetEvent<HostDataChangedEvent>().Unsubscribe(this.OnHostDataChanged);
                this._EventAggregator.GetEvent<LowBatteryEvent>().Unsubscribe(this.OnBatteryLowDetected);
                this._EventAggregator.GetEvent<CriticalOperationInProcess>().Unsubscribe(this.HandleCriticalOperationInProcess);
                this._EventAggregator.GetEvent<TeleaudiologySessionEvent>().Unsubscribe(this.OnTeleaudiologySession);
                var task = this._EventAggregator.GetEvent<ModulesLoadedEvent>();
                task?.Unsubscribe(this.OnModulesLoadedEvent);
                this._EventAggregator.GetEvent<MenuVisibilityEvent>().Unsubscribe(this.UpdateMenuVisibility);
            }
        }

        /// <summary>
        /// Ignores its argument, which is why the constructor can pass null; it clears both loading
        /// flags.
        /// </summary>
        private void OnModulesLoadedEvent(object obj)
        {
            IsLoading = IsLoadingAsync = false;
        }

        /// <summary>
        /// Runs base initialization first, then subscribes before setting IsInitialized, so events
        /// that arrive afterwards are handled immediately.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            SubscribeToEvents();

            // Menu ids from key bindings reach OnKeyBinding, and CanKeyBinding gates them by the
            // matching menu command.
            KeyBindingCommand = new DelegateCommand<string>(this.OnKeyBinding, this.CanKeyBinding);
            AnimationCompletedAction = OnSlideAnimationCompleted;

            // OnNoahSwitchPatientRequested reads this flag to choose between showing the dialog
            // now and deferring it, so it is set before the replay below.
            IsInitialized = true;

            // A switch request that arrived before initialization only set _IsNoahSwitch, so it is
            // replayed here once the command and subscriptions exist, and its dialog is shown now.
            if (_IsNoahSwitch)
            {
                OnNoahSwitchPatientRequested(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns the shutdown task so dialog actions and the dispatcher call can await it.
        /// </summary>
        private Task InitializeShutDown()
        {
            return _SystemStateService.RequestShutDown();
        }

        /// <summary>
        /// Detaches the language handler and disposes the menu provider only if one was resolved.
        /// The field is used directly so that calling this does not trigger a resolve.
        /// </summary>
        internal void DisposeViewModel()
        {
            this.StringService.AfterLanguageChange -= StringServiceManager_AfterLanguageChange;

            _SystemMenusProvider?.Dispose();
            _SystemMenusProvider = null;
        }

        /// <summary>
        /// Removes the aggregator subscriptions before base disposal; string and menu cleanup
        /// happens separately in DisposeViewModel.
        /// </summary>
        public override void Dispose()
        {
            UnsubscribeFromEvents();
            base.Dispose();
        }
    }
}
