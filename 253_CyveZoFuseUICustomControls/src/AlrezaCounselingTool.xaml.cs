/*
 * A WPF window that builds a counseling view model from audiogram, drawing-canvas and
 * hearing-loss-simulation services when it loads, and uses it as the data context. Once content is
 * rendered it asks the view model to select its initial sound, and when the window unloads it
 * disposes the view model. Showing or hiding the simulation panel widens or narrows the window by
 * a fixed amount. Otherwise the window keeps a fixed width-to-height ratio as it is resized. The
 * _IsExpanderInCall flag makes the resize and layout handlers ignore the size changes that show
 * and hide cause themselves.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Library.HLSimPlayer;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Services;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// Interaction logic for AlrezaCounselingTool.xaml
    /// </summary>
    public partial class AlrezaCounselingTool : Window
    {
        #region Fields

        /// <summary>
        /// Static, so every instance of this window shares one string service manager taken from
        /// the configuration singleton.
        /// </summary>
        private static IStringServiceManager _StringSvcMgr = ConfigMan.Instance.StrServiceManager;

        private CounselingHLSimViewModel _ViewModel;
        /// <summary>
        /// Width-to-height ratio used while the simulation panel is hidden.
        /// </summary>
        private readonly double NORMAL_RATIO = 1.16;     //=1.16  width/height
        /// <summary>
        /// Width-to-height ratio used while the simulation panel is shown: 28/16 gives 1.75.
        /// </summary>
        private readonly double EXPANDED_RATIO = ((double)28/(double)16);   //=1.75
        private bool _IsExpanded;
        private readonly int HLSIM_WIDTH = 350;
        /// <summary>
        /// True only while Show_HLSim or Hide_HLSim is changing sizes, so OnRenderSizeChanged and
        /// Audiogram_LayoutUpdated skip their work during that change.
        /// </summary>
        private bool _IsExpanderInCall;

        #endregion Fields

        #region Constructor
        public AlrezaCounselingTool()
        {
            InitializeComponent();
        }
        #endregion Constructor

        #region Private methods

        private void AlrezaCounselingTool_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // If this throws ArgumentException, _ViewModel stays null, and the later handlers
                // test for null before using it.
                _ViewModel = new CounselingHLSimViewModel(Session.Instance,
                                                                 new AudiogramControlService(audiogramChart),
                                                                 new DrawingCanvasService(leftDrawingCanvas, rightDrawingCanvas, EarSide.BOTH_EARS),
                                                                 new HLSimService(HLSimPlayer.Instance, progressBar, simulationChart),
                                                                 _StringSvcMgr);
            }
            catch (ArgumentException ex)
            {
                MessageBox.Show("Can`t open the CounselingAudiograms.xml. Exception message:\n" + ex.Message);
                Close();
            }
            
            DataContext = _ViewModel;

            _IsExpanded = false;
        }
        
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (_ViewModel != null)
            _ViewModel.SetInitialSelectedSound();
        }
        
        private void Audiogram_LayoutUpdated(object sender, EventArgs e)
        {
            if (_IsExpanderInCall)
                return;

            SetDrawingCanvasLayout(leftDrawingViewBox);
            SetDrawingCanvasLayout(rightDrawingViewBox);
        }

        private void SetDrawingCanvasLayout(Viewbox viewBox)
        {
            // Re-reads the Margin binding so each viewbox follows the audiogram chart's new
            // layout.
            if (viewBox != null && viewBox.GetBindingExpression(MarginProperty) != null)
                viewBox.GetBindingExpression(MarginProperty).UpdateTarget();
        }
        
        private void Show_HLSim(object sender, RoutedEventArgs e)
        {
            _IsExpanderInCall = true;

            // Width grows before MinWidth, and Hide_HLSim lowers MinWidth before Width, so Width
            // never falls below MinWidth at any step.
            Width += HLSIM_WIDTH;
            MinWidth += HLSIM_WIDTH;
            hlSimBorder.BorderThickness = new Thickness(1);

            audiogramChart.Margin = new Thickness(0, 0, 39, 0);
            _IsExpanded = true;

            _IsExpanderInCall = false;
        }

        private void Hide_HLSim(object sender, RoutedEventArgs e)
        {
            _IsExpanderInCall = true;

            MinWidth -= HLSIM_WIDTH;
            Width -= HLSIM_WIDTH;
            hlSimBorder.BorderThickness = new Thickness(0);

            audiogramChart.Margin = new Thickness(0);
            _IsExpanded = false;

            _IsExpanderInCall = false;
        }

        private void AlrezaCounselingTool_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_ViewModel != null)
            {
                // Clearing the field after disposing means a second Unloaded event does not
                // dispose the view model again.
                _ViewModel.Dispose();
                _ViewModel = null;
            }
        }

        private void openPopup_Click(object sender, RoutedEventArgs e)
        {
            popup.IsOpen = !popup.IsOpen;
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            if (_IsExpanderInCall)
                return;

            // For example, with the panel hidden, a height of 600 gives a width of 600 × 1.16 =
            // 696.
            double ratio = _IsExpanded ? EXPANDED_RATIO : NORMAL_RATIO;
            
            if (sizeInfo.WidthChanged)
            {
                Width = sizeInfo.NewSize.Height * ratio;
                // Returning here adjusts only one dimension per event, so when width and height
                // both change, the width rule wins.
                return;
            }

            if (sizeInfo.HeightChanged)
            {
                // For example, with the panel shown, a width of 700 gives a height of 700 / 1.75 =
                // 400.
                Height = sizeInfo.NewSize.Width * (1 / ratio);
                
            }
        }
        #endregion Private methods
    }
}
