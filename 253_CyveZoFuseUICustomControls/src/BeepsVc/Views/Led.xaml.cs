using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.UI.CustomControls.BeepsVc.Views
{
    /// <summary>
    /// Interaction logic for Led.xaml
    /// </summary>
    public partial class Led : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; there is no code-behind logic.
        /// </summary>
        public Led()
        {
            InitializeComponent();
        }
    }
}
