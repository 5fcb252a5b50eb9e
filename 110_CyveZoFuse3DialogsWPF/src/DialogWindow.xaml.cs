/*
 * Dialog window that loads its XAML content and then calls CacheBlur.
 */
namespace CyveZo.Fuse3.Dialogs.WPF;

public partial class DialogWindow : BaseDialogWindow
{
    public DialogWindow()
    {
        this.InitializeComponent();
        this.CacheBlur();
    }
}
