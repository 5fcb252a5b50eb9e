using System.Windows.Controls;
using Prism.Regions;
using CyveZo.Fuse2.Fitting.ViewModels;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.Fitting.Views
{
    /// <summary>
    /// Interaction logic for FittingRuleParameterRecalculateView.xaml.
    /// </summary>
    public partial class FittingRuleParameterRecalculateView : ContentPresenter, IRegionMemberLifetime
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FittingRuleParameterRecalculateView"/> class.
        /// For some reason 2 constructors are required:
        /// 1. designer support with no arguments
        /// 2. instance support with viewModel
        /// </summary>
        public FittingRuleParameterRecalculateView() : this(null) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="FittingRuleParameterRecalculateView"/> class.
        /// </summary>
        public FittingRuleParameterRecalculateView(FittingRuleParameterRecalculateViewModel viewModel)
        {
            // The parameterless constructor passes null. In that case DataContext is left unset,
            // so an inherited or XAML-set context still applies.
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
