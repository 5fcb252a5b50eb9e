/*
 * Dialog window built from XAML markup; its constructor loads that markup and then calls
 * CacheBlur.
 */
using System.Windows.Interop;
using CyveZo.Fuse3.Dialogs.Interfaces;

namespace CyveZo.Fuse3.Dialogs.WPF
{
    public partial class HiddenRendererDialogWindow : BaseDialogWindow
    {
        #region Constructor

        public HiddenRendererDialogWindow()
        {
            InitializeComponent();
            CacheBlur();
        }

        #endregion
    }
}
