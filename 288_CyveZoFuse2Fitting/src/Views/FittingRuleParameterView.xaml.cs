using CyveZo.Fuse2.Fitting.ViewModels;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.WPF;
using CyveZo.XPlatform.CloudCommonData;
using Prism.Ioc;
using Unity;
using System.Windows.Controls;

namespace CyveZo.Fuse2.Fitting.Views
{
    /// <summary>
    /// Interaction logic for FittingRuleParameterView.xaml.
    /// </summary>
    public partial class FittingRuleParameterView : ContentPresenter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FittingRuleParameterView"/> class.
        /// For some reason 2 constructors are required:
        /// 1. designer support with no arguments
        /// 2. instance support with viewModel
        /// </summary>
        public FittingRuleParameterView() : this(null) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="FittingRuleParameterView"/> class.
        /// </summary>
        public FittingRuleParameterView(FittingRuleParameterViewModel viewmodel)
        {
            // Assigned even when null. A local null value replaces any DataContext that the
            // element would otherwise inherit.
            DataContext = viewmodel;
            InitializeComponent();
        }
    }
}
