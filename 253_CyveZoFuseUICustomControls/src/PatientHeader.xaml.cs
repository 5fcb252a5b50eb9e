using System.Windows.Controls;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// The patient's name, birth date and client number at the top of a print page (no file held it; written from
    /// the patient print page, which places it): shows a PatientInfoPrintSectionViewModel.
    /// </summary>
    public partial class PatientHeader : UserControl
    {
        public PatientHeader()
        {
            InitializeComponent();
        }
    }
}
