using System.Windows;
using CyveZo.Fuse2.Fitting.ViewModels;
using CyveZo.Fuse3.Dialogs.WPF;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Fitting.Views
{
    /// <summary>
    /// Interaction logic for FittingCustomTargetRuleView.xaml.
    /// </summary>
    public partial class FittingCustomTargetRuleView : DialogContentControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FittingCustomTargetRuleView"/> class.
        /// </summary>
        public FittingCustomTargetRuleView(CustomTargetRuleViewModel viewModel)
        {
            // DataContext is set before InitializeComponent, so bindings resolve against the view
            // model on the first load.
            DataContext = viewModel;

            InitializeComponent();
        }

        private void DialogContentControl_ActuallyLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is CustomTargetRuleViewModel vm)
            {
                // Runs only when DataContext is still the expected view model; otherwise the check
                // is skipped.
                vm.CheckAndShowIfNewRuleDialogIsNeeded().Await();
            }
        }
    }
}
