/*
 * Groups the sound player's sidebar pieces: the player itself plus its controls, time and progress
 * view models, all received through the constructor. Initialize cascades to each child in that
 * order, then subscribes to TeleaudiologySessionEvent. It then evaluates visibility once, so the
 * section reflects the current session state without waiting for an event. Dispose disposes the
 * children in the same order and unsubscribes. The section is hidden whenever the session
 * properties handler reports a teleaudiology session in progress.
 */
using Prism.Events;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;


namespace CyveZo.Fuse2.SoundPlayer.ViewModels
{
    public class SoundPlayerSidebarSectionViewModel : BaseViewModel
    {
        #region RunTime String IDs

        /// <summary>
        /// Registered with the string service in the constructor through AddStrings.
        /// </summary>
        internal class RunTimeStringIDs
        {
            public const string MediaPlayer = "9667";
        }

        #endregion

        #region Fields      

        private readonly IEventAggregator _EventAggregator;
        private readonly IFittingAPISessionPropertiesHandler _SessionPropertiesHandler;

        #endregion

        #region Properties

        /// <summary>
        /// The player view model; the controls, time and progress children each expose a
        /// RegionContext of this type.
        /// </summary>
        private SoundPlayerViewModel _SoundPlayerViewModel;
        public SoundPlayerViewModel SoundPlayerViewModel
        {
            get => _SoundPlayerViewModel;
            private set => SetProperty(ref _SoundPlayerViewModel, value);
        }

        private SoundPlayerControlsViewModel _SoundPlayerControlsViewModel;
        public SoundPlayerControlsViewModel SoundPlayerControlsViewModel
        {
            get => _SoundPlayerControlsViewModel;
            private set => SetProperty(ref _SoundPlayerControlsViewModel, value);
        }

        private SoundPlayerTimeViewModel _SoundPlayerTimeViewModel;
        public SoundPlayerTimeViewModel SoundPlayerTimeViewModel
        {
            get => _SoundPlayerTimeViewModel;
            private set => SetProperty(ref _SoundPlayerTimeViewModel, value);
        }

        private SoundPlayerProgressViewModel _SoundPlayerProgressViewModel;
        public SoundPlayerProgressViewModel SoundPlayerProgressViewModel
        {
            get => _SoundPlayerProgressViewModel;
            private set => SetProperty(ref _SoundPlayerProgressViewModel, value);
        }
        bool _IsVisible;
        public bool IsVisible
        {
            get => _IsVisible;
            private set => SetProperty(ref _IsVisible, value);
        }
        #endregion

        #region Constructors

        /// <summary>
        /// The parameterless form passes nulls; every child call below is null-conditional, so such
        /// an instance still initializes and disposes.
        /// </summary>
        public SoundPlayerSidebarSectionViewModel() : this(null, null, null, null, null, null, null) { }

        public SoundPlayerSidebarSectionViewModel(IStringServiceManager stringServiceManager, 
                                                  SoundPlayerViewModel soundPlayerViewModel, 
                                                  SoundPlayerControlsViewModel soundPlayerControlsViewModel, 
                                                  SoundPlayerTimeViewModel soundPlayerTimeViewModel,
                                                  SoundPlayerProgressViewModel soundPlayerProgressViewModel,
                                                  IEventAggregator eventAggregator,
                                                  IFittingAPISessionPropertiesHandler sessionPropertiesHandler) : base(stringServiceManager, null)
        {
            SoundPlayerViewModel = soundPlayerViewModel;
            SoundPlayerControlsViewModel = soundPlayerControlsViewModel;
            SoundPlayerTimeViewModel = soundPlayerTimeViewModel;
            SoundPlayerProgressViewModel = soundPlayerProgressViewModel;
            _EventAggregator = eventAggregator;
            _SessionPropertiesHandler = sessionPropertiesHandler;
            // Strings are registered at construction time here rather than in Initialize.
            AddStrings(typeof(RunTimeStringIDs));
            // Starts visible; Initialize corrects this right away through OnTeleaudiologySession.
            IsVisible = true;
        }

        #endregion


        #region Methods

        private void OnTeleaudiologySession(ITeleAudiologyViewModel obj)
        {
            // Hidden only when IsTAInSession is true, shown when it is false or the handler is
            // null. The argument is ignored, which lets Initialize call this with null.
            IsVisible = _SessionPropertiesHandler?.IsTAInSession != true;
        }

        #endregion
        #region BaseViewModel implementation

        public override void Initialize()
        {
            base.Initialize();
            SoundPlayerViewModel?.Initialize();
            SoundPlayerControlsViewModel?.Initialize();
            SoundPlayerTimeViewModel?.Initialize();
            // The time child subscribes only while its IsInitialized is false, so a repeated
            // Initialize here does not add handlers to it.
            SoundPlayerProgressViewModel?.Initialize();

            _EventAggregator?.GetEvent<TeleaudiologySessionEvent>()?.Subscribe(OnTeleaudiologySession);
            // Evaluates visibility once now from the handler's current state, instead of waiting
            // for the first session event.
            OnTeleaudiologySession(null);
        }

        public override void Dispose()
        {
            // Tears down the children in the order they were initialized; the progress child
            // clears its IsInitialized, so it can be initialized again.
            SoundPlayerViewModel?.Dispose();
            SoundPlayerControlsViewModel?.Dispose();
            SoundPlayerTimeViewModel?.Dispose();
            SoundPlayerProgressViewModel?.Dispose();
            _EventAggregator?.GetEvent<TeleaudiologySessionEvent>()?.Unsubscribe(OnTeleaudiologySession);
        }

        #endregion
    }
}
