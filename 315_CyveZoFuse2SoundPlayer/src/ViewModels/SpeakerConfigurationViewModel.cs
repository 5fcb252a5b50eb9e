using System;
using Prism.Commands;
using Prism.Events;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.SoundPlayer.Player;
using System.ComponentModel;
using CyveZo.Fuse2.SoundPlayer.Player.Support;
using CyveZo.Fuse3.Theme.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using System.Windows.Input;
using System.Media;
using System.IO;

namespace CyveZo.Fuse2.SoundPlayer.ViewModels
{
    /// <summary>
    /// Plays calibration noise through one speaker at a time and keeps only one speaker active.
    /// </summary>
    public class SpeakerConfigurationViewModel : BaseViewModel
    {
        #region Fields
        private readonly IConfigMan _ConfigMan;
        private readonly IStringServiceManager _StringService;
        private readonly IEventAggregator _EventAggregator;

        #endregion

        #region Prop
        /// <summary>
        /// The command to play the sub woofer test
        /// </summary>
        public System.Windows.Input.ICommand PlaySubWooferCommand { get; private set; }

        /// <summary>
        /// The command to play the rear speakers test
        /// </summary>
        public System.Windows.Input.ICommand PlayRearSpeakersCommand { get; private set; }

        /// <summary>
        /// The command to play the front speakers test
        /// </summary>
        public System.Windows.Input.ICommand PlayFrontSpeakerCommand { get; private set; }

        /// <summary>
        /// The command to play the front right speaker test
        /// </summary>
        public System.Windows.Input.ICommand PlayRightFrontSpeakerCommand { get; private set; }

        /// <summary>
        /// The command to play the front left speaker test
        /// </summary>
        public System.Windows.Input.ICommand PlayLeftFrontSpeakerCommand { get; private set; }

        /// <summary>
        /// Gets or sets the left front speaker model.
        /// </summary>
        public SpeakerCalibration LeftFrontSpeaker { get; set; }

        /// <summary>
        /// Gets or sets the right front speaker model.
        /// </summary>
        public SpeakerCalibration RightFrontSpeaker { get; set; }

        /// <summary>
        /// Gets or sets the sub woofer speaker model.
        /// </summary>
        public SpeakerCalibration SubWooferSpeaker { get; set; }

        /// <summary>
        /// Gets or sets the front speaker model.
        /// </summary>
        public SpeakerCalibration FrontSpeakers { get; set; }

        /// <summary>
        /// Gets or sets the rear speakers model.
        /// </summary>
        public SpeakerCalibration RearSpeakers { get; set; }

        /// <summary>
        /// Gets or sets the off speaker model.
        /// </summary>
        public SpeakerCalibration None { get; set; }

        /// <summary>
        /// Gets or sets the SoundPlayer instance.
        /// </summary>
        public System.Media.SoundPlayer Player { get; set; }

        /// <summary>
        /// Gets or sets the selected speaker. The model selected by the user from the regular speaker dialog
        /// </summary>
        public SpeakerCalibration SelectedSpeaker { get; set; }

        /// <summary>
        /// Gets or sets the current speaker model. The model that has been set and is presently played.
        /// </summary>
        public SpeakerCalibration CurrentSpeaker { get; set; }

        /// <summary>
        /// Gets the speaker collection of models.
        /// </summary>
        public SpeakerCalibration[] Speakers { get; private set; }
        #endregion

        #region Ctor and life cycle mathods
        /// <summary>
        /// A parameterless instance has no event aggregator, so Initialize and Dispose would throw
        /// on the unchecked _EventAggregator.
        /// </summary>
        public SpeakerConfigurationViewModel():
            this(null, null, null)
        {
        }
        public SpeakerConfigurationViewModel(IStringServiceManager stringService, IConfigMan configMan, IEventAggregator eventAggregator):
        base(stringService, null)
        {
            _ConfigMan = configMan;      
            _StringService = stringService;
            _EventAggregator = eventAggregator;

            PlaySubWooferCommand = new DelegateCommand(PlaySubWoofer);
            PlayRearSpeakersCommand = new DelegateCommand(PlayRearSpeakers);
            PlayFrontSpeakerCommand = new DelegateCommand(PlayFrontSpeaker);
            PlayRightFrontSpeakerCommand = new DelegateCommand(PlayFrontRightSpeaker);
            PlayLeftFrontSpeakerCommand = new DelegateCommand(PlayLeftFrontSpeaker);

            // Built in the constructor so the speaker models exist before the view binds, even
            // before Initialize.
            InitializeSpeakers();
        }

        public override void Initialize()
        {
            if (!IsInitialized)
            {
                base.Initialize();                

                Player = new System.Media.SoundPlayer();

                IsInitialized = true;

                // The playback logic runs from this instance's own PropertyChanged, so it runs
                // only between Initialize and Dispose.
                this.PropertyChanged += SpeakerConfigurationViewModel_PropertyChanged;
                _EventAggregator.GetEvent<SpeakerConfigurationClosedEvent>().Subscribe(OnSpeakerConfigClosed);
            }
        }

        public override void Dispose()
        {
            base.Dispose();

            Player?.Stop();
            Player?.Dispose();
            
            SelectedSpeaker = null;
            // Left at None rather than null because the property handler calls members on
            // CurrentSpeaker without a null check.
            CurrentSpeaker = None;

            _EventAggregator.GetEvent<SpeakerConfigurationClosedEvent>().Unsubscribe(OnSpeakerConfigClosed);
            this.PropertyChanged -= SpeakerConfigurationViewModel_PropertyChanged;
            // Cleared so a reopened dialog can run Initialize again and create a new Player.
            IsInitialized = false;
        }

