using System.Windows.Controls;
using CyveZo.Fuse2.SignIn.ViewModels;

namespace CyveZo.Fuse2.SignIn.Views
{
    /// <summary>
    /// Shows the partner sign-in page, shown full size in the save flow.
    /// </summary>
    public partial class SignInPartnerFullView : ContentPresenter
    {
        public SignInPartnerFullView() : this(null)
        {
        }

        public SignInPartnerFullView(SignInPartnerPageViewModel viewModel)
        {
            if (viewModel != null)
            {
                DataContext = viewModel;
            }
            InitializeComponent();
        }
    }
}
