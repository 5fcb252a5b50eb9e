using System.Windows;

namespace CyveZo.Talrelio
{
    /// <summary>
    /// One side's pre-fit audiogram, large: the chart over the side view model it is given as its
    /// data context.
    /// </summary>
    public partial class PreFitAudiogramZoomWindow : Window
    {
        public PreFitAudiogramZoomWindow()
        {
            InitializeComponent();
        }
    }
}
