using System.Windows.Controls;

namespace CyveZo.Fuse3.Material.Views.Dialogs
{
    /// <summary>
    /// The dialog view shown under the name "MessageView"; its view model is the dialogs' MessageViewModel.
    /// </summary>
    public partial class MessageView : UserControl
    {
        public MessageView()
        {
            InitializeComponent();
        }
    }
}
