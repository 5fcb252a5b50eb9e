using System.Windows;
using CyveZo.Fuse.Common;

namespace Cyvezo.Fuse.UI.Popups.Common
{
    /// <summary>
    /// The window size of each popup: every popup fits its content
    /// (NaN width and height).
    /// </summary>
    public class PopupDialogSizes
    {
        public Size GetWindowSize(PopupDialogs popupDialog)
        {
            return new Size(double.NaN, double.NaN);
        }
    }
}
