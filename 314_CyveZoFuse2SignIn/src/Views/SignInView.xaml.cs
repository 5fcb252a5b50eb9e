using System.Windows.Controls;
using CyveZo.Fuse2.SignIn.ViewModels;

namespace CyveZo.Fuse2.SignIn.Views
{
    /// <summary>
    /// Shows the sign-in page.
    /// </summary>
    public partial class SignInView : ContentPresenter
    {
        public SignInView() : this(null)
        {
        }

        public SignInView(SignInViewModel viewModel)
        {
            if (viewModel != null)
            {
                DataContext = viewModel;
            }
            InitializeComponent();
        }
    }
}
