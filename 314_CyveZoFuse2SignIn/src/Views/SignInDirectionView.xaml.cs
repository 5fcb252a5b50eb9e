using System.Windows.Controls;
using CyveZo.Fuse2.SignIn.ViewModels;

namespace CyveZo.Fuse2.SignIn.Views
{
    /// <summary>
    /// Shows the choice of how to sign in.
    /// </summary>
    public partial class SignInDirectionView : ContentPresenter
    {
        public SignInDirectionView() : this(null)
        {
        }

        public SignInDirectionView(SignInDirectionViewModel viewModel)
        {
            if (viewModel != null)
            {
                DataContext = viewModel;
            }
            InitializeComponent();
        }
    }
}
