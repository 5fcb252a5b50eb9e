using System;
using System.Windows;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.InSitu
{
    /// <summary>
    /// Interaction logic for ThresholdWarningDialog.xaml
    /// </summary>
    public partial class ThresholdWarningDialog : CyveZo.Fuse.UI.CustomWindows.DomainBase.RoundedDialog
    {
        #region Dependency Properties

        /// <summary>
        /// Backing dependency property for ThresoldWarningViewModel.
        /// </summary>
        public static readonly DependencyProperty ThresoldWarningViewModelProperty =
            DependencyProperty.Register("ThresoldWarningViewModel", typeof(ThresoldWarningViewModel), typeof(ThresholdWarningDialog));

        /// <summary>
        /// The view model of the threshold warning dialog.
        /// </summary>
        public ThresoldWarningViewModel ThresoldWarningViewModel
        {
            get
            {
                return (ThresoldWarningViewModel)GetValue(ThresoldWarningViewModelProperty);
            }

            set
            {
                SetValue(ThresoldWarningViewModelProperty, value);
            }
        }

        #endregion

        #region Constructor
        public ThresholdWarningDialog(IStringServiceManager strSvcMgr, bool allowImport, bool isOpenDevice)
        {
            // The null check runs before InitializeComponent so no visual tree is built for a
            // dialog that cannot get its strings.
            if (strSvcMgr == null)
                throw new ArgumentNullException("You must provide a valid IStringServiceManager instance.");

            // InitializeComponent must run first so the base dialog's CloseCommand exists before
            // the view model captures it.
            this.InitializeComponent();

            // Create the ViewModel.
            ThresoldWarningViewModel = new ThresoldWarningViewModel(strSvcMgr, this.CloseCommand);
            // These flags are set after construction, so the view model's constructor sees their
            // default values.
            ThresoldWarningViewModel.CanImport = allowImport;
            ThresoldWarningViewModel.OpenMsgNeeded = isOpenDevice;
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// Disposes of the view model when the user closes the dialog.
        /// </summary>
        private void RoundedDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is cancellable; if a later handler cancels it, the dialog stays open with
            // its view model already disposed and cleared.
            ThresoldWarningViewModel.Dispose();
            // Clearing the property drops bindings to the disposed view model; any later access
            // through this property gets null.
            ThresoldWarningViewModel = null;
        }

        #endregion
    }
}
