using System.Windows;

namespace CyveZo.Fuse3.Theme.WPF.Controls
{
    /// <summary>
    /// The themed window the program's main windows and dialogs derive from.
    /// </summary>
    public class FlatWindow : Window
    {
        public static readonly DependencyProperty WindowTitleProperty = DependencyProperty.Register(nameof(WindowTitle), typeof(object), typeof(FlatWindow));
        public static readonly DependencyProperty IsCloseEnabledProperty = DependencyProperty.Register(nameof(IsCloseEnabled), typeof(bool), typeof(FlatWindow), new PropertyMetadata(true));

        /// <summary>
        /// The title the window's header shows (a string or an ObjectName).
        /// </summary>
        public object WindowTitle
        {
            get => GetValue(WindowTitleProperty);
            set => SetValue(WindowTitleProperty, value);
        }

        /// <summary>
        /// Whether the header's close button is enabled.
        /// </summary>
        public bool IsCloseEnabled
        {
            get => (bool)GetValue(IsCloseEnabledProperty);
            set => SetValue(IsCloseEnabledProperty, value);
        }

        /// <summary>
        /// Shows the window when it is still hidden, restores it when minimized and brings it in
        /// front of the others.
        /// </summary>
        public void BringToFront()
        {
            if (!IsVisible)
                Show();
            if (WindowState == WindowState.Minimized)
                WindowState = WindowState.Normal;
            Activate();
        }
    }
}
