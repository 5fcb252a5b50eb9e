/*
 * Drives a WPF control that shows two boolean flags through the visual states of five named child
 * elements. Both dependency properties share one change callback, which rereads both values and
 * moves each child to "On" or "Off". Because the callback runs only when a value changes, and both
 * default to false, nothing sets the children's states until a property first changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.UI.CustomControls.EarToEar.Animation
{
    /// <summary>
    /// Interaction logic for EarToEarAnimation.xaml
    /// </summary>
    public partial class EarToEarAnimation : UserControl
    {
        private const string On = "On";
        private const string Off = "Off";

        /// <summary>
        /// The default is false, and each change of this or IsVolumeEnabled runs UpdateGuiState.
        /// </summary>
        public static readonly DependencyProperty IsProgramEnabledProperty =
            DependencyProperty.Register("IsProgramEnabled", typeof(bool), typeof(EarToEarAnimation), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, UpdateGuiState));

        public bool IsProgramEnabled
        {
            get { return (bool)GetValue(IsProgramEnabledProperty); }
            set { SetValue(IsProgramEnabledProperty, value); }
        }

        public static readonly DependencyProperty IsVolumeEnabledProperty =
            DependencyProperty.Register("IsVolumeEnabled", typeof(bool), typeof(EarToEarAnimation), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, UpdateGuiState));

        public bool IsVolumeEnabled
        {
            get { return (bool)GetValue(IsVolumeEnabledProperty); }
            set { SetValue(IsVolumeEnabledProperty, value); }
        }

        public EarToEarAnimation()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Recomputes all five states from both flags, not just the changed one. For example,
        /// program true and volume false gives program children On, volume children Off and range
        /// On.
        /// </summary>
        private static void UpdateGuiState(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            EarToEarAnimation etea = source as EarToEarAnimation;

            if (etea != null)
            {
                // The false argument switches states at once, with no transitions.
                VisualStateManager.GoToState(etea.programL, etea.IsProgramEnabled ? On : Off, false);
                VisualStateManager.GoToState(etea.programR, etea.IsProgramEnabled ? On : Off, false);
                VisualStateManager.GoToState(etea.volumeL, etea.IsVolumeEnabled ? On : Off, false);
                VisualStateManager.GoToState(etea.volumeR, etea.IsVolumeEnabled ? On : Off, false);
                VisualStateManager.GoToState(etea.rangeControl, etea.IsProgramEnabled || etea.IsVolumeEnabled ? On : Off, false);
            }

        }
    }

}
