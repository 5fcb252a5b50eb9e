/*
 * Dialog shell that builds an ImportThresholdsViewModel from the session, the string service and
 * the working in-situ curves for each ear. It exposes the view model through a dependency property
 * and disposes and clears it when the window starts closing.
 */
namespace CyveZo.Fuse.InSitu
{
    using CyveZo.Fuse.Common;
    using CyveZo.Fuse.Domain.Interfaces;
    using CyveZo.Fuse.Library.StringService;
    using CyveZo.Fuse.UI.CustomWindows.DomainBase;
    using System;
    using System.ComponentModel;
    using System.Windows;

    public partial class ImportThresholdsDialog : RoundedDialog
    {
        public static readonly DependencyProperty ImportThresholdsViewModelProperty =
            DependencyProperty.Register("ImportThresholdsViewModel", typeof(ImportThresholdsViewModel), typeof(ImportThresholdsDialog));

        /// <summary>
        /// gets/sets view model
        /// </summary>
        public ImportThresholdsViewModel ImportThresholdsViewModel
        {
            get { return (ImportThresholdsViewModel)GetValue(ImportThresholdsViewModelProperty); }
            set { SetValue(ImportThresholdsViewModelProperty, value); }
        }

        public ImportThresholdsDialog(ISession session, IStringServiceManager strSvc, SysCurve workingRightInSitu, SysCurve workingLeftInSitu)
        {
            InitializeComponent();

            // InitializeComponent has already run, so the UI is built even when one of these
            // checks then throws.
            if (session == null)
            {
                throw new ArgumentNullException("You must provide an ISession instance to use this dialog.");
            }

            if (strSvc == null)
            {
                throw new ArgumentNullException("You must provide an IStringServiceManager instance to use this dialog.");
            }

            // The curves are passed right first, then left, matching the view model's parameter
            // order; they are not checked here, so null goes through as given.
            this.ImportThresholdsViewModel = new ImportThresholdsViewModel(session, strSvc, workingRightInSitu, workingLeftInSitu, this.CloseCommand);
        }

        private void RoundedDialog_Closing(object sender, CancelEventArgs e)
        {
            this.ImportThresholdsViewModel.Dispose();
            this.ImportThresholdsViewModel = null;
        }
    }
}
