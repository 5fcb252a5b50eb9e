/*
 * Dialog window built by loading its XAML markup through InitializeComponent and only afterwards
 * calling CacheBlur.
 */
using System.Windows.Interop;
using CyveZo.Fuse3.Dialogs.Interfaces;

namespace CyveZo.Fuse3.Dialogs.WPF
{
    public partial class SecondaryHiddenTitleModalDialogWindow : BaseDialogWindow
    {
        #region Constructor

        public SecondaryHiddenTitleModalDialogWindow()
        {
            InitializeComponent();
            CacheBlur();
        }

        #endregion
    }
}
