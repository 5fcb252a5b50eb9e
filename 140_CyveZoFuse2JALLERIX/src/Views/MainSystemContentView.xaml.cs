/*
 * WPF content view that receives its view model and a system state service through the constructor
 * and passes visibility changes on to the view model. It tells Prism whether to keep it alive from
 * the service's fitting-session state, and lazily builds the list of region names it hosts.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse2.JALLERIX.ViewModels;
using CyveZo.Fuse2.ContextClient;
using Prism.Regions;

namespace CyveZo.Fuse2.JALLERIX.Views
{
    /// <summary>
    /// Interaction logic for MainSystemContentView.xaml
    /// </summary>
    public partial class MainSystemContentView : ContentControl, IRegionMemberLifetime, IRegionsContainer
    {
        #region fields


        private ISystemStateService _SystemStateService;

        #endregion //fields

        #region Constructor

        public MainSystemContentView(MainSystemContentViewModel viewModel, ISystemStateService systemStateService)
        {
            this.DataContext = viewModel;

            this._SystemStateService = systemStateService;
                  
            InitializeComponent();
        }

        #endregion

        #region events

        private void ContentControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // pass on the visibility to the viewmodel to take down/recreate while visibility toggles
            MainSystemContentViewModel viewModel = this.DataContext as MainSystemContentViewModel;
            // NewValue holds the new IsVisible value, so true means the view has just become
            // visible.
            viewModel?.RaiseMenuVisibilityEvent((bool)e.NewValue);
        }

        #endregion

        #region IRegionsContainer Members
        private IList<string> _Regions;

        public bool NotAutoPopulate { get; set; }
        public bool IsPopulated { get; set; }
        /// <summary>
        /// Read again on each access, so under Prism the view stays in its region only while a
        /// fitting session is active.
        /// </summary>
        public bool KeepAlive => this._SystemStateService.IsInFittingSession;

        public IList<string> Regions
        {
            get
            {
                // Built on the first read and cached, so later reads return the same list and any
                // changes callers make to it persist.
                return this._Regions ?? (this._Regions = new List<string>
                {
					"ShellNavigation",
					"MainContent",
                    "Footer"
                });
            }
        }
        #endregion
    }

}
