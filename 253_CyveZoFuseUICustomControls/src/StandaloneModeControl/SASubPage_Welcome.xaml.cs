using System;
using System.Windows;
using CyveZo.Fuse.StandaloneDomain;

namespace CyveZo.Fuse.UI.CustomControls.StandaloneModeControl
{
    /// <summary>
    /// The stand-alone control's first page: its button asks the control
    /// for a new patient, which it opens on the profile page.
    /// </summary>
    public partial class SASubPage_Welcome : SASubPage
    {
        public SASubPage_Welcome()
        {
            InitializeComponent();
            bNewPatient.Content = SADomain.GetUIString(StandAloneModeControl.LocalStrings.AddNewPatient);
        }

        public event EventHandler NewPatientEvent;

        private void bNewPatient_Click(object sender, RoutedEventArgs e)
        {
            if (StandAloneModeControl.CanProceed() && NewPatientEvent != null)
                NewPatientEvent(this, EventArgs.Empty);
        }
    }
}
