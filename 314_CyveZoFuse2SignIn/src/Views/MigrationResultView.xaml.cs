using System.Windows.Controls;
using CyveZo.Fuse2.SignIn.ViewModels;

namespace CyveZo.Fuse2.SignIn.Views
{
    /// <summary>
    /// Shows the result of the account migration.
    /// </summary>
    public partial class MigrationResultView : ContentPresenter
    {
        public MigrationResultView() : this(null)
        {
        }

        public MigrationResultView(MigrationResultViewModel viewModel)
        {
            if (viewModel != null)
            {
                DataContext = viewModel;
            }
            InitializeComponent();
        }
    }
}
