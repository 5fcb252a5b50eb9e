using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse2.Controls.Extended.WPF
{
    /// <summary>
    /// A ScrollViewer whose vertical offset can be set, and so animated: VerticalOffset itself is
    /// read-only, CurrentVerticalOffset scrolls to the value it is given.
    /// </summary>
    public class ExtendedScrollViewer : ScrollViewer
    {
        public static readonly DependencyProperty CurrentVerticalOffsetProperty =
            DependencyProperty.Register("CurrentVerticalOffset", typeof(double), typeof(ExtendedScrollViewer),
                new PropertyMetadata(0.0, OnCurrentVerticalOffsetChanged));

        public double CurrentVerticalOffset
        {
            get { return (double)GetValue(CurrentVerticalOffsetProperty); }
            set { SetValue(CurrentVerticalOffsetProperty, value); }
        }

        private static void OnCurrentVerticalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ExtendedScrollViewer)d).ScrollToVerticalOffset((double)e.NewValue);
        }
    }
}
