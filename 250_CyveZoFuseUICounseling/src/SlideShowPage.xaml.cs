using System.Windows.Controls;

namespace CyveZo.Fuse.UI.Counseling
{
    /// <summary>
    /// Interaction logic for SlideShowPage.xaml
    /// </summary>
    public partial class SlideShowPage : Page
    {
        public SlideShowPage()
        {
            InitializeComponent();
        }
    }
}
