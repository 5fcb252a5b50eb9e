/*
 * Shows a transfer dialog whose TransferDialogViewModel is built from the string service and a
 * source and target ActiveProduct for each of the right and left sides. No CloseCommand is handed
 * to the view model, and closing the window disposes the view model and then the base dialog.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;

using CyveZo.Fuse.UI.CustomWindows.DomainBase;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;

namespace CyveZo.Fuse.DeviceManager.UI.Views
{
    /// <summary>
    /// Interaction logic for TransferDialog.xaml
    /// </summary>
    public partial class TransferDialog : RoundedDialog
    {
        public static readonly DependencyProperty TransferDialogViewModelProperty = DependencyProperty.Register(nameof(TransferDialogViewModel), typeof(TransferDialogViewModel), typeof(TransferDialog));

        public TransferDialogViewModel TransferDialogViewModel
        {
            get { return (TransferDialogViewModel)GetValue(TransferDialogViewModelProperty); }
            set { SetValue(TransferDialogViewModelProperty, value); }
        }

        /// <summary>
        /// Passes null for the string service and for all four products.
        /// </summary>
        public TransferDialog()
            : this(null /*stringServiceManager*/, null /*rightSource*/, null /*rightTarget*/, null /*leftSource*/, null /* leftTarget*/)
        { }

        /// <summary>
        /// The right-side pair comes before the left-side pair, and the source comes before the
        /// target within each pair, both here and in the view model arguments.
        /// </summary>
        public TransferDialog(IStringServiceManager stringServiceManager, ActiveProduct rightSource, ActiveProduct rightTarget, ActiveProduct leftSource, ActiveProduct leftTarget)
            : base(false, false)
        {
            InitializeComponent();

            TransferDialogViewModel = new TransferDialogViewModel(stringServiceManager, rightSource, rightTarget, leftSource, leftTarget);
        }

        private void TransferDialog_Closed(object sender, EventArgs e)
        {
            this.Dispose();
        }

        /// <summary>
        /// Disposes the view model if one is set and then the base dialog, but the property itself
        /// keeps its reference.
        /// </summary>
        public void Dispose()
        {
            if (TransferDialogViewModel != null)
            {
                TransferDialogViewModel.Dispose();
            }

            base.Dispose();
        }
    }
}
