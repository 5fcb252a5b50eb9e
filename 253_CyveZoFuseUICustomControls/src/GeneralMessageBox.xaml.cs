namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// Interaction logic for GeneralMessageBox.xaml
    /// </summary>
    public partial class GeneralMessageBox : BaseMessageBox
    {
        #region Properties
        #endregion

        #region Constructors/Destructors
        /// <summary>
        /// Initializes a new instance of the GeneralMessageBox class.
        /// </summary>
        public GeneralMessageBox()
        {
            // Unlike the other message boxes, this one registers no string IDs of its own before
            // loading its XAML.
            InitializeComponent();
        }

        #endregion
    }
}
