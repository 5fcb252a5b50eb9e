using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;
using System;
using System.Windows;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// Interaction logic for ReOrderPrograms.xaml
    /// </summary>
    public partial class ReorderPrograms : RoundedDialog
    {
        /// <summary>
        /// Backing store for ProgramReOrderViewModel, registered so XAML bindings can reach the
        /// view model through the dialog.
        /// </summary>
        public static readonly DependencyProperty ProgramReOrderViewModelProperty =
            DependencyProperty.Register("ProgramReOrderViewModel", typeof(ProgramReOrderViewModel), typeof(ReorderPrograms));


        /// <summary>
        /// Both arguments are required; a null one throws before any UI is built.
        /// </summary>
        public ReorderPrograms(ProgramCouplerController controller, IStringServiceManager strManager)
            : base()
        {
            if (controller == null)
            {
                throw new ArgumentNullException("controller", "A controller instance is required");
            }
            if (strManager == null)
            {
                throw new ArgumentNullException("strManager", "String Manager cannot be null");
            }

            InitializeComponent();

            // The view model gets the dialog's CloseCommand so it can close the dialog itself.
            ProgramReOrderViewModel = new ProgramReOrderViewModel(controller, strManager, CloseCommand);
            
        }

        /// <summary>
        /// Gets or sets the model for the view
        /// </summary>
        public ProgramReOrderViewModel ProgramReOrderViewModel
        {
            get { return (ProgramReOrderViewModel)GetValue(ProgramReOrderViewModelProperty); }
            set { SetValue(ProgramReOrderViewModelProperty, value); }
        }

        // The list's selection is the view model's program item change (the view model checks the moves it allows).
        private void OnProgramSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (ProgramReOrderViewModel != null)
                ProgramReOrderViewModel.ProgramItemChangedCommand.Execute(null);
        }


    }
}
