/*
 * A view model that serves only fixed values. The constructor loads keyed display texts into the
 * inherited Strings collection, each wrapped in an ObjectName whose id is -1. Every property
 * getter returns a constant label, brush or flag. Every setter returns without storing anything,
 * so a value assigned through code or a two-way binding is dropped and the getter keeps answering
 * with the same constant. No state is shared between members, and there is no required order of
 * calls.
 */
using System.Windows.Media;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.UI.Support.ViewModelSupport;

namespace CyveZo.Fuse.UI.CustomControls
{
    public class AutoRemDesignData : ViewModelBase
    {
        /// <summary>
        /// The key is the lookup name and the ObjectName holds the shown text. The id is -1 for
        /// every entry, so only the text tells the entries apart.
        /// </summary>
        public AutoRemDesignData()
        {
            this.Strings.Add("CouplerPrefValue_InsertionGain", new ObjectName(-1, "Insertion Gain"));
            this.Strings.Add("CouplerPrefValue_2CC", new ObjectName(-1, "2CC"));
            this.Strings.Add("CouplerPrefValue_711", new ObjectName(-1, "OES Coupler"));

            this.Strings.Add("PureTone", new ObjectName(-1, "PureTone"));
            this.Strings.Add("Speech", new ObjectName(-1, "SpeechWeightedNoise"));

            this.Strings.Add("FittingRule", new ObjectName(-1, "Fitting Rule:"));
            this.Strings.Add("Coupler", new ObjectName(-1, "Coupler:"));
            this.Strings.Add("Muted", new ObjectName(-1, "Muted"));
            this.Strings.Add("Apply", new ObjectName(-1, "Apply"));
            this.Strings.Add("Stimulus", new ObjectName(-1, "Stimulus"));
            this.Strings.Add("TitleIdLeftSide", new ObjectName(-1, "AutoREM - Left Ear"));
            this.Strings.Add("TitleIdRightSide", new ObjectName(-1, "AutoREM - Right Ear"));
            this.Strings.Add("Family", new ObjectName(-1, "Family: "));
            this.Strings.Add("Model", new ObjectName(-1, "Model:"));
            this.Strings.Add("Style", new ObjectName(-1, "Style:"));
            this.Strings.Add("Cancel", new ObjectName(-1, "Cancel"));

            this.Strings.Add("Frequency", new ObjectName(-1, "Frequency (Hz)"));
            this.Strings.Add("Intensity", new ObjectName(-1, "Intensity (dB)"));
            this.Strings.Add("MuteUnmuteTT", new ObjectName(-1, "Mute/Unmute Hearing Instrument"));
            // {0} is a composite-format placeholder, so this text needs one format argument before
            // it reads as a sentence; shown as-is, the braces appear literally.
            this.Strings.Add("UsbRemoved", new ObjectName(-1, "{0} device unplugged. After reconnecting device, you may need to restart the application."));
            this.Strings.Add("Target", new ObjectName(-1, "Target"));
            this.Strings.Add("Legend", new ObjectName(-1, "Legend:"));
            this.Strings.Add("Unmute", new ObjectName(-1, "UnMute"));
        }

        /// <summary>
        /// Returns a constant label. The empty setter raises no change notification, so bound
        /// targets never see a different value.
        /// </summary>
        public string CalibrateTubeContent
        {
            get
            {
                return "Tube Calibration";
            }
            set
            {
                return;
            }
        }

        public string ReurContent
        {
            get
            {
                return "REUG";
            }
            set
            {
                return;
            }
        }

        public string ReirContent
        {
            get
            {
                return "REIG";
            }
            set
            {
                return;
            }
        }

        /// <summary>
        /// The three legend texts repeat the labels above with the level "(65dB)" appended.
        /// </summary>
        public string CalibrateLegendContent
        {
            get
            {
                return "Tube Calibration (65dB)";
            }
            set
            {
                return;
            }
        }

        public string ReugLegendContent
        {
            get
            {
                return "REUG (65dB)";
            }
            set
            {
                return;
            }
        }

        public string ReigLegendContent
        {
            get
            {
                return "REIG (65dB)";
            }
            set
            {
                return;
            }
        }

        /// <summary>
        /// The Brushes members are shared, frozen WPF instances, so they cannot be modified through
        /// this property. TargetBrush and EarBrush both return red.
        /// </summary>
        public Brush TargetBrush
        {
            get
            {
                return Brushes.Red;
            }
            set
            {
                return;
            }
        }

        public Brush TubeCalibrationBrush
        {
            get
            {
                return Brushes.DarkMagenta;
            }
            set
            {
                return;
            }
        }

        public Brush ReurBrush
        {
            get
            {
                return Brushes.Black;
            }
            set
            {
                return;
            }
        }

        public Brush ReirBrush
        {
            get
            {
                return Brushes.Green;
            }
            set
            {
                return;
            }
        }

        /// <summary>
        /// Always "Ready", whatever is assigned.
        /// </summary>
        public string StatusText
        {
            get
            {
                return "Ready";
            }
            set
            {
                return;
            }
        }

        /// <summary>
        /// Always false, so anything bound to it shows the unmuted state.
        /// </summary>
        public bool MuteState
        {
            get
            {
                return false;
            }
            set
            {
                return;
            }
        }

        public Brush EarBrush
        {
            get
            {
                return Brushes.Red;
            }
            set
            {
                return;
            }
        }
    }
}
