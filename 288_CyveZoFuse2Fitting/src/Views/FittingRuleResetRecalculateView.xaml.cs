using System.Windows.Controls;
using Prism.Regions;
using CyveZo.Fuse2.Fitting.ViewModels;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.Fitting.Views
{
    /// <summary>
    /// Interaction logic for FittingRuleResetRecalculateView.xaml.
    /// </summary>
    public partial class FittingRuleResetRecalculateView : ContentPresenter, IRegionMemberLifetime
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FittingRuleResetRecalculateView"/> class.
        /// For some reason 2 constructors are required:
        /// 1. designer support with no arguments
        /// 2. instance support with viewModel
        /// </summary>
        public FittingRuleResetRecalculateView() : this(null) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="FittingRuleResetRecalculateView"/> class.
        /// </summary>
        public FittingRuleResetRecalculateView(FittingRuleResetRecalculateViewModel viewModel)
        {
            // The parameterless constructor passes null. Then DataContext is left unset, and an
            // inherited or XAML-set context still applies.
            if (viewModel != null)
            {
                DataContext = viewModel;
            }

            InitializeComponent();
        }

        /// <inheritdoc />
        public bool KeepAlive => false;
    }
}
