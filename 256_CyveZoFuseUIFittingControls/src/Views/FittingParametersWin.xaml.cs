using System.Windows;
using CyveZo.Fuse.UI.FittingControls.ViewModels;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;
using System.ComponentModel;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Domain.Interfaces;

namespace CyveZo.Fuse.UI.FittingControls.Views
{
    public partial class FittingParametersWin : RoundedDialog
    {
		public static readonly DependencyProperty FittingRuleParameterViewModelProperty =
			DependencyProperty.Register("FittingRuleParameterViewModel", typeof(FittingRuleParameterViewModel), typeof(FittingParametersWin));
        
		#region Properties

		/// <summary>
		/// Gets or sets the View model.
		/// </summary>
		/// <value>The View model.</value>
		public FittingRuleParameterViewModel FittingRuleParameterViewModel
		{
			get { return (FittingRuleParameterViewModel)GetValue(FittingRuleParameterViewModelProperty); }
			set { SetValue(FittingRuleParameterViewModelProperty, value); }
		}
		
		#endregion

		#region constructor
		
		/// <summary>
		/// Initializes the display content 
		/// </summary>
		public FittingParametersWin()
			: this( Domain.Session.Instance, ConfigMan.Instance.StrServiceManager, ParameterSource.Preference, FittingRuleTypes.AudioPlus )
		{

		}

		/// <summary>
		/// Initializes a new instance of the FittingParametersWin class.
		/// </summary>
		/// <param name="rule">The rule.</param>
		public FittingParametersWin(ISession session, IStringServiceManager stringService, ParameterSource source, FittingRuleTypes rule)
		{
			// This call is required by the WPF designer.
			InitializeComponent();

			// Create new instance of the FittingRuleParameterViewModel
			FittingRuleParameterViewModel = new FittingRuleParameterViewModel(session, stringService,source,rule,null, CloseCommand);
            // Width depends on ThisRule, so this must run after the view model is created. NAL
            // rules get 450, DSL rules get 700, and other rules keep the XAML width.
            SetDefaultWindowSize();
		}
        #endregion

        /// <summary>
        /// Set default sise of the window size
        /// </summary>
        private void SetDefaultWindowSize()
        {
            // These rule groups match the template choice in the Loaded handler. Keep both in step
            // when a rule is added.
            if (this.FittingRuleParameterViewModel.ThisRule == FittingRuleTypes.NAL_NL2 || this.FittingRuleParameterViewModel.ThisRule == FittingRuleTypes.NAL || this.FittingRuleParameterViewModel.ThisRule == FittingRuleTypes.NAL_NL2_Pediatric)
            {
                this.Width = 450;
            }
            else if (this.FittingRuleParameterViewModel.ThisRule == FittingRuleTypes.DSLV5_Pediatric || this.FittingRuleParameterViewModel.ThisRule == FittingRuleTypes.DSLV5_Adult)
            {
                this.Width = 700;
            }
        }

		/// <summary>
		/// Handles the Loaded event of the FittingParametersWin control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void FittingParametersWin_Loaded(object sender, RoutedEventArgs e)
		{
            // An owning RoundedDialog is set back to full opacity once this window has loaded.
            if (this.Owner != null && this.Owner is RoundedDialog)
            {
                this.Owner.Opacity = 1;
            }
            // FindResource throws if the key is missing. Rules outside the NAL and DSL groups
            // leave CurrentTemplate unchanged.
            if (this.FittingRuleParameterViewModel.ThisRule == FittingRuleTypes.NAL_NL2 || this.FittingRuleParameterViewModel.ThisRule == FittingRuleTypes.NAL || this.FittingRuleParameterViewModel.ThisRule == FittingRuleTypes.NAL_NL2_Pediatric)
            {
                this.FittingRuleParameterViewModel.CurrentTemplate = (System.Windows.Controls.ControlTemplate)this.FindResource("NALTemplate");
            }
            else if (this.FittingRuleParameterViewModel.ThisRule == FittingRuleTypes.DSLV5_Pediatric || this.FittingRuleParameterViewModel.ThisRule == FittingRuleTypes.DSLV5_Adult)
            {
                this.FittingRuleParameterViewModel.CurrentTemplate = (System.Windows.Controls.ControlTemplate)this.FindResource("DSLTemplate");
            }
        }

        /// <summary>
        /// Handles the Closing event of the RoundedDialog control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        private void RoundedDialog_Closing(object sender, CancelEventArgs e)
        {
            if (FittingRuleParameterViewModel != null)
            {
                FittingParametersWin win = sender as FittingParametersWin;
                // Edits are rolled back only when no DialogResult was set. Any set result, true or
                // false, keeps them.
                if (win != null && win.DialogResult == null)
                {
                    FittingRuleParameterViewModel.RollBackChanges();
                }
                FittingRuleParameterViewModel.Dispose();
                // Cleared after disposal, so a later Closing skips this block through the null
                // check.
                FittingRuleParameterViewModel = null;
            }
        }
    }
}
