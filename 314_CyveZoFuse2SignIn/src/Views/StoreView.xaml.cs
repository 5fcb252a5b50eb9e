using System.Windows.Controls;
using CyveZo.Fuse2.SignIn.ViewModels;

namespace CyveZo.Fuse2.SignIn.Views
{
    /// <summary>
    /// Shows the list of stores to choose from.
    /// </summary>
    public partial class StoreView : ContentPresenter
    {
        public StoreView() : this(null)
        {
        }

        public StoreView(StoresViewModel viewModel)
        {
            if (viewModel != null)
            {
                DataContext = viewModel;
            }
            InitializeComponent();
        }
    }
}
