/*
 * Turns the player's transport buttons into commands that act on a shared SoundPlayerViewModel
 * supplied through RegionContext. Each command forwards to that view model, either calling
 * PlayPause or Stop or flipping its IsMuted or IsSoundLooped flag. Each command does nothing while
 * no context has been set.
 */
using Prism.Commands;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using System.Windows.Input;

namespace CyveZo.Fuse2.SoundPlayer.ViewModels
{
    public class SoundPlayerControlsViewModel : BaseViewModel, IRegionContextAware<SoundPlayerViewModel>
    {
        #region IRegionContextAware<SoundPlayerViewModel> implementation

        private SoundPlayerViewModel _RegionContext;
        /// <summary>
        /// Assigned from outside through the IRegionContextAware contract; until then all four
        /// commands are no-ops.
        /// </summary>
        public SoundPlayerViewModel RegionContext
        {
            get => _RegionContext;
            set => SetProperty(ref _RegionContext, value);
        }

        #endregion

        #region Commands

        public ICommand PlayPauseCommand { get; private set; }

        public ICommand StopCommand { get; private set; }

        public ICommand MuteCommand { get; private set; }

        public ICommand LoopCommand { get; private set; }

        #endregion

        #region Constructors

        public SoundPlayerControlsViewModel() : base(null, null)
        {
            PlayPauseCommand = new DelegateCommand(PlayPause);
            StopCommand = new DelegateCommand(Stop);
            MuteCommand = new DelegateCommand(Mute);
            LoopCommand = new DelegateCommand(Loop);
        }

        #endregion

        #region Command methods

        /// <summary>
        /// Toggles rather than sets, so a second press restores the previous mute state.
        /// </summary>
        void Mute()
        {
            if (RegionContext != null)
                RegionContext.IsMuted = !RegionContext.IsMuted;
        }

        void PlayPause()
        {
            if (RegionContext != null)
                RegionContext.PlayPause();
        }

        void Stop()
        {
            if (RegionContext != null)
                RegionContext.Stop();
        }

        /// <summary>
        /// Like Mute, flips the current value: false becomes true, and the next press turns it
        /// back.
        /// </summary>
        void Loop()
        {
            if (RegionContext != null)
                RegionContext.IsSoundLooped = !RegionContext.IsSoundLooped;
        }

        #endregion
    }
}
