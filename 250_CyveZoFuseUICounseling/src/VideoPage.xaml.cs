using System.Windows.Controls;

namespace CyveZo.Fuse.UI.Counseling
{
    /// <summary>
    /// Interaction logic for VideoPage.xaml
    /// </summary>
    public partial class VideoPage : Page
    {
        public VideoPage()
        {
            InitializeComponent();
        }
    }
}
