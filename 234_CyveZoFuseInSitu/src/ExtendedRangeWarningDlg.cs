/*
 * Dialog shell that builds an ExtendedRangeWarningViewModel in its constructor from the string
 * service and its own CloseCommand. It exposes that view model through a dependency property and
 * disposes and clears it when the window starts closing.
 */
namespace CyveZo.Fuse.InSitu
{
    using CyveZo.Fuse.Library.StringService;
    using CyveZo.Fuse.UI.CustomWindows.DomainBase;
    using System;
    using System.ComponentModel;
    using System.Windows;

    public partial class ExtendedRangeWarningDlg : RoundedDialog
    {
        public static readonly DependencyProperty ExtendedRangeWarningViewModelProperty =
            DependencyProperty.Register("ExtendedRangeWarningViewModel", typeof(ExtendedRangeWarningViewModel), typeof(ExtendedRangeWarningDlg));

        /// <summary>
        /// Constructor for the ExtendedRangeWarningDlg.
        /// </summary>
        /// <param name="strSvcMgr">Localization service.</param>
        public ExtendedRangeWarningDlg(IStringServiceManager strSvcMgr)
        {
            if (strSvcMgr == null)
            {
                // The check runs before InitializeComponent, so no UI is built when the service is
                // missing.
                throw new ArgumentNullException("You must provide a valid IStringServiceManager instance.");
            }

            InitializeComponent();

            // The view model is created after InitializeComponent and receives this dialog's
            // CloseCommand together with the string service.
            this.ExtendedRangeWarningViewModel = new ExtendedRangeWarningViewModel(strSvcMgr, this.CloseCommand);
        }

        /// <summary>
        /// The data context for this dialog.
        /// </summary>
        public ExtendedRangeWarningViewModel ExtendedRangeWarningViewModel
        {
            get { return (ExtendedRangeWarningViewModel)this.GetValue(ExtendedRangeWarningViewModelProperty); }
            set { SetValue(ExtendedRangeWarningViewModelProperty, value); }
        }

        /// <summary>
        /// Dispose of data when dialog closes.
        /// </summary>
        /// <param name="sender">this.</param>
        /// <param name="e">not used.</param>
        private void RoundedDialog_Closing(object sender, CancelEventArgs e)
        {
            // Disposes first and then sets the property to null; a second Closing event would find
            // the property already null.
            this.ExtendedRangeWarningViewModel.Dispose();
            this.ExtendedRangeWarningViewModel = null;
        }
    }
}
