using System.Windows.Controls;
using CyveZo.Fuse2.SignIn.ViewModels;

namespace CyveZo.Fuse2.SignIn.Views
{
    /// <summary>
    /// The sign-in login form (SignInIXDETORView, which takes this view's data context), shown
    /// full size in the save flow.
    /// </summary>
    public partial class SignInIXDETORFullView : ContentPresenter
    {
        public SignInIXDETORFullView() : this(null)
        {
        }

        public SignInIXDETORFullView(SignInIXDETORViewModel viewModel)
        {
            if (viewModel != null)
            {
                DataContext = viewModel;
            }
            InitializeComponent();
        }
    }
}
