using System.Windows;
using CyveZo.Fuse2.Fitting.ViewModels;
using CyveZo.Fuse3.Dialogs.WPF;

namespace CyveZo.Fuse2.Fitting.Views
{
    /// <summary>
    /// Interaction logic for NewCustomRuleView.xaml.
    /// </summary>
    public partial class NewCustomRuleView : DialogContentControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NewCustomRuleView"/> class.
        /// </summary>
        public NewCustomRuleView(NewCustomRuleViewModel viewModel)
        {
            DataContext = viewModel;

            InitializeComponent();
        }

        private void DialogContentControl_ActuallyLoaded(object sender, RoutedEventArgs e)
        {
            // Moves keyboard focus to the next focusable element once the dialog is loaded, so
            // input can start without a click.
            MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
        }
    }
}
