using System.Windows;

namespace CyveZo.Fuse3.Theme.WPF.Controls
{
    /// <summary>
    /// The themed window the program's main windows and dialogs derive from.
    /// </summary>
    public class FlatWindow : Window
    {
        /// <summary>
        /// Restores the window when minimized and brings it in front of the others.
        /// </summary>
        public void BringToFront()
        {
            if (WindowState == WindowState.Minimized)
                WindowState = WindowState.Normal;
            Activate();
        }
    }
}
