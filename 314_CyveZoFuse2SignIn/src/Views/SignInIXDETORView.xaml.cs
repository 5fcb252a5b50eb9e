using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse2.SignIn.ViewModels;

namespace CyveZo.Fuse2.SignIn.Views
{
    /// <summary>
    /// Shows the sign-in login form.
    /// </summary>
    public partial class SignInIXDETORView : ContentPresenter
    {
        public SignInIXDETORView() : this(null)
        {
        }

        public SignInIXDETORView(SignInIXDETORViewModel viewModel)
        {
            if (viewModel != null)
            {
                DataContext = viewModel;
            }
            InitializeComponent();
        }

        /// <summary>
        /// A password box cannot be bound, so its secure password is handed to the form as typed.
        /// </summary>
        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is SignInIXDETORViewModel viewModel)
            {
                viewModel.SecurePassword = ((PasswordBox)sender).SecurePassword;
            }
        }
    }
}
