using System.Windows.Controls;
using CyveZo.Fuse2.SignIn.ViewModels;

namespace CyveZo.Fuse2.SignIn.Views
{
    /// <summary>
    /// Shows the prompt to migrate the account.
    /// </summary>
    public partial class MigrationPromptView : ContentPresenter
    {
        public MigrationPromptView() : this(null)
        {
        }

        public MigrationPromptView(MigrationPromptViewModel viewModel)
        {
            if (viewModel != null)
            {
                DataContext = viewModel;
            }
            InitializeComponent();
        }
    }
}
