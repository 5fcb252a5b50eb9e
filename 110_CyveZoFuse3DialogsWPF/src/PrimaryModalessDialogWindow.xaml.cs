/*
 * Dialog window whose constructor loads its XAML markup first, so CacheBlur runs after the
 * markup's elements exist.
 */
using System.Windows.Interop;
using CyveZo.Fuse3.Dialogs.Interfaces;

namespace CyveZo.Fuse3.Dialogs.WPF
{
    public partial class PrimaryModalessDialogWindow : BaseDialogWindow
    {
        #region Constructor

        public PrimaryModalessDialogWindow()
        {
            InitializeComponent();
            CacheBlur();
        }

        #endregion
    }
}
