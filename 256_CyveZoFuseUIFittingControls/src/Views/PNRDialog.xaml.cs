/*
 * A dialog that creates a PNR-type EVFT view model when it is constructed and exposes it through a
 * dependency property so the XAML can bind to it. When the dialog closes without a true
 * DialogResult, the view model's changes are rolled back. In every case the view model is then
 * disposed and cleared.
 */
using System.Windows;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;
using CyveZo.Fuse.UI.FittingControls.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.FittingControls.Views
{
    /// <summary>
    /// Interaction logic for PNRDialog.xaml
    /// </summary>
    public partial class PNRDialog : RoundedDialog
    {
        public static readonly DependencyProperty EVFTPNRViewModelProperty = DependencyProperty.Register("EVFTPNRViewModel", typeof(EVFTPNRViewModel), typeof(PNRDialog));
        public EVFTPNRViewModel EVFTPNRViewModel
        {
            get { return (EVFTPNRViewModel)GetValue(EVFTPNRViewModelProperty); }
            set { SetValue(EVFTPNRViewModelProperty, value); }
        }

        public PNRDialog() : this(null, null) {  }

        public PNRDialog(ISession session, IStringServiceManager stringService)
		{
			InitializeComponent();

			// The parameterless constructor reaches here with a null session and a null string
			// service. The dialog's CloseCommand is handed to the view model.
			EVFTPNRViewModel = new EVFTPNRViewModel(session, EVFTType.PNR, stringService, CloseCommand);
		}

		private void RoundedDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (this.EVFTPNRViewModel != null)
			{
				var dlg = sender as PNRDialog;
				if (dlg != null)
				{
					// A DialogResult that is null (never set) or false means the dialog was not
					// confirmed, so the edits are rolled back. Only true keeps them.
					if (dlg.DialogResult == null || (dlg.DialogResult is bool && !(bool)dlg.DialogResult))
					{
						this.EVFTPNRViewModel.RollBackChanges();
					}
				}
                this.EVFTPNRViewModel.Dispose();
				// Clearing the property makes the null check above skip any later Closing call and
				// removes the disposed instance from bindings.
				this.EVFTPNRViewModel = null;
			}
		}
	}
}
