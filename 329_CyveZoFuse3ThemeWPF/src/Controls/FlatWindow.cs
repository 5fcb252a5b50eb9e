using System.Windows;

namespace CyveZo.Fuse3.Theme.WPF.Controls
{
    /// <summary>
    /// The themed window the program's main windows and dialogs derive from.
    /// </summary>
    public class FlatWindow : Window
    {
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
