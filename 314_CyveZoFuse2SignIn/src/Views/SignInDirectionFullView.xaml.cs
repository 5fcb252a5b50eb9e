using System.Windows.Controls;
using CyveZo.Fuse2.SignIn.ViewModels;

namespace CyveZo.Fuse2.SignIn.Views
{
    /// <summary>
    /// Shows the choice of how to sign in, shown full size in the save flow.
    /// </summary>
    public partial class SignInDirectionFullView : ContentPresenter
    {
        public SignInDirectionFullView() : this(null)
        {
        }

        public SignInDirectionFullView(SignInDirectionViewModel viewModel)
        {
            if (viewModel != null)
            {
                DataContext = viewModel;
            }
            InitializeComponent();
        }
    }
}
