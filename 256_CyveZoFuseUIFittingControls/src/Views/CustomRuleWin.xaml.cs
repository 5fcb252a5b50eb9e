using System;
using System.Windows.Markup;
using System.Windows;
using System.ComponentModel;
using CyveZo.Fuse.UI.FittingControls.ViewModels;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Domain.Interfaces;

namespace CyveZo.Fuse.UI.FittingControls.Views
{
    public partial class CustomRuleWin : RoundedDialog
    {
        public static readonly DependencyProperty CustomRuleViewModelProperty =
            DependencyProperty.Register("CustomRuleViewModel", typeof(CustomRuleViewModel), typeof(CustomRuleWin));

        /// <summary>
        /// Gets or sets the user custom rule view model
        /// </summary>
        /// <value>The custom rule view model.</value>
        public CustomRuleViewModel CustomRuleViewModel
        {
            get { return (CustomRuleViewModel)GetValue(CustomRuleViewModelProperty); }
            set { SetValue(CustomRuleViewModelProperty, value); }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="CustomRuleWin" /> class.
        /// </summary>
        public CustomRuleWin(ISession session, IStringServiceManager strManager)
        {
            InitializeComponent();
            // The view model receives this window and its CloseCommand.
            CustomRuleViewModel = new CustomRuleViewModel(session, strManager, this, this.CloseCommand);
            Activated += CustomRuleWin_Activated;
        }

        /// <summary>
        /// The handler unsubscribes on the first activation, so a new rule is started at most once,
        /// and only when none is loaded.
        /// </summary>
        private void CustomRuleWin_Activated(object sender, EventArgs e)
        {
            Activated -= CustomRuleWin_Activated;
            if (CustomRuleViewModel != null && CustomRuleViewModel.CustomRule == null)
            {
                CustomRuleViewModel.ExecuteNewRuleCreateCommand();
            }
        }


        /// <summary>
        /// Handles the Closing event of the RoundedDialog control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        private void RoundedDialog_Closing(object sender, CancelEventArgs e)
        {
            // A close goes through only after the view model's close command has run. Any other
            // close is cancelled and routed through CloseDialogCommand.
            if (this.CustomRuleViewModel.IsCloseCommandCalled)
            {
                return;
            }
            e.Cancel = true;

            //We need to wrap this in Invoke or we will recursively enter
            this.Dispatcher.BeginInvoke((Action)(() => { this.CustomRuleViewModel.CloseDialogCommand.Execute(this);}));
        }

        /// <summary>
        /// Called when [input curve changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="frequency">The frequency.</param>
        /// <param name="value">The value.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnGainGridLoaded(object sender, RoutedEventArgs e)
        {
            this.CustomRuleViewModel?.GainGridLoadedCommand.Execute(e);
        }

        private void OnInputCurveChanged(object sender, double frequency, double value, RoutedEventArgs e)
        {
            // Any input-curve edit marks the working copy dirty. It is ignored while there is no
            // working copy.
            if (this.CustomRuleViewModel!=null && this.CustomRuleViewModel.WorkingCopy!= null)
            {
                this.CustomRuleViewModel.WorkingCopy.IsDirty = true;
            }
        }
    }
}
