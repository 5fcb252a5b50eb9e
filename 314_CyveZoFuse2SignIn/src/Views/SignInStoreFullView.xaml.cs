using System.Windows.Controls;
using CyveZo.Fuse2.SignIn.ViewModels;

namespace CyveZo.Fuse2.SignIn.Views
{
    /// <summary>
    /// Shows the list of stores, shown full size in the save flow.
    /// </summary>
    public partial class SignInStoreFullView : ContentPresenter
    {
        public SignInStoreFullView() : this(null)
        {
        }

        public SignInStoreFullView(StoresViewModel viewModel)
        {
            if (viewModel != null)
            {
                DataContext = viewModel;
            }
            InitializeComponent();
        }
    }
}
