/*
 * A dialog that builds a view model from a session, a string service and a product when it is
 * constructed, and exposes it as a dependency property for XAML binding. On closing it disposes
 * and clears that view model whatever the DialogResult is, so no rollback happens here.
 */
using System.Windows;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.DomainSupport.Interfaces;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;
using CyveZo.Fuse.UI.FittingControls.ViewModels;

namespace CyveZo.Fuse.UI.FittingControls.Views
{
    /// <summary>
    /// Interaction logic for SpecItemDialog.xaml
    /// </summary>
    public partial class SpecItemDialog : RoundedDialog
    {
        public static readonly DependencyProperty SpecItemViewModelProperty = DependencyProperty.Register("SpecItemViewModel", typeof(SpecItemViewModel), typeof(SpecItemDialog));
        public SpecItemViewModel SpecItemViewModel
        {
            get { return (SpecItemViewModel)GetValue(SpecItemViewModelProperty); }
            set { SetValue(SpecItemViewModelProperty, value); }
        }

        public SpecItemDialog(ISession session, IStringServiceManager stringService, IProduct product)
        {
            this.InitializeComponent();
            // The dialog's CloseCommand is passed in with the product.
            SpecItemViewModel = new SpecItemViewModel(session, stringService, product, CloseCommand);
        }

        private void RoundedDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (SpecItemViewModel != null)
            {
                SpecItemViewModel.Dispose();
                // Setting the property to null makes the check above skip repeated Closing calls
                // and keeps bindings off the disposed object.
                SpecItemViewModel = null;
            }
        }
    }
}
