/*
 * Code-behind for a view that takes keyboard focus whenever it becomes visible, lets F5 call the
 * view model's Refresh, and routes mouse-wheel input to a scroll viewer found by name. That scroll
 * viewer is located through FindChild on first use and then cached. Wheel events over it are
 * marked handled and raised again on it as MouseWheel, so the outer viewer scrolls instead of an
 * inner control taking the wheel.
 */
using System.Windows.Controls;
using System.Windows.Input;
using CyveZo.Fuse2.UICommon;
using TargetAndResponseViewer.ViewModels;

namespace TargetAndResponseViewer
{
    /// <summary>
    ///     Interaction logic for MainWindowView.xaml
    /// </summary>
    public partial class MainWindowView : UserControl
    {
        public MainWindowView()
            : this(null) { }
        public MainWindowView(MainWindowViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
            IsVisibleChanged += MainWindowView_IsVisibleChanged;
            KeyDown          += MainWindowView_KeyDown;
            PreviewMouseWheel += MainWindowView_PreviewMouseWheel;
        }

        private ScrollViewer TopScrollViewer
        {
            get
            {
                // A failed lookup is not cached, so it is retried on every access.
                if (_TopScrollViewer is null)
                {
                    _TopScrollViewer = this.FindChild<ScrollViewer>(TOPSCROLLVIEWER);
                }
                return _TopScrollViewer;
            }
        }

        const string TOPSCROLLVIEWER = "MainScrollViewer";
        ScrollViewer _TopScrollViewer;


        #region ev handler
        private void MainWindowView_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // Keyboard.Focus only succeeds on a focusable element; focusing on each show lets
                // KeyDown fire here for F5 without a click.
                Focusable = true;
                Keyboard.Focus(this);
            }
        }

        private void MainWindowView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F5)
            {
                var vm = DataContext as MainWindowViewModel;
                vm?.Refresh();
            }
        }

        private void MainWindowView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (TopScrollViewer != null)
            {
                if (TopScrollViewer.IsMouseOver && !e.Handled)
                {
                    // Marking the preview event handled also keeps its paired MouseWheel event
                    // from being handled by inner controls.
                    e.Handled = true;
                    // A new args object carrying the same device, timestamp and delta is raised,
                    // because the original is already marked handled.
                    var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                    eventArg.RoutedEvent = MouseWheelEvent;
                    eventArg.Source = sender;
                    _TopScrollViewer.RaiseEvent(eventArg);
                }
            }
        }
        #endregion ev handler
    }
}
