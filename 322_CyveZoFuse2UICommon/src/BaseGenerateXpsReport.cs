using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.UICommon
{
    public abstract class BaseGenerateXpsReport : IDisposable
    {
        public const double VERTICAL_PRINT_MARGIN = 30.0;
        public const double HORIZONTAL_PRINT_MARGIN = 30.0;
        public const double SCROLL_IMITATION_HEIGHT = 20000;

        private PrintDialog _PrintDialog;
        private FixedDocument _Document;
        private TaskCompletionSource<bool> _Tcs;
        private DoubleAnimation _ScrollAnimation;

        /// <summary>
        /// Method implemented in the derived class to generate the actual report
        /// </summary>
        public abstract Task<FixedDocument> GetGeneratedReport();

        public abstract void PrintItemsControl(
                ItemsControl itemsControlToPrint,
                Size pageSize,
                ref StackPanel stackPanelPrintContainer,
                FixedDocument printDocument);


        /// <summary>
        /// Base class for generating and printing an XPS report
        /// </summary>

        protected BaseGenerateXpsReport()
        {
        }

        /// <summary>
        /// This method scrolls through the items control associated with the scroll viewer to allow the controls to draw
        /// </summary>
        public Task<bool> AnimateScrollAsync(ScrollViewer scrollViewer)
        {
            // Each call replaces the completion source, so only the task from the latest call is
            // completed when its animation ends.
            _Tcs = new TaskCompletionSource<bool>();

            // It can take a long time to scroll through the control.  In this case scrollViewer.ScrollableHeight is 0, so we use a large static value.
            double height = scrollViewer.ScrollableHeight == 0 ? SCROLL_IMITATION_HEIGHT : scrollViewer.ScrollableHeight;
            
            _ScrollAnimation = new DoubleAnimation()
            {
                From = 0,
                To = height
            };

            _ScrollAnimation.Completed += ScrollAnimation_Completed;

            scrollViewer.BeginAnimation(ScrollViewerVerticalOffsetWritable.VerticalOffsetProperty, _ScrollAnimation);

            return _Tcs.Task;
        }

        public void ScrollAnimation_Completed(object sender, EventArgs e)
        {
            if (_ScrollAnimation != null)
            {
                _ScrollAnimation.Completed -= ScrollAnimation_Completed;
            }

            // SetResult throws if the task was already completed, so the Completed handler is
            // detached first to keep it from firing again.
            _Tcs?.SetResult(true);
        }

        /// <summary>
        /// Print an XPS report
        /// </summary>
        public void PrintReport()
        {
            // _PrintDialog and _Document must be set before this is called, since neither is
            // checked for null.
            if (_PrintDialog.ShowDialog() == true)
            {
                _PrintDialog.PrintDocument(_Document.DocumentPaginator, "PrintReport");
            }
        }

        /// <summary>
        /// Convert an item control to a painted rectangle
        /// </summary>
        public Rectangle ConvertControlToPaintedRectangle(System.Windows.FrameworkElement controlToConvert, Size pageSize)
        {
            // A control with zero ActualWidth or ActualHeight makes this scale infinite, so the
            // control must already be laid out.
            double scaleX = (pageSize.Width - (HORIZONTAL_PRINT_MARGIN * 2)) / controlToConvert.ActualWidth;
            double scaleY = (pageSize.Height - (VERTICAL_PRINT_MARGIN * 2)) / controlToConvert.ActualHeight;
            // The smaller scale keeps both sides inside the margins, e.g. an 800x600 page and a
            // 1480x270 control give scaleX 0.5 and scaleY 2, so 0.5 is used.
            double scaleToFit = scaleY > scaleX ? scaleX : scaleY;

            var paintedRectangle = new Rectangle();
            paintedRectangle.Width = controlToConvert.ActualWidth * scaleToFit;
            paintedRectangle.Height = controlToConvert.ActualHeight * scaleToFit;

            paintedRectangle.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            paintedRectangle.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

            VisualBrush myBrush = new VisualBrush(controlToConvert);
            myBrush.AlignmentX = AlignmentX.Left;
            myBrush.AlignmentY = AlignmentY.Top;
            myBrush.Stretch = Stretch.Uniform;
            paintedRectangle.Fill = myBrush;

            paintedRectangle.Measure(new Size(pageSize.Width, pageSize.Height));
            paintedRectangle.Arrange(new Rect(new Size(pageSize.Width, pageSize.Height)));
            paintedRectangle.UpdateLayout();

            return paintedRectangle;
        }

        /// <summary>
        /// Create a new stack panel to use for printing
        /// </summary>
        public StackPanel CreateNewPrintStackPanel(Size pageSize)
        {
            var stackPanel = new StackPanel();
            stackPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            stackPanel.VerticalAlignment = System.Windows.VerticalAlignment.Top;

            // The top margin is doubled, so content starts 60 below the page edge while the other
            // sides keep 30.
            stackPanel.Margin = new Thickness(HORIZONTAL_PRINT_MARGIN, VERTICAL_PRINT_MARGIN * 2, HORIZONTAL_PRINT_MARGIN, VERTICAL_PRINT_MARGIN);
            
            stackPanel.Measure(new Size(pageSize.Width, pageSize.Height));
            stackPanel.Arrange(new Rect(new Size(pageSize.Width, pageSize.Height)));

            return stackPanel;
        }

        public virtual void Dispose()
        {
            // Clearing the completion source here means a Completed event arriving later completes
            // no task.
            _Tcs = null;
            
            // This close needs to be done on the UI thread to resolve timeline issues and an exception from ScrollViewerVerticalOffsetWritable
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_ScrollAnimation != null)
                {
                    _ScrollAnimation.Completed -= ScrollAnimation_Completed;
                }

                if (_Document != null)
                {
                    _Document.DataContext = null;
                    _Document.BindingGroup = null;
                    _Document = null;
                }

                if (_PrintDialog != null)
                {
                    _PrintDialog.PrintQueue = null;
                    _PrintDialog = null;
                }
            }), DispatcherPriority.ContextIdle);
        }
    }
}
