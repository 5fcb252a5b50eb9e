/*
 * Code-behind for a WPF user control; its constructor only loads the XAML-defined content.
 */
using System.Windows.Controls;

namespace CyveZo.Talrelio
{
    /// <summary>
    /// Interaction logic for HearingInstrumentsSummary.xaml
    /// </summary>
    public partial class HearingInstrumentsSummary : UserControl
    {
        public HearingInstrumentsSummary()
        {
            InitializeComponent();
        }
    }
}
