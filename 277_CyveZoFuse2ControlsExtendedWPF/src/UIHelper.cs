using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace CyveZo.Fuse2.Controls.Extended.WPF
{
    /// <summary>
    /// Helpers the extended controls share.
    /// </summary>
    public static class UIHelper
    {
        /// <summary>
        /// Raises the mouse event again on the element's visual parent, so the outer host sees a
        /// press the control handled itself.
        /// </summary>
        public static void BubbleUpMouseDownEvent(UIElement element, MouseButtonEventArgs e, RoutedEvent routedEvent)
        {
            if (VisualTreeHelper.GetParent(element) is UIElement parent)
            {
                parent.RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton)
                {
                    RoutedEvent = routedEvent,
                    Source = element
                });
            }
        }
    }
}
