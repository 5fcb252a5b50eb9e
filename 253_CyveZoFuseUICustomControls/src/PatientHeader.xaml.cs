using System.Windows.Controls;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// The patient's name, birth date and client number at the top of a print page (the
    /// patient print page places it): shows a PatientInfoPrintSectionViewModel.
    /// </summary>
    public partial class PatientHeader : UserControl
    {
        public PatientHeader()
        {
            InitializeComponent();
        }
    }
}
