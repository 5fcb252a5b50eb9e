using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System;
using System.Windows.Input;

using DRANOZA.Fitting.Preferences;

using Prism.Commands;
using Prism.Services.Dialogs;

using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UICommon.DataModels;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Counseling.ViewModels
{
    /// <summary>
    /// Class <c>FeatureDemoPlayer</c> is the base view model class for 
    /// the feature demo player control.
    /// </summary>
    public class FeatureDemoPlayerViewModel : BaseViewModel
    {
        /// <summary>
        /// Keys registered through AddStrings during Initialize.
        /// </summary>
        private class RuntimeStrings
        {
            public const string Close = "2874";
        }

        /// <summary> Preferences service </summary>
        readonly IPreferenceService _PreferenceService;

        /// <summary> The OutOfSight list of available counsel features </summary>
        private ObservableCollection<FeatureDemoDetails> _CounselList;

        /// <summary>
        /// Gets or sets the list of _CounselList where FeatureDemoDetails.CanShowMore == true
        /// </summary>
        public ObservableCollection<FeatureDemoDetails> CounselList
        {
            get => _CounselList;
            set => SetProperty(ref _CounselList, value);
        }

        /// <summary>
        /// The localized name of the selected FeatureDemoDetail
        /// </summary>
        private ObjectName _FeatureName;

        /// <summary>
        /// Gets the localized name of the selected _CounselList list item
        /// </summary>
        public ObjectName FeatureName
        {
            get => _FeatureName;
            set => SetProperty(ref _FeatureName,  value);
        }

        /// <summary>
        /// The localized explanations about the selected FeatureDemoDetail
        /// </summary>
        private ObjectName _FeatureExplanation;

        /// <summary>
        /// Gets the localized explanations about the selected _CounselList list item
        /// </summary>
        public ObjectName FeatureExplanation
        {
            get => _FeatureExplanation;
            set => SetProperty(ref _FeatureExplanation, value);
        }

        /// <summary>
        /// Flag indicating that media is available for playback
        /// </summary>
        private bool _HasVideoSource;

        /// <summary>
        /// Gets the flag indicating that media is available for playback
        /// </summary>
        public bool HasVideoSource
        {
            get => _HasVideoSource;
            set => SetProperty(ref _HasVideoSource, value);
        }

        /// <summary>
        /// Determines if the media is muted or not
        /// </summary>
        private bool _MediaIsMute;

        /// <summary>
        /// Gets or sets the flag indicating tha the sound in the player should be muted,
        /// or not.
        /// </summary>
        public bool MediaIsMute
        {
            get => _MediaIsMute;
            set => SetProperty(ref _MediaIsMute, value);
        }        

        /// <summary>
        /// The selected feature details in the list
        /// </summary>
        private FeatureDemoDetails _SelectedFeatureDemoDetails;

        /// <summary>
        /// Gets the currently selected feature demo detail item in the list
        /// </summary>
        public FeatureDemoDetails SelectedFeatureDemoDetails
        {
            get => _SelectedFeatureDemoDetails;
            set{
                // PlaySelectedFeatureIndex also runs when the same item is chosen again. A repeat
                // pick stops the video and reloads it.
                SetProperty(ref _SelectedFeatureDemoDetails, value);
                PlaySelectedFeatureIndex(value);
            }
        }

        /// <summary>
        /// Determines wether the media player can stop playing the media
        /// </summary>
        private bool _CanStopPlaying;

        /// <summary>
        /// Gets the flag indicating that the video playback can stop
        /// </summary>
        public bool CanStopPlaying
        {
            get => _CanStopPlaying;
            set {
                // Sanity.
                if (value == _CanStopPlaying)
                    return;
                _CanStopPlaying = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Holds the current playback position in the media file
        /// </summary>
        private DateTime _PositionInSeconds;

        /// <summary>
        /// Gets the playback progress in seconds of the media file
        /// </summary>
        public DateTime PositionInSeconds
        {
            // Elapsed seconds are stored as an offset from tick zero so that a time-of-day format
            // can show them. For example, 3725 s appears as 01:02:05.
            get => _PositionInSeconds;
            set => SetProperty(ref _PositionInSeconds, value);
        }

        /// <summary>
        /// Holds the size of the media file
        /// </summary>
        private DateTime _DurationInSeconds;

        /// <summary>
        /// Gets the size of the media file
        /// </summary>
        public DateTime DurationInSeconds
        {
            get => _DurationInSeconds;
            set => SetProperty(ref _DurationInSeconds, value);
        }

        /// <summary>
        /// Gets a flag indiacting wether to play the hover animation or not
        /// </summary>
        public bool PlayHoverAnimation { get; private set; }

        /// <summary>
        /// Gets the IBindableMediaElementViewModel view model
        /// </summary>
        public IBindableMediaElementViewModel BindableMediaElementViewModel { get; }

        /// <summary>
        /// Gets the mute button command
        /// </summary>
        public ICommand MuteCommand { get; }

        /// <summary>
        /// Cancel/Cross button command
        /// </summary>
        public ICommand CancelCommand { get; }

        public FeatureDemoPlayerViewModel() : this(null, null, null, null) { }

        /// <summary>
        /// Sole constructor.
        /// </summary>
        public FeatureDemoPlayerViewModel(ICyveZoDialogService cyvezoDialogService, IStringServiceManager stringService, IBindableFactory bindableFactory, IPreferenceService preferenceService) : base(stringService, cyvezoDialogService)
        {
            // Playback is driven by commands because the loaded behaviour is Manual. The handler
            // attached here is removed again in Dispose.
            BindableMediaElementViewModel = bindableFactory?.CreateBindableMediaElementViewModel();
            if (BindableMediaElementViewModel != null)
            {
                BindableMediaElementViewModel.ScrubbingEnabled = true;
                BindableMediaElementViewModel.LoadedBehavior = MediaState.Manual;
                BindableMediaElementViewModel.Stretch = Stretch.Uniform;
                BindableMediaElementViewModel.StretchDirection = StretchDirection.Both;
                BindableMediaElementViewModel.IsPlayFirstFrame = true;
                BindableMediaElementViewModel.PropertyChanged += BindableMediaElementViewModel_PropertyChanged;
            }

            _PreferenceService = preferenceService;

            MuteCommand = new DelegateCommand(Mute);
            CancelCommand = new DelegateCommand(() => Cancel());
        }

        /// <summary> Initialize </summary>
        public override void Initialize()
        {
            base.Initialize();

            AddStrings(typeof(RuntimeStrings));
            // This must be read before the context is applied. The video source is assigned only
            // when this preference is true.
            PlayHoverAnimation = _PreferenceService.GetValue<bool>("PlayHoverAnimation");

            // Retrieve context data that has been passed to us from the Simulator class
            // This context data provides all the available information and media
            // for this control
            if (DialogContext is FeatureDemoDetailsContext context)
            {
                // A null Items list gives an empty list. Null entries and entries without
                // CanShowMore are left out.
                CounselList = new ObservableCollection<FeatureDemoDetails>(
                    context.Items?.Where(mf => mf?.CanShowMore ?? false) ?? Enumerable.Empty<FeatureDemoDetails>());
                // The backing field is set directly so the setter does not stop or reload playback
                // during start-up. The raise at the end then lets the view show the selection. The
                // selected item may be one that the filter left out of CounselList.
                _SelectedFeatureDemoDetails = context.SelectedItem;

                if (_SelectedFeatureDemoDetails != null)
                {
                    FeatureName = SelectedFeatureDemoDetails.FeatureName;
                    FeatureExplanation = SelectedFeatureDemoDetails.FeatureExplanation;
                    // HasVideoSource follows the item's VideoSource even when the hover preference
                    // keeps the source unassigned.
                    HasVideoSource = SelectedFeatureDemoDetails.VideoSource != null;
                    if (PlayHoverAnimation)
                    {
                        BindableMediaElementViewModel.Source = SelectedFeatureDemoDetails.VideoSource;
                    }
                }

                RaisePropertyChanged(nameof(SelectedFeatureDemoDetails));
            }
        }

        private void Mute()
        {
            MediaIsMute = !MediaIsMute;
        }

        /// <summary>
        /// Closes the dialog with no result and no parameters.
        /// </summary>
        private Task Cancel()
        {
            return RaiseRequestClose(null, null);
        }

        /// <summary>
        /// Play the item that is selected
        /// </summary>
        /// <param name="featureToPlay">The FeatureDemoDetails feature to play</param>
        private void PlaySelectedFeatureIndex(FeatureDemoDetails featureToPlay)
        {
            // A null selection leaves the previous name, explanation and playback as they were.
            if (featureToPlay != null)
            {
                // Stopping first makes the next source start from the beginning. A paused video
                // with a position above zero is stopped too.
                if (BindableMediaElementViewModel.IsPlaying ||
                    BindableMediaElementViewModel.PositionInSeconds > 0)
                {
                    BindableMediaElementViewModel.StopCommand.Execute(null);
                }

                FeatureName = featureToPlay.FeatureName;
                FeatureExplanation = featureToPlay.FeatureExplanation;
                HasVideoSource = featureToPlay.VideoSource != null;
                if (PlayHoverAnimation)
                {
                    BindableMediaElementViewModel.Source = featureToPlay.VideoSource;
                }

                // This shows the position and duration at the moment of switching. Later updates
                // arrive through the PropertyChanged handler. AddSeconds throws for a negative
                // value.
                PositionInSeconds = new DateTime(0).AddSeconds(BindableMediaElementViewModel.PositionInSeconds);
                DurationInSeconds = new DateTime(0).AddSeconds(BindableMediaElementViewModel.DurationInSeconds);
            }
        }

        // Rebroad the PropChanged events from backing model to appropriate event here
        private void BindableMediaElementViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any property change on the media view model refreshes all three values. The stop
            // button is enabled only once playback has moved past zero.
            PositionInSeconds = new DateTime(0).AddSeconds(BindableMediaElementViewModel.PositionInSeconds);
            DurationInSeconds = new DateTime(0).AddSeconds(BindableMediaElementViewModel.DurationInSeconds);
            CanStopPlaying = BindableMediaElementViewModel.PositionInSeconds > 0;
        }

        public override void Dispose()
        {
            // The media view model holds this handler, so removing it lets this instance be
            // collected after the dialog closes.
            if (BindableMediaElementViewModel != null)
                BindableMediaElementViewModel.PropertyChanged -= BindableMediaElementViewModel_PropertyChanged;

            base.Dispose();
        }
    }
}
