/*
 * Lets the user choose one speaker channel at a time and loop its calibration sound. The
 * constructor builds five speaker calibrations and a soundless None placeholder. Checking or
 * unchecking a button, clicking an image, or stopping all reassigns CurrentSpeaker. The property's
 * change callback then drives the one shared SoundPlayer. Unloading stops and disposes that
 * player.
 */
using System.Media;
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Library.StringService;
using System.IO;

namespace CyveZo.Fuse.UI.CustomControls
{
    public partial class SpeakerConfiguration
    {

        /// <summary>
        /// Read from the ConfigMan singleton on each access rather than cached, so StopText asks
        /// whichever string service manager is current.
        /// </summary>
        private IStringServiceManager Strings
        {
            get
            {
                return ConfigMan.Instance.StrServiceManager;
            }
        }

        public SpeakerCalibration LeftFrontSpeaker { get; set; }

        public SpeakerCalibration RightFrontSpeaker { get; set; }

        public SpeakerCalibration SubWooferSpeaker { get; set; }

        public SpeakerCalibration FrontSpeakers { get; set; }

        public SpeakerCalibration RearSpeakers { get; set; }

        public SpeakerCalibration None { get; set; }

        public string FocalImage { get; set; }

        public SoundPlayer Player { get; set; }

        public ObjectName StopText
        {
            get
            {
                return Strings.GetString("3280");
            }
        }

        /// <summary>
        /// Stops the shared player before anything else, so switching speakers never leaves the old
        /// loop running. A speaker with no SoundPath, such as None, leaves playback stopped.
        /// </summary>
        private static void OnCurrentSpeakerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var speakerConfiguration = d as SpeakerConfiguration;
            if (speakerConfiguration != null)
            {
                speakerConfiguration.Player.Stop();

                if (!string.IsNullOrEmpty(speakerConfiguration.CurrentSpeaker.SoundPath))
                {
                    speakerConfiguration.Player.SoundLocation = speakerConfiguration.CurrentSpeaker.SoundPath;

                    speakerConfiguration.Player.PlayLooping();
                }
            }
        }

        /// <summary>
        /// No default value is given, so the property starts as null. The first assignment in the
        /// constructor is therefore a real change and runs the callback.
        /// </summary>
        public static DependencyProperty CurrentSpeakerProperty =
            DependencyProperty.Register("CurrentSpeaker", typeof(SpeakerCalibration), typeof(SpeakerConfiguration), new PropertyMetadata(new PropertyChangedCallback(OnCurrentSpeakerChanged)));

        public SpeakerCalibration CurrentSpeaker
        {
            get
            {
                return (SpeakerCalibration)GetValue(CurrentSpeakerProperty);
            }

            set
            {
                SetValue(CurrentSpeakerProperty, value);
            }
        }

        /// <summary>
        /// The string codes and file names are passed to SpeakerCalibration exactly as they stand.
        /// </summary>
        public SpeakerConfiguration()
        {
            LeftFrontSpeaker = new SpeakerCalibration("noise_l.wav", "3276", "3263", "3278", "LeftFrontSpeaker.png");

            RightFrontSpeaker = new SpeakerCalibration("noise_r.wav", "3276", "3264", "3278", "RightFrontSpeaker.png");

            SubWooferSpeaker = new SpeakerCalibration("swoofercal.wav", "3276", "3261", "3279", "Subwoofer.png");

            FrontSpeakers = new SpeakerCalibration("noise_c.wav", "3277", "3262", "3278", "CenterLevelSpeakers.png");

            RearSpeakers = new SpeakerCalibration("noiserear.wav", "3276", "3265", "3278", "RearSpeakers.png");

            None = new SpeakerCalibration(null, null, null, null, "Focus.bmp");

            FocalImage = GetFullPath("ImagePath", "Focus.bmp");

            Player = new SoundPlayer();

            // Player must already exist here, because this assignment changes the value from null
            // to None and the callback calls Player.Stop.
            CurrentSpeaker = None;

            InitializeComponent();

            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// After Dispose the player is not recreated, so the control does not play sound again once
        /// it has been unloaded.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Player.Stop();
            Player.Dispose();
        }

        /// <summary>
        /// Clears the previous speaker's IsActive flag before switching. It does not set IsActive
        /// on the newly chosen speaker.
        /// </summary>
        private void OnButtonChecked(object sender, RoutedEventArgs e)
        {
            if (CurrentSpeaker != null)
            {
                CurrentSpeaker.IsActive = false;
            }

            var control = sender as Control;

            var speaker = control.DataContext as SpeakerCalibration;

            CurrentSpeaker = speaker;
        }

        /// <summary>
        /// Returning to None stops the loop, because None has no sound path.
        /// </summary>
        private void OnButtonUnChecked(object sender, RoutedEventArgs e)
        {
            if (CurrentSpeaker != null)
            {
                CurrentSpeaker.IsActive = false;
            }

            CurrentSpeaker = None;
        }

        /// <summary>
        /// Clicking the image of the speaker that is already current only clears its IsActive flag
        /// and returns. CurrentSpeaker stays unchanged, so the change callback does not run.
        /// </summary>
        private void OnImageClicked(object sender, RoutedEventArgs e)
        {
            var control = e.Source as Control;

            var speaker = control.DataContext as SpeakerCalibration;

            if (speaker == null)
            {
                return;
            }

            if (speaker == CurrentSpeaker)
            {
                speaker.IsActive = false;

                return;
            }

            speaker.IsActive = true;

            CurrentSpeaker = speaker;
        }

        /// <summary>
        /// Works the same way as unchecking a button.
        /// </summary>
        private void OnStopAll(object sender, RoutedEventArgs e)
        {
            if (CurrentSpeaker != null)
            {
                CurrentSpeaker.IsActive = false;
            }

            CurrentSpeaker = None;
        }

        /// <summary>
        /// Joins the folder stored under the given app preference key with the file name. For
        /// example, "ImagePath" and "Focus.bmp" give the focus image path.
        /// </summary>
        private string GetFullPath(string key, string file)
        {
            return Path.Combine(ConfigMan.Instance.GetAppPreference(key), file);
        }
    }
}
