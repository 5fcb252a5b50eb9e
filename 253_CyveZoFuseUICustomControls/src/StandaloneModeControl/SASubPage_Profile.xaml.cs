namespace CyveZo.Fuse.UI.CustomControls.StandaloneModeControl
{
    /// <summary>
    /// The current patient's profile: the patient's fields bound to
    /// SADomain's CurrentPatient. Its last- and first-name boxes are the control's validation list (in that order),
    /// which the control reads before a save.
    /// </summary>
    public partial class SASubPage_Profile : SASubPage
    {
        public SASubPage_Profile()
        {
            InitializeComponent();
            StandAloneModeControl.ForValidation.Clear();
            StandAloneModeControl.ForValidation.Add(txtLastName);
            StandAloneModeControl.ForValidation.Add(txtFirstName);
        }
    }
}
