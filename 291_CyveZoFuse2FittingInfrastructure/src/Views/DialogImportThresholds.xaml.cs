using CyveZo.Fuse2.FittingInfrastructure.ViewModels;

namespace CyveZo.Fuse2.FittingInfrastructure.Views
{
    /// <summary>
    /// The import-thresholds dialog the fitting module puts in the express-fit and shell regions:
    /// a <c>ContentPresenter</c> showing its <c>ImportThresholdsViewModel</c>.
    /// </summary>
    public partial class DialogImportThresholds
    {
        public DialogImportThresholds(ImportThresholdsViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
