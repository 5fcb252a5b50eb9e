using System.Windows.Controls;
using CyveZo.Fuse2.SignIn.ViewModels;

namespace CyveZo.Fuse2.SignIn.Views
{
    /// <summary>
    /// Shows the partner sign-in page.
    /// </summary>
    public partial class SignInPartnerPage : ContentPresenter
    {
        public SignInPartnerPage() : this(null)
        {
        }

        public SignInPartnerPage(SignInPartnerPageViewModel viewModel)
        {
            if (viewModel != null)
            {
                DataContext = viewModel;
            }
            InitializeComponent();
        }
    }
}
