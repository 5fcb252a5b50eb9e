using System.Windows.Controls;
using Prism.Regions;

namespace CyveZo.Fuse2.InSitu.Views
{
    /// <summary>
    /// Interaction logic for InSituAudiometryChartView.xaml, shown in the audiometry view's region
    /// on that view's view model.
    /// </summary>
    public partial class InSituAudiometryChartView : ContentPresenter, IRegionMemberLifetime
    {
        public bool KeepAlive => false;

        public InSituAudiometryChartView()
        {
            InitializeComponent();
        }
    }
}