        /// <summary>
        /// Deactivates all speakers and disposes the view model.
        /// </summary>
        /// <param name="closed">The eventid param.</param>
        private void OnSpeakerConfigClosed(bool closed)
        {
            if (closed)
            {
                // For patient swap.
                DeactivateSpeakers();
                // Disposes itself on the close event, so the owner's later Dispose repeats Stop
                // and Unsubscribe on an already disposed player.
                Dispose();
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Raised when there is a new speaker model. Plays the sound file associated with the speaker.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event data.</param>
        private void SpeakerConfigurationViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(CurrentSpeaker), StringComparison.Ordinal))
            {
                // Only an active speaker plays; any inactive current speaker, including None,
                // stops playback.
                if (CurrentSpeaker.IsActive)
                {
                    if (Player != null)
                    {
                        Player.SoundLocation = CurrentSpeaker.SoundPath;
                        // A missing file leaves SoundLocation set and plays nothing without
                        // raising an error.
                        if (File.Exists(CurrentSpeaker.SoundPath))
                        {
                            Player?.PlayLooping();
                        }
                    }
                }
                else
                {
                    // Stops the playing sound and resets the speaker.
                    Player?.Stop();

                    ResetSound();
                }
            }

            if (e.PropertyName.Equals(nameof(SelectedSpeaker), StringComparison.Ordinal))
            {
                // Selecting the speaker that is already playing toggles it off; any other
                // selection switches to it.
                if (CurrentSpeaker.Equals(SelectedSpeaker))
                {
                    // User clicked the currently played speaker. Stops the sound and deactivates the speakers.
                    ResetSound();
                }
                else
                {
                    // User has selected another speaker model.
                    SetSound();
                }

                // Raised by hand because the properties are plain auto-properties; this re-enters
                // the handler above and starts or stops the sound.
                RaisePropertyChanged(nameof(CurrentSpeaker));
            }
        }

        /// <summary>
        /// Sets the left front speaker to play or resets the speaker.
        /// </summary>
        private void PlayLeftFrontSpeaker()
        {
            PlaySpeaker(LeftFrontSpeaker);
        }

        /// <summary>
        /// Sets the right front speaker to play or resets the speaker.
        /// </summary>
        private void PlayFrontRightSpeaker()
        {
            PlaySpeaker(RightFrontSpeaker);
        }

        /// <summary>
        /// Sets the front speaker to play or resets the speaker.
        /// </summary>
        private void PlayFrontSpeaker()
        {
            PlaySpeaker(FrontSpeakers);
        }

        /// <summary>
        /// Sets the rear speakers to play or resets the speakers.
        /// </summary>
        private void PlayRearSpeakers()
        {
            PlaySpeaker(RearSpeakers);
        }

        /// <summary>
        /// Sets the sub woofer speaker to play or resets the speaker.
        /// </summary>
        private void PlaySubWoofer()
        {
            PlaySpeaker(SubWooferSpeaker);
        }

        private void PlaySpeaker(SpeakerCalibration speaker)
        {
            if (speaker != null)
            {
                // Deactivates speakers.
                DeactivateSpeakers();

                // Notified by hand even when the same speaker is selected again, so a repeated
                // click still reaches the toggle logic.
                SelectedSpeaker = speaker;
                RaisePropertyChanged(nameof(SelectedSpeaker));
            }
        }

        private void SetSound()
        {
            // CurrentSpeaker is never null after InitializeSpeakers, so this always switches.
            if (CurrentSpeaker != null)
            {
                //To update the toggle button.            
                CurrentSpeaker = SelectedSpeaker;

                CurrentSpeaker.IsActive = true;
            }
        }

        private void ResetSound()
        {
            CurrentSpeaker = None;
            // SelectedSpeaker becomes None too, so the next click on any real speaker counts as a
            // new selection.
            SelectedSpeaker = CurrentSpeaker;
            DeactivateSpeakers();
        }

        /// <summary>
        /// Deactivates all speakers.
        /// </summary>
        private void DeactivateSpeakers()
        {
            if (Speakers != null && Speakers.Length > 0)
            {
                foreach (SpeakerCalibration speaker in Speakers)
                {
                    if (speaker.IsActive)
                    {
                        speaker.IsActive = false;
                    }
                }
            }
        }

        /// <summary>
        /// Initialize collection of speakers.
        /// </summary>
        private void InitializeSpeakers()
        {
            LeftFrontSpeaker = new SpeakerCalibration("noise_l.wav", "3276", "3263", "3278", "LeftFrontSpeaker.png", _StringService, _ConfigMan);

            RightFrontSpeaker = new SpeakerCalibration("noise_r.wav", "3276", "3264", "3278", "RightFrontSpeaker.png", _StringService, _ConfigMan);

            SubWooferSpeaker = new SpeakerCalibration("swoofercal.wav", "3276", "3261", "3279", "Subwoofer.png", _StringService, _ConfigMan);

            FrontSpeakers = new SpeakerCalibration("noise_c.wav", "3277", "3262", "3278", "CenterLevelSpeakers.png", _StringService, _ConfigMan);

            RearSpeakers = new SpeakerCalibration("noiserear.wav", "3276", "3265", "3278", "RearSpeakers.png", _StringService, _ConfigMan);

            // Placeholder "off" speaker with no sound file; as CurrentSpeaker it stops playback.
            None = new SpeakerCalibration(null, null, null, null, "Focus.bmp", _StringService, _ConfigMan);

            // None is included so DeactivateSpeakers also resets it.
            Speakers = new[] {LeftFrontSpeaker, RightFrontSpeaker, SubWooferSpeaker,
                FrontSpeakers, RearSpeakers, None };

            CurrentSpeaker = None;
        }
        #endregion
    }
}
