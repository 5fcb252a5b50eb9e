/*
 * Backs the sidebar icon for the sound player and owns the sidebar section it opens. The
 * constructor stores the section, makes the icon visible and calls Initialize itself. Initialize
 * initializes the section and subscribes to TeleaudiologySessionEvent, and Dispose disposes the
 * section and unsubscribes. Each session event hides the icon while the session handler reports a
 * teleaudiology session in progress.
 */
using Prism.Events;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;


namespace CyveZo.Fuse2.SoundPlayer.ViewModels
{
    public class SoundPlayerSidebarIconViewModel : BaseViewModel
    {
        #region RunTime String IDs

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

        private SoundPlayerSidebarSectionViewModel _SoundPlayerSidebarSectionViewModel;
        public SoundPlayerSidebarSectionViewModel SoundPlayerSidebarSectionViewModel
        {
            get => _SoundPlayerSidebarSectionViewModel;
            private set => SetProperty(ref _SoundPlayerSidebarSectionViewModel, value);
        }

        bool _IsVisible;
        public bool IsVisible
        {
            get => _IsVisible;
            private set => SetProperty(ref _IsVisible, value);
        }

        #endregion

        #region Constructors

        public SoundPlayerSidebarIconViewModel() : this(null, null, null, null) { }

        public SoundPlayerSidebarIconViewModel(SoundPlayerSidebarSectionViewModel soundPlayerSidebarSectionViewModel, SoundPlayerControlsViewModel soundPlayerControlsViewModel, IEventAggregator eventAggregator, IFittingAPISessionPropertiesHandler sessionPropertiesHandler) : base(null, null)
        {
            SoundPlayerSidebarSectionViewModel = soundPlayerSidebarSectionViewModel;
            _EventAggregator = eventAggregator;
            _SessionPropertiesHandler = sessionPropertiesHandler;
            // Visibility starts true and changes only when a session event arrives, because
            // Initialize does not query the current session state.
            IsVisible = true;
            // Initialization runs from the constructor, so the section is initialized and the
            // event is subscribed as soon as this object is built.
            Initialize();
        }

        #endregion

        #region Methods

        private void OnTeleaudiologySession(ITeleAudiologyViewModel obj)
        {
            // Visible unless IsTAInSession is exactly true; a missing handler or a false value
            // keeps the icon shown. The event payload is not read.
            IsVisible = _SessionPropertiesHandler?.IsTAInSession != true;
        }

        #endregion

        #region BaseViewModel implementation

        public override void Initialize()
        {
            base.Initialize();
            SoundPlayerSidebarSectionViewModel?.Initialize();
            _EventAggregator?.GetEvent<TeleaudiologySessionEvent>()?.Subscribe(OnTeleaudiologySession);

        }

        public override void Dispose()
        {
            base.Dispose();
            SoundPlayerSidebarSectionViewModel?.Dispose();
            _EventAggregator?.GetEvent<TeleaudiologySessionEvent>()?.Unsubscribe(OnTeleaudiologySession);

        }

        #endregion
    }
}
