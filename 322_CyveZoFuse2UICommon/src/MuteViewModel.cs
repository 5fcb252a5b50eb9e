/*
 * Shows and toggles the mute state of a single ear side, chosen by RegionContext, for a mute
 * button. Initialize builds the command, subscribes to aggregator events and reads the starting
 * state from the session properties handler. Later connection, mute, access and host-load events
 * update IsConnected, IsEnabled and IsMuted. Running the command flips the handler's current mute
 * state through Mute(bool), which retries until the handler reports the requested value or the
 * timeout passes. Dispose unsubscribes and clears IsInitialized so Initialize can run again.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Events;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.UICommon
{
    public class MuteViewModel : BaseViewModel, IRegionContextAware<EarSide>
    {
        /// <summary>
        /// These IDs are registered through AddStrings in Initialize, which passes this type.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string Mute = "9502";
            public const string Unmute = "9601";
            public const string MuteToolTip = "9635";
            public const string UnmuteToolTip = "9636";
        }

        /// <summary>
        /// Limit in milliseconds for the retry loop in Mute(bool), compared against the stopwatch's
        /// ElapsedMilliseconds.
        /// </summary>
        private const int TIME_OUT = 5000;

        private readonly IEventAggregator _EventAggregator;

        private readonly ILogger _Logger;

        private readonly IFittingAPISessionPropertiesHandler _SessionPropertiesHandler;

        private string _AutomationId;

        private bool _IsConnected;
        private bool _IsEnabled = true;

        private bool _IsMuted;

        private ICommand _MuteCommand;

        private EarSide _RegionContext;

        public EarSide RegionContext
        {
            get => _RegionContext;
            set
            {
                // The old side is kept so Refresh runs only when the side really changes;
                // assigning the same side again does not re-query the handler.
                EarSide oldEarside = RegionContext;

                SetProperty(ref _RegionContext, value);

                if (oldEarside != RegionContext)
                {
                    Refresh();
                }
            }
        }

        public bool IsConnected
        {
            get => _IsConnected;
            private set => SetProperty(ref _IsConnected, value);
        }

        public bool IsEnabled
        {
            get => _IsEnabled;
            private set => SetProperty(ref _IsEnabled, value);
        }

        public bool IsMuted
        {
            get => _IsMuted;
            set => SetProperty(ref _IsMuted, value);
        }

        public ICommand MuteCommand
        {
            get => _MuteCommand;
            private set => SetProperty(ref _MuteCommand, value);
        }

        /// <summary>
        ///     The parent container of the mute button must set the id
        /// </summary>
        public string AutomationId
        {
            get => _AutomationId;

            set
            {
                // Before Initialize the command is still null, so only the field changes;
                // Initialize later passes the current AutomationId into the new command.
                SetProperty(ref _AutomationId, value);
                (MuteCommand as AnalyticsDelegateCommand)?.UpdateAutomationId(_AutomationId);
            }
        }

        /// <summary>
        /// With every service null, SubscribeToEvents does nothing and Refresh leaves IsConnected
        /// and IsMuted false, so CanMute stays false.
        /// </summary>
        public MuteViewModel() : this(null, null, null, null)
        {
        }

        public MuteViewModel(IStringServiceManager stringServiceManager,
                             IEventAggregator eventAggregator,
                             IFittingAPISessionPropertiesHandler sessionPropertiesHandler,
                             ILogger logger)
                : base(stringServiceManager)
        {
            _EventAggregator = eventAggregator;
            _SessionPropertiesHandler = sessionPropertiesHandler;
            _Logger = logger;

            AutomationId = string.Empty;
        }

        public override void Initialize()
        {
            if (IsInitialized is false)
            {
                base.Initialize();
                AddStrings(typeof(RunTimeStringIDs));

                // ObservesProperty makes the command re-check CanMute whenever IsConnected or
                // IsEnabled raises a change, which enables or disables the button.
                MuteCommand = new AnalyticsDelegateCommand(() => Mute().Await(), CanMute, AutomationId)
                             .ObservesProperty(() => IsConnected)
                             .ObservesProperty(() => IsEnabled);

                SubscribeToEvents();
                // Refreshing after subscribing loads the current connection and mute state before
                // any event arrives.
                Refresh();

                IsInitialized = true;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            // IsInitialized is reset so that a later Initialize subscribes again and builds a new
            // command.
            UnsubscribeToEvents();
            IsInitialized = false;
        }

        private bool CanMute()
        {
            return IsConnected && IsEnabled;
        }

        private Task Mute()
        {
            _Logger.Log("Workflow:: Mute toggled", Category.UserInteraction);

            // The target is the opposite of what the handler reports right now, not of the cached
            // IsMuted, so a stale UI value cannot send the wrong state.
            return Mute(!_SessionPropertiesHandler.GetIsMuted(RegionContext));
        }

        private void SubscribeToEvents()
        {
            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(HandleConnectionStatusChanged);
                _EventAggregator.GetEvent<MuteChangedEvent>().Subscribe(HandleMuteChanged);
                _EventAggregator.GetEvent<NavigationAndControlsAccessChangedEvent>().Subscribe(OnNavigationAndControlsAccessChanged);
                _EventAggregator.GetEvent<HostLoadCompletedEvent>().Subscribe(OnHostLoadCompleted);
            }
        }

        private void UnsubscribeToEvents()
        {
            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(HandleConnectionStatusChanged);
                _EventAggregator.GetEvent<MuteChangedEvent>().Unsubscribe(HandleMuteChanged);
                _EventAggregator.GetEvent<NavigationAndControlsAccessChangedEvent>().Unsubscribe(OnNavigationAndControlsAccessChanged);
                _EventAggregator.GetEvent<HostLoadCompletedEvent>().Unsubscribe(OnHostLoadCompleted);
            }
        }

        private void HandleMuteChanged(EventArgs<EarSide, bool> e)
        {
            if (e.Value.ContainsSide(RegionContext))
            {
                IsMuted = e.OldValue;
            }
        }

        private void HandleConnectionStatusChanged(EarSide side)
        {
            // Only events whose side includes this view model's side trigger a refresh; events for
            // another ear are ignored.
            if (side.ContainsSide(RegionContext))
            {
                Refresh();
            }
        }

        private void OnNavigationAndControlsAccessChanged(bool access)
        {
            // Access changes only toggle IsEnabled; the command's ObservesProperty picks this up
            // without calling Refresh.
            IsEnabled = access;
        }

        private void OnHostLoadCompleted(EventArgs args)
        {
            Refresh();
        }

        private void Refresh()
        {
            UpdateCanMute();
            UpdateIsMuted();
        }

        private void UpdateCanMute()
        {
            // Without a handler the side counts as disconnected, which keeps the command disabled.
            IsConnected = _SessionPropertiesHandler?.GetIsConnected(RegionContext) ?? false;
        }

        private void UpdateIsMuted()
        {
            IsMuted = _SessionPropertiesHandler?.GetIsMuted(RegionContext) ?? false;
        }

        public async Task Mute(bool isMuted)
        {
            // While disconnected the call returns at once and changes nothing.
            if (IsConnected)
            {
                Stopwatch sw = Stopwatch.StartNew();
                // The body runs at least once and repeats while IsMuted differs from the request
                // and no more than 5000 ms have passed. Example: asking for true while the handler
                // still reports false after SetIsMuted sets IsMuted to false, so the loop sends
                // the request again.
                do
                {
                    try
                    {
                        bool localIsMuted = _SessionPropertiesHandler.GetIsMuted(RegionContext);
                        // The handler is read again on every pass, so a request is sent only while
                        // its state still differs from the target.
                        if (localIsMuted != isMuted)
                        {
                            await _SessionPropertiesHandler.SetIsMuted(RegionContext, isMuted).ConfigureAwait(true);
                            IsMuted = _SessionPropertiesHandler.GetIsMuted(RegionContext);
                        }
                        else
                        {
                            // The handler already matches the request, so only the cached value is
                            // brought into line, which ends the loop.
                            IsMuted = isMuted;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are logged and swallowed, so the loop retries until the
                        // timeout instead of failing the command.
                        _Logger.Log("Mute toggle failed. JALLERIX will continue.", Category.Error);
                        _Logger.Log(ex.Message, Category.Error);
                    }
                }
                while (sw.ElapsedMilliseconds <= TIME_OUT && isMuted != IsMuted);

                sw.Stop();
            }
        }
    }
}
