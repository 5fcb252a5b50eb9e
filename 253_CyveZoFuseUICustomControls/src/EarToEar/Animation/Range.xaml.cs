using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.UI.CustomControls.EarToEar.Animation
{
    /// <summary>
    /// Interaction logic for Range.xaml
    /// </summary>
    public partial class Range : UserControl
    {
        /// <summary>
        /// On fades the range in and the grey line out over 0.3 s.
        /// </summary>
        public Range()
        {
            InitializeComponent();
        }
    }
}
