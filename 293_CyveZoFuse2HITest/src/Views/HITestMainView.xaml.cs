/*
 * The main HI test view: it binds the injected view model as its DataContext and declares the
 * single "HITestMainContent" region that HITestContext names as MainRegionName. Because KeepAlive
 * is false, Prism removes the view from its region when it is deactivated.
 */
using System.Collections.Generic;
using System.Windows;
using Prism.Regions;
using CyveZo.Fuse2.HITest.ViewModels.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.HITest.Views
{
    /// <summary>
    /// Interaction logic for HITestMainView.xaml
    /// </summary>
    public partial class HITestMainView : IRegionMemberLifetime, IRegionsContainer
    {
        #region IRegionMemberLifetime

        public bool KeepAlive
        {
            get { return false; }
        }

        /// <summary>
        /// A new list is built on each read.
        /// </summary>
        public IList<string> Regions => new List<string>
        {
            "HITestMainContent"
        };

        public bool IsPopulated { get; set; }

        public bool NotAutoPopulate { get; set; } = true;

        #endregion IRegionMemberLifetime

        #region Constructors

        public HITestMainView(IHITestMainViewModel viewModel)
        {
            this.DataContext = viewModel;
            InitializeComponent();
        }

        #endregion Constructors 

    }
}
