using System.Windows.Controls;
using CyveZo.Fuse2.SignIn.ViewModels;

namespace CyveZo.Fuse2.SignIn.Views
{
    /// <summary>
    /// Shows the sign-in dialog page.
    /// </summary>
    public partial class SignInMainPage : ContentPresenter
    {
        public SignInMainPage() : this(null)
        {
        }

        public SignInMainPage(SignInMainPageViewModel viewModel)
        {
            if (viewModel != null)
            {
                DataContext = viewModel;
            }
            InitializeComponent();
        }
    }
}
