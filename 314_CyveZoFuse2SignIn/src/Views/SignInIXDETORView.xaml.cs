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
    }
}
