/*
 * Shows one ADL parameter in a bar chart, with an optional caption and a localized ear-side label.
 * Callers set Parameter, Side and Caption after construction. These properties are read only once,
 * in the Loaded handler, so they must be set before the window loads; later changes are not
 * displayed. The window closes from its button and can be dragged by its border.
 */
using CyveZo.Fuse.ADL;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// Interaction logic for BarChartDialog.xaml
    /// </summary>
    public partial class BarChartDialog : Window
    {
        private class LocalStrings
        {
            public const string Close = "2874";
            public const string LeftSide = "2810";
            public const string RightSide = "2811";
            public const string BothSide = "2895";
        }

        public ADLParameter Parameter { get; set; }
        public EarSide Side { get; set; }
        public ObjectName Caption { get; set; }

        private IConfigMan _ConfigMan;      // Configuration manager

        public BarChartDialog(IConfigMan configMan)
        {
            _ConfigMan = configMan;

            InitializeComponent();

            // NO_EARS is the default, so the side label and separator stay hidden unless the
            // caller picks a side.
            this.Side = EarSide.NO_EARS;

            // Content is filled on Loaded rather than here because the public properties are
            // normally assigned after the constructor returns.
            this.Loaded += new RoutedEventHandler(BarChartDialogLoaded);        // Used to set up content
        }

        private void BarChartDialogLoaded(object sender, RoutedEventArgs e)
        {
            closeButton.Content = _ConfigMan.StrServiceManager.GetString(LocalStrings.Close);
            if (Side == EarSide.BOTH_EARS)
            {
                sideText.Content = _ConfigMan.StrServiceManager.GetString(LocalStrings.BothSide);
            }
            else if (Side == EarSide.LEFT_EAR)
            {
                sideText.Content = _ConfigMan.StrServiceManager.GetString(LocalStrings.LeftSide);
            }
            else if (Side == EarSide.RIGHT_EAR)
            {
                sideText.Content = _ConfigMan.StrServiceManager.GetString(LocalStrings.RightSide);
            }
            else // No ear side determined - hide side text and separator
            {
                sideText.Content = null;
                separator.Visibility = Visibility.Collapsed;
            }
            // A null Caption or Parameter leaves the control's XAML default in place instead of
            // clearing it.
            if (Caption != null)
            {
                captionText.Content = Caption;
            }
            if (Parameter != null)
            {
                barChart.DataContext = Parameter;
            }
        }
        
        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Called when the left button is clicked down and the mouse is over the main border.
        /// Used to drag the window.
        /// </summary>
        private void DragWindow(object sender, MouseButtonEventArgs e)
        {
            // Moves the window while the left button is held, as described above.
            this.DragMove();
        }
    }
}
