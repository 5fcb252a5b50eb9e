using System.Windows.Controls;

namespace CyveZo.Fuse.UI.Counseling
{
    /// <summary>
    /// Interaction logic for SoundPage.xaml
    /// </summary>
    public partial class SoundPage : Page
    {
        public SoundPage()
        {
            InitializeComponent();
        }
    }
}
