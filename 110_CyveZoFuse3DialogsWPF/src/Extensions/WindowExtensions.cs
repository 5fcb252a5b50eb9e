using System.Drawing;
using System.Windows;
using System.Windows.Forms;

namespace CyveZo.Fuse3.Dialogs.WPF.Extensions
{
    /// <summary>
    /// Screen and window helpers of the dialog windows.
    /// </summary>
    public static class WindowExtensions
    {
        /// <summary>
        /// The screen's bounds in device-independent units of the given DPI.
        /// </summary>
        public static Rectangle ToDpiBounds(this Screen screen, DpiScale dpi)
        {
            var bounds = screen.Bounds;
            return new Rectangle((int)(bounds.X / dpi.DpiScaleX), (int)(bounds.Y / dpi.DpiScaleY),
                                 (int)(bounds.Width / dpi.DpiScaleX), (int)(bounds.Height / dpi.DpiScaleY));
        }

        public static bool IsMainWindow(this Window window)
        {
            return window != null && window == System.Windows.Application.Current?.MainWindow;
        }
    }
}
