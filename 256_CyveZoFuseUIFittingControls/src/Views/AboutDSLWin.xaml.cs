using System.Windows;
using System.ComponentModel;

using CyveZo.Fuse.Config;
using CyveZo.Fuse.Library.StringService;

using CyveZo.Fuse.UI.CustomWindows.DomainBase;
using CyveZo.Fuse.UI.FittingControls.ViewModels;

namespace CyveZo.Fuse.UI.FittingControls.Views
{
    public partial class AboutDSLWin : RoundedDialog
    {
        public static readonly DependencyProperty AboutDSLViewModelProperty =
            DependencyProperty.Register("AboutDSLViewModel", typeof(AboutDSLViewModel), typeof(AboutDSLWin));

        /// <summary>
        /// Gets or sets the About DSL view model.
        /// </summary>
        /// <value>The DSL view model.</value>
        public AboutDSLViewModel AboutDSLViewModel
        {
            get { return (AboutDSLViewModel)GetValue(AboutDSLViewModelProperty); }
            set { SetValue(AboutDSLViewModelProperty, value); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AboutDSLWin"/> class.
        /// </summary>
        public AboutDSLWin()
            : this(ConfigMan.Instance.StrServiceManager)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AboutDSLWin"/> class.
        /// </summary>
        /// <param name="stringService">The string service.</param>
        public AboutDSLWin(IStringServiceManager stringService)
        {
            InitializeComponent();

            // The view model gets the dialog's CloseCommand so it can close this window.
            AboutDSLViewModel = new AboutDSLViewModel(stringService, CloseCommand);
        }

        /// <summary>
        /// Handles the Closing event of the RoundedDialog control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        private void RoundedDialog_Closing(object sender, CancelEventArgs e)
        {
            // The view model is disposed on every close, so it is not reused once the window
            // closes.
            if (AboutDSLViewModel != null)
            {
                AboutDSLViewModel.Dispose();
            }
        }
    }
}
